/*
 * Debug overlay that controls game speed and draws per-block information over the grid. Start
 * builds hollow border textures once. Update copies the TimeScale slider into Time.timeScale every
 * frame, so a value of 0 pauses the game. When ShowVisuals is set, OnGUI walks every tile of Grid
 * and draws each block there with its tile coordinates, hex ID, set ID and property borders. For
 * moving blocks it also draws a direction arrow and a target marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugDrawer : MonoBehaviour {
	[Range(0f, 1f)]
	public float TimeScale;
	public bool ShowVisuals;
	public bool ShowExtraBorders;

	public Color LabelColor;
	public Color BorderColor;
	public Color CollidesColor;
	public Color StopsMagnetsColor;
	public Color PushableColor;
	public Color ClickedColor;
	public Color PretickColor;

	public Texture2D Arrow;
	public Texture2D QuestionMark;
	
	public GridManager Grid;

	private Texture overlayTex;
	private Texture collidestex;
	private Texture stopsMagnetsTex;
	private Texture pushableTex;
	private Texture pretickTex;

	void Start() {
		overlayTex = MakeBorderTex(128, 128, Color.clear, new RectOffset(2, 2, 2, 2), BorderColor);
		collidestex = MakeBorderTex(128, 128, Color.clear, new RectOffset(2, 2, 2, 2), CollidesColor);
		stopsMagnetsTex = MakeBorderTex(128, 128, Color.clear, new RectOffset(2, 2, 2, 2), StopsMagnetsColor);
		pushableTex = MakeBorderTex(128, 128, Color.clear, new RectOffset(2, 2, 2, 2), PushableColor);
		pretickTex = MakeBorderTex(128, 128, Color.clear, new RectOffset(4, 4, 4, 4), PretickColor);
	}
	
	// Update is called once per frame
	void Update () {
		Time.timeScale = TimeScale;
	}

	void OnGUI() {
		if(ShowVisuals) {
			DrawLevelInfo();
			for(int x = 0; x < Grid.GridWidth; x++) {
				for(int y = 0; y < Grid.GridHeight; y++) {
					List<Block> blocks = Grid.GetBlockListCopyAt(x, y);
					foreach(Block b in blocks) {
						DrawDebugInfo(b);
					}
				}
			}
		}
	}

	public void DrawLevelInfo() {
		GUI.Label(new Rect(0, 20, 200, 20), "snapshotStack.Count = " + Grid.snapshotStack.Count);
	}

	public void DrawDebugInfo(Block block) {
		GUIStyle style = new GUIStyle();
		
		Vector2 worldPos = block.transform.position;
		Vector2 worldScale = block.transform.localScale;
		IntVector2 tilePos = block.CurrentPointTile;
		long id = block.ID;
		// The rect is centred on the block's position and sized by its localScale. For example,
		// position (2,3) with scale (1,1) gives x 1.5, y 2.5, width 1, height 1.
		Rect worldRect = new Rect(worldPos.x - worldScale.x / 2, worldPos.y - worldScale.y / 2, worldScale.x, worldScale.y);
		
		style.normal.textColor = LabelColor;
		Rect screenRect = Utilities.WorldToGUIRect(worldRect);
		
		// Border drawing
		GUI.DrawTexture(screenRect, overlayTex);

		if(ShowExtraBorders) {
			if(block.Collides) {
				GUI.DrawTexture(screenRect, collidestex);
			}
			
			// The optional borders nest inward by 3% of the screen rect width per level: collides
			// outermost, then stops-magnets, then pushable. This keeps all three visible at once.
			float extraBorderSize = screenRect.width * 0.03f;
			Rect stopsMagnetsRect = new Rect(screenRect.x + extraBorderSize, screenRect.y + extraBorderSize,
			                                 screenRect.width - 2 * extraBorderSize, screenRect.height - 2 * extraBorderSize);
			if(block.StopsMagnets) {
				GUI.DrawTexture(stopsMagnetsRect, stopsMagnetsTex);
			}
			
			Rect pushableRect = new Rect(stopsMagnetsRect.x + extraBorderSize, stopsMagnetsRect.y + extraBorderSize,
			                             stopsMagnetsRect.width - 2 * extraBorderSize, stopsMagnetsRect.height - 2 * extraBorderSize);
			if(block.Pushable) {
				GUI.DrawTexture(pushableRect, pushableTex);
			}
		}
		
		// String drawing
		Rect stringRect = Utilities.RectFromBlockCorner(block.transform, Utilities.Corner.NE, 0.7f, 0.4f);
		string text = string.Format("({0}, {1})", tilePos.x, tilePos.y);
		style.alignment = TextAnchor.UpperRight;
		GUI.Label(Utilities.WorldToGUIRect(stringRect), text, style);
		
		stringRect = Utilities.RectFromBlockCorner(block.transform, Utilities.Corner.SW, 0.5f, 0.5f);
		text = string.Format("{0:x2}", id);
		style.alignment = TextAnchor.LowerLeft;
		GUI.Label(Utilities.WorldToGUIRect(stringRect), text, style);
		
		stringRect = Utilities.RectFromBlockCorner(block.transform, Utilities.Corner.SE, 0.5f, 0.5f);
		text = string.Format("{0}", block.SetId);
		style.alignment = TextAnchor.LowerRight;
		GUI.Label(Utilities.WorldToGUIRect(stringRect), text, style);
		
		// Movement drawing
		if(block is MovableBlock) {
			MovableBlock mBlock = (MovableBlock)block;
			if(mBlock.IsMovingBetweenTiles) {
				Vector2 dirVector = mBlock.MovingDirection.UnitVector;
				if(dirVector.magnitude > 0) {
					// Draw arrow in direction it's moving
					Vector2 origin = screenRect.center;
					// GUI coordinates grow downward, so the world angle is negated. Moving up,
					// (0,1), gives atan2 90 degrees and a rotation of -90. The matching opposite
					// rotation afterwards restores the GUI matrix for later draws.
					float rotationAngle = -Mathf.Atan2(dirVector.y, dirVector.x) * 180f / Mathf.PI;
					GUIUtility.RotateAroundPivot(rotationAngle, origin);
					GUI.DrawTexture(Utilities.WorldToGUIRect(worldRect), Arrow);
					GUIUtility.RotateAroundPivot(-rotationAngle, origin);
				} else {
					// A moving block with a zero direction vector gets a question mark instead of
					// an arrow.
					GUI.DrawTexture(Utilities.WorldToGUIRect(worldRect), QuestionMark);
				}
				
				// A small box, 0.4 of the block width on a side, marks the world position the
				// block is moving into. It carries the same hex ID so it can be matched to its
				// block.
				Vector2 otherWorldPos = mBlock.NextTileWorld;
				float size = worldScale.x * 0.2f;
				Rect dropArea = new Rect(otherWorldPos.x - size, otherWorldPos.y - size, size*2, size*2);
				GUI.Box(Utilities.WorldToGUIRect(dropArea), string.Format("{0:x2}", id));
			}
		}
	}

	/// <summary>
	/// Draws only the thicker 4-pixel pretick border, over the same centred rect that DrawDebugInfo
	/// uses.
	/// </summary>
	public void DrawPretickInfo(Block block) {
		Vector2 worldPos = block.transform.position;
		Vector2 worldScale = block.transform.localScale;
		Rect worldRect = new Rect(worldPos.x - worldScale.x / 2, worldPos.y - worldScale.y / 2, worldScale.x, worldScale.y);
		Rect screenRect = Utilities.WorldToGUIRect(worldRect);
		
		// Border drawing
		GUI.DrawTexture(screenRect, pretickTex);
	}
	
	// Make a background box that you can place text over.
	private Texture2D MakeBorderTex(int width, int height, Color textureColor, RectOffset border, Color bordercolor)
	{
		// The pixel array is filled row by row from the bottom, as SetPixels expects. With a 128
		// interior and 2-pixel borders the texture is 132 by 132. Indices below 2*132 = 264 are
		// the bottom border rows, and indices from 264 + 128*132 onward are the top rows. Columns
		// below 2 or from 130 onward are the side borders, and only the interior gets
		// textureColor.
		int interiorWidth = width;
		width += border.left;
		width += border.right;
		Color[] pix = new Color[width * (height + border.top + border.bottom)];
		for (int i = 0; i < pix.Length; ++i)
		{
			if (i < border.bottom*width)
			{
				pix[i] = bordercolor;
			}
			else if (i >= border.bottom*width + (height*width))
			{
				pix[i] = bordercolor;
			}
			else if (i % width < border.left)
			{
				pix[i] = bordercolor;
			}
			else if (i % width >= (border.left + interiorWidth))
			{
				pix[i] = bordercolor;
			}
			else
			{
				pix[i] = textureColor;
			}
		}
		Texture2D result = new Texture2D(width, height + border.top + border.bottom);
		result.SetPixels(pix);
		result.Apply();
		return result;
	}

}
