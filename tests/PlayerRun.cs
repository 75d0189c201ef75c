using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Starts the player as a user would, feeds it commands and returns what it printed on standard output.
/// </summary>
public static class PlayerRun
{
    /// <summary>What a user types on the first start: an access code that LoginView accepts.</summary>
    public const string Code = "type LoginView/Input ahyi\ntap LoginView/Continue\n";

    public static string NewPrefs()
    {
        return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
    }

    public static string Run(string script, string prefsFile = null, string music = null, string mic = null)
    {
        string args = "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" --prefs \"" + (prefsFile ?? NewPrefs()) + "\"";
        if (music != null) args += " --music \"" + music + "\"";
        if (mic != null) args += " --mic \"" + mic + "\"";
        var start = new ProcessStartInfo("dotnet", args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        using (Process player = Process.Start(start))
        {
            var errors = player.StandardError.ReadToEndAsync();
            player.StandardInput.Write(script.Replace("\r", "") + "\n");
            player.StandardInput.Close();
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            errors.Wait();
            return output;
        }
    }
}
