/// <summary>
/// Shot style of a team in a game.
/// </summary>
public enum eShotType
{
    SHOT1
}
