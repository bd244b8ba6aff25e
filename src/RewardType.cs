/// <summary>
/// Reward kinds; Null is an ordinary last member, Coin the default.
/// </summary>
public enum RewardType
{
    Coin,
    Gem,
    Card,
    Xp,
    Null
}
