/*
 * Tapping this familiar block makes its next GeneralContract call return one swap-familiar action,
 * which DoAction carries out through Grid.SwapFamiliarBlocks. All other contracts and actions go
 * to the base block.
 */
using UnityEngine;

public class FamiliarBlockNormal : ItalyBlock
{	
	private bool shouldSwapNextTick;

	public override Action GeneralContract()
	{
		if (shouldSwapNextTick)
		{
			shouldSwapNextTick = false;
			return Action.CreateSwapFamiliarAction(this, 0);
		}
		
		return base.GeneralContract();
	}

	public override void DoAction(Action action)
	{
		switch (action.Type)
		{
		case Action.ActionType.SWAP_FAMILIAR:
			Grid.SwapFamiliarBlocks();
			break;
		default:
			base.DoAction(action);
			break;
		}
	}

	public override bool CanTap()
	{
		shouldSwapNextTick = true;

		return true;
	}
}
