/// <summary>
/// Web view toolbar placement: Top or Bottom; Top is default.
/// </summary>
public enum UniWebViewToolbarPosition
{
    Top,
    Bottom
}
