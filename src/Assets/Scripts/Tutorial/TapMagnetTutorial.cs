/*
 * Limits the tap hint to a swapping magnet. It appears only if no move could be undone at setup,
 * and it hides once the magnet's IsPushing differs from its value at setup, until setup runs
 * again.
 */
using UnityEngine;

public class TapMagnetTutorial : TapCursorTutorial {
	private MagnetBlockSwapping magnetBlock;
	private bool doesMagnetStartPushing = false;
	private bool isVisible = false;

	protected override void InitializeDrawPositions() {
		if (grid != null && grid.CanUndo()) {
			isVisible = false;
			return;
		}

		base.InitializeDrawPositions();
		magnetBlock = AttachedBlock as MagnetBlockSwapping;
		if (magnetBlock == null) {
			isVisible = false;
			doesMagnetStartPushing = false;
			Debug.LogError("TapMagnetTutorial not attached to a MagnetBlockSwapping: " + AttachedBlock);
		} else {
			isVisible = true;
			doesMagnetStartPushing = magnetBlock.IsPushing;
		}
	}

	protected override void Update() {
		base.Update();
		// isVisible is true only after magnetBlock was found, so magnetBlock is not null here.
		if (isVisible && magnetBlock.IsPushing != doesMagnetStartPushing) {
			isVisible = false;
		}
	}

	protected override bool IsVisible() {
		return isVisible;
	}
}
