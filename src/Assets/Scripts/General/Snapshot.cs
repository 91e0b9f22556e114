using System.Collections.Generic;

// The serializable blocks of the grid after a move, for undo.
public class Snapshot {
	/// <summary>
	/// Keeps the given set itself, so later changes to it show in the snapshot.
	/// </summary>
	public Snapshot(HashSet<BlockData> dataSet) {
		DataSet = dataSet;
	}

	public HashSet<BlockData> DataSet { get; private set; }
}
