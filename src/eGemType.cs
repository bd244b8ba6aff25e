/// <summary>
/// Gem colours and icons on the match-3 board. Stored as numbers (JSON, PlayerPrefs) and cast from
/// int, so the order is fixed: 1 to 5 are the five skill colours and 10 is the goalie icon.
/// </summary>
public enum eGemType
{
    Puck,
    Defense,
    PuckHandling,
    Sniper,
    Passing,
    Toughness,
    Heart,
    CPU_Sniper,
    CPU_Injury,
    Ref,
    GoalieMask,
    CPU_Double
}
