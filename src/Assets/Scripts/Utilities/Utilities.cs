using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Utilities {

	public enum Corner { NE, NW, SE, SW }

	// Turned off while a popup is open, so the back and menu keys only reach the popup.
	public static bool AndroidButtonsEnabled = true;

	/// <summary>
	/// With letters and digits, these are the only characters kept; space is one of them.
	/// </summary>
	private const string GASafeSymbols = " -_.()!?";

	public static bool GetAndroidBack() {
		// Unity reports Android's back key as Escape.
		return AndroidButtonsEnabled && Input.GetKeyDown(KeyCode.Escape);
	}

	public static bool GetAndroidMenu() {
		return AndroidButtonsEnabled && Input.GetKeyDown(KeyCode.Menu);
	}

	// The back key for the popup itself, which works while it has switched the others off.
	public static bool GetAndroidBackPopup() {
		return Input.GetKeyDown(KeyCode.Escape);
	}

	// GameAnalytics event id parts may only hold letters, digits, spaces and -_.()!?
	public static string GASafe(string name) {
		StringBuilder result = new StringBuilder(name.Length);
		foreach (char c in name) {
			// Only ASCII letters and digits pass, so e.g. "Level 3/é" becomes "Level 3__". A null
			// name throws.
			bool allowed = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || GASafeSymbols.IndexOf(c) >= 0;
			result.Append(allowed ? c : '_');
		}
		return result.ToString();
	}

	// First descendant with that name, depth first in child order.
	public static GameObject GetChildWithName(GameObject parent, string name) {
		foreach (Transform child in parent.transform) {
			if (child.name == name) {
				return child.gameObject;
			}
			// A match deep under an earlier child beats a later child with that name.
			GameObject found = GetChildWithName(child.gameObject, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	// All descendants with that name, depth first in child order.
	public static List<GameObject> GetChildrenWithName(GameObject parent, string name) {
		List<GameObject> result = new List<GameObject>();
		AddChildrenWithName(parent, name, result);
		return result;
	}

	private static void AddChildrenWithName(GameObject parent, string name, List<GameObject> result) {
		foreach (Transform child in parent.transform) {
			if (child.name == name) {
				result.Add(child.gameObject);
			}
			// Goes on after a match, so matches nested under a match are also collected.
			AddChildrenWithName(child.gameObject, name, result);
		}
	}

	// The T components of the active objects with that tag; objects without one are skipped.
	public static List<T> SafeFindObjectsWithTag<T>(string tag) where T : Component {
		List<T> result = new List<T>();
		// Only active objects are found, and a tag not defined in the project throws.
		foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
			T component = go.GetComponent<T>();
			if (component != null) {
				result.Add(component);
			}
		}
		return result;
	}

	// World rect (y up) to a GUI rect (y down from the top of the screen).
	public static Rect WorldToGUIRect(Rect worldRect) {
		// Projects onto the z = 0 plane through Camera.main, which must exist.
		Vector3 bottomLeft = Camera.main.WorldToScreenPoint(new Vector3(worldRect.xMin, worldRect.yMin, 0f));
		Vector3 topRight = Camera.main.WorldToScreenPoint(new Vector3(worldRect.xMax, worldRect.yMax, 0f));
		// Screen y grows upward, GUI y downward, so the top edge is flipped against Screen.height.
		return new Rect(bottomLeft.x, Screen.height - topRight.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
	}

	// World rect of the given fraction of the block's size, in that corner of the block's square.
	public static Rect RectFromBlockCorner(Transform block, Corner corner, float widthFraction, float heightFraction) {
		Vector3 position = block.position;
		Vector3 size = block.localScale;
		float width = size.x * widthFraction;
		float height = size.y * heightFraction;

		// Treats position as the centre and localScale as the full size.
		float left = position.x - size.x / 2f;
		float bottom = position.y - size.y / 2f;
		// E.g. centre (0, 0), scale 2, NE with both fractions 0.5: x = -1 + 2 - 1 = 0, y = 0,
		// giving rect (0, 0, 1, 1).
		float x = (corner == Corner.NE || corner == Corner.SE) ? left + size.x - width : left;
		float y = (corner == Corner.NE || corner == Corner.NW) ? bottom + size.y - height : bottom;
		return new Rect(x, y, width, height);
	}
}
