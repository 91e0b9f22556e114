using UnityEngine;

/// <summary>
/// Holds inspector-assigned pairs of sprites, each mapping a key sprite to a value sprite.
/// </summary>
public class BroomSkinMapper : MonoBehaviour
{
    public SpritePair[] SkinDictionary;
}

[System.Serializable]
public class SpritePair {
	public Sprite Key;
	public Sprite Value;
}
