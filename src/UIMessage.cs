/*
 * Shows a message panel that fades in and out through a CanvasGroup found among its children. Show
 * activates the panel, sets the text and background and fades to full alpha; Hide fades to zero,
 * and the panel deactivates only when that fade finishes. FadeTo stops any running fade first, so
 * the latest call wins, and ShowThenHide likewise replaces an earlier timed message. HandlePress
 * calls OnPressed and then hides only when the last Show allowed it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIMessage : MonoBehaviour
{

    public Text _text;
    public GameObject _bgObj;

    public delegate void VoidDelegate();
    public VoidDelegate OnPressed;

    protected CanvasGroup _canvasGroup;
    protected Coroutine _doFadeTo;
    protected Coroutine _doShowThenHide;
    protected bool _canHide;

    public float _fadeTime = 0.5f;

    public void Show(string msg, bool canHide = false, bool showBg = true)
    {
        gameObject.SetActive(true);
        _canHide = canHide;
        _text.text = msg;
        _bgObj.SetActive(showBg);
        FadeTo(1, _fadeTime);
    }

    public void TryToHide()
    {
        if (_canHide)
        {
            Hide();
        }
    }

    public void Hide()
    {
        FadeTo(0, _fadeTime);
    }

    protected void FadeTo(float alpha, float time)
    {
        if (_doFadeTo != null)
        {
            StopCoroutine(_doFadeTo);
        }
        // No fade starts while the object is inactive in the hierarchy, so a Hide at that point
        // leaves the panel as it is.
        if (gameObject.activeInHierarchy)
        {
            _doFadeTo = StartCoroutine(DoFadeTo(alpha, time));
        }
    }

    public void ShowThenHide(string msg, float time, bool showBg)
    {
        gameObject.SetActive(true);
        if (_doShowThenHide != null)
        {
            StopCoroutine(_doShowThenHide);
        }
        _doShowThenHide = StartCoroutine(DoShowThenHide(msg, time, showBg));
    }

    protected IEnumerator DoShowThenHide(string msg, float time, bool showBg)
    {
        Show(msg, false, showBg);
        // Real-time wait, so the message stays up for the same time even when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(time);
        Hide();
    }

    protected IEnumerator DoFadeTo(float alpha, float time)
    {
        float t = 0;
        float startAlpha = canvasGroup.alpha;
        while (t <= time)
        {
            canvasGroup.alpha = MathUtil.LerpBetween(startAlpha, alpha, 0, time, t);
            t += Time.unscaledDeltaTime; //音声呼んだりしても動くように
            yield return null;
        }
        _doFadeTo = null;
        if (alpha == 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void HandlePress()
    {
        if (OnPressed != null)
        {
            OnPressed();
        }
        TryToHide();
    }

    protected CanvasGroup canvasGroup
    {
        get
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponentInChildren<CanvasGroup>();
            }
            return _canvasGroup;
        }
    }
}
