/*
 * Polls the sibling Scrollbar every frame and invokes OnMoved whenever its value or size differs
 * from the last recorded pair.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Scrollbar))]
public class ScrollbarEventHandler : MonoBehaviour {

	public UnityEvent OnMoved;

	private Scrollbar myScrollbar;
	private float lastValue;
	private float lastSize;

	void Start () {

		myScrollbar = GetComponent<Scrollbar>();
		lastValue = myScrollbar.value;
		lastSize = myScrollbar.size;
	}


	void Update () {

		if (lastValue != myScrollbar.value || lastSize != myScrollbar.size) {
			lastValue = myScrollbar.value;
			lastSize = myScrollbar.size;
			OnMoved.Invoke ();
		}
	}


}
