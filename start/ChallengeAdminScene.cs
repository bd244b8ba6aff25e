// The ChallengeAdmin scene: the staff tool where challenges are made. Main with its network manager, the sign-in
// panel, the challenge list, the detail, the create wizard and its steps, the two prompts and the row prefabs.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static BuildAdmin;

public static partial class Scenes
{
    static void BuildChallengeAdmin()
    {
        ChallengeCell cellPrefab;
        ChallengeRewardItem rewardPrefab;
        // The cell and reward rows are made inside this scope as prefabs; the list and the detail
        // are handed them as the templates for their rows.
        using (Engine.Prefabs())
        {
            cellPrefab = Build.Add<ChallengeCell>("Cell");
            cellPrefab.ChallengeTitle = Build.Label("Title", cellPrefab.transform);
            cellPrefab.ChallengeRegion = Build.Label("Region", cellPrefab.transform);
            cellPrefab.ChallengeDate = Build.Label("Dates", cellPrefab.transform);
            cellPrefab.ChallengeIsLive = Build.Label("Live", cellPrefab.transform);
            var cellButton = cellPrefab.gameObject.AddComponent<Button>();
            // A Button takes taps only through a Graphic, so the Image is both the cell's hit area
            // and its target graphic.
            cellButton.targetGraphic = cellPrefab.gameObject.AddComponent<Image>();
            cellButton.onClick.AddListener(cellPrefab.DidTapCell);

            rewardPrefab = Build.Add<ChallengeRewardItem>("Reward");
            rewardPrefab.RewardText = Build.Label("Text", rewardPrefab.transform);
            // The reward row's Remove button calls back into the row itself.
            Button("Remove", rewardPrefab.transform, rewardPrefab.DidClickDelete);
        }

        // Without an EventSystem no button or field in this scene receives input.
        Build.Add<EventSystem>("EventSystem");
        var canvas = Build.Add<Canvas>("Canvas").transform;
        var main = Build.Add<Main>("Main", canvas);
        main.ChallengeNetworkManager = Build.Add<ChallengeNetworkManager>("Network", main.transform);

        var login = main.LoginPanel = Panel<LoginPanel>("Login", canvas);
        login.UsernameInput = Field("User", login.transform);
        login.PasswordInput = Field("Password", login.transform);
        login.ErrorText = Build.Label("Error", login.transform);
        Button("SignIn", login.transform, login.DidClickLoginButton, "Login");
        Button("Register", login.transform, login.DidClickRegisterButton);

        var list = main.ChallengesList = Panel<ChallengesList>("List", canvas);
        Button("Create", list.transform, list.DidClickCreateChallenge, "Create Challenge");
        list.ScrollView = Build.Obj("Cells", list.transform);
        list.ChallengeCell = cellPrefab.gameObject;

        var detail = main.ChallengeDetail = Panel<ChallengeDetail>("Detail", canvas);
        detail.ChallengeTitle = Build.Label("Title", detail.transform);
        detail.ChallengeId = Build.Label("Id", detail.transform);
        detail.ChallengeIsLive = Build.Label("Live", detail.transform);
        detail.ChallengeIsDeleted = Build.Label("Deleted", detail.transform);
        detail.ChallengeRegion = Build.Label("Region", detail.transform);
        detail.ChallengeDate = Build.Label("Dates", detail.transform);
        detail.ChallengeGameMode = Build.Label("Mode", detail.transform);
        detail.EditButton = Button("Edit", detail.transform, detail.DidClickEditChallenge);
        detail.AddRewardButton = Button("AddReward", detail.transform, detail.DidClickAddReward, "Add Reward");
        detail.DeleteChallengeButton = Button("Delete", detail.transform, detail.DidClickDeleteChallenge);
        detail.RewardItemParent = Build.Obj("Rewards", detail.transform).transform;
        detail.RewardItem = rewardPrefab.gameObject;

        var create = main.ChallengeCreate = Panel<ChallengeCreate>("Create", canvas);
        var c = create.transform;
        create.ExitButton = Button("Exit", c, create.DidClickExit);
        create.IdText = Build.Label("Id", c);
        create.RegionInputField = Field("Region", c);
        create.DisplayNameInputField = Field("Name", c);
        create.DescriptionLocInputField = Field("Description", c);
        create.StartYearInputField = Field("StartYear", c);
        create.StartMonthInputField = Field("StartMonth", c);
        create.StartDayInputField = Field("StartDay", c);
        create.StartHourInputField = Field("StartHour", c);
        create.StartMinInputField = Field("StartMin", c);
        create.EndYearInputField = Field("EndYear", c);
        create.EndMonthInputField = Field("EndMonth", c);
        create.EndDayInputField = Field("EndDay", c);
        create.EndHourInputField = Field("EndHour", c);
        create.EndMinInputField = Field("EndMin", c);
        create.GameTypeInputField = Field("Type", c);
        create.NumberOfGamesInputField = Field("Games", c);
        create.MaxLossInputField = Field("MaxLosses", c);
        create.NumberOfRoundsInputField = Field("Rounds", c);
        create.RoundTimeLimitInputField = Field("RoundTime", c);
        create.MinimumParticipantsInputField = Field("MinPlayers", c);
        // The create panel keeps only the Text of its Next button, not the button itself.
        create.SaveButtonText = Button("Next", c, create.DidClickSubmit).GetComponentInChildren<Text>();

        // The wizard's steps are separate panels on the canvas, not children of the create panel.
        var difficulty = create.ChallengeCreateDifficulty = Panel<ChallengeCreateDifficulty>("Difficulty", canvas);
        var d = difficulty.transform;
        difficulty.MinAttackCoolDownField = Field("MinAttackCoolDown", d);
        difficulty.MaxAttackCoolDownField = Field("MaxAttackCoolDown", d);
        difficulty.MinAttackScaleField = Field("MinAttackScale", d);
        difficulty.MaxAttackScaleField = Field("MaxAttackScale", d);
        difficulty.MinDefenseScaleField = Field("MinDefenseScale", d);
        difficulty.MaxDefenceScaleField = Field("MaxDefenseScale", d);
        difficulty.MinCpuBoardAttackCoolDownField = Field("MinCpuBoardAttackCoolDown", d);
        difficulty.MaxCpuBoardAttackCoolDownField = Field("MaxCpuBoardAttackCoolDown", d);
        difficulty.MinHealthScaleField = Field("MinHealthScale", d);
        difficulty.MaxHealthScaleField = Field("MaxHealthScale", d);
        difficulty.RandomCoolDownDeltaField = Field("RandomCoolDownDelta", d);
        difficulty.LevelCapField = Field("LevelCap", d);
        Button("Next", d, difficulty.DidClickSubmit);
        Button("Exit", d, difficulty.DidClickExit);

        // The chained assignment gives the create panel and the difficulty step the same reward
        // panel; the entrance step below is shared the same way between create and reward, so each
        // step holds the next.
        var reward = create.ChallengeCreateReward = difficulty.ChallengeCreateReward = Panel<ChallengeCreateReward>("Rewards", canvas);
        var r = reward.transform;
        reward.BaseLockerLeagueIdField = Field("BaseLockerLeagueId", r);
        reward.BaseLockerIdField = Field("BaseLockerId", r);
        reward.MinCoinsField = Field("MinCoins", r);
        reward.MaxCoindsField = Field("MaxCoins", r);
        reward.MinCardsField = Field("MinCards", r);
        reward.MaxCardsField = Field("MaxCards", r);
        reward.MinDiamondsField = Field("MinDiamonds", r);
        reward.MaxDiamondsField = Field("MaxDiamonds", r);
        reward.CardRarityAllocationsField = Field("CardRarities", r);
        reward.LegendaryWinRatioField = Field("LegendaryWinRatio", r);
        reward.MinCardTypesField = Field("MinCardTypes", r);
        reward.MaxCardTypesField = Field("MaxCardTypes", r);
        Button("Next", r, reward.DidClickSubmit);
        Button("Exit", r, reward.DidClickExit);

        var entrance = create.ChallengeCreateEntrance = reward.ChallengeCreateEntrance = Panel<ChallengeCreateEntrance>("Entrance", canvas);
        var e = entrance.transform;
        entrance.EntranceCostInputField = Field("EntranceCost", e);
        entrance.MinXpField = Field("MinXp", e);
        entrance.MaxXpField = Field("MaxXp", e);
        entrance.MinLevelField = Field("MinLevel", e);
        entrance.MaxLevelField = Field("MaxLevel", e);
        // The last step submits instead of moving on.
        Button("Submit", e, entrance.DidClickSubmit);
        Button("Exit", e, entrance.DidClickExit);

        // Both prompts hang off Main rather than off any one panel.
        var prompt = main.DialoguePrompt = Panel<ChallengeDialoguePrompt>("Prompt", canvas);
        prompt.Title = Build.Label("Title", prompt.transform);
        prompt.DialogueText = Build.Label("Text", prompt.transform);
        Button("Yes", prompt.transform, prompt.DidClickPositiveButton);
        Button("Cancel", prompt.transform, prompt.DidClickCancel);

        var add = main.AddRewardPrompt = Panel<ChallengeAddRewardPrompt>("AddReward", canvas);
        add.CurrentRewardJsonText = Build.Label("Current", add.transform);
        add.GameNumberInputField = Field("Game", add.transform);
        add.RewardTypeInputField = Field("Type", add.transform);
        add.RewardAmountInputField = Field("Amount", add.transform);
        add.RewardLockerIdInputField = Field("LockerId", add.transform);
        add.RewardLockerLeagueInputField = Field("LockerLeague", add.transform);
        Button("Add", add.transform, add.DidClickAddReward);
        Button("Cancel", add.transform, add.DidClickCancel);

        // Wire runs over the canvas last, once every panel under it has been built.
        Build.Wire(canvas.gameObject);
        Build.Add<ServerStarter>("Server");
    }
}
