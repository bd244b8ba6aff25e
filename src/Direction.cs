/// <summary>
/// Four directions plus NONE, which is the zero default value.
/// </summary>
public enum Direction
{
    NONE,
    UP,
    DOWN,
    LEFT,
    RIGHT
}
