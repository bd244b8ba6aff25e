

/// <summary>
/// Language codes EN and FR; EN is the zero default value.
/// </summary>
public enum Lang
{
    EN,
    FR
}
