/*
 * Declares the logging contract as an abstract class: five severity levels ordered DEBUG to FATAL,
 * a level setter, a blank-line writer, and per-level methods taking a message plus params
 * arguments.
 */
using System;

namespace CyviNo.Log
{
    public abstract class ILogger
    {
        public enum LogLevel {DEBUG, INFO, WARN, ERR, FATAL};

        public abstract void SetLevel(LogLevel newLevel);
        public abstract void WriteLine();
        public abstract void Debug(string str, params object[] parms);
        public abstract void Info(string str, params object[] parms);
        public abstract void Warning(string str, params object[] parms);
        public abstract void Error(string str, params object[] parms);
        public abstract void Exception(Exception ex, string message, params object[] parms);
        public abstract void Fatal(string str, params object[] parms);
    }
}
