using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SnowParking.Tests
{
    /// <summary>
    /// Starts the app as the README does, in its own process on the phone's stand-in, with its own
    /// preferences file, its own notices server and the given settings, types the lines and returns
    /// what the phone printed.
    /// </summary>
    public sealed class PhoneRun : IDisposable
    {
        public PhoneRun()
        {
            PreferencesFile = Path.Combine(Path.GetTempPath(), $"snowparking-{Guid.NewGuid():N}.tsv");
            Settings["ESSENTIALS_PREFERENCES"] = PreferencesFile;
            Settings["SNOW_STATUS_URL"] = Server.Url;
        }

        public NoticesServer Server { get; } = new NoticesServer();

        public string PreferencesFile { get; }

        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        public string Run(params string[] lines)
        {
            var host = Path.Combine(AppContext.BaseDirectory, "SnowParking.Host.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{host}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (var setting in Settings) start.Environment[setting.Key] = setting.Value;

            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                foreach (var line in lines) process.StandardInput.WriteLine(line);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000)) process.Kill();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            File.Delete(PreferencesFile);
        }
    }
}
