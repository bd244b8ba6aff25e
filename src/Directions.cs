/// <summary>
/// Two horizontal directions; Left is the zero default value.
/// </summary>
public enum Directions
{
    Left,
    Right
}
