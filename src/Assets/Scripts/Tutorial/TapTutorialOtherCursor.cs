/*
 * Points the tap hint at the first serializable block whose ExtraData equals CursorExtraData,
 * instead of at the attached block. The hint shows while the attached block is at its recorded
 * spot and, if that target is a toggle wall, while the wall is lowered.
 */
using System.Collections.Generic;
using UnityEngine;

public class TapTutorialOtherCursor : TapCursorTutorial {
    private const string CursorExtraData = "?";

    private ToggleWallBlock toggleBlock;

    protected override void InitializeDrawPositions() {
        List<Block> allSerializableBlocks = grid.GetAllSerializableBlocks();
        foreach (var block in allSerializableBlocks) {
            if (block.ExtraData == CursorExtraData) {
                // This is null when the match is not a ToggleWallBlock, and then only the position
                // test applies.
                toggleBlock = block as ToggleWallBlock;
                clickPosition = block.transform.position;
                initialPosition = clickPosition + (transform.localScale * 0.25f);
                return;
            }
        }
        // With no match, both positions keep their previous values.
        Debug.LogError("Could not find an object with ExtraData = '" + CursorExtraData + "'");
    }

    protected override bool IsVisible() {
        bool ret = (AttachedBlock.transform.position == _checkPosition);
        if (toggleBlock != null) {
            ret = ret && !toggleBlock.Collides;
        }
        return ret;
    }
}
