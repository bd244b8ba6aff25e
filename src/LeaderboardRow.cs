/*
 * One row of a leaderboard list: Init fills in the name, rank, trophy value and a tinted team logo
 * from an entry and remembers a viewer, and onPress hands the entry to that viewer.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardRow : MonoBehaviour {
    private Text _name;
    private Text _rank;
    private Image _logo;

    private Text _trophyCount;

    private LeaderboardEntry _entry;
    private LeaderboardEntryViewer _viewer;

    public void Init(LeaderboardEntry entry, LeaderboardEntryViewer viewer)
    {
        _entry = entry;
        _viewer = viewer;

        // Children are found by name; if one is missing, Find returns null and the GetComponent
        // call throws.
        _name = transform.Find("PlayerName").GetComponent<Text>();
        _rank = transform.Find("Rank").GetComponent<Text>();
        _trophyCount = transform.Find("TrophyCount").GetComponent<Text>();
        _logo = transform.Find ("Logo").GetComponent<Image>();
     
        _name.text = entry.UserName;
        _rank.text = entry.Rank.ToString();
        _trophyCount.text = entry.Value.ToString();

        // logo
        int logoId = 0;
        int colorId = 0;
        // A missing or non-numeric logo or color string leaves 0, so "abc" falls back to logo 0.
        int.TryParse(entry.Logo, out logoId);
        int.TryParse(entry.Color, out colorId);

        TeamColorInfo info = Game.colorSettings.GetColorsForUserTeam(colorId);
		// The material is copied first so the tints set below affect only this row and not other
		// images using the same material.
		_logo.material = new Material(_logo.material);
		_logo.material.SetTexture ("_MaskTex", Game.colorSettings.GetLogoForUserTeam(logoId));
		_logo.material.SetColor ("_MainColor", Game.colorSettings.GetJerseyColor(info._logoPrimary));
		_logo.material.SetColor ("_ColorR", Game.colorSettings.GetJerseyColor(info._logoSecondary));
		_logo.material.SetColor ("_ColorG", Game.colorSettings.GetJerseyColor(info._logo4));
		_logo.material.SetColor ("_ColorB", Game.colorSettings.GetJerseyColor(info._logo3));

		Image trophyIcon = transform.Find ("TrophyIcon").GetComponent<Image>();
		trophyIcon.gameObject.SetActive (false);
      }

    public void onPress()
    {
        if (_entry != null && _viewer != null)
        {
            Debug.Log("LeaderboardRow - Pressed on entry: " + _entry.UserName);

            _viewer.Show(_entry);
        }
    }
}
