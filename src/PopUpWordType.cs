/// <summary>
/// Pop-up word kinds; SHOOT is the zero default value.
/// </summary>
public enum PopUpWordType
{
    SHOOT,
    PASS,
    MISS,
    BLOCKED,
    GOAL,
    SCORES,
    POWERUP,
    POWERPLAY,
    PENALTY,
    INJURY,
    GREAT,
    AWESOME,
    AMAZING
}
