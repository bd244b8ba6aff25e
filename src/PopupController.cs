/*
 * Spawns a popup from the prefab under _parent. When text is given, it puts that text into the
 * Text component on the popup's ContentWrapper child. The button children are looked up only when
 * their flags are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupController : MonoBehaviour {

  public Transform  _popupPrefab;
  public Transform  _parent;

  public bool       _canDismiss = true;
  public bool       _canAccept  = true;

  public void Init (string Content)
  {
    Transform popup = Instantiate (_popupPrefab, _parent);

    Transform content = popup.Find ("ContentWrapper");
    if (_canDismiss) {
      Transform dismiss = popup.Find ("DismissButton");
    }
    if (_canAccept) {
      Transform accept = popup.Find ("AcceptButton");
    }

    if (Content != null)
    {
      content.GetComponent<Text>().text = Content;
    } 
  }

  public void Dismiss()
  {
  }

}
