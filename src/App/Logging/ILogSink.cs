using System;
using App.Logging2;
namespace App.Logging
{
	/// <summary>
	/// Each severity has three overloads: exception only, message only, or message with exception.
	/// </summary>
	internal interface ILogSink
	{
		string Category { get; }

		event Action<LogSender, Logger, string> Logged;

		void Error(Exception exception);

		void Error(string message);

		void Error(string message, Exception exception);

		/// <summary>
		/// BuildMessage returns text, while the Error, Warn and Info methods return nothing.
		/// </summary>
		string BuildMessage(string message);

		string BuildMessage(string message, Exception exception);

		void Warn(Exception exception);

		void Warn(string message);

		void Warn(string message, Exception exception);

		void Info(Exception exception);

		void Info(string message);

		void Info(string message, Exception exception);
	}
}
