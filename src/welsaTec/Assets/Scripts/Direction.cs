/*
 * Represents the four grid directions plus None as a value type built from a unit vector.
 * Directions compare by their integer vector only, so a newly built Direction equals the matching
 * static one.
 */
using UnityEngine;
using System.Collections.Generic;

public struct Direction
{
	public static Direction North = new Direction(Vector2.up);
	public static Direction South = new Direction(-Vector2.up);
	public static Direction East = new Direction(Vector2.right);
	public static Direction West = new Direction(-Vector2.right);
	public static Direction None = new Direction(new Vector2(0f, 0f));

	public static Direction[] CardinalDirections = new Direction[] { North, South, East, West };

	private static Dictionary<Direction, int> CardinalAngles = new Dictionary<Direction, int>
	{
		{ East, 0 },
		{ North, 90 },
		{ West, 180 },
		{ South, 270 }
	};

	private Direction(Vector2 unitVector) : this()
	{
		UnitVector = unitVector;
		UnitIntVector = new IntVector2(UnitVector);
	}

	public Vector2 UnitVector
	{
		get;
		private set;
	}

	public IntVector2 UnitIntVector
	{
		get;
		private set;
	}

	public override string ToString()
	{
		return string.Format("[Direction: UnitVector={0}, UnitIntVector={1}]", UnitVector, UnitIntVector);
	}

	/// <summary>
	/// Example: North.OppositeDirection has vector (0,-1) and so compares equal to South.
	/// </summary>
	public Direction OppositeDirection
	{
		get
		{
			return new Direction(-UnitVector);
		}
	}

	public int Angle
	{
		get
		{
			// Directions missing from CardinalAngles, such as None, give 0 because TryGetValue
			// leaves the default value there.
			int angle = 0;
			CardinalAngles.TryGetValue(this, out angle);
			return angle;
		}
	}

	public static Direction FromChar(char theChar)
	{
		Dictionary<char, Direction> directionsByChar = new Dictionary<char, Direction>
		{
			{ 'N', North },
			{ 'S', South },
			{ 'E', East },
			{ 'W', West },
			{ '-', None }
		};
		// A character other than N, S, E, W or - throws KeyNotFoundException from the indexer.
		return directionsByChar[theChar];
	}

	public static Direction FromCoords(IntVector2 fromCoord, IntVector2 toCoord)
	{
		int dx = toCoord.x - fromCoord.x;
		int dy = toCoord.y - fromCoord.y;

		// This is true when both deltas are zero or both are nonzero, so same-tile and diagonal
		// pairs give None. Example: (2,3) to (2,7) gives dx 0 and dy 4, so the result is North.
		// The distance is not checked.
		if ((dx == 0) == (dy == 0))
		{
			Debug.LogWarning(string.Format("Cannot create Direction from [{0}] and [{1}]. Only one of dx and dy must be 0.", fromCoord, toCoord));
			return None;
		}

		if (dx == 0)
		{
			return dy > 0 ? North : South;
		}

		if (dy == 0)
		{
			return dx > 0 ? East : West;
		}

		Debug.LogError(string.Format("Logical error while creating Direction from [{0}] and [{1}]", fromCoord, toCoord));
		return None;
	}

	public override bool Equals(object obj)
	{
		return this == (Direction)obj;
	}

	public override int GetHashCode()
	{
		// Hashes the same integer vector that the equality operator compares, which keeps
		// dictionary lookups consistent.
		return UnitIntVector.GetHashCode();
	}

	public static bool operator ==(Direction a, Direction b)
	{
		return a.UnitIntVector == b.UnitIntVector;
	}

	public static bool operator !=(Direction a, Direction b)
	{
		return !(a == b);
	}
}
