/// <summary>
/// A straight line through two points, (x0, y0) and (x1, y1); GetValue reads y at x.
/// </summary>
public class SimpleCurve
{
    readonly float _x0, _y0, _x1, _y1;

    public SimpleCurve(float x0, float y0, float x1, float y1)
    {
        _x0 = x0; _y0 = y0; _x1 = x1; _y1 = y1;
    }

    public float GetValue(float x)
    {
        return _x1 == _x0 ? _y0 : _y0 + (_y1 - _y0) * (x - _x0) / (_x1 - _x0);
    }
}
