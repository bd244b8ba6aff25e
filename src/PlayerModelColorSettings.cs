/*
 * Loads team colour data from a JSON file in the config folder and serves colours, textures and
 * team entries by index or name. Start launches the LoadDB coroutine, which reads the file, parses
 * it into TeamColors through JsonUtility, and builds an id lookup and a name lookup. _isLoaded
 * becomes true only after both lookups are filled, so team lookups made earlier return null. The
 * Inspector-filled lists answer the index getters, which fall back to the first entry or to null
 * when the index is past the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Root of the JSON file; JsonUtility fills teamColorInfos from a top-level field of that same
/// name.
/// </summary>
[Serializable]
public class TeamColors 
{
	public TeamColorInfo[] teamColorInfos;
}

[Serializable]
public class TeamColorInfo
{
    public int _idTeam;
    public string _teamType;
    public string _teamName;
    public string _cityName;

    public int _logoPrimary;
    public int _logoSecondary;
    public int _logo3;
    public int _logo4;

    public int _jerseyStyle;
    public int _jerseyPrimary;
    public int _jerseyShoulder1;
    public int _jerseyShoulder2;
    public int _jerseySleeve1;
    public int _jerseySleeve2;
    public int _jerseyTorso1;
    public int _jerseyTorso2;

    public int _pantColor;
    public int _sockColor;

    public int _digitsFont;
    public int _digitsColorMain;
    public int _digitsColorOutline;
    public int _digitsColorShadow;
    public int _digitsColorSleeveMain;
    public int _digitsColorSleeveOutline;
    public int _digitsColorSleeveShadow;

    /// <summary>
    /// Parses one team object. JsonUtility matches JSON keys to these field names, so keys such as
    /// "_idTeam" must include the underscore.
    /// </summary>
    public static TeamColorInfo CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<TeamColorInfo>(jsonString);
    }
}

public class PlayerModelColorSettings : MonoBehaviour
{
    public TeamColors _database;
    protected bool _isLoaded;

    public List<Color> _skinTones = new List<Color>();

	public List<Color> _hairColors = new List<Color>();

    public List<Color> _eyeColors = new List<Color>();

    public List<Color> _jerseyColors = new List<Color>();

    public List<Texture> _jerseyTextures = new List<Texture>();

    public List<Texture> _goalieJerseyTextures = new List<Texture>();

    public List<Texture> _logoTextures = new List<Texture>();

    public List<Texture> _digitsFontTextures = new List<Texture>();

    public List<TeamColorInfo> _userColorInfo = new List<TeamColorInfo>();
    public List<Texture> _userLogos = new List<Texture>();

    public string _dbFilename = "dbTeam.json";
    public float _stubbleColorWeight = 0.35f;

    /// <summary>
    /// Lookups built by LoadDB; when two entries share an id or a name, the first one in the file
    /// is kept.
    /// </summary>
    protected Dictionary<int, TeamColorInfo> _teamColorsByIdx = new Dictionary<int, TeamColorInfo>();
    protected Dictionary<string, TeamColorInfo> _teamColorsByName = new Dictionary<string, TeamColorInfo>();

    protected void Start()
    {
        if(!_isLoaded)
        {
            StartCoroutine(LoadDB());
        }
    }

    protected IEnumerator LoadDB()
    {
        // Read JSON File
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string path = Path.Combine(cfgFolder, _dbFilename);
        string json = string.Empty;

        // Paths with a scheme are fetched through WWW, and the yield pauses the coroutine until
        // the download completes; plain file paths are read synchronously.
        if (path.Contains("://"))
        {
            // some work around for streaming assets on android
            WWW data = new WWW(path);

            yield return data;
            json = data.text;
        }
        else
        {
            json = File.ReadAllText(path);
        }

        _database = JsonUtility.FromJson<TeamColors>(json);

        // Create Team Dictionaries For quick access.
        foreach( var t in _database.teamColorInfos )
        {
            if(!_teamColorsByIdx.ContainsKey(t._idTeam))
            {
                _teamColorsByIdx.Add(t._idTeam, t);
            }

            if(!_teamColorsByName.ContainsKey(t._teamName))
            {
                _teamColorsByName.Add(t._teamName, t);
            }
        }

        _isLoaded = true;
    }

    /// <summary>
    /// idx is one-based here: 1 returns the first tone and Count returns the last; anything above
    /// Count falls back to the first.
    /// </summary>
    public Color GetSkinTone(int idx)
    {
        if(idx-1 < _skinTones.Count)
        {
            return _skinTones[idx-1];
        }
        return _skinTones[0];
    }

    /// <summary>
    /// Zero-based, unlike GetSkinTone: an index at or past Count returns the first colour.
    /// </summary>
    public Color GetHairColor(int idx)
    {
        if(idx < _hairColors.Count)
        {
            return _hairColors[idx];
        }
        return _hairColors[0];
    }

    public Color GetEyeColor(int idx)
    {
        if(idx < _eyeColors.Count)
        {
            return _eyeColors[idx];
        }
        return _eyeColors[0];
    }

    public Color GetJerseyColor(int idx)
    {
        if(idx < _jerseyColors.Count)
        {
            return _jerseyColors[idx];
        }
        return _jerseyColors[0];
    }

    public TeamColorInfo GetColorsFromTeamName(string teamName)
    {
        if(_teamColorsByName.ContainsKey(teamName))
        {
            return _teamColorsByName[teamName];
        }

        return null;
    }

    public TeamColorInfo GetColorsFromTeamIdx(int idx)
    {
        if (_teamColorsByIdx.ContainsKey(idx))
        {
            return _teamColorsByIdx[idx];
        }

        return null;
    }

    /// <summary>
    /// Indexes the Inspector list of user team colours; an index past the end returns null instead
    /// of a fallback.
    /// </summary>
    public TeamColorInfo GetColorsForUserTeam(int idx)
    {
        if(idx < _userColorInfo.Count)
        {
            return _userColorInfo[idx];
        }

        return null;
    }

    public Texture GetLogoForUserTeam(int idx)
    {
        if (idx < _userLogos.Count)
        {
            return _userLogos[idx];
        }

        return null;
    }

    /// <summary>
    /// One-based like GetSkinTone, so idx 2 returns the second texture; past the end it gives null
    /// rather than the first entry.
    /// </summary>
    public Texture GetJerseyTexture(int idx)
    {
        if(idx-1 < _jerseyTextures.Count)
        {
            return _jerseyTextures[idx-1];
        }

        return null;
    }

    public Texture GetGoalieJerseyTexture(int idx)
    {
        if(idx-1 < _goalieJerseyTextures.Count)
        {
            return _goalieJerseyTextures[idx-1];
        }

        return null;
    }

    public Texture GetLogoTexture(int idx)
    {
        if (idx < _logoTextures.Count)
        {
            return _logoTextures[idx];
        }

        return null;
    }

    public Texture GetDigitsFontTexture(int idx)
    {
        if(idx < _digitsFontTextures.Count)
        {
            return _digitsFontTextures[idx];
        }

        return null;
    }

}
