/// <summary>
/// Currency kinds Coins, Gems and XP; Coins is the default.
/// </summary>
public enum CashType
{
    Coins,
    Gems,
    XP
}
