/// <summary>
/// Web view transition edges, with None first as the default.
/// </summary>
public enum UniWebViewTransitionEdge
{
    None,
    Top,
    Left,
    Bottom,
    Right
}
