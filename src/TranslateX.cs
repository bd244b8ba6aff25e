/*
 * Once Init is called, slides this UI element toward EndPoint by up to 50 units per frame,
 * regardless of frame time; after it stops, a lost game waits half a second and then shows
 * GameLostOverlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TranslateX : MonoBehaviour {

    public float EndPointOffset = 10.0f;
    public Directions Direction = Directions.Right;
    public RectTransform EndPoint;
    public GameObject GameLostOverlay;

    private int Count = 0;
    private RectTransform Target;
    private bool IsWin;

	public void Init(bool gameWon)
    {
        IsWin = gameWon;
        Target = gameObject.GetComponent<RectTransform>();
        StartCoroutine("TranslateObject");
    }

    IEnumerator TranslateObject()
    {
        while (CompareBasedOnDirection())
        {
            Target.anchoredPosition = Vector2.MoveTowards(Target.anchoredPosition, EndPoint.anchoredPosition, 50.0f);
            Count = Count + 1;
            yield return null;
        }

        //show game lost/game won after time ; if its lost
        if(!IsWin)
        {
            yield return new WaitForSeconds(0.5f);
            GameLostOverlay.SetActive(true);
        }
    }

    bool CompareBasedOnDirection()
    {
        if (Direction == Directions.Right)
        {
            // Right keeps moving while at or right of EndPoint.x plus the offset: start 300, end
            // 0, offset 10 steps 250, 200 … 50, 0, then stops.
            return Target.anchoredPosition.x >= (EndPoint.anchoredPosition.x + EndPointOffset);
        }
        else
        {
            return Target.anchoredPosition.x <= (EndPoint.anchoredPosition.x - EndPointOffset);
        }
    }

}
