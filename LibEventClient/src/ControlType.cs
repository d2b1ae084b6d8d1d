/// <summary>
/// Four control modes: server, local, strict local or none.
/// </summary>
public enum ControlType { ServerControl, LocalControl, StrictLocalControl, NoControl };

