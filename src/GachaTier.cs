/// <summary>
/// Four gacha tiers, Bronze to Platinum; Bronze is the default.
/// </summary>
public enum GachaTier
{
    Bronze,
    Silver,
    Gold,
    Platinum
}
