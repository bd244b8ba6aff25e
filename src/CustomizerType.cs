/// <summary>
/// Appearance categories from Skin to Beard; Skin is the zero default.
/// </summary>
public enum CustomizerType
{
    Skin,
    Eye,
    Eyebrow,
    Hair,
    Beard
}
