/*
 * Draws a full-screen win picture with invisible buttons over it and stores the pressed button in
 * CurrentChoice for other code to read. The picture depends on FoundDirt, and the next-level
 * button is left out when IsDemoOver is set.
 */
using UnityEngine;

public class EndOfLevelScreen : MonoBehaviour 
{
	public enum Choice {
		None,
		RestartLevel,
		UndoMove,
		NextLevel
	}

	// winning screen with user's choices
	//	 - restart level
	//	 - undo last move
	//	 - continue to next level

	public Texture2D WinScreen3;
	public Texture2D WinScreen2;
	public Texture2D WinScreen1;

	private Rect bgRect;
	private GUIStyle boxStyle;

	private Rect restartLevelRect;
	private Rect undoMoveRect;
	private Rect nextLevelRect;

	private Rect dirt1Rect;
	private Rect dirt2Rect;
	private Rect dirt3Rect;

	// text lables on the windows
	private Rect youWinLabelRect;
	private Rect dirtCollectedRect;

	private GUIStyle buttonStyle;

	public Choice CurrentChoice
	{
		get;
		set;
	}

	public int FoundDirt
	{
		get;
		set;
	}
	
	public int TotalDirt
	{
		get;
		set;
	}

	public bool IsDemoOver
	{
		get;
		set;
	}

	bool IsCleanSweep
	{
		get 
		{
			return FoundDirt == TotalDirt;	
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		CurrentChoice = Choice.None;

		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		
		bgRect = new Rect(0, 0, screenWidth, screenHeight);
		
		float smallerDimension = (screenWidth < screenHeight ? bgRect.width : bgRect.height);
		
		// Each button is a square a quarter of the shorter screen side. Example at 1920x1080: the
		// side is 270 and restart is centred near x 349 with its bottom on the screen edge. Undo
		// and next start near 552 and 889, after gaps of 67.5.
		float buttonLength = smallerDimension / 4;
		restartLevelRect = new Rect(0, 0, buttonLength, buttonLength);
		restartLevelRect.center = new Vector2(bgRect.xMin + bgRect.width / 5.5f, bgRect.yMax - buttonLength * .5f);
		undoMoveRect = new Rect(restartLevelRect.xMax + buttonLength / 4, restartLevelRect.yMin, buttonLength, buttonLength);
		nextLevelRect = new Rect(undoMoveRect.xMax + buttonLength / 4, undoMoveRect.yMin, buttonLength, buttonLength);
	}

	void OnGUI()
	{
		// A low depth draws this GUI in front of GUI drawn at higher depths.
		GUI.depth = -2000;
	
		// With 0 or 1 dirt the picture is WinScreen1, with 2 it is WinScreen2 and with more it is
		// WinScreen3. Because boxStyle is built only once, the first frame's choice stays.
		Texture2D background = FoundDirt <= 1 ? WinScreen1 : FoundDirt == 2 ? WinScreen2 : WinScreen3;
		if (boxStyle == null)
		{
			boxStyle = new GUIStyle(GUI.skin.box);
			boxStyle.normal.background = background;
			boxStyle.hover.background = background;
		}
		if (buttonStyle == null)
		{
			buttonStyle = new GUIStyle();
		}
		GUI.Box(bgRect, string.Empty, boxStyle);
		
		bool restartLevelPressed = GUI.Button(restartLevelRect, string.Empty, buttonStyle);
		bool undoMovePressed = GUI.Button(undoMoveRect, string.Empty, buttonStyle);
		bool nextLevelPressed = false;
		if (!IsDemoOver)
		{
			nextLevelPressed = GUI.Button(nextLevelRect, string.Empty, buttonStyle);
		}
	

		// Restart takes precedence over next level, and next level over undo. CurrentChoice keeps
		// its value until something sets it again.
		if (restartLevelPressed)
		{
			CurrentChoice = Choice.RestartLevel;
		}
		else if (nextLevelPressed)
		{
			CurrentChoice = Choice.NextLevel;
		}
		else if (undoMovePressed)
		{
			CurrentChoice = Choice.UndoMove;
		}
	}

}
