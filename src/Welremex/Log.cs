/*
 * Every overload formats its message with string.Format and writes it to standard output through
 * WriteLine as "[Level] message". The levels are Log, Warning, Error and Exception. The Exception
 * forms append the exception's ToString, which includes its type, message and stack trace, after a
 * space.
 */
using System;

namespace Welremex
{
	/// <summary>
	/// Writes one line per call to the console, led by its level.
	/// </summary>
	public static class Log
	{
		public static void Write(string message)
		{
			WriteLine("Log", message);
		}

		public static void Write<T1>(string format, T1 arg1)
		{
			// string.Format throws FormatException if format uses an index with no argument, for
			// example "{1}" with only arg1.
			WriteLine("Log", string.Format(format, arg1));
		}

		public static void Write<T1, T2>(string format, T1 arg1, T2 arg2)
		{
			WriteLine("Log", string.Format(format, arg1, arg2));
		}

		public static void Write<T1, T2, T3>(string format, T1 arg1, T2 arg2, T3 arg3)
		{
			WriteLine("Log", string.Format(format, arg1, arg2, arg3));
		}

		public static void WriteWarning(string message)
		{
			WriteLine("Warning", message);
		}

		public static void WriteWarning<T1>(string format, T1 arg1)
		{
			WriteLine("Warning", string.Format(format, arg1));
		}

		public static void WriteWarning<T1, T2, T3>(string format, T1 arg1, T2 arg2, T3 arg3)
		{
			WriteLine("Warning", string.Format(format, arg1, arg2, arg3));
		}

		public static void WriteError(string message)
		{
			WriteLine("Error", message);
		}

		public static void WriteError<T1>(string format, T1 arg1)
		{
			WriteLine("Error", string.Format(format, arg1));
		}

		public static void WriteError<T1, T2>(string format, T1 arg1, T2 arg2)
		{
			WriteLine("Error", string.Format(format, arg1, arg2));
		}

		public static void WriteException(Exception e)
		{
			WriteLine("Exception", e.ToString());
		}

		public static void WriteException(string message, Exception e)
		{
			// Concatenation with a null exception gives the message followed by a single space.
			WriteLine("Exception", message + " " + e);
		}

		public static void WriteException<T1>(string format, Exception e, T1 arg1)
		{
			WriteLine("Exception", string.Format(format, arg1) + " " + e);
		}

		public static void WriteException<T1, T2>(string format, Exception e, T1 arg1, T2 arg2)
		{
			WriteLine("Exception", string.Format(format, arg1, arg2) + " " + e);
		}

		private static void WriteLine(string level, string message)
		{
			// The message is passed as a format argument, so braces inside it are printed as they
			// are.
			Console.WriteLine("[{0}] {1}", level, message);
		}
	}
}
