/// <summary>
/// Lets a localisation key be looked up from the key itself: "KEY".GetString("default"). Hands on
/// to LocalizationUtil.
/// </summary>
public static class LocalizationStringExtensions
{
    public static string GetString(this string key, string defaultText = null)
    {
        return LocalizationUtil.GetString(key, defaultText);
    }

    public static string GetStringWithParamsAndDefault(this string key, string defaultText, params object[] theParams)
    {
        return LocalizationUtil.GetStringWithParamsAndDefault(key, defaultText, theParams);
    }
}
