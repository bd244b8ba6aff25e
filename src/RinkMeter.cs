/*
 * Moves a UI puck marker to the x coordinate that matches a signed rink distance, using three
 * linear segments: center to blue line, blue line to hash marks, and hash marks to goal line. The
 * sign is kept, so negative distances mirror to the other side.
 */
using UnityEngine;
using UnityEngine.UI;

public class RinkMeter : MonoBehaviour
{
    public const float CENTER = 0f;
	public const float BLUE_LINE = 223f;
	public const float GOAL_LINE = 653.1f;
	public const float HASH_MARKS = 507f;
	
	public RectTransform _puck;
	
	public void MovePuckToRinkPos(float pos)
	{
		Vector2 anchoredPosition = _puck.anchoredPosition;
		anchoredPosition.x = GetLocalPuckPos(pos);
		_puck.anchoredPosition = anchoredPosition;
	}
	
	public float GetLocalPuckPos(float pos)
	{
		float sign = Mathf.Sign(pos);
		pos = Mathf.Abs(pos);
		
		// For example, 3.9 falls in the first segment and maps to 111.5.
		if (pos <= 7.8f)
		{
			pos = MathUtil.LerpBetween(0, BLUE_LINE, 0, 7.8f, pos);
		}
		else if (pos <= 21)
		{
			pos = MathUtil.LerpBetween(BLUE_LINE, HASH_MARKS, 7.8f, 21, pos);
		}
		else
		{
			pos = MathUtil.LerpBetween(HASH_MARKS, GOAL_LINE, 21, 27.1f, pos);
		}
		
		pos *= sign;
		return pos;
	}
}
