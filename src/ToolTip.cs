/*
 * Shows a text tooltip by playing OpenCommonToolTip and hides it with CloseCommonToolTip, while
 * IsOpened turns repeated Open or Close calls into no-ops. With AutoClose set, Open starts a
 * coroutine that calls Close after CloseDelayTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToolTip : MonoBehaviour
{
    public Text TextObject;
    public bool AutoClose;
    public float CloseDelayTime = 5;
    protected bool IsOpened;
    public void Open(string text = "")
    {
        if (IsOpened)
        {
            return;
        }
        Animation anim = gameObject.GetComponent<Animation>();
        // An empty string keeps the label's current text.
        if (text != string.Empty)
        {
            TextObject.text = text;
        }
        gameObject.SetActive(true);
        anim.Play("OpenCommonToolTip");

        IsOpened = true;
        if (AutoClose)
        {
            StartCoroutine(CloseDelay());
        }
    }
    IEnumerator CloseDelay()
    {
        yield return new WaitForSeconds(CloseDelayTime);
        Close();
    }

    public void Close()
    {
        if (!IsOpened)
        {
            return;
        }
        Animation anim = gameObject.GetComponent<Animation>();
        gameObject.SetActive(true);
        anim.Play("CloseCommonToolTip");
        IsOpened = false;
    }
}
