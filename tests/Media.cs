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

        /// <summary>Runs the installed ffmpeg with lavfi inputs and returns the output path.</summary>
        public static string Make(string name, string args)
        {
            string path = Path.Combine(Dir, name);
            var p = Process.Start(new ProcessStartInfo("ffmpeg", "-y -loglevel error " + args + " \"" + path + "\"") { UseShellExecute = false });
            p.WaitForExit();
            return path;
        }

        /// <summary>A clip of the given length and size with a tone.</summary>
        public static string Clip(string name, double seconds, int width, int height)
        {
            return Make(name, string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "-f lavfi -i testsrc=duration={0}:size={1}x{2}:rate=25 -f lavfi -i sine=duration={0} -shortest -pix_fmt yuv420p", seconds, width, height));
        }
    }
}
