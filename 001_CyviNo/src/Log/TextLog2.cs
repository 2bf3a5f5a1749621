/*
 * Log lines from any thread go into one blocking queue, and a single background thread takes them
 * out in batches and appends each batch to the file. Write formats a line from the level, the
 * current time and a tab indent that is shared across threads and guarded by indentLock.
 * StartLogThread must run before anything reaches the file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace CyviNo.Log
{
    /// <summary>
    /// The program's log. Write queues a line stamped with time, level and the current indent; a
    /// background thread, started by StartLogThread, appends queued lines to the file, and
    /// StopLogThread writes what is left before it returns. Lines below LogLevel are dropped.
    /// </summary>
    public class TextLog2 : TextLog
    {
        public enum LogLevels { DEBUG, INFO, WARNING, ERROR }

        public LogLevels LogLevel { get; set; } = LogLevels.INFO;

        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly Stack<int> storedIndents = new Stack<int>();
        private readonly object indentLock = new object();
        private Thread logThread;
        private int indent;

        public void StartLogThread()
        {
            // A second call does nothing, so only one consumer thread ever exists.
            if (logThread != null) return;
            logThread = new Thread(() =>
            {
                var batch = new List<string>();
                // The loop blocks until a line arrives and ends once CompleteAdding has run and
                // the queue is empty.
                foreach (string line in lines.GetConsumingEnumerable())
                {
                    batch.Add(line);
                    while (lines.TryTake(out string more)) batch.Add(more);
                    try { AppendLines(batch); }
                    catch (Exception) { }
                    batch.Clear();
                }
            }) { IsBackground = true, Name = "TextLog2" };
            logThread.Start();
        }

        public void StopLogThread()
        {
            lines.CompleteAdding();
            // If StartLogThread never ran, logThread is null and queued lines are never written.
            logThread?.Join();
        }

        public void WriteLogHeader(string header)
        {
            // Header lines skip the LogLevel filter and carry no timestamp.
            Enqueue(new string('=', 80));
            Enqueue($"{LogTitle}: {header}");
            Enqueue($"Started: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            Enqueue(new string('=', 80));
        }

        public void Write() { Enqueue(string.Empty); }

        public void Write(string message) { Write(LogLevels.INFO, message); }

        public void Write(LogLevels level, string message)
        {
            // The enum order DEBUG < INFO < WARNING < ERROR makes this a threshold: with WARNING
            // set, INFO and DEBUG lines are dropped.
            if (level < LogLevel) return;
            int current;
            lock (indentLock) current = indent;
            // The -7 width pads the level, so "INFO" becomes "INFO   " and messages line up.
            Enqueue($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level,-7} {new string('\t', current)}{message}");
        }

        public void Write(Exception ex)
        {
            // Writes one line per exception in the inner chain, outermost first; only the outer
            // stack trace follows.
            for (var e = ex; e != null; e = e.InnerException)
                Write(LogLevels.ERROR, $"{e.GetType().FullName}: {e.Message}");
            if (ex?.StackTrace != null)
                foreach (string frame in ex.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    Write(LogLevels.ERROR, frame.Trim());
        }

        public void WriteSectionHeader(string title)
        {
            Write(title);
            IncreaseIndent();
        }

        public void WriteSectionEnd(string message = null)
        {
            // Decreasing first puts the end message at the section title's indent.
            DecreaseIndent();
            if (message != null) Write(message);
        }

        public void IncreaseIndent() { lock (indentLock) indent++; }

        /// <summary>
        /// The clamp at zero stops an extra WriteSectionEnd from making the tab count negative.
        /// </summary>
        public void DecreaseIndent() { lock (indentLock) if (indent > 0) indent--; }

        /// <summary>
        /// Remembers the current indent; RestoreIndent returns to the last remembered one (or to
        /// none when nothing is remembered).
        /// </summary>
        public void StoreIndent() { lock (indentLock) storedIndents.Push(indent); }

        public void RestoreIndent() { lock (indentLock) indent = storedIndents.Count > 0 ? storedIndents.Pop() : 0; }

        private void Enqueue(string line)
        {
            // Lines written after StopLogThread are dropped.
            try { lines.Add(line); }
            catch (InvalidOperationException) { }
        }
    }
}
