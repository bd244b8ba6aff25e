/// <summary>
/// Sound effect identifiers; MATCH3_EXPLOSION is the zero default value.
/// </summary>
public enum SFX
{
    MATCH3_EXPLOSION,
    DROP_COMPLETE,
    SWAP_START,
    SWAP_FAIL,
    WHISTLE,
    CPU_POWERUP,
    PUCKMETER_USED,
    USER_POWERUP,
    GOALIEGAME_START,
    SHOOTINGGAME_START
}
