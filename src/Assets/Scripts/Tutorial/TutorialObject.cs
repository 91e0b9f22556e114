using UnityEngine;

/// <summary>
/// Base for tutorial hints: the block is assigned from outside and read only by subclasses.
/// </summary>
public class TutorialObject : MonoBehaviour {
	public Block AttachedBlock { protected get; set; }
}
