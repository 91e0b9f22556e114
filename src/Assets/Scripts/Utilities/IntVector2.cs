/*
 * A value-type tile coordinate with component arithmetic and value equality, so it can serve as a
 * dictionary or set key.
 */
using UnityEngine;

// A tile coordinate on the grid.
public struct IntVector2 {
	public int x;
	public int y;

	public IntVector2(int x, int y) {
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Rounds each component to the nearest integer, so (2.6, -0.4) becomes (3, 0).
	/// </summary>
	public IntVector2(Vector2 vector) : this(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y)) {
	}

	public static IntVector2 operator +(IntVector2 a, IntVector2 b) {
		return new IntVector2(a.x + b.x, a.y + b.y);
	}

	public static IntVector2 operator -(IntVector2 a, IntVector2 b) {
		return new IntVector2(a.x - b.x, a.y - b.y);
	}

	public static bool operator ==(IntVector2 a, IntVector2 b) {
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(IntVector2 a, IntVector2 b) {
		return !(a == b);
	}

	public override bool Equals(object obj) {
		return obj is IntVector2 && this == (IntVector2)obj;
	}

	public override int GetHashCode() {
		// Equal coordinates give equal hashes; (1, 2) hashes to 7921.
		return x * 7919 + y;
	}

	public override string ToString() {
		return string.Format("({0}, {1})", x, y);
	}
}
