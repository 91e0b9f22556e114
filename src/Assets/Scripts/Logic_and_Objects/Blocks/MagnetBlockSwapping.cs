/*
 * Adds a tap that switches a magnet between pushing and pulling. CanTap sets a flag, the next
 * GeneralContract returns a toggle action in place of the usual magnet update, and DoAction then
 * flips the mode and the direction of each held block, and asks the grid for another tick.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagnetBlockSwapping : MagnetBlock {
    public GameObject PushPrefab;
    public GameObject PullPrefab;

    Animator animator;
    string pushChar;
    string pullChar;

    bool wantsToToggle = false;

    protected override void Start() {
        base.Start();
        animator = GetComponent<Animator>();
        // The level characters come from the push and pull prefabs and are read before SetState
        // uses them.
        pushChar = PushPrefab.GetComponent<Block>().LevelChar;
        pullChar = PullPrefab.GetComponent<Block>().LevelChar;
        if (IsPushing) {
            // Sets the push animation at once, with no blend, when the block begins in push mode.
            animator.CrossFade("red magnet button push", 0f);
        }
        SetState(IsPushing);
    }

    public override Action GeneralContract() {
        if (wantsToToggle) {
            return Action.CreateToggleMagnetAction(this, 0, new List<Action>());
        }
        return base.GeneralContract();
    }

    public override void DoAction(Action action) {
        switch (action.Type) {
            case Action.ActionType.TOGGLE_MAGNET:
                Toggle();
                foreach (var kvp in magnetizedBlocks) {
                    // Held blocks keep their targets but their direction is reversed at once to
                    // match the new mode.
                    kvp.Value.MagnetizedDirection = kvp.Value.MagnetizedDirection.OppositeDirection;
                }
                wantsToToggle = false;
                // The flag is cleared before the tick is suggested, so the following contract is
                // an ordinary magnet update.
                Grid.SuggestTick();
                break;
            default:
                base.DoAction(action);
                break;
        }
    }

    void Toggle() {
        //swap push/pull
        SetState(! IsPushing);
        if (IsPushing) {
            AudioPlayer.PlaySound(AudioPlayer.MagnetSwitch1);
        } else {
            AudioPlayer.PlaySound(AudioPlayer.MagnetSwitch2);
        }
    }

    void SetState(bool isPushing) {
        this.IsPushing = isPushing;
        // LevelChar takes the character of the prefab that matches the current mode.
        this.LevelChar = isPushing ? pushChar : pullChar;
        animator.SetBool("IsPushing", isPushing);
    }

    public override bool CanTap() {
        wantsToToggle = true;
        return true;
    }
}
