using UnityEngine;

/// <summary>
/// The broom the player drags. It beats the level when it comes to rest on a rug after at least one
/// bunny was swept, and wears the bunny skin when that skin is chosen.
/// </summary>
public class ItalyBlock : MovableBlock
{
    private const int BunniesPerLevel = 3;

    private BroomSkinMapper skinMapper;
    private bool hasFinishedLevel;

    protected override void Start()
    {
        base.Start();
        skinMapper = GetComponent<BroomSkinMapper>();
    }

    public override void DoAction(Action action)
    {
        base.DoAction(action);

        // Fewer dirt blocks left than BunniesPerLevel counts as a sweep, e.g. 2 left of 3.
        bool sweptABunny = Grid.NumberOfDirtBlocksLeft < BunniesPerLevel;
        bool restsOnRug = !IsMoving && Grid.IsTaggedBlockAt(CurrentPointTile.x, CurrentPointTile.y, Globals.Tags.RugBlock);
        // hasFinishedLevel makes FinishLevel run only once, even when DoAction comes again while
        // the broom still rests on the rug.
        if (!hasFinishedLevel && Alive && sweptABunny && restsOnRug)
        {
            hasFinishedLevel = true;
            Grid.FinishLevel();
        }
    }

    /// <summary>
    /// LateUpdate, so the swap comes after this frame's other updates have set the normal sprite.
    /// </summary>
    private void LateUpdate()
    {
        if (skinMapper == null || GameState.Singleton.GetSkinState() != Skin.BUNNY)
        {
            return;
        }
        foreach (SpritePair pair in skinMapper.SkinDictionary)
        {
            // The first matching pair wins.
            if (MySpriteRenderer.sprite == pair.Key)
            {
                MySpriteRenderer.sprite = pair.Value;
                return;
            }
        }
    }
}
