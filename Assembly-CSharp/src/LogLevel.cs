/// <summary>
/// Three logging severity levels: ordinary log, warning and error.
/// </summary>
public enum LogLevel
{
	Log,
	Warning,
	Error
}
