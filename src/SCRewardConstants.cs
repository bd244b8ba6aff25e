/// <summary>
/// Reward limits shared with the server.
/// </summary>
public static class SCRewardConstants
{
    /// <summary>
    /// Highest absolute card level: 13 levels per card plus the legendary offset of 8.
    /// </summary>
    public const int MastreyLevelMax = 21;
}
