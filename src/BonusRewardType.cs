/// <summary>
/// Bonus reward outcomes, with NoPrize as the zero default value.
/// </summary>
public enum BonusRewardType
{
    NoPrize,
    LockerPrize,
    CardsPrize,
    GoldPrize,
    GemsPrize
}
