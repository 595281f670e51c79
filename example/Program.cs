// The start, the host's part and no more: loads the plug-in through the stand-in chainloader,
// starts the stand-in world with a local player, runs frames, and runs each line of standard
// input as a console command, printing what the console and the log print.
using System;
using System.IO;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        // The game's language and the config folder are the host's settings.
        string language = Environment.GetEnvironmentVariable("GAME_LANGUAGE");
        if (!string.IsNullOrEmpty(language)) Localization.s_standInLanguage = language;
        BepInEx.Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        Terminal.LinePrinted += line => System.Console.WriteLine("> " + line);

        StandIn.Host.Start(Path.Combine(AppContext.BaseDirectory, "plugins", "Ragnaroll.dll"));
        StandIn.Host.RunFrames(10);

        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            StandIn.Host.Command(line);
            StandIn.Host.RunFrames(10);
        }
        StandIn.Host.Quit();
        return 0;
    }
}
