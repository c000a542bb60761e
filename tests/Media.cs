using System;
using System.Diagnostics;
using System.IO;

namespace DorriRo.Tests
{
    /// <summary>Links ffmpeg.exe beside the tests (where FFMPEG.cs looks) and makes clips with lavfi sources.</summary>
    static class Media
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "dorriro-tests-" + Process.GetCurrentProcess().Id);

        static Media()
        {
            Directory.CreateDirectory(Dir);
            string link = AppDomain.CurrentDomain.BaseDirectory + "ffmpeg.exe";
            if (!File.Exists(link))
                Process.Start("ln", "-sf /usr/bin/ffmpeg \"" + link + "\"").WaitForExit();
        }

        /// <summary>A clip of the given length and size with a tone, made by the installed ffmpeg from lavfi sources.</summary>
        public static string Clip(string name, double seconds, int width, int height)
        {
            string path = Path.Combine(Dir, name);
            string args = string.Format(System.Globalization.CultureInfo.InvariantCulture, "-y -loglevel error -f lavfi -i testsrc=duration={0}:size={1}x{2}:rate=25 -f lavfi -i sine=duration={0} -shortest -pix_fmt yuv420p \"{3}\"", seconds, width, height, path);
            Process.Start(new ProcessStartInfo("ffmpeg", args) { UseShellExecute = false }).WaitForExit();
            return path;
        }
    }
}
