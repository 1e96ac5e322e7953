/*
 * Declares the logging contract: error, warning and info calls that each take an exception, a
 * message or both, plus message formatting and an event carrying a level, a Logging2.Logger and
 * the text.
 */
using System;

namespace Logging
{
    internal interface ILogger
    {
        String Name { get; }

        event Action<LogLevel, Logging2.Logger, String> MessageLogged;

        void LogError(Exception exception);
        void LogError(string message);
        void LogError(string message, Exception exception);

        String FormatMessage(String message);
        String FormatMessage(String message, Exception exception);

        void LogWarning(Exception exception);
        void LogWarning(String message);
        void LogWarning(String message, Exception exception);

        void LogInfo(Exception exception);
        void LogInfo(String message);
        void LogInfo(String message, Exception exception);

    }
}
