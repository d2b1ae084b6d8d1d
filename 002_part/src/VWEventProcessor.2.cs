/// <summary>
/// Control modes that event handling can choose between.
/// </summary>
public enum ControlType { ServerControl, LocalControl, StrictLocalControl };

/// <summary>
/// Callback that is handed a single VWEvent.
/// </summary>
public delegate void VWEventDelegate (VWEvent vwEvent);
