/// <summary>
/// Plain data for one leaderboard row, with every field defaulting to zero or empty.
/// </summary>
public class LeaderboardItem {
	public int Rank = 0;
	public string PlayerImage = string.Empty;
	public string PlayerName = string.Empty;
	public int TrophieCount = 0;
}
