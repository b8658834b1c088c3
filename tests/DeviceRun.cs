// Test helper: runs the device stand-in (Device.dll) as a process fed a script of commands, and keeps what it printed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    public sealed class DeviceRun
    {
        // A closed port: the app finds no server there.
        public const string NoServer = "http://127.0.0.1:9/login/Handler/Mobile2.ashx";

        public string Output { get; private set; }
        public string Errors { get; private set; }
        public int ExitCode { get; private set; }

        // Starts the device on a fresh data folder (or the one given), writes the script to its
        // standard input and waits for it to end.
        public static DeviceRun Start(string script, string server = NoServer, string dataDir = null)
        {
            bool fresh = dataDir == null;
            dataDir ??= Path.Combine(Path.GetTempPath(), "talrevio-device-" + Guid.NewGuid().ToString("N"));
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardInputEncoding = new System.Text.UTF8Encoding(false),
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Device.dll"));
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(dataDir);
            info.Environment["TALREVIO_SERVER"] = server;
            try
            {
                using var process = Process.Start(info);
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(script);
                process.StandardInput.Close();
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the device did not end within 2 minutes:\n" + output.Result);
                }
                return new DeviceRun { Output = output.Result, Errors = errors.Result, ExitCode = process.ExitCode };
            }
            finally
            {
                if (fresh && Directory.Exists(dataDir))
                {
                    Directory.Delete(dataDir, true);
                }
            }
        }

        // The screen printed at start, before the first command.
        public string First
        {
            get { return Output.Split("\n> ")[0]; }
        }

        // What the device printed after the n-th (from 0) command line that starts with `command`.
        public string After(string command, int n = 0)
        {
            var parts = Output.Split("\n> ").Skip(1).Where(p => p.StartsWith(command)).ToList();
            if (n >= parts.Count)
            {
                throw new InvalidOperationException("no output after \"" + command + "\" #" + n + "\n" + Report());
            }
            string part = parts[n];
            return part.Substring(part.IndexOf('\n') + 1);
        }

        // Everything, for an assertion's message.
        public string Report()
        {
            return "exit code " + ExitCode + "\n--- output\n" + Output + "\n--- errors\n" + Errors;
        }
    }
}
