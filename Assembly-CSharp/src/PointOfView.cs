/// <summary>
/// Five point-of-view modes: first, third, overview, fall and respawn.
/// </summary>
public enum PointOfView
{
    First,
    Third,
    Overview,
    Fall,
    Respawn,
}
