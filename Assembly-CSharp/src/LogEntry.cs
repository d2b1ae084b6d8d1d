/*
 * Holds one console message with its level and local creation time, printed as time then text.
 */
using System;

public class LogEntry
{
	public System.DateTime when;
	public string what;
	public LogLevel why;
	
	public LogEntry (string msg, LogLevel lvl)
	{
		when = System.DateTime.Now;
		what = msg;
		why = lvl;
	}
	
	public override string ToString ()
	{
		return when + " " + what;
	}
}
