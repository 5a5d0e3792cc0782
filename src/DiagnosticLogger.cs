/*
 * Appends timestamped diagnostic lines to Player2.log beside Unity's console log, or in the
 * persistent data folder when that log has no directory. The first logging call creates the file,
 * replacing any earlier one, writes a header of build and launch details and starts a stopwatch.
 * Each later line carries the wall-clock time and the seconds since then. If setup throws, logging
 * stays off for the rest of the run, and failed appends are ignored. Exceptions expand into
 * separate lines for the stack, inner exceptions and aggregate members.
 */
using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Пишет диагностику в Player2.log рядом с Player.log:
/// - buildGUID/version/platform/command line
/// - этапы запуска и исключения
/// </summary>
public static class DiagnosticLogger
{
    private static string _logPath;
    private static readonly object _lock = new();
    private static bool _initialized;
    private static Stopwatch _stopwatch;

    private static void EnsureInitialized()
    {
        if (_initialized) return;
        // Set before the attempt, so a failed setup is never retried: _logPath stays null and
        // every Log call returns early.
        _initialized = true;
        try
        {
            var baseDir = System.IO.Path.GetDirectoryName(Application.consoleLogPath);
            if (string.IsNullOrEmpty(baseDir))
                baseDir = Application.persistentDataPath;
            _logPath = System.IO.Path.Combine(baseDir, "Player2.log");
            _stopwatch = Stopwatch.StartNew();

            lock (_lock)
            {
                System.IO.File.WriteAllText(_logPath,
                    "=== Player2.log — Launcher Diagnostics ===\n" +
                    $"started: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                    $"buildGUID={Application.buildGUID}\n" +
                    $"version={Application.version}\n" +
                    $"platform={Application.platform}\n" +
                    $"commandLine={Environment.CommandLine}\n\n");
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning($"[DiagLog] Failed to init: {ex.Message}");
            _logPath = null;
        }
    }

    public static void Log(string stage, string message = null)
    {
        EnsureInitialized();
        if (_logPath == null) return;

        // Example: 2.5 seconds after setup this gives "+2.500s" in the line prefix.
        var elapsed = _stopwatch != null ? _stopwatch.Elapsed.TotalSeconds.ToString("0.000") + "s" : "?";
        var line = $"[{DateTime.Now:HH:mm:ss.fff}] [+{elapsed}] {stage}";
        if (!string.IsNullOrEmpty(message))
            line += $" | {message}";

        try
        {
            lock (_lock) { System.IO.File.AppendAllText(_logPath, line + "\n"); }
        }
        catch { /* best-effort */ }
    }

    public static void LogError(string stage, string message)
    {
        Log($"ERROR: {stage}", message);
    }

    public static void LogException(string stage, Exception ex)
    {
        if (ex == null)
        {
            LogError(stage, "null exception");
            return;
        }

        Log($"EXCEPTION: {stage}", $"{ex.GetType().Name}: {ex.Message}");
        if (ex.StackTrace != null)
        {
            // Each stack frame becomes its own STACK line, and blank pieces left by the split are
            // dropped.
            foreach (var stackLine in ex.StackTrace.Split('\n'))
            {
                var trimmed = stackLine.Trim();
                if (!string.IsNullOrEmpty(trimmed))
                    Log("  STACK", trimmed);
            }
        }

        // Recursion gives nested causes their own entries, tagged by appending " [inner]" to the
        // stage.
        if (ex.InnerException != null)
            LogException($"{stage} [inner]", ex.InnerException);

        if (ex is AggregateException ag)
        {
            // Only the first five aggregate members are logged, and each is expanded recursively
            // with its index in the stage tag.
            for (int i = 0; i < ag.InnerExceptions.Count && i < 5; i++)
                LogException($"{stage} [agg{i}]", ag.InnerExceptions[i]);
        }
    }
}
