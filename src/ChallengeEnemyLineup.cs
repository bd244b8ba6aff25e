/*
 * Fills a panel describing a challenge opponent. Init stores the challenge, matchup, game and
 * opponent, activates the object and calls SetupUI. SetupUI tints the opponent logo, sums the
 * attack, defence and health of the opponent's lineup, and, when the game already has a winner,
 * fills a per-period score table from the game's shots before playing the opening animation.
 * SetupLineup then fills one card per configured position slot. Both methods take player records
 * from the player database, clone them, and clamp each level to a cap taken from the challenge
 * difficulty. Deinit plays the close animation, and Close hides the object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeEnemyLineup : MonoBehaviour
{
    public Image TeamLogo;
    public Text TeamName;

    public Text AttackValue;
    public Text DefenceValue;
    public Text EnergyValue;

    public List<FePlayerCard> LineupCards = new List<FePlayerCard>();
    /// <summary>
    /// Position slots filled by SetupLineup; each slot's PosType picks the opponent lineup entry
    /// shown in its FePlayerCard.
    /// </summary>
    public List<OpponentPlayerTeamPos> OpponentPlayerTeamPoses = new List<OpponentPlayerTeamPos>();
    
    /// <summary>
    /// Score table, shown only when the game has a winner.
    /// </summary>
    public GameObject MatchResults;

    public Text UserTeamName;  
    public Text EnemyTeamName;
    public Image EnemyTeamLogo;
    
    public Text UserScore1st;
    public Text UserScore2nd;
    public Text UserScore3rd;
    public Text UserScoreOT;
    public Text EnemyScore1st;
    public Text EnemyScore2nd;
    public Text EnemyScore3rd;
    public Text EnemyScoreOT;

    public Text UserFinalScore;
    public Text EnemyFinalScore;

    MatchUpGame _game;
    ChallengeParticipant _opponent;
    MatchUp _matchUp;
    Challenge _challenge;
    /// <summary>
    /// Created on first use by SetupUI or SetupLineup and reused after that.
    /// </summary>
    LevelLookup _levelLookup;

    /// <summary>
    /// Must run before the panel is shown, because SetupUI and SetupLineup read every field stored
    /// here.
    /// </summary>
    public void Init(Challenge challenge, MatchUp matchUp, MatchUpGame game, ChallengeParticipant opponent)
    {
        _matchUp = matchUp;
        _challenge = challenge;
        _game = game;
        _opponent = opponent;
        
        gameObject.SetActive(true);
        
        SetupUI();
    }

    /// <summary>
    /// Only plays the close animation; Close is what deactivates the object.
    /// </summary>
    public void Deinit()
    {
        var anim = gameObject.GetComponent<Animation>();
        anim.Play("Close");
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void SetupUI()
    {
       // A non-empty winner id marks the game as finished and switches the panel to the score view
       // below.
       var hasWinner = !string.IsNullOrEmpty(_game.WinnerParticipantId);
       
       // Tinting is skipped when colour settings are not loaded; TeamLogo still receives
       // EnemyTeamLogo's current material on the next step.
       if(Game.colorSettings != null)
       {
           var texture = Challenge.GetTextureForOpponent(_opponent.UserId, _opponent.LogoId);
           var teamColorInfo = Challenge.GetTeamColorInfoForOpponent(_opponent.UserId, _opponent.JerseyId);
           
           EnemyTeamLogo.material.SetTexture("_MaskTex", texture);
           EnemyTeamLogo.material.SetColor("_MainColor", Game.colorSettings.GetJerseyColor(teamColorInfo._logoPrimary));
           EnemyTeamLogo.material.SetColor("_ColorR", Game.colorSettings.GetJerseyColor(teamColorInfo._logoSecondary));
           EnemyTeamLogo.material.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(teamColorInfo._logo4));
           EnemyTeamLogo.material.SetColor("_ColorB", Game.colorSettings.GetJerseyColor(teamColorInfo._logo3));
       }

       // Both images then use the same material, so they show the same tint.
       TeamLogo.material = EnemyTeamLogo.material;
       
       var teamName = _opponent.DisplayName;

        int att = 0;
        int def = 0;
        int health = 0;
        
        // The difficulty's level cap selects the lookup table that limits player levels.
        int levelCap = _challenge.GameMode.ChallengeDifficulty.LevelCap;
        
        if(_levelLookup == null)
            _levelLookup = new LevelLookup();
        
        var levelLookUp = _levelLookup.GetLevelLookUp(levelCap);

        foreach (var poses in _opponent.Lineup)
        {
            PlayerInfo playerInfo = Game.playerDB.GetPlayerByIdx(poses.PlayerId).Clone();
            int maxLevel = levelLookUp.GetLevelForRarity(playerInfo._cardRarity, false);

            // The level is clamped to one below the rarity limit, with the lookup called with
            // false here. For example, a limit of 10 turns level 12 into 9, while level 7 stays 7.
            playerInfo._level = poses.Level <= maxLevel - 1 ? poses.Level : maxLevel - 1;
            playerInfo.currentPosType = poses.Position;
            playerInfo.InitValues(1f, 1f, 1f);

            // Each stat is truncated to int before it is added, so fractions are dropped per
            // player.
            att += (int)playerInfo._attack;
            def += (int)playerInfo._defense;
            health += (int)playerInfo._health;
        }

        TeamName.text = teamName;
        AttackValue.text = att.ToString();
        DefenceValue.text = def.ToString();
        EnergyValue.text = health.ToString();

       var anim = gameObject.GetComponent<Animation>();
       if(hasWinner)
       {           
           var userName = Game.userInfo.userName;

            // Slots 0 to 2 hold goals from periods 1 to 3, and slot 3 collects every period above
            // 3 as overtime. Home goals count as the user's. Periods are expected to start at 1.
            var userScore = new int[4];
            _game.ShotsOnNet.ForEach(shotOnNet =>
            {
                if (!shotOnNet.IsGoal || shotOnNet.Team != ShotOnNet.ShootingTeam.Home)
                    return;
                
                if (shotOnNet.Period > 3)
                    userScore[3]++;
                else
                    userScore[shotOnNet.Period - 1]++;
            });
            
            var enemyScore = new int[4];
            _game.ShotsOnNet.ForEach(shotOnNet =>
            {
                if (!shotOnNet.IsGoal || shotOnNet.Team != ShotOnNet.ShootingTeam.Away)
                    return;
                
                if (shotOnNet.Period > 3)
                    enemyScore[3]++;
                else
                    enemyScore[shotOnNet.Period - 1]++;
            });

            // The finals are counted over all shots, so each equals the sum of its team's four
            // period slots.
            int userFinalScore = _game.ShotsOnNet.Count(shotOnNet => shotOnNet.IsGoal && shotOnNet.Team == ShotOnNet.ShootingTeam.Home);
            int enemyFinalScore = _game.ShotsOnNet.Count(shotOnNet => shotOnNet.IsGoal && shotOnNet.Team == ShotOnNet.ShootingTeam.Away);
            
            UserTeamName.text = userName;
            EnemyTeamName.text = teamName;
            
            UserScore1st.text = userScore[0].ToString();
            UserScore2nd.text = userScore[1].ToString();
            UserScore3rd.text = userScore[2].ToString();
            UserScoreOT.text = userScore[3].ToString();
            
            EnemyScore1st.text = enemyScore[0].ToString();
            EnemyScore2nd.text = enemyScore[1].ToString();
            EnemyScore3rd.text = enemyScore[2].ToString();
            EnemyScoreOT.text = enemyScore[3].ToString();
            
            UserFinalScore.text = userFinalScore.ToString();
            EnemyFinalScore.text = enemyFinalScore.ToString();

            // The score view opens with ScoreOpen; without a winner the table is hidden and Open
            // is played.
            MatchResults.SetActive(true);
            
            anim.Play("ScoreOpen");
        }
        else
        {
            MatchResults.SetActive(false);
            
            anim.Play("Open");
        }
       
       // Runs in both branches, so the cards are filled whether or not the game has a winner.
       SetupLineup();
    }

    void SetupLineup()
    {
        int levelCap = _challenge.GameMode.ChallengeDifficulty.LevelCap;

        if(_levelLookup == null)
            _levelLookup = new LevelLookup();
        
        var levelLookUp = _levelLookup.GetLevelLookUp(levelCap);
        
        foreach(var poses in OpponentPlayerTeamPoses)
        {
            // The first lineup entry at the slot's position is used. A slot with no matching entry
            // is skipped and its card is not re-initialised.
            var posPlayer = _opponent.Lineup.FirstOrDefault(x => x.Position == poses.PosType);
            if(posPlayer == null)
                continue;
            
            PlayerInfo playerInfo = Game.playerDB.GetPlayerByIdx(posPlayer.PlayerId).Clone(); 
            // Here the lookup is called with true and the level is clamped to the limit itself. A
            // limit of 10 turns level 12 into 10, and a limit of 0 or below gives level 0.
            int maxLevel = levelLookUp.GetLevelForRarity(playerInfo._cardRarity, true);

            var withinCap = posPlayer.Level <= maxLevel;
            playerInfo._level = withinCap ? posPlayer.Level : (maxLevel > 0 ? maxLevel : 0);
            
            playerInfo.currentPosType = posPlayer.Position;
            playerInfo.InitValues(1f, 1f, 1f);

            poses.FePlayerCard.Init(playerInfo, false, false);
        }
    }
}
