using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The serialized form of a block. It is a struct, so setting a property on a returned value
/// changes only that copy.
/// </summary>
public struct BlockData {

	public BlockData(char name, IntVector2 position, char setId, Direction facingDirection, string extraData, string tutorial) {
		Name = name;
		Position = position;
		SetId = setId;
		FacingDirection = facingDirection;
		ExtraData = extraData;
		Tutorial = tutorial;
	}

	public char Name { get; set; }
	public IntVector2 Position { get; set; }
	public char SetId { get; set; }
	public Direction FacingDirection { get; set; }
	public string ExtraData { get; set; }
	public string Tutorial { get; set; }
}

public class Block : MonoBehaviour {

	//-- Config Fields -----------------------------
	public string LevelChar;
	public bool Alive = true;

	public bool Collides;
	public bool StopsMagnets;
	public bool GetsMagnetized;
	public bool Pushable;

	/// <summary>
	/// Set by Initialize and reapplied in Start. If Initialize has not run before Start, an error
	/// is logged and the position stays at its default.
	/// </summary>
	private IntVector2 initializePosition;
	private bool isInitialized;

	//-- Instance Fields -------------------------
	protected List<GameObject> childObjects = new List<GameObject>();
	protected SpriteRenderer MySpriteRenderer;
	private GameObject attachedTutorialObject;
	private string _className;


	//-- Properties ------------------------------

	/// <summary>
	/// Gets the singleton counter.
	/// </summary>
	/// <remarks>Used by Block.ID.</remarks>
	private static long IdCounter = 0;

	/// <summary>
	/// Gets or sets the position in tile coordinates.
	/// </summary>
	/// <value>
	/// The <see cref="IntVector2"/> representing the position of this block in tile coordinates.
	/// </value>
	public IntVector2 CurrentPointTile { get; set; }

	/// <summary>
	/// Gets the unique identifier.
	/// </summary>
	/// <value>
	/// The unique identifier.
	/// </value>
	public long ID { get; private set; }

	/// <summary>
	/// Gets a value indicating whether this block can be serialized.
	/// </summary>
	/// <value><c>true</c> if this block is marked as serializable; otherwise, <c>false</c>.</value>
	public bool IsSerializable { get; protected set; }

	/// <summary>
	/// Gets a reference to the game's GridManager
	/// </summary>
	protected GridManager Grid { get; private set; }

	/// <summary>
	/// Gets or sets the set ID.
	/// </summary>
	/// <value>The set ID.</value>
	public char SetId { get; set; }

	public string ExtraData { get; private set; }

	public string TutorialName { get; private set; }

	protected AudioManager AudioPlayer { get; private set; }

	/// <summary>
	/// The Prefab that this block was instantiated from.
	/// </summary>
	/// <value>The prefab cloned from.</value>
	public GameObject PrefabClonedFrom { protected get; set; }

	/// <summary>
	/// Gets or sets the magnetized direction.
	/// </summary>
	/// <value>The magnetized direction.</value>
	public Direction MagnetizedDirection { get; set; }

	//-- Methods ----------------------------------

	/// <summary>
	/// Unity function for initializing before first scene loaded. Do not override.
	/// </summary>
	protected virtual void Awake(){
		// ID is assigned in Awake, before Start, because Equals, GetHashCode and ToString depend
		// on it.
		ID = IdCounter++;
	}

	/// <summary>
	/// Unity function for initializing. Override but always call base.Start().
	/// </summary>
	protected virtual void Start(){
		// Children created before this reset drop out of the list. Kill and DestroyChild only
		// handle children made after Start.
		childObjects = new List<GameObject>();
		if(!isInitialized){
			Debug.LogError(this + " is not initialized");
		}
		AudioPlayer = AudioManager.Singleton;
		IsSerializable = false;

		// Grid is looked up by object name and stays null until Start, so anything that uses Grid
		// must run after Start.
		Grid = GameObject.Find("Grid").GetComponent<GridManager>();
		MySpriteRenderer = GetComponent<SpriteRenderer>();
		CurrentPointTile = initializePosition;

		// Registers last, once the grid reference, renderer and position are all set.
		Grid.RegisterStart(this);
	}

	/// <summary>
	/// Unity function for invoking.
	/// </summary>
	protected virtual void Update(){
		UpdateLayerOrder();
	}

	/// <summary>
	/// Updates the renderers sorting layer order to show the actual grid effect.
	/// </summary>
	protected virtual void UpdateLayerOrder(){
		UpdateLayerOrderAtPoint(CurrentPointTile);
	}

	/// <summary>
	/// Updates the renderers sorting layer order for the given point.
	/// </summary>
	/// <param name="point">Point.</param>
	protected void UpdateLayerOrderAtPoint(IntVector2 point) {
		// Lower rows and larger x get a higher order, so tiles nearer the bottom draw on top. On a
		// 10x8 grid, (3,2) gives 1000+3+6*10=1063 and (3,5) gives 1033.
		MySpriteRenderer.sortingOrder = 1000 + point.x + (Grid.GridHeight - point.y)*Grid.GridWidth;
	}

	/// <summary>
	/// Initialize the block's coordinates.
	/// </summary>
	/// <param name="xPos">The X coordinate.</param>
	/// <param name="yPos">The Y coordinate.</param>
	public void Initialize(int xPos, int yPos) {
		Initialize(new IntVector2(xPos, yPos));
	}

	/// <summary>
	/// Initialize the block's coordinates.
	/// </summary>
	/// <param name="coord">The tile coordinates.</param>
	public virtual void Initialize(IntVector2 coord) {
		initializePosition = coord;
		isInitialized = true;
		CurrentPointTile = coord;
	}

	/// <summary>
	/// Sets the scale.
	/// </summary>
	/// <param name="scale">Scale.</param>
	public virtual void SetScale(Vector2 scale) {
		transform.localScale = scale;
	}

	/// <summary>
	/// Kills this instance.
	/// </summary>
	public virtual void Kill() {

		// Kill hides the block rather than destroying it. The GameObject stays, so a later BIRTH
		// action can set Alive again.
		SpriteRenderer rend = GetComponent<SpriteRenderer>();
		rend.enabled = false;

		Collides = false;
		StopsMagnets = false;

		Alive = false;

		foreach(GameObject obj in childObjects){
			DestroyImmediate(obj);
		}
		childObjects.Clear();

		if(attachedTutorialObject != null)
			DestroyImmediate(attachedTutorialObject);
	}

	public virtual void FallInPit() {
		StartCoroutine(SpinToDeathCoroutine());
		PlayFallInPitSound();
	}

	protected virtual void PlayFallInPitSound() {
		AudioPlayer.PlaySound(AudioPlayer.FallInPitSound);
	}

	/// <summary>
	/// Shrinks the scale linearly to zero over spinTime while turning 720 degrees. At 60 fps each
	/// frame removes about 1/30 of the original scale and adds 24 degrees. The grid is told to wait
	/// for the whole animation.
	/// </summary>
	protected IEnumerator SpinToDeathCoroutine() {
		float spinTime = 0.5f;

		Grid.RegisterWait(this);
		
		Vector3 totalScale = transform.localScale;
		float totalAngle = 720;
		// The loop tests only x and can overshoot below zero, which is why scale and rotation are
		// set exactly afterwards.
		while(transform.localScale.x > 0) {
			yield return null;
			transform.localScale -= totalScale * Time.deltaTime / spinTime;
			transform.rotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z + (totalAngle * Time.deltaTime / spinTime));
		}
		transform.localScale = Vector3.zero;
		transform.rotation = Quaternion.Euler(0, 0, 720);
		// CompletedWait runs before FailLevel, so the wait is released before the level failure is
		// raised. Kill runs last.
		CompletedSpinToDeath();
		Grid.CompletedWait(this);
		Grid.FailLevel();
		Kill();
	}
	protected virtual void CompletedSpinToDeath() {}

	//Passes back a gameObject for if its an alert
	protected GameObject InstantiateChild(GameObject childPrefab){
		// The child is parented with zero local position and unit local scale, so it sits at the
		// block's origin at the block's scale. It is tracked so Kill can destroy it.
		GameObject childObject = (GameObject) Instantiate(childPrefab);
		childObject.transform.parent = transform;
		childObject.transform.localPosition = Vector3.zero;
		childObject.transform.localScale = Vector3.one;
		childObjects.Add(childObject);

		return childObject;
	}

	protected void DestroyChild(GameObject child){
		if(child!=null){
			childObjects.Remove(child);
			DestroyImmediate(child);
		}
	}

    /// <summary>
    /// Returns whether this block collides with a moving block.
    /// </summary>
    /// <returns>True if the block collides, otherwise false.</returns>
    /// <param name="dir">The direction the moving block is going</param>
	/// <param name="blockToHit">The block collding with this block</param>
	public virtual bool CollidesOnEdge(Direction dir, MovableBlock blockToHit){
        // By default, return the same thing as collides.
        return Collides;
    }

	/// <summary>
	/// Performs the completed action
	/// </summary>
	/// <param name="action">Action to apply to this block.</param>
	public virtual void DoAction(Action action) {
		switch (action.Type) {
			
		case Action.ActionType.DEATH:
			// DEATH requires a living block and BIRTH a dead one.
			X.Assert(Alive, "Block got DEATH action and is dead.");
			Kill();
			break;
		case Action.ActionType.BIRTH:
			X.Assert(!Alive, "Block got BIRTH action and is alive.");
			Alive = true;
			break;
		}
	}

	//returns the general contract of this block if an incoming block is touching me
	//This is so that it can move togther
	public virtual Action GeneralContract() {
		return null;
	}


	//This is a series of rules that gets checked at the end of a pretick to see
	//what the outcome of this prettick was.
	public virtual Action HitContract(Direction direction, int priority) {
		return null;
	}

	public virtual Action PushContract(Direction direction, int priority, MovableBlock blockPushing) {
		return null;
	}

	public virtual Action MagnetContract(Direction direction, int priority) {
		return null;
	}

	public virtual Action GoalContract(int priority) {
		return null;
	}

	public virtual Action FallContract(bool killsFamiliars, int priority) {
		return null;
	}

	public virtual Action KillContract(int priority) {
		return null;
	}

	public virtual Action EjectContract(Direction direction, int priority) {
		return null;
	}

	public virtual void OnLevelFail() {
		
	}

	public virtual void Deserialize(BlockData data) {
		// LevelChar must be non-empty. Only its first character is compared, and a mismatch is
		// logged without stopping the load.
		if(data.Name != LevelChar[0]) {
			Debug.LogError("BlockData.Name=" +data.Name + " does not match this prefab's LevelChar=" + LevelChar);
		}
		SetId = data.SetId;
		ExtraData = data.ExtraData;
		TutorialName = data.Tutorial;

		// "-" is the no-tutorial marker, matching what Serialize writes for null.
		if(!string.IsNullOrEmpty(TutorialName) && TutorialName != "-") {
			string path = string.Format(TutorialPathFormat, TutorialName);
			GameObject tutorialPrefab = Resources.Load<GameObject>(path);

			if(tutorialPrefab != null) {
				attachedTutorialObject = (GameObject) Instantiate(tutorialPrefab);
				attachedTutorialObject.GetComponent<TutorialObject>().AttachedBlock = this;
			} else {
				Debug.LogError("Could not load a tutorial prefab for name: " + TutorialName);
			}
		}
	}

	const string TutorialPathFormat = "RealTimePrefabs/Tutorial/{0}";

	public virtual BlockData Serialize() {
		if(!Alive) {
			Debug.LogError("Trying to serialize dead block " + this + ".");
		}
		// Null fields become "-", so a serialized block never carries null strings.
		string extraData = (ExtraData == null ? "-" : ExtraData);
		string tutorialName = (TutorialName == null ? "-" : TutorialName);
		// The base always writes Direction.None for the facing.
		return new BlockData(LevelChar[0], CurrentPointTile, SetId, Direction.None, extraData, tutorialName);
	}

	public override bool Equals(System.Object obj)
	{
		// A non-Block argument throws InvalidCastException. A null or destroyed Block compares as
		// null under Unity's == and yields false.
		Block otherBlock = (Block)obj;

		if (otherBlock != null)
			return this.ID == otherBlock.ID;
		else
			return false;
	}

	public override int GetHashCode()
	{
		// Equal IDs give equal hashes. IDs above int range are truncated.
		return (int)ID;
	}

	public override string ToString() {
		if (_className == null)
		{
			// Initialize the member one time.
			_className = this.GetType().ToString();
		}

		// The ID is printed in hex, at least two digits: 26 becomes "1a".
		return string.Format("[{0}: ID={1:x2}, CurrentPointTile={2}]", _className, ID, CurrentPointTile);
	}

	public virtual bool CanDrag() {
		return false;
	}

	public virtual bool CanTap() {
		return false;
	}

	public virtual void SetDragState(Direction direction) {
	}

	public void SetEnabledIncludingTutorial(bool isEnabled) {
		// Disabling stops this component's Update but leaves the renderer as it is. The tutorial
		// object is toggled along with it.
		enabled = isEnabled;
		if(attachedTutorialObject != null) {
			attachedTutorialObject.SetActive(isEnabled);
		}
	}
}
