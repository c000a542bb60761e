/*
 * Drives the FFMPEG wrapper on short clips that Media.Clip makes under Media.Dir. It covers
 * probing, synchronous and asynchronous transcoding, failure, cancellation, merging and
 * thumbnails. Probe calls GetFileInfo, which must run before the info properties are read. Follow
 * subscribes to the three outcome events before a run starts and collects the ones that fire, so
 * each test can assert that exactly one outcome was raised.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NewsMaker2.Utils;
using Xunit;

namespace DorriRo.Tests
{
    public class FFMPEGTests
    {
        [Fact]
        public void ProbeReadsDurationAndFrameSize()
        {
            // A two-second 320x240 clip. Its duration is compared to one decimal place.
            var ff = Probe(Media.Clip("probe.mp4", 2, 320, 240));
            Assert.Equal(2.0, ff.Duration, 1);
            Assert.Equal(320, ff.FrameWidth);
            Assert.Equal(240, ff.FrameHeight);
            // Codec strings may carry more text after a space, so only the first word is compared.
            Assert.Equal("aac", ff.AudioCodec.Split(' ')[0]);
            Assert.Equal("h264", ff.VideoCodec.Split(' ')[0]);
            Assert.Equal("44100", ff.Freq);
            Assert.True(ff.AudioBitRate > 0 && ff.VideoBitRate > 0);
            Assert.True(ff.FileSize > 0);
            // a video stream line with no bitrate (Matroska's) still gives the frame size
            Assert.Equal(120, Probe(Media.Clip("nobitrate.mkv", 2, 160, 120)).FrameHeight);
            // no Duration line for what is not media
            string text = Path.Combine(Media.Dir, "probe.txt");
            File.WriteAllText(text, "not media");
            // Running GetFileInfo on a file that is not media leaves Duration at -1.
            Assert.Equal(-1, Probe(text).Duration);
        }

        // A complete output is reported complete with no progress subscriber (as ProjectSync runs it), also when it starts past 0.
        [Fact]
        public void TranscodeCompletesFromStart()
        {
            var ff = Probe(Media.Clip("start.mp4", 3, 160, 120));
            string output = Path.Combine(Media.Dir, "start-out.mp4");
            var outcome = Follow(ff);
            // With a three-second input and a start of 2, about one second of output is left,
            // which the duration range below expects, at a frame height of 60.
            Assert.True(ff.Transcode(output, 200, 60, 2, 0));
            Assert.Equal(new[] { "completed" }, outcome);
            var result = Probe(output);
            Assert.InRange(result.Duration, 0.95, 1.1);
            Assert.Equal(60, result.FrameHeight);
        }

        [Fact]
        public void TranscodeAsyncReportsProgressAndCompletes()
        {
            var ff = new FFMPEG(Media.Clip("async.mp4", 2, 160, 120));
            var outcome = Follow(ff);
            double progress = 0;
            ff.TranscodeProgressUpdated += (s, e) => progress = e.Progress;
            Assert.True(ff.TranscodeAsync(Path.Combine(Media.Dir, "async-out.mp4"), 200, 60, 1, 0));
            // TranscodeAsync returns at once, so the test waits up to 20 seconds for any outcome
            // event before asserting.
            SpinWait.SpinUntil(() => outcome.Count > 0, 20000);
            Assert.Equal(new[] { "completed" }, outcome);
            // The last progress report must be exactly 1.0 by the time completion is raised.
            Assert.Equal(1.0, progress);
            Assert.InRange(Probe(Path.Combine(Media.Dir, "async-out.mp4")).Duration, 0.95, 1.1);
        }

        [Fact]
        public void BadInputRaisesFailedWithFfmpegError()
        {
            string bad = Path.Combine(Media.Dir, "bad.txt");
            File.WriteAllText(bad, "not media");
            var ff = new FFMPEG(bad);
            var outcome = Follow(ff);
            // Transcode returns false and raises only the Failed event, whose error text carries
            // ffmpeg's own message.
            Assert.False(ff.Transcode(Path.Combine(Media.Dir, "bad.mp4"), 200, 0, 0, 0));
            Assert.Contains("Invalid data found", Assert.Single(outcome));
        }

        [Fact]
        public void CancelKillsTheRun()
        {
            // ffmpeg waits on an empty pipe until it is killed
            string fifo = Path.Combine(Media.Dir, "never.ts");
            // mkfifo creates a named pipe with no writer, so reading it blocks. This test needs a
            // system that provides mkfifo.
            Process.Start("mkfifo", "\"" + fifo + "\"").WaitForExit();
            var ff = new FFMPEG(fifo);
            var outcome = Follow(ff);
            bool result = true;
            var run = new Thread(() => result = ff.Transcode(Path.Combine(Media.Dir, "never.mp4"), 200, 0, 0, 0));
            run.Start();
            // Cancel is retried every 200 ms, up to 50 times, until the run thread ends, because
            // the process may not have started at the first call.
            for (int i = 0; i < 50 && !run.Join(200); i++)
                ff.Cancel();
            Assert.False(result);
            Assert.Equal(new[] { "canceled" }, outcome);
        }

        [Fact]
        public void MergeFilesJoinsClips()
        {
            string output = Path.Combine(Media.Dir, "merged.mp4");
            new FFMPEG().MergeFiles(new List<string> { Media.Clip("m1.mp4", 1, 160, 120), Media.Clip("m2.mp4", 2, 160, 120) }, output);
            // Clips of one and two seconds merge to about three seconds.
            Assert.InRange(Probe(output).Duration, 2.9, 3.2);
        }

        [Fact]
        public void ThumbnailHasRequestedHeight()
        {
            string thumb = Path.Combine(Media.Dir, "thumb.png");
            new FFMPEG().GenerateThumbnail(Media.Clip("thumb.mp4", 2, 160, 120), thumb, 60);
            byte[] png = File.ReadAllBytes(thumb);
            // In a PNG, bytes 16 to 23 hold the IHDR width and then the height as big-endian
            // 32-bit values. Bytes 22 and 23 are the low half of the height.
            Assert.Equal(60, png[22] << 8 | png[23]); // IHDR height
        }

        static FFMPEG Probe(string file)
        {
            var ff = new FFMPEG(file);
            ff.GetFileInfo();
            return ff;
        }

        /// <summary>Lists the outcome events as they fire.</summary>
        static List<string> Follow(FFMPEG ff)
        {
            // Handlers run on whichever thread raises the event. The list is returned live, so
            // callers read it only after the run ends.
            var outcome = new List<string>();
            ff.TranscodeCompleted += (s, e) => outcome.Add("completed");
            ff.TranscodeCanceled += (s, e) => outcome.Add("canceled");
            ff.TranscodeFailed += (s, e) => outcome.Add("failed: " + e.Error);
            return outcome;
        }
    }
}
