// Stand-in for the Rebex libraries (paid, not served here): the licence key and the log writer the program calls.
namespace Rebex;

public static class Licensing
{
	/// <summary>Rebex reads its licence key here; the stand-in needs none, so the key is only kept.</summary>
	public static string Key { get; set; }
}

/// <summary>Numbered so that a more severe level is lower: a writer lets through the levels at or below its <see cref="LogWriterBase.Level"/>.</summary>
public enum LogLevel
{
	Off = 0,
	Error = 1,
	Info = 2,
	Debug = 3,
	Verbose = 4,
}

public abstract class LogWriterBase
{
	public LogLevel Level { get; set; }

	public abstract void Write(LogLevel level, Type objectType, int objectId, string area, string message);
}
