/*
 * Plays the menu button sound whenever a pointer is released on this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SoundVolumeSlider : MonoBehaviour, IPointerUpHandler {

	public void OnPointerUp (PointerEventData data)
	{
		AudioManager.Singleton.PlaySoundPitchVariant (AudioManager.Singleton.MenuButton);
	}
}
