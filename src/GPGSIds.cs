/// <summary>
/// Holds one string constant under a leaderboard-named field.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_puzzle_hockey_leaderboard = "YOUR_LEADERBOARD_ID";
}
