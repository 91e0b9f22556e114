/*
 * Acts as a monster's teleport door, with an open flag, a facing direction and a puddle child. The
 * open flag is saved in ExtraData as "O" or "C".
 */
using UnityEngine;

public class EatingBlockShadow : Block
{
	public GameObject PuddlePrefab;
	private GameObject puddleObject;

	private Animator _animController;
	private bool isOpen;

	private const string OpenData = "O";
	private const string CloseData = "C";

	public Direction FacingDirection = Direction.East;

	/// <summary>
	/// Fetched lazily because SetOpen can run right after Instantiate, before Start.
	/// </summary>
	private Animator AnimController
	{
		get 
		{
			if (_animController == null)
			{
				_animController = GetComponent<Animator>();
			}
			return _animController;
		}
	}

	protected override void Start()
	{
		// Checked before base.Start so a shadow opened before starting shows the open idle pose at
		// once.
		if (isOpen)
		{
			AnimController.Play("doorOpen_Idle");
		}
		SetRotationFromDirection(FacingDirection);

		if (SetId == EatingBlock.DEBUG_SECOND_MONSTER_SETID)
		{
			AnimController.SetFloat("DoorType", 1);
		}

		base.Start();
		IsSerializable = true;
		puddleObject = (GameObject)Instantiate(PuddlePrefab);
		puddleObject.transform.parent = transform;
		puddleObject.transform.localPosition = Vector3.zero;
		puddleObject.transform.localScale = Vector3.one;
	}

	public override void Kill()
	{
		DestroyImmediate(puddleObject);
		base.Kill();
	}

	public override void SetScale(Vector2 scale)
	{
		base.SetScale(scale);
		SetRotationFromDirection(FacingDirection);
	}

	public void SetRotationFromDirection(Direction direction)
	{
		this.FacingDirection = direction;

		int angle = direction.Angle;

		// Angle 0 means East, or any direction without a table entry, and that case is mirrored on
		// x. The rotation is angle minus 90, so North gives 0 degrees and South gives 180.
		if (angle == 0)
		{
			angle = 0;
			Vector3 scale = transform.localScale;
			scale.x = -Mathf.Abs(scale.x);
			transform.localScale = scale;
		}
		else 
		{
			Vector3 scale = transform.localScale;
			scale.x = Mathf.Abs(scale.x);
			transform.localScale = scale;
		}

		transform.rotation = Quaternion.Euler(0, 0, angle - 90);
	}
	
	public override void Deserialize(BlockData data)
	{
		base.Deserialize(data);
		FacingDirection = data.FacingDirection;
		// Any ExtraData other than "O" loads as closed.
		SetOpen(data.ExtraData == OpenData);
	}
	
	public override BlockData Serialize()
	{
		BlockData data = base.Serialize();
		data.FacingDirection = FacingDirection;
		data.ExtraData = isOpen ? OpenData : CloseData;
		return data;
	}

	public void SetOpen(bool isOpen)
	{
		this.isOpen = isOpen;
		AnimController.SetBool("IsOpen", isOpen);
	}
}
