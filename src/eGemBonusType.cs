/// <summary>
/// Special kinds of gem on the match-3 board. None is the plain gem and the default. Stored as
/// numbers, and the name builds sprite names.
/// </summary>
public enum eGemBonusType
{
    None,
    CPU_Ice,
    CPU_RandomBomb,
    Chameleon,
    Bomb_L,
    Permanent_Ice,
    Stripe_H,
    Stripe_H_Instant,
    Stripe_V,
    Stripe_V_Instant,
    Bomb_S,
    Bomb_S_Instant
}
