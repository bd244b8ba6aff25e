/*
 * Loads a scene in two steps: first it moves to "EmptyScene" so the old scene's assets can be
 * unloaded and garbage collected, then it loads the target scene while showing its progress on an
 * optional slider. Only one load runs at a time. The object shows itself for the duration and
 * hides again once loading ends.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneLoader : MonoBehaviour
{
    public Slider _loadBar;

    protected Coroutine _loadCoroutine;

    public void LoadScene(string sceneName)
    {
        // While a load is running, further requests are ignored until DoLoading clears the handle.
        if (_loadCoroutine == null)
        {
            // The object is activated first because a coroutine cannot be started on an inactive
            // GameObject.
            gameObject.SetActive(true);
            _loadCoroutine = StartCoroutine(DoLoading(sceneName));
        }
    }

    protected IEnumerator DoLoading(string sceneName)
    {
        // set load bar to 0
        if (_loadBar != null)
        {
            _loadBar.value = 0f;
        }

        // load empty scene
        AsyncOperation load = SceneManager.LoadSceneAsync("EmptyScene");
        while (load != null && !load.isDone)
        {
            yield return null;
        }

        // The two spare frames let the old scene's objects finish being destroyed, so
        // UnloadUnusedAssets can actually free their assets.
        yield return null;
        yield return null;

        // cleanup memory
        Resources.UnloadUnusedAssets();
        GC.Collect();

        yield return null;
        yield return null;

        // load main scene
        load = SceneManager.LoadSceneAsync(sceneName);

        while (load != null && !load.isDone)
        {
            if (_loadBar != null)
            {
                _loadBar.value = load.progress;
            }
            yield return null;
        }

        // Progress stops short of 1 before isDone, so the bar is filled explicitly and shown for
        // one frame before the loader hides.
        if (_loadBar != null)
        {
            _loadBar.value = 1f;
            yield return null;
        }
        _loadCoroutine = null;
        gameObject.SetActive(false);
    }
}
