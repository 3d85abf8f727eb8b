// Stand-in for the application services framework, which can't be had: its exception, string
// helper and log, which writes each entry as one line with its level to standard error.
using System;

namespace GALRENO.UniformAppServices
{
	public class UniformException : Exception
	{
		public UniformException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public static class StringUtils
	{
		public static bool StringIsNullOrEmpty(string value) { return string.IsNullOrEmpty(value); }
	}
}

namespace GALRENO.UniformAppServices.LogService
{
	public static class LogService
	{
		public static readonly ScopedLog ProcessScopedLog = new ScopedLog();
	}

	public class ScopedLog
	{
		public void Info(string message) { Console.Error.WriteLine("INFO " + message); }

		public void Warn(string message) { Console.Error.WriteLine("WARN " + message); }

		public void Error(string message) { Console.Error.WriteLine("ERROR " + message); }
	}
}
