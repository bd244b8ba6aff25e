using System;

/// <summary>
/// A starting team read from customUserTeam.json: its jersey and logo (-1 keeps the user's own)
/// and its lineup.
/// </summary>
[Serializable]
public class CustomUserTeam
{
    public int jersey_id = -1;
    public int logo_id = -1;
    public AM_LineUp line_up;
}
