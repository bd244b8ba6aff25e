/*
 * Dims the tutorial canvas around a rectangular viewport placed over one or more UI prefabs, and
 * draws a bouncing arrow and a text box beside that viewport. Show measures a prefab by
 * instantiating it under the tutorial canvas, copying its size and local position into ViewPort,
 * and destroying the copy. Each OnGUI pass does three things: it resizes the four panels around
 * ViewPort, moves and rotates the arrow, and positions the text, then toggles the next button from
 * the flags Show set. Taps arrive through DidTapOnNextButton and DidTapViewPort, which raise the
 * two events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIHighlighter : MonoBehaviour {

	public RectTransform TutorialCanvas;
	public RectTransform ViewPort;

	public RectTransform TopPanel;
	public RectTransform BottomPanel;
	public RectTransform LeftPanel;
	public RectTransform RightPanel;

	public RectTransform ArrowImage;

	public Image TutorialTextParent;
	public Text TutorialText;

	public Button NextButton;

	[SerializeField] private bool useIPhoneXOffset = true;

	/// <summary>
	/// Extra distance in canvas units between the arrow and the viewport; AnimateArrow moves it
	/// back and forth between about 0 and 100.
	/// </summary>
	float _arrowProgress = 100;
	bool _isIphoneX = false;
	bool _isIphonePlus = false;

	int _highlightOffset = 0;

	public enum ArrowDirection {
		LEFT,
		RIGHT,
		UP,
		DOWN
	}

	/// <summary>
	/// Direction the arrow was last rotated to; UpdateArrow compares against it so rotation is only
	/// redone when the direction changes.
	/// </summary>
	private ArrowDirection _arrowDirection;
	/// <summary>
	/// Only records whether _arrowProgress is currently shrinking or growing, reusing the
	/// ArrowDirection values as labels.
	/// </summary>
	private ArrowDirection _arrowAnimationDirection;

	public delegate void OnNextButtonTapped();
	public delegate void OnViewPortTapped();

	public event OnNextButtonTapped OnNextButtonTappedListeners;
	public event OnViewPortTapped OnViewPortTappedListeners;

	/// <summary>
	/// Set by Show and DidTapOnNextButton, read on every OnGUI pass.
	/// </summary>
	bool _showArrow;
	bool _showNextButton;

	/// <summary>
	/// Show only overwrites this with non-empty text, so earlier text stays when a later call
	/// passes null.
	/// </summary>
	public string TutorialTextString;

	void Start()
	{
		// RIGHT matches the zero rotation UpdateArrow uses for RIGHT, so the arrow is first
		// rotated only when another direction is chosen.
		_arrowDirection = ArrowDirection.RIGHT;
	}

	void OnDisable()
	{
		// Set the next button text back to next.
		SetNextButtonText(LocalizationUtil.GetString("Next", null));
	}

	/// <summary>
	/// OnGUI can run several times per frame; the activeSelf checks keep SetActive from being
	/// called when the state already matches.
	/// </summary>
	void OnGUI() {
		UpdateBackground();
		UpdateArrow();
		UpdateText();

		if (_showNextButton && !NextButton.gameObject.activeSelf)
		{
			NextButton.gameObject.SetActive(true);
		}
		else if (!_showNextButton && NextButton.gameObject.activeSelf)
		{
			NextButton.gameObject.SetActive(false);
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	public void Show(GameObject gameObjectToShow, 
		string tutorialText = null, 
		bool showNextButton = false,
		bool showArrow = true,
		bool viewPortBlocksRaycast = false)
	{ 
		// Delegates with a buffer of zero.
		Show(gameObjectToShow, 0, tutorialText, showNextButton, showArrow, viewPortBlocksRaycast);
	}
		
	////////////////////////////////////////////////////////////////////////////////////////////////////
	public void Show(GameObject gameObjectToShow, 
		int viewPortBuffer, 
		string tutorialText = null, 
		bool showNextButton = false,
		bool showArrow = true,
		bool viewPortBlocksRaycast = false)
	{
		if (!string.IsNullOrEmpty(tutorialText))
		{
			TutorialTextString = tutorialText;
		}

		_showNextButton = showNextButton;
		_showArrow = showArrow;
		// Whether the viewport's Image catches taps decides if taps on the highlighted area reach
		// DidTapViewPort.
		ViewPort.gameObject.GetComponent<Image>().raycastTarget = viewPortBlocksRaycast;

		// The copy is parented to TutorialCanvas keeping the original's world placement, so its
		// localPosition gives the highlight spot in canvas space.
		GameObject gameObjectInstance = Instantiate(gameObjectToShow, TutorialCanvas.transform, true);
		RectTransform gameObjectTransform = gameObjectInstance.GetComponent<RectTransform>();


		// A 100x40 prefab with a buffer of 20 gives a 120x60 viewport; with no buffer the height
		// also loses _highlightOffset.
		if (viewPortBuffer > 0)
		{
			Vector2 viewPortSize = gameObjectTransform.rect.size;
			viewPortSize.x += viewPortBuffer;
			viewPortSize.y += viewPortBuffer;
			ViewPort.sizeDelta = viewPortSize;
		}
		else
		{
			Vector2 viewPortSize = gameObjectTransform.rect.size;
			viewPortSize.x += viewPortBuffer;
			viewPortSize.y += viewPortBuffer - _highlightOffset;
			ViewPort.sizeDelta = viewPortSize;
		}

		ViewPort.gameObject.transform.localPosition = gameObjectInstance.transform.localPosition;
		
		// The copy only served for measuring and is removed in the same call.
		Destroy(gameObjectInstance);
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	public void Show(List<GameObject> gameObjectsToShow, 
		string tutorialText = null,
		bool showNextButton = false,
		bool showArrow = true,
		bool viewPortBlocksRaycast = false)
	{
		Debug.Log("Game objects to show count: " + gameObjectsToShow.Count);

		if (!string.IsNullOrEmpty(tutorialText))
		{
			TutorialTextString = tutorialText;
		}

		_showNextButton = showNextButton;
		_showArrow = showArrow;
		ViewPort.gameObject.GetComponent<Image>().raycastTarget = viewPortBlocksRaycast;

		// A default Bounds marks "nothing yet". The first object seeds it and later ones are
		// encapsulated. Two 100x50 items at x -100 and 100 give a box 300 wide centred at x 0.
		Bounds collectiveBounds = new Bounds();

		for (int i = 0; i < gameObjectsToShow.Count; i++)
		{
			GameObject gameObjectInstance = Instantiate(gameObjectsToShow[i], TutorialCanvas.transform, true);
			RectTransform gameObjectTransform = gameObjectInstance.GetComponent<RectTransform>();

			if (collectiveBounds == new Bounds())
			{
				collectiveBounds = new Bounds(gameObjectInstance.transform.localPosition, gameObjectTransform.rect.size);
			}
			else
			{
				collectiveBounds.Encapsulate(new Bounds(gameObjectInstance.transform.localPosition, gameObjectTransform.rect.size));
			}

			Destroy(gameObjectInstance);
		}

		// An empty list leaves a zero-size viewport, which UpdateArrow treats as hidden.
		ViewPort.sizeDelta = collectiveBounds.size;
		ViewPort.transform.localPosition = collectiveBounds.center;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	public void SetNextButtonText(string text)
	{
		// The label is the first Text found on the button or its children.
		var nextButtonText = NextButton.GetComponentInChildren<Text>();
		nextButtonText.text = text;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	public void DidTapOnNextButton()
	{
		// The button is hidden and viewport taps are turned off before listeners run, so a
		// listener that calls Show can enable them again.
		_showNextButton = false;
		ViewPort.gameObject.GetComponent<Image>().raycastTarget = false;

		if (OnNextButtonTappedListeners != null)
		{
			OnNextButtonTappedListeners.Invoke();
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	void UpdateBackground()
	{
		// Update Bottom Panel
		float bottomPanelHeight = (TutorialCanvas.rect.height / 2) - Mathf.Abs(ViewPort.rect.yMax) + ViewPort.localPosition.y;
		// For a viewport centred on its pivot, e.g. canvas height 1000, rect y from -50 to 50,
		// localPosition y 200: the bottom panel is 650 high at y -175, spanning -500 to 150, just
		// under the viewport.
		BottomPanel.sizeDelta = new Vector2(TutorialCanvas.rect.width, bottomPanelHeight);
		Vector3 newPosition = BottomPanel.localPosition;
		newPosition.y = (bottomPanelHeight / 2) * -1 - ViewPort.rect.yMax + ViewPort.localPosition.y;
		newPosition.x = 0;
		BottomPanel.localPosition = newPosition;

		// Update Top Panel
		float topPanelHeight = (TutorialCanvas.rect.height / 2) - Mathf.Abs(ViewPort.rect.yMin) - ViewPort.localPosition.y;
		// Same example: the top panel is 250 high at y 375, covering 250 to 500 above the
		// viewport.
		TopPanel.sizeDelta = new Vector2(TutorialCanvas.rect.width, topPanelHeight);
		newPosition = TopPanel.localPosition;
		newPosition.y = (topPanelHeight / 2) - ViewPort.rect.yMin + ViewPort.localPosition.y;
		newPosition.x = 0;
		TopPanel.localPosition = newPosition;

		// Update Left Panel
		float leftPanelWidth = (TutorialCanvas.rect.width / 2) - Mathf.Abs(ViewPort.rect.xMin) + ViewPort.localPosition.x;
		// Canvas width 800, rect x from -60 to 60, localPosition x 100: the left panel is 440 wide
		// at x -180, spanning -400 to 40.
		LeftPanel.sizeDelta = new Vector2(leftPanelWidth, ViewPort.rect.height);
		newPosition = LeftPanel.localPosition;
		newPosition.y = ViewPort.rect.y + ViewPort.localPosition.y;
		newPosition.x = (leftPanelWidth / 2) * -1 - Mathf.Abs(ViewPort.rect.xMin) + ViewPort.localPosition.x;
		LeftPanel.localPosition = newPosition;

		// Update Right Panel
		float rightPanelWidth = (TutorialCanvas.rect.width - leftPanelWidth) - ViewPort.rect.width;
		RightPanel.sizeDelta = new Vector2(rightPanelWidth, ViewPort.rect.height);
		newPosition = RightPanel.localPosition;
		newPosition.y = ViewPort.rect.y + ViewPort.localPosition.y;
		newPosition.x = (rightPanelWidth / 2) + Mathf.Abs(ViewPort.rect.xMax) + ViewPort.localPosition.x;
		RightPanel.localPosition = newPosition;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	void UpdateArrow() {
		// If DOM Highlight is Hidden (might be off screen)
		// Hide Arrow
		if ((ViewPort.rect.height <= 0 && ViewPort.rect.width <= 0) || !_showArrow)
		{
			if (ArrowImage.gameObject.activeSelf)
			{
				ArrowImage.gameObject.SetActive(false);
			}
			return;
		}

		if (!ArrowImage.gameObject.activeSelf)
		{
			ArrowImage.gameObject.SetActive(true);
		}
			
		ArrowDirection arrowDirection;
		// The arrow sits left of the viewport pointing RIGHT, unless the viewport lies within its
		// own width of the left canvas edge. Then it goes to the right pointing LEFT. Canvas 800,
		// viewport x -350, width 100: -450 < -400, so LEFT at x -150.
		Vector3 newPosition = ViewPort.localPosition;

		if ((newPosition.x - ViewPort.rect.width) < ((TutorialCanvas.rect.width / 2) * -1))
		{
			newPosition.x += _arrowProgress + ViewPort.rect.width;
			arrowDirection = ArrowDirection.LEFT;
		}
		else
		{
			newPosition.x -= _arrowProgress + ViewPort.rect.width;
			arrowDirection = ArrowDirection.RIGHT;
		}
		// If that spot falls outside the band limited by the arrow width, the arrow is centred on
		// the viewport horizontally. Near the canvas bottom it moves above with UP, otherwise
		// below with DOWN, with a 40 unit gap.
		if (newPosition.x > TutorialCanvas.rect.width - ArrowImage.rect.width || newPosition.x < TutorialCanvas.rect.xMin + ArrowImage.rect.width)
		{
			newPosition.x = ViewPort.localPosition.x + ViewPort.rect.center.x;
			if ((newPosition.y - ViewPort.rect.height) < (((TutorialCanvas.rect.height / 2) - 100) * -1))
			{
				arrowDirection = ArrowDirection.UP;
				newPosition.y += (_arrowProgress + (ViewPort.rect.height / 2) + (ArrowImage.rect.height / 2) + 40);
			}
			else
			{
				arrowDirection = ArrowDirection.DOWN;
				newPosition.y -= (_arrowProgress + (ViewPort.rect.height / 2) + (ArrowImage.rect.height / 2) + 40);
			}
		}

		// Animate Arrow
		AnimateArrow();

		// Update Arrow Position
		ArrowImage.localPosition = newPosition;

		// Rotate Arrow if the direction has changed
		if (arrowDirection != _arrowDirection)
		{
			float desiredAngle = 0;
			switch (arrowDirection)
			{
			case ArrowDirection.RIGHT:
				desiredAngle = 0;
				break;
			case ArrowDirection.LEFT:
				desiredAngle = 180;
				break;
			case ArrowDirection.UP:
				desiredAngle = 270;
				break;
			case ArrowDirection.DOWN:
				desiredAngle = 90;
				break;
			}

			// The z part of the current rotation is cleared before rotating by the angle for the
			// new direction about z.
			Quaternion quaternion = ArrowImage.gameObject.transform.rotation;
			quaternion.z = 0;
			ArrowImage.gameObject.transform.rotation = quaternion;
			ArrowImage.gameObject.transform.Rotate(new Vector3(0, 0, desiredAngle));

			_arrowDirection = arrowDirection;
			// Each new direction restarts at the farthest offset.
			_arrowProgress = 100;
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	void AnimateArrow()
	{
		// Bounce the arrow out and back in.
		if (_arrowDirection == ArrowDirection.LEFT || 
			_arrowDirection == ArrowDirection.RIGHT) 
		{
			// Progress falls by 50 units per second until it reaches 0, then rises until 100. A
			// full sweep from 100 to 0 takes about two seconds.
			if (_arrowProgress >= 100)
			{
				_arrowAnimationDirection = ArrowDirection.RIGHT;
			}
			else if (_arrowProgress <= 0)
			{
				_arrowAnimationDirection = ArrowDirection.LEFT;
			}

			if (_arrowAnimationDirection == ArrowDirection.RIGHT)
			{
				_arrowProgress -= Time.deltaTime * 50f;
			}
			else
			{
				_arrowProgress += Time.deltaTime * 50f;
			}
		} 
		else if (_arrowDirection == ArrowDirection.DOWN ||
				 _arrowDirection == ArrowDirection.UP)
		{
			// Same bounce as the horizontal case, with DOWN marking the shrinking half.
			if (_arrowProgress >= 100)
			{
				_arrowAnimationDirection = ArrowDirection.DOWN;
			}
			else if (_arrowProgress <= 0)
			{
				_arrowAnimationDirection = ArrowDirection.UP;
			}

			if (_arrowAnimationDirection == ArrowDirection.DOWN)
			{
				_arrowProgress -= Time.deltaTime * 50f;
			}
			else
			{
				_arrowProgress += Time.deltaTime * 50f;
			}
		}        
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	void UpdateText()
	{
		// Update text
		if (!string.IsNullOrEmpty(TutorialTextString) && !TutorialTextParent.gameObject.activeSelf)
		{
			TutorialTextParent.gameObject.SetActive(true);
		}

		// The label is only written when the text differs; empty text blanks and hides the box and
		// skips positioning.
		if (!string.IsNullOrEmpty(TutorialTextString) && !TutorialTextString.Equals(TutorialText.text))
		{
			TutorialText.text = TutorialTextString;
		}
		else if (string.IsNullOrEmpty(TutorialTextString))
		{
			TutorialText.text = string.Empty;
			TutorialTextParent.gameObject.SetActive(false);
			return;
		}

		Vector3 newPosition = TutorialTextParent.transform.localPosition;

		// Check for overflow (bottom overflow), if none, text is below highlight, otherwise text is above highlight
		RectTransform transform = TutorialTextParent.GetComponent<RectTransform>();

		// The box goes 50 units below the viewport if its height still clears the canvas bottom,
		// otherwise above. Viewport y -300, height 100, box height 150, yMin -500: -500 is not
		// above -500, so the box goes to y -125.
		if ((ViewPort.localPosition.y - (transform.rect.height + (ViewPort.rect.height / 2))) > TutorialCanvas.rect.yMin)
		{
			newPosition.y = ViewPort.localPosition.y - ((transform.rect.height / 2) + (ViewPort.rect.height / 2) + 50);
		}
		else
		{
			newPosition.y = ViewPort.localPosition.y + ((transform.rect.height / 2) + (ViewPort.rect.height / 2)) + 50;
		}

		TutorialTextParent.transform.localPosition = newPosition;
	}

	////////////////////////////////////////////////////////////////////////////////////////////////////
	public void DidTapViewPort()
	{
		// Events with no subscribers are null, hence the check.
		if (OnViewPortTappedListeners != null)
		{
			OnViewPortTappedListeners.Invoke();
		}
	}
}
