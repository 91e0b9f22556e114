using UnityEngine;

public class X {
	/// <summary>
	/// Logs the formatted message as an error when the condition is false, and returns the
	/// condition so callers can branch on it.
	/// </summary>
	public static bool Assert(bool condition, string fmtMessage, params object[] fmtObjects) {
		if (!condition) {
            Debug.LogError(string.Format(fmtMessage, fmtObjects));
		}
		return condition;
	}
}
