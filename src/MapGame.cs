/*
 * Draws one game node on a league map: result icons, next-game highlight, connecting lines and a
 * tinted team logo. Awake copies every point of the pending line into the completed line, so both
 * trace the same path. UpdateIcon reads _gameInfo, or the stored playoff win for playoff games,
 * then marks the node that Game.mainScreen.currentMap.nextGame points to and finishes by building
 * the logo material. Both OnEnable and UpdateIcon read Game.mainScreen, so the main screen must be
 * enabled and registered first.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapGame : MonoBehaviour {
    /// <summary>
    /// Local y position the logo moves to on the next-game node, where it is also scaled to 1.5.
    /// </summary>
    private const int Y_POSITION_LOGO = 145;

    public GameInfo _gameInfo = new GameInfo ();
    public GameObject _pendingIcon;
    public GameObject _nextGameIcon;
    public GameObject _winIcon;
    public GameObject _lossIcon;
    public GameObject _championshipIcon;
    public Image _teamLogo;
    public Material _prewGameMaterial;
    public Material _nextGameMaterial;
    public Material _futureGameMaterial;

    public UIMeshLine _completedLine;
    public UIMeshLine _pendingLine;

    public bool _isChampionshipGame;

    private Animation _animation;

    /// <summary>
    /// The Animation component is looked up on first use and cached; it stays null when the object
    /// has none.
    /// </summary>
    private Animation animation {
        get {
            if (this._animation == null) {
                this._animation = GetComponent<Animation> ();
            }
            return this._animation;
        }

        set {
            this._animation = value;
        }
    }

    public void Awake() {
        if(this._completedLine != null && this._pendingLine != null) {
            for(int idx = 0; idx < this._pendingLine.GetPointCount(); idx ++) {
                this._completedLine.AddPoint(this._pendingLine.GetPointInfo(idx));
            }
        }
    }

    private void OnEnable() {
        // Replays the node animation when this node is re-enabled as the next game.
        if (Game.mainScreen.currentMap != null && Game.mainScreen.currentMap.nextGame == this && this.animation != null) {
            this.animation.Play("MapGame");
        }
    }

    public void UpdateIcon(bool isPlayoffGame = false, int mapId = -1) {
        if(this._championshipIcon != null) this._championshipIcon.SetActive(this._isChampionshipGame);
        
        // For playoff games, a won game shows the win icon and any other game shows pending. The
        // other of these two icons is switched off.
        if (isPlayoffGame) {
            bool isGameWon = Game.userInfo.IsPlayoffGameWon(mapId, this._gameInfo._id);
            if (isGameWon) {
                this._winIcon.SetActive (true);
                this._pendingIcon.SetActive (false);
            } else {
                this._pendingIcon.SetActive (true);
                this._winIcon.SetActive (false);
            }
        } else {
            // Each icon is on only for its matching result.
            this._pendingIcon.SetActive (this._gameInfo.result == GameInfo.eResult.PENDING);
            this._winIcon.SetActive (this._gameInfo.result == GameInfo.eResult.WIN);
            this._lossIcon.SetActive (this._gameInfo.result == GameInfo.eResult.LOSS);
        }

        // The next game replaces the pending icon with the next-game icon and moves to the last
        // sibling, so it is drawn above the other nodes, with its logo raised and enlarged.
        if (Game.mainScreen.currentMap.nextGame == this) {
            this._nextGameIcon.SetActive (true);
            this._pendingIcon.SetActive(false);

            gameObject.transform.SetAsLastSibling();

            if (this._teamLogo != null)
            {
                this._teamLogo.transform.localPosition = new Vector2(0, Y_POSITION_LOGO);
                this._teamLogo.transform.localScale = new Vector2(1.5f, 1.5f);
            }

            if (this.animation != null) {
                this.animation.Play ("MapGame");
            }
        } else {
            this._nextGameIcon.SetActive (false);

            if (this.animation != null) {
                this.animation.Stop ();
            }
        }

        bool isComplete = false;

        // With isComplete false, the pending line is shown and the completed line hidden.
        if(this._pendingLine != null) this._pendingLine.gameObject.SetActive(!isComplete);
        if(this._completedLine != null) this._completedLine.gameObject.SetActive(isComplete);

        this._SetupTeamLogo();
    }

    /// <summary>
    /// Each call makes a new material from one of three templates, so per-logo colours leave the
    /// shared asset untouched. Played games use the previous-game material and shrink the logo to
    /// 1.2, the next game uses its own material, and the rest use the future material.
    /// </summary>
    private void _SetupTeamLogo() {
        if(this._teamLogo == null) return;

        TeamColorInfo teamColor = Game.colorSettings.GetColorsFromTeamIdx(this._gameInfo._teamJerseyIdx);

        Material material = Material.Instantiate(this._futureGameMaterial);

        if(this._gameInfo.result == GameInfo.eResult.LOSS || this._gameInfo.result == GameInfo.eResult.WIN) {
            this._teamLogo.transform.localScale = new Vector2(1.2f, 1.2f);
            material = Material.Instantiate(this._prewGameMaterial);
        } else if(Game.mainScreen.currentMap.nextGame == this) {
            material = Material.Instantiate(this._nextGameMaterial);
        }

        this._teamLogo.material = material;
        // The mask texture comes from the logo index, and the four colours from the palette looked
        // up by jersey index.
        this._teamLogo.material.SetTexture("_MaskTex", Game.colorSettings.GetLogoTexture(this._gameInfo._teamLogoIdx));
        this._teamLogo.material.SetColor("_MainColor", Game.colorSettings.GetJerseyColor(teamColor._logoPrimary));
        this._teamLogo.material.SetColor("_ColorR", Game.colorSettings.GetJerseyColor(teamColor._logoSecondary));
        this._teamLogo.material.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(teamColor._logo4));
        this._teamLogo.material.SetColor("_ColorB", Game.colorSettings.GetJerseyColor(teamColor._logo3));
        this._teamLogo.gameObject.SetActive(true);
    }
}
