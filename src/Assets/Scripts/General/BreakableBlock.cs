/*
 * A block that takes several hits before dying. Its remaining health is drawn as a blue label and
 * is stored in the level data's ExtraData field.
 */
using UnityEngine;

public class BreakableBlock : Block {
	
	public int Health;
	private Rect guiRect;

	protected override void Start () {
		base.Start();
		// The label rect is computed once from the position and scale at Start, so it does not
		// follow the block if it moves later.
		Rect worldRect = new Rect(transform.position.x - transform.localScale.x * 0.05f, 
		                          transform.position.y - transform.localScale.y * 0.8f, 
		                          transform.localScale.x, transform.localScale.y);
		guiRect = Utilities.WorldToGUIRect(worldRect);
		IsSerializable = true;
	}

	/// <summary>
	/// Example with Health 3: the first hit returns LOSE_HEALTH and DoAction drops Health to 2, the
	/// second drops it to 1, and the third returns DEATH. Health of 0 or below logs an error but
	/// still yields DEATH.
	/// </summary>
	public override Action HitContract (Direction direction, int priority) {
		if(Health > 1) {
			return Action.CreateSimpleAction(Action.ActionType.LOSE_HEALTH, this);
		} else if(Health == 1) {
			return Action.CreateSimpleAction(Action.ActionType.DEATH, this);
		} else {
			Debug.LogError("Breakable block got hit contract even though its health is at " + Health);
			return Action.CreateSimpleAction(Action.ActionType.DEATH, this);
		}
	}
	public override void DoAction(Action action) {
		if(action.Type == Action.ActionType.LOSE_HEALTH) {
			Health--;
		} else {
			base.DoAction(action);
		}
	}

	void OnGUI() {
		if(Alive) {
			GUI.color = Color.blue;
			GUI.Label(guiRect, Health.ToString());
		}
	}

	public override void Deserialize(BlockData data) {
		base.Deserialize(data);

		// Set health from extra data
		int health;
		// If ExtraData does not parse as an integer (for example "-"), Health keeps its inspector
		// value.
		bool parsed = int.TryParse(data.ExtraData, out health);
		if(parsed) {
			Health = health;
		}
	}
	public override BlockData Serialize() {
		BlockData data = base.Serialize();

		data.ExtraData = Health.ToString();

		return data;
	}
}
