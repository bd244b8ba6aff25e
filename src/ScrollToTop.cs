/*
 * While the swap card panel is shown, moves the scroll content by scrollSpeed each frame until its
 * y is no longer positive. For example, 600 becomes 350, then 100, then -150, and it stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollToTop : MonoBehaviour {

  public RectTransform  scrollContent;
  public GameObject     swapCardPanel;
  public GameObject     lineupGrid;

  public int            scrollSpeed = 250;
 
  private int           _lineupLen;
  private Transform     _lastCard;
  private float         _scrollOffset;
  public int            cardHeight = 450;

  void Update()
  {  
    if (swapCardPanel.activeSelf)
    {
      if (scrollContent.anchoredPosition.y > 0)
      {
        scrollContent.anchoredPosition = new Vector2(0, scrollContent.anchoredPosition.y - scrollSpeed);
      }
    }
  }

  /// <summary>
  /// Needs at least one lineup child. The offset is the last card's local y minus cardHeight.
  /// </summary>
  void SetCardOffset()
  {
    _lineupLen = lineupGrid.transform.childCount;
    _lastCard = lineupGrid.transform.GetChild(_lineupLen - 1);

    _scrollOffset = _lastCard.transform.localPosition.y - cardHeight;
  }
}
