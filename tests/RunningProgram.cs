/*
 * Starts a project executable under mono with standard input, output and error redirected. Every
 * output line, with error lines prefixed by ERR, goes into one list that the process reader
 * threads fill. WaitFor walks that list with a cursor that only moves forward, so successive calls
 * find lines in the order they were printed. The assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace allano
{
    // A program of the project run under mono, typed to through its standard input and read through its standard output.
    sealed class RunningProgram : IDisposable
    {
        readonly Process process;
        readonly List<string> lines = new List<string>();
        int next;

        public RunningProgram(string exe, string arguments = "")
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Puts the stubs/bin folder four levels above the test directory first on PATH, so
            // programs that the started program runs by name are looked up there first.
            start.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(Directory, "../../../../stubs/bin")) + Path.PathSeparator + start.EnvironmentVariables["PATH"];
            process = Process.Start(start);
            // The handlers run on other threads, so every access to lines takes its lock. A null
            // Data marks the end of the stream and is not stored.
            process.OutputDataReceived += (sender, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            process.ErrorDataReceived += (sender, e) => { lock (lines) if (e.Data != null) lines.Add("ERR " + e.Data); };
            process.BeginErrorReadLine();
        }

        public static string Directory => AppDomain.CurrentDomain.BaseDirectory;

        public void Type(string line) => process.StandardInput.WriteLine(line);

        // The next line printed that starts with the given text.
        public string WaitFor(string start)
        {
            // Polls every 50 ms for up to 30 seconds, each time scanning only lines not yet
            // examined.
            for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(50))
                lock (lines)
                    for (; next < lines.Count; next++)
                        if (lines[next].StartsWith(start))
                            return lines[next++];
            lock (lines)
                throw new TimeoutException("no line starting with " + start + " in:\n" + string.Join("\n", lines));
        }

        public string Previous(string line)
        {
            // For lines [path, html], LastIndexOf(html) is 1 and the path at 0 is returned. A line
            // that is not found gives index -2, which throws ArgumentOutOfRangeException.
            lock (lines)
                return lines[lines.LastIndexOf(line) - 1];
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.Dispose();
        }
    }
}
