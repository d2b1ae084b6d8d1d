/// <summary>
/// Internal enumeration of fade kinds: none, alpha, color or phase.
/// </summary>
internal enum FadeState
{
    None,
    Alpha,
    Color,
    Phase
}
