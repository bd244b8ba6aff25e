using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Preloader : MonoBehaviour 
{
	public Slider _loadBar;
    public string _mainSceneName = "Main";

    [Serializable]
    public class SplashScreen
    {
        public GameObject Screen;
        public float WaitTimeSeconds;
    }
    public SplashScreen[] SplashScreenBackgrounds;
    bool _isInitialLoadDone;
    private Sprite _initialSplashScreen;
    private Color _initialSplashScreenColor;

    protected void Start()
    {
        _loadBar.gameObject.SetActive(false);
        StartCoroutine(LoadWhenReady());
        StartCoroutine(LoadSplashScreens());
    }

    protected IEnumerator LoadWhenReady()
    {
        Debug.Log("Loading Cfg Version: " + Game.configController.CurrentVersion + " from " + Game.configController.GetConfigFolderPath());

        // This loop exits only when both the player database and localization are ready.
        while (!Game.playerDB.isLoaded || !LocalizationUtil.isReady)
        {
            yield return null;
        }
        // Player data is read only after the initial sync has restored any server copy, so loads below see
        // synced values (a backup made during the sync has read it already, and it is read once).
        yield return new WaitUntil(() => Game.syncManager.isInitialSyncFinished);

        Game.instance.LoadSavedData();

        _isInitialLoadDone = true;
    }

	protected IEnumerator LoadSplashScreens()
	{
        foreach(var splashScreen in SplashScreenBackgrounds)
        {
            // Earlier splash screens are not deactivated; later ones are expected to cover them.
            splashScreen.Screen.SetActive(true);

            // No wait after the last screen; it stays up until loading finishes. Comparing by
            // reference means a duplicate of the last entry earlier in the array also skips its
            // wait.
            if(splashScreen != SplashScreenBackgrounds.Last())
            {
                yield return new WaitForSecondsRealtime(splashScreen.WaitTimeSeconds);
            }
        }

        if (!_isInitialLoadDone)
        {
            yield return new WaitUntil(() => _isInitialLoadDone);
        }

        // The bar is shown only once the splashes and the data load are both done.
        _loadBar.gameObject.SetActive(true);
        Game.LoadScene(_mainSceneName);
	}
}
