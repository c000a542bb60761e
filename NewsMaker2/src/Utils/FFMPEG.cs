/*
 * Runs the ffmpeg.exe beside the application to probe media files, transcode, concatenate and grab
 * thumbnails. GetFileInfo runs ffmpeg with only an input and parses its text report into the
 * codec, size and duration fields. Transcode relies on those fields, so TranscodeAsync calls
 * GetFileInfo first and then runs Transcode on a new thread. Transcode turns the time= values in
 * ffmpeg's output into a 0–1 progress value and reports it through four events. The process field
 * is shared with Cancel, which kills whichever transcode or merge is running.
 */
using NewsMaker2.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace NewsMaker2.Utils
{
    /// <summary>
    /// Carries Progress, from 0 to 1, for the progress, completed and canceled events, and Failed
    /// with an Error message for the failed event.
    /// </summary>
    public class TranscodeEventArgs : EventArgs
    {
        public double Progress { get; set; }
        public bool Failed { get; set; }
        public string Error { get; set; }

        public TranscodeEventArgs()
        {
            Failed = false;
        }
    }


    public class FFMPEG
    {
        /// <summary>
        /// The executable must sit in the application's base directory, which ends in a separator,
        /// so plain concatenation is enough.
        /// </summary>
        string ffmpegPath = AppDomain.CurrentDomain.BaseDirectory + "ffmpeg.exe";
        /// <summary>
        /// "?" and 0 remain in these fields when the probe finds no matching stream.
        /// </summary>
        string audioCodec = "?";
        string freq = "?";
        int audioBitRate = 0;
        string videoCodec = "?";
        int videoBitRate = 0;
        int frameWidth = 0;
        int frameHeight = 0;
        long fileSize = 0;
        string inputFile = "";
        double duration = 0;
        /// <summary>
        /// Set only by Transcode and MergeFiles, so Cancel can reach them; GetFileInfo and
        /// GenerateThumbnail use their own local processes.
        /// </summary>
        Process process;
        /// <summary>
        /// Set by Cancel, so that the nonzero exit code of a killed process is not reported as a
        /// failure.
        /// </summary>
        bool canceled;

        public string AudioCodec { get { return audioCodec; } }
        public string Freq { get { return freq; } }
        public int AudioBitRate { get { return audioBitRate; } }
        public string VideoCodec { get { return videoCodec; } }
        public int VideoBitRate { get { return videoBitRate; } }
        public int FrameWidth { get { return frameWidth; } }
        public int FrameHeight { get { return frameHeight; } }
        public long FileSize { get { return fileSize; } }
        public string InputFile { get { return inputFile; } set { inputFile = value; } }
        /// <summary>
        /// Shares its backing field with InputFile.
        /// </summary>
        public string FileName { get { return inputFile; } set { inputFile = value; } }


        public double Duration { get { return duration; } }

        public FFMPEG(string inputFile)
        {
            this.inputFile = inputFile;
        }


        public FFMPEG()
        {
        }

        public event EventHandler<TranscodeEventArgs> TranscodeCompleted;
        public event EventHandler<TranscodeEventArgs> TranscodeProgressUpdated;
        public event EventHandler<TranscodeEventArgs> TranscodeFailed;
        public event EventHandler<TranscodeEventArgs> TranscodeCanceled;

        /// <summary>
        /// Blocks until ffmpeg exits; the file-size read throws for a missing file, and that
        /// exception reaches the caller.
        /// </summary>
        public void GetFileInfo()
        {
            Trace.WriteLine("GetFileInfo: "+inputFile);
            fileSize = new FileInfo(inputFile).Length;

            ProcessStartInfo processInfo = new ProcessStartInfo(ffmpegPath);
            processInfo.UseShellExecute = false;
            processInfo.ErrorDialog = false;
            processInfo.Arguments = "-i \"" + inputFile + "\"";
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardInput = false;
            processInfo.RedirectStandardOutput = true;

            Process process = new Process();
            process.StartInfo = processInfo;
            process.Start();
            System.IO.StreamReader outputStream = process.StandardOutput;
            System.IO.StreamReader errorStream = process.StandardError;
            process.WaitForExit();

            // ffmpeg run with only -i writes its stream report to stderr, so stdout is normally
            // empty and the stderr text is parsed instead.
            string output = outputStream.ReadToEnd();
            if (output == "")
                output = errorStream.ReadToEnd();
            process.Close();

            // For "Audio: aac (LC), 44100 Hz, stereo, fltp, 128 kb/s" this gives codec "aac (LC)",
            // freq "44100" and bitrate 128; Singleline lets the lazy gap cross line ends.
            Regex r = new Regex(":\\s*Audio:\\s*(?<codec>[^,]*),\\s*(?<freq>\\d+)(?:.*?\\s+(?<bitrate>\\d+)\\s+kb/s)?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(output);
            // With no match, the audio fields keep their defaults; a missing bitrate stays 0.
            if (m.Success)
            {
                audioCodec = m.Groups["codec"].Value;
                freq = m.Groups["freq"].Value;
                int.TryParse(m.Groups["bitrate"].Value, out audioBitRate);
            }
            // For "Video: h264 (High), yuv420p, 1920x1080, 4500 kb/s" this gives codec "h264
            // (High)", a 1920 by 1080 frame and bitrate 4500.
            r = new Regex(":\\s*Video:\\s*(?<codec>[^,]*).*?\\s+(?<width>\\d+)x(?<height>\\d+)(?:.*?\\s+(?<bitrate>\\d+)\\s+kb/s)?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            m = r.Match(output);
            if (m.Success)
            {
                videoCodec = m.Groups["codec"].Value;
                // The bitrate is optional (several containers show none on the video line) and
                // stays 0 without it. A parse failure keeps any values already set, so the width
                // can be filled while the height stays 0.
                try
                {
                    int.TryParse(m.Groups["bitrate"].Value, out videoBitRate);
                    frameWidth = int.Parse(m.Groups["width"].Value);
                    frameHeight = int.Parse(m.Groups["height"].Value);
                }
                catch (Exception) { }
            }

            // Becomes -1 when the output has no Duration line, and TranscodeAsync then refuses to
            // start.
            duration = GetDuration(output);
        }

        /// <summary>
        /// Reads the fraction as hundredths, so 00:01:05.50 gives 65.5 seconds; a failed match
        /// gives -1.
        /// </summary>
        private double GetTime(Match m)
        {
            if (m.Success)
            {
                int h = int.Parse(m.Groups["h"].Value);
                int mi = int.Parse(m.Groups["m"].Value);
                int s = int.Parse(m.Groups["s"].Value);
                int ms = int.Parse(m.Groups["ms"].Value);
                return h * 3600 + mi * 60 + s + ms * 0.01;
            }
            return -1;
        }

        private double GetDuration(string output)
        {
            Regex r = new Regex("Duration:\\s*(?<h>\\d+):(?<m>\\d+):(?<s>\\d+)\\.(?<ms>\\d*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(output);
            duration = GetTime(m);
            return duration;
        }

        /// <summary>
        /// The data handlers pass null once a stream closes; returning -1 makes them skip the
        /// progress update.
        /// </summary>
        private double GetStreamTime(string output)
        {
            if (output == null)
            {
                return -1;
            }

            Regex r = new Regex("time=(?<h>\\d+):(?<m>\\d+):(?<s>\\d+)\\.(?<ms>\\d*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(output);
            return GetTime(m);
        }


        /// <summary>
        /// The flag is set before Kill, so Transcode sees it after WaitForExit returns; errors such
        /// as killing an exited process are only traced.
        /// </summary>
        public void Cancel()
        {
            try
            {
                if (process != null)
                {
                    canceled = true;
                    process.Kill();
                    Trace.WriteLine("killed process");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Blocks until ffmpeg exits and returns true only when progress passed 0.95. Progress
        /// events are raised on the threads that read the output, so UI handlers must marshal to
        /// their own thread.
        /// </summary>
        public bool Transcode(string outputFile, int bitRate, int maxHeight, double start, double maxDuration)
        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo(ffmpegPath);
                processInfo.UseShellExecute = false;
                processInfo.ErrorDialog = false;
                var args = new List<string>();
                // Since -ss and -t follow -i, they apply to the output: ffmpeg decodes from the
                // start and discards frames before start.
                args.Add("-i \"" + inputFile + "\"");
                args.Add("-y");
                args.Add("-b:v " + bitRate + "k");
                args.Add("-b:a 128k");
                args.Add("-r 25");
                // en-US keeps a decimal point in any UI culture, and "0.###" keeps three places,
                // so 12.34567 becomes "12.346".
                var culture = new CultureInfo("en-US");
                if (start > 0)
                    args.Add("-ss "+String.Format(culture, "{0:0.###}", start));

                if (maxDuration > 0)
                    args.Add("-t " + String.Format(culture, "{0:0.###}", maxDuration));

                if (maxHeight > 0)
                {
                    // Keeps the aspect ratio with integer division: 1920x1080 at height 480 gives
                    // 853, which is rounded up to 854. A frame height of 0 divides by zero and
                    // ends in TranscodeFailed.
                    int newWidth = frameWidth * maxHeight / frameHeight;
                    if (newWidth % 2 == 1) // required to be multiplier of 2
                        newWidth++;
                    Trace.WriteLine("new size: " + newWidth + " x " + maxHeight);
                    args.Add("-s " + newWidth + "x" + maxHeight);
                }

                // The baseline H.264 profile is requested only for .mp4 output.
                if (Path.GetExtension(outputFile).ToLower() == ".mp4")
                    args.Add("-profile:v baseline");

                args.Add("\"" + outputFile + "\"");
                processInfo.Arguments = String.Join(" ", args);

                Trace.WriteLine("arguments: " + processInfo.Arguments);
                processInfo.CreateNoWindow = true;
                processInfo.RedirectStandardError = true;
                processInfo.RedirectStandardInput = false;
                processInfo.RedirectStandardOutput = true;

                process = new Process();
                process.StartInfo = processInfo;
                // Reset for each run, so a Cancel from an earlier run does not hide a real
                // failure.
                canceled = false;

                double progress = 0;
                string error = null;
                // Progress is elapsed output time against the clip length. That length is
                // maxDuration only when it is shorter than the file after start. For example,
                // time 59 over 120 gives (59+1)/120 = 0.5. The result is capped at 1.
                process.OutputDataReceived += (obj, eventArgs) =>
                    {
                        // The stderr handler below uses the same calculation, since ffmpeg writes
                        // its time= status lines there.
                        double time = GetStreamTime(eventArgs.Data);
                        if (time > 0)
                        {
                            if (maxDuration != 0 && maxDuration < duration - start)
                                progress = (time + 1) / maxDuration;
                            else
                                progress = (time + 1) / (duration - start);

                            if (progress > 1)
                                progress = 1;

                            if (TranscodeProgressUpdated != null)
                            {
                                TranscodeProgressUpdated(this, new TranscodeEventArgs() { Progress = progress });
                            }
                        }
                    };

                // Every stderr line is traced and the last non-null one is kept, because ffmpeg
                // mixes normal status text with errors on stderr.
                process.ErrorDataReceived += (obj, eventArgs) =>
                    {
                        double time = GetStreamTime(eventArgs.Data);
                        Trace.WriteLine("FFMPEG - Error: " + eventArgs.Data);
                        Trace.WriteLine("stream time: " + time);
                        if (eventArgs.Data != null)
                            error = eventArgs.Data;
                        if (time > 0)
                        {
                            if (maxDuration != 0 && maxDuration < duration - start)
                                progress = (time + 1) / maxDuration;
                            else
                                progress = (time + 1) / (duration - start);

                            if (progress > 1)
                                progress = 1;

                            if (TranscodeProgressUpdated != null)
                            {
                                TranscodeProgressUpdated(this, new TranscodeEventArgs() { Progress = progress });
                            }
                        }
                    };

                process.Start();
                // Async reading must begin after Start and keeps the pipes draining, so ffmpeg is
                // not blocked on full buffers.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the async readers to reach end of
                // stream, so progress and error hold their final values.
                process.WaitForExit();
                Trace.WriteLine("Transcode process completed @ " + progress);
                bool failed = process.ExitCode != 0 && !canceled;
                process.Close();
                // Cleared so that a later Cancel finds no process and does nothing.
                process = null;
                // An ffmpeg error ends in TranscodeFailed with its last line. Any other exit below
                // 95%, whether from Cancel or an early stop, counts as canceled rather than completed.
                if (failed)
                    throw new Exception(error);
                if (progress > 0.95)
                {
                    if (TranscodeCompleted != null)
                    {
                        TranscodeCompleted(this, new TranscodeEventArgs() { Progress = progress });
                    }
                }
                else
                {
                    if (TranscodeCanceled != null)
                    {
                        TranscodeCanceled(this, new TranscodeEventArgs() { Progress = progress });
                    }
                }
                return progress > 0.95;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                if (TranscodeFailed != null)
                    TranscodeFailed(this, new TranscodeEventArgs() { Failed = true, Error = ex.Message });

                return false;
            }
        }

        /// <summary>
        /// Requests no scaling or trimming, though the overload below still caps tall sources at
        /// 480 lines.
        /// </summary>
        public bool TranscodeAsync(string outputFile, int bitRate)
        {
            return TranscodeAsync(outputFile, bitRate, 0, 0, 0);
        }

        /// <summary>
        /// Returns false without starting when no duration was found. Otherwise true only means the
        /// worker thread started, and the result arrives through the events. The duration parameter
        /// hides the field, hence this.duration below.
        /// </summary>
        public bool TranscodeAsync(string outputFile, int bitRate, int maxHeight, double start, double duration)
        {
            GetFileInfo();
            if (this.duration <= 0)
                return false;

            Trace.WriteLine("Transcode, original size: " + frameWidth + " x " + frameHeight);
            // A source taller than 480 lines replaces any maxHeight the caller passed; shorter
            // sources keep it.
            if (frameHeight > 480)
            {
                maxHeight = 480;
                Trace.WriteLine("Limit height: " + frameHeight + " -> " + maxHeight);
            }
            Trace.WriteLine("Transcode => " + outputFile);

            // The lambda captures maxHeight after the cap. A new Thread is a foreground thread, so
            // it keeps the application alive until the transcode ends.
            ThreadStart threadStart = () => Transcode(outputFile, bitRate, maxHeight, start, duration);
            System.Threading.Thread trans = new System.Threading.Thread(threadStart);
            trans.Start();

            return true;
        }


        /// <summary>
        /// Writes an ffmpeg concat list to a temp file and joins the inputs with stream copy,
        /// without re-encoding, so the inputs need matching codecs. The call blocks, and Cancel can
        /// kill it through the process field.
        /// </summary>
        public void MergeFiles(List<string> files, string outputFile)
        {
            // create concat file
            string concatFile = Path.GetTempFileName();
            StreamWriter concat = new StreamWriter(concatFile);

            foreach (var file in files)
            {
                // Single quotes are escaped as quote, backslash, quote, quote, so "it's.mp4"
                // becomes file 'it'\''s.mp4'.
                concat.WriteLine("file '" + file.Replace("'", "'\\''") + "'");
            }
            concat.Close();
            Trace.WriteLine("Temp File: " + concatFile);

            ProcessStartInfo processInfo = new ProcessStartInfo(ffmpegPath);
            processInfo.UseShellExecute = false;
            processInfo.ErrorDialog = false;
            // "-safe 0" lets the list hold absolute paths, which the concat demuxer otherwise
            // rejects.
            processInfo.Arguments = String.Format("-f concat -safe 0 -y -i \"{0}\" -c copy \"{1}\"", concatFile, outputFile);
            Trace.WriteLine("arguments: " + processInfo.Arguments);
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardInput = false;
            processInfo.RedirectStandardOutput = true;

            process = new Process();
            process.StartInfo = processInfo;

            process.ErrorDataReceived += (obj, args) => { Trace.WriteLine(args.Data); };
            process.OutputDataReceived += (obj, args) => { Trace.Write(args.Data); };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            process.Close();
            File.Delete(concatFile);

            Trace.WriteLine("merge files completed");
        }

        /// <summary>
        /// Blocks while ffmpeg saves the frame at one second, scaled to maxHeight, with "-1"
        /// keeping the aspect ratio for the width; it uses a local process, so Cancel cannot stop
        /// it.
        /// </summary>
        public void GenerateThumbnail(string videoFile, string thumbFile, int maxHeight)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo(ffmpegPath);
            processInfo.UseShellExecute = false;
            processInfo.ErrorDialog = false;
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardInput = false;
            processInfo.RedirectStandardOutput = true;
            processInfo.Arguments = "-i \"" + videoFile + "\" -y -vframes 1 -ss 00:00:01 -filter:v scale=\"-1:" + maxHeight + "\" \"" + thumbFile + "\"";
            Trace.WriteLine(processInfo.Arguments);

            Process process = new Process();
            process.StartInfo = processInfo;

            process.ErrorDataReceived += (obj, args) => { Trace.WriteLine(args.Data); };
            process.OutputDataReceived += (obj, args) => { Trace.Write(args.Data); };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            process.Close();
        }


    }
}
