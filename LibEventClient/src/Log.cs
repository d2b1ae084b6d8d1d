/*
 * Writes leveled messages to the console through one lazily created shared instance; each static
 * helper locks that instance and forwards to Write. Write emits a date header when the day of
 * month changes, then prints the entry only if its level reaches the threshold, which defaults to
 * Warning and may come from LOG_LEVEL or the Verbosity setter.
 */
using System;

public class Log
{
    public enum Level
    {
        Debug, Information, Warning, Important, Error, Fatal
    }

    const string LOG_LEVEL = "LOG_LEVEL";

	/// <summary>
	/// Guards only the lazy creation below; the logging helpers lock on the instance itself.
	/// </summary>
	static object logLock = new Object();
	static Log instance=null;
	public static Log Singleton {
        get {
			lock(logLock) {
				if (instance == null) { instance = new Log(); }
				return instance;
			}
        }
    }

    private int lastDated;

    private Level Visibility = Level.Warning;

    protected Log()
    {
        lastDated = -1;
        // Runs while Visibility is still Warning, so this Information line is suppressed, but it
        // does print the first date header because lastDated starts at -1.
        Write( "* Logging subsystem enabled", Level.Information);
        try
        {
            // initialize Visibility property from environment settings
            string level = Environment.GetEnvironmentVariable(LOG_LEVEL);
            if ((level == null) || (level == String.Empty))
            {
                Write("No log level set in environment; default to {0}", Level.Warning, Visibility);
            }
            else
            {
                // Enum.Parse matches member names case-sensitively and also accepts numeric
                // strings, so "Error" and "4" both give Error; an unknown name throws and lands in
                // the catch below.
                Visibility = (Level) Enum.Parse(typeof(Level), level);
            }
        }
        catch (Exception e)
        {
            Write("No log level set in environment; default to {0} ({1})", Level.Warning, Visibility, e.Message);
        }
    }

    public static Level Verbosity
    {
        get
        {
			lock(Singleton) {
				return Singleton.Visibility;
			}
        }
        set
        {
            lock (Singleton)
            {
                Singleton.Visibility = value;
            }
        }
    }

    public static void Fatal(string entry, params object[] arg)
    {
        lock (Singleton)
        {
            Singleton.Write(entry, Level.Fatal, arg);
        }
    }

    public static void Error(string entry, params object[] arg)
    {
        lock (Singleton)
        {
            Singleton.Write(entry, Level.Error, arg);
        }
    }

    public static void Warn(string entry, params object[] arg)
    {
        lock (Singleton)
        {
            Singleton.Write(entry, Level.Warning, arg);
        }
    }

    public static void Debug(string entry, params object[] arg)
    {
        lock (Singleton)
        {
            Singleton.Write(entry, Level.Debug, arg);
        }
    }

    public static void Info(string entry, params object[] arg)
    {
        lock (Singleton)
        {
            Singleton.Write(entry, Level.Information, arg);
        }
    }

    public static void Append(string entry, Level severity, params object[] arg)
    {
        lock (Singleton)
        {
            Singleton.Write(entry, severity, arg);
        }
    }

    #region Implementation

    protected void Write(string entry, Level severity, params object[] args)
    {
        DateTime now = DateTime.Now;
        if (now.Day != lastDated)
        {
            Console.WriteLine("* Entries for {0}:", DateTime.Now.ToLongDateString());
            lastDated = DateTime.Now.Day;
        }

        // Levels compare by declaration order: with Visibility at Warning, the Warning, Important,
        // Error and Fatal levels print while Debug and Information are dropped; the date header
        // above prints regardless.
        if (severity >= Visibility) WriteToConsole(entry, severity, args);
    }

    protected void WriteToConsole(string entry, Level severity, params object[] args)
    {
        string formattedMsg = entry;
        // Formatting happens only when arguments are given, so a message without them prints
        // literal braces unchanged.
        if (args.Length > 0) formattedMsg = String.Format(entry, args);
        Console.WriteLine("{0} ({2}): {1}", DateTime.Now.ToLongTimeString(), formattedMsg, severity);
    }

    #endregion Implementation

}
