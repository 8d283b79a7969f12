// The console program that plays the Unity player's part: `--data DIR` is the phone's storage;
// commands come on standard input, one a line; the screen goes to standard output, Debug.Log to
// standard error.
using System;
using System.IO;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int i = Array.IndexOf(args, "--data");
            var dir = i >= 0 && i + 1 < args.Length ? args[i + 1] : Path.Combine(Path.GetTempPath(), "game-data");
            Player.Boot(Path.GetFullPath(dir));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var output = Player.Execute(line);
                if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
                if (line.Trim() == "quit") return 0;
            }
            Player.Quit();
            return 0;
        }
    }
}
