/// <summary>
/// Turn phase of a metagame; None until the first board results arrive.
/// </summary>
public enum ePlayState
{
    None,
    Playmaking,
    Selecting
}
