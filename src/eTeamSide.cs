/// <summary>
/// Side of a match; cast to int to index per-team lists.
/// </summary>
public enum eTeamSide
{
    USER,
    CPU
}
