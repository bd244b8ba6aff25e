/*
 * Fills the pre-game panels with the player's name, city, record, logo and team colours, and the
 * opponent's name, ratings, colours and logo. UpdateDisplay reads the player side from
 * Game.userInfo and the opponent name and ratings from the GameInfo passed in, but the opponent
 * panel colours from Game.currentGameInfo. Each UI reference is checked for null before use, so
 * any subset can be wired. Logos are tinted through their own material copies, made on first use
 * and destroyed with the component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIGameInfo : MonoBehaviour
{
    public GameObject _userInfo;
    public Text _userName;
    public Text _userCityName;
    public Image _logo;
    public Text _userWins;
    public Text _userLosses;
    public Text _userPts;

    public GameObject _opponentInfo;
    public Text _oppTeamName;
    public Image _oppLogo;
    public Slider _oppOffRating;
    public Slider _oppDefRating;
    public Slider _oppGoalRating;

    // Colored Background Images
    public Image _userPanel;
    public Image _oppPanel;
    public Image _userLine;
    public Image _oppLine;

    public List<GameObject> _logoPrefabs;

    private Material _logoMaterial;
    private Material _oppLogoMaterial;

    /// <summary>
    /// Materials made with new Material are not freed with the GameObject, so they are destroyed
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        if (_logoMaterial != null) Destroy(_logoMaterial);
        if (_oppLogoMaterial != null) Destroy(_oppLogoMaterial);
    }

    public void HideUI()
    {
        if (_userInfo == null)
        {
            return;
        }
        _userInfo.SetActive(false);
    }

    /// <summary>
    /// Refreshes the logo and name before the panel becomes visible.
    /// </summary>
    public void ShowUI()
    {
        if (_userInfo == null)
        {
            return;
        }
        UpdateUserInfo();
        _userInfo.SetActive(true);
    }

    public void UpdateDisplay(GameInfo gameInfo)
    {
        if (_userName != null) _userName.text = Game.userInfo.userName;
        if (_userCityName != null) _userCityName.text = Game.userInfo.userCityName;

        if (_userWins != null) _userWins.text = Game.userInfo.wins.ToString();
        if (_userLosses != null) _userLosses.text = Game.userInfo.losses.ToString();
        if (_userPts != null) _userPts.text = Game.userInfo.points.ToString();

        if (_userPanel != null)
        {
            // Panel and line both take the user team's _logo3 colour.
            _userPanel.color = Game.colorSettings.GetJerseyColor(
                Game.colorSettings.GetColorsForUserTeam(Game.userInfo.userColorName)._logo3);
        }

        if (_userLine != null)
        {
            _userLine.color = Game.colorSettings.GetJerseyColor(
                Game.colorSettings.GetColorsForUserTeam(Game.userInfo.userColorName)._logo3);
        }

        // update the news too
        var viewer = FindObjectOfType<UINewsViewer>();
        if (viewer != null)
        {
            viewer.UpdateUserInfo();
        }

        // CPU
        if (_oppTeamName != null)
        {
            // The opponent city is looked up by its uppercased key, split on whitespace, and each
            // word is rewritten with a capital first letter and lowercase rest. If the localized
            // text is "NEW YORK", the name becomes "New York" followed by the team name.
            string[] splits = LocalizationUtil.GetString(gameInfo._oppCity.ToUpper()).Split();
            string newName = string.Empty;
            foreach (var str in splits)
            {
                string lowerCaseString = str.ToLower().Substring(1, str.Length - 1);
                if (newName.Length > 0)
                {
                    newName += " ";
                }
                newName += str.Substring(0, 1).ToUpper() + lowerCaseString;
            }

            _oppTeamName.text = newName + " " + gameInfo._oppName;
        }

        if (_oppOffRating != null) _oppOffRating.value = gameInfo.offRating;
        if (_oppDefRating != null) _oppDefRating.value = gameInfo.defRating;
        if (_oppGoalRating != null) _oppGoalRating.value = gameInfo.goalRating;

        if (_oppPanel != null)
        {
            _oppPanel.color = Game.colorSettings.GetJerseyColor(
                Game.colorSettings.GetColorsFromTeamIdx(Game.currentGameInfo._teamJerseyIdx)._jerseyPrimary);
        }

        if (_oppLine != null)
        {
            _oppLine.color = Game.colorSettings.GetJerseyColor(
                Game.colorSettings.GetColorsFromTeamIdx(Game.currentGameInfo._teamJerseyIdx)._jerseyPrimary);
        }

    }

    /// <summary>
    /// Tints the user logo: _MaskTex gets the team logo texture, and _MainColor, _ColorR, _ColorG
    /// and _ColorB get the team's logo primary, secondary, fourth and third colours.
    /// </summary>
    public void UpdateUserInfo()
    {
        if (_logo != null)
        {
            TeamColorInfo colorInfo = Game.colorSettings.GetColorsForUserTeam(Game.userInfo.userColorName);
            // The logo gets its own copy of the material, so the tint does not leak to other
            // images that share the material.
            if (_logoMaterial == null)
            {
                _logoMaterial = new Material(_logo.material);
                _logo.material = _logoMaterial;
            }
            _logo.material.SetTexture("_MaskTex", Game.colorSettings.GetLogoForUserTeam(Game.userInfo.userLogoName));
            _logo.material.SetColor("_MainColor", Game.colorSettings.GetJerseyColor(colorInfo._logoPrimary));
            _logo.material.SetColor("_ColorR", Game.colorSettings.GetJerseyColor(colorInfo._logoSecondary));
            _logo.material.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(colorInfo._logo4));
            _logo.material.SetColor("_ColorB", Game.colorSettings.GetJerseyColor(colorInfo._logo3));
        }

        if (_userName != null)
        {
            _userName.text = Game.userInfo.userName;
        }
    }


    /// <summary>
    /// Same tinting as UpdateUserInfo, for the opponent logo, taken from an explicit logo index and
    /// colour index.
    /// </summary>
    public void SetNextCpuTeamLogo(int logoIndex, int colorIndex)
    {
        if (_oppLogo != null)
        {
            TeamColorInfo colorInfo = Game.colorSettings.GetColorsFromTeamIdx(colorIndex);
            if (_oppLogoMaterial == null)
            {
                _oppLogoMaterial = new Material(_oppLogo.material);
                _oppLogo.material = _oppLogoMaterial;
            }
            _oppLogo.material.SetTexture("_MaskTex", Game.colorSettings.GetLogoTexture(logoIndex));
            _oppLogo.material.SetColor("_MainColor", Game.colorSettings.GetJerseyColor(colorInfo._logoPrimary));
            _oppLogo.material.SetColor("_ColorR", Game.colorSettings.GetJerseyColor(colorInfo._logoSecondary));
            _oppLogo.material.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(colorInfo._logo4));
            _oppLogo.material.SetColor("_ColorB", Game.colorSettings.GetJerseyColor(colorInfo._logo3));
        }
    }

    public void DidClickSettingsButton()
    {
        if (Game.mainScreen.inputEvents != null)
        {
            Game.mainScreen.inputEvents.HandleCallSettingsMenu();
        }
    }
}
