/*
 * Sizes this RectTransform to the canvas rect, using the MainScreen object's RectTransform when
 * none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISetCanvasSize : MonoBehaviour
{
    public RectTransform _canvas;

    RectTransform rectTransform;
	// Use this for initialization
	public void Start()
	{
		rectTransform = GetComponent<RectTransform>();
		
		if(_canvas == null)
			_canvas = FindObjectOfType<MainScreen>().GetComponent<RectTransform>();
		
		if(_canvas != null)
			rectTransform.sizeDelta = new Vector2(_canvas.rect.width, _canvas.rect.height);
	}
}
