/*
 * Snaps a horizontally scrolled container to fixed page positions. Start builds the list of x
 * targets, either from ManualSnapPositions or by splitting the container width into Screens equal
 * steps, and then jumps to StartingScreen. Each frame, Update tracks the container's speed and
 * direction and, while a snap is pending, eases the container toward the chosen target. DragEnd
 * picks the next page after a fast flick or the nearest page otherwise, and OnDrag cancels the
 * easing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Add this script onto the content object inside a Scrollrect to enable page snapping/paging.
/// 
/// The content's immediate children which are to serve as the pages should have a LayoutElement component with a minimum height and width set as the size for the scrollrect viewport.
/// All pages should ideally be of the same size.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class HorizontalScrollSnap : MonoBehaviour
{
	/// <summary>
	/// When non-empty, these x values replace the computed positions, and y and z are taken from
	/// this object's localPosition.
	/// </summary>
	public int[] ManualSnapPositions;

	[Tooltip("the container the screens or pages belong to")]
	public Transform ScreensContainer;
	[Tooltip("how many screens or pages are there within the content")]
	public int Screens = 1;
	[Tooltip("which screen or page to start on (starting at 1 for you designers)")]
	public int StartingScreen = 1;

	/// <summary>
	/// One-based page number; snapIndex holds the zero-based index.
	/// </summary>
	public int CurrentPage
	{
		get { return (snapIndex + 1); }
	}

	private List<Vector3> _positions;
	private ScrollRect _scroll_rect;
	private bool _lerp;
	private int snapIndex;
	private MovingAverage latestSpeeds;
	private Vector3 posLastFrame;
	private bool movingRight;
	
	private void Start()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		_scroll_rect = gameObject.GetComponent<ScrollRect>();
		// With inertia off, the snap easing in Update is the only motion after release.
		_scroll_rect.inertia = false;
		_lerp = false;

		if (ManualSnapPositions != null
			&& ManualSnapPositions.Length > 0)
		{
			_positions = new List<Vector3>();
			Vector3 oldPosition = rectTransform.localPosition;
			foreach (int manualPosition in ManualSnapPositions)
			{
				oldPosition.x = manualPosition;
				_positions.Add(oldPosition);
			}
		}
		else
		{
			_positions = new List<Vector3>();
			// Uses integer maths, and page 0 sits at the right-most position. Example: width 900
			// with 3 screens gives a step of 300 and a right-most position of 450 - 150 = 300, so
			// the targets are 300, 0 and -300.
			int screenWidth = (int)ScreensContainer.GetComponent<RectTransform>().rect.width;
			int pageStepSize = screenWidth / Screens;
			int rightMostPosition = screenWidth / 2 - pageStepSize / 2;
			for (int i = 0; i < Screens; i++)
			{
				_positions.Add(new Vector3(rightMostPosition - (pageStepSize * i), 0f));
			}
		}
		
		SetScreenImmediate(StartingScreen);
	}

	private void Update()
	{
		// Speed is measured in units per second. Direction changes only while the container moves,
		// so a still frame keeps the last direction.
		float speed = Mathf.Abs((ScreensContainer.localPosition.x - posLastFrame.x) / Time.deltaTime);
		
		if (speed > 0) {
			movingRight = ScreensContainer.localPosition.x < posLastFrame.x;
		}

		// latestSpeeds averages the last two frames and is read by DragEnd.
		latestSpeeds.AddValue(speed);

		posLastFrame = ScreensContainer.localPosition;

		if (_lerp) {
			Vector3 newPosition = _positions[snapIndex];
			// Each frame covers 10 * deltaTime of the remaining gap, and easing stops once the
			// container is within 0.001 units of the target.
			ScreensContainer.localPosition = Vector3.Lerp(ScreensContainer.localPosition, newPosition, 10f * Time.deltaTime);
			
			if (Vector3.Distance(ScreensContainer.localPosition, newPosition) < 0.001f) {
				_lerp = false;
			}
		}
	}

	public void GoToPage(int page)
	{
		GoToPageIndex(page - 1);
	}

	/// <summary>
	/// Clamping keeps a flick past the first or last page on that page.
	/// </summary>
	private void GoToPageIndex(int pageIndex)
	{
		_lerp = true;
		snapIndex = pageIndex;
		snapIndex = Mathf.Clamp(snapIndex, 0, _positions.Count - 1);
	}

	public void DragEnd() 
	{
		// An average above 200 counts as a flick and moves one page. Moving right lowers x, which
		// selects the next higher index. Otherwise the nearest page is chosen, but only when
		// horizontal scrolling is enabled.
		if (latestSpeeds.GetAverage() > 200) {
			int newIndex = snapIndex + (movingRight ? 1 : -1);
			GoToPageIndex(newIndex);
		}
		else {
			if (_scroll_rect.horizontal) {
				GoToPageIndex(FindClosestPageIndex(ScreensContainer.localPosition.x));
			}
		}
	}

	public void OnDrag() 
	{
		_lerp = false;
	}

	/// <summary>
	/// Before Start, this only records the screen for Start to apply. After Start it jumps without
	/// easing and resets posLastFrame, so the jump does not register as speed, and it starts a
	/// fresh two-sample average.
	/// </summary>
	public void SetScreenImmediate(int screen)
	{
		if (_positions == null) {
			StartingScreen = screen;
			return;
		}
		snapIndex = screen - 1;
		ScreensContainer.localPosition = _positions[snapIndex];
		posLastFrame = ScreensContainer.localPosition;
		latestSpeeds = new MovingAverage(2);
	}

	/// <summary>
	/// A linear search. The strict comparison keeps the lower index when two pages are equally
	/// close.
	/// </summary>
	private int FindClosestPageIndex(float xPosition)
	{
		int closestIndex = 0;
		float closestDistance = Mathf.Infinity;
		for (int i = 0; i < _positions.Count; i++)
		{
			Vector3 position = _positions[i];
			if (Mathf.Abs(xPosition - position.x) < closestDistance) {
				closestDistance = Mathf.Abs(xPosition - position.x);
				closestIndex = i;
			}
		}
		return closestIndex;
	}
}
