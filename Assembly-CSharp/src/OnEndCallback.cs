/// <summary>
/// Parameterless delegate with no return value, used as an end callback.
/// </summary>
public delegate void OnEndCallback();
