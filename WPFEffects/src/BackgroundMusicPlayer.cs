/*
 * Plays one background audio file as a single-track timeline that is built and wired up entirely
 * in the constructor. After that, Run, Pause, Stop and Seek only forward to the timeline's graph
 * controls.
 */
using System;
using System.Collections.Generic;
using BranoVio;

namespace WPFEffects
{
    public class BackgroundMusicPlayer
    {
        public double Start;
        public double End;

        private TimelineBuilderNET audioTimeline;

        /// <summary>
        /// Start and End are stored for callers. Only their difference is used here, as the clip
        /// length passed to AddAudio. For example, start 12 and end 40 give a 28-second clip.
        /// </summary>
        public BackgroundMusicPlayer(string backgroundFile, double start, double end, SortedDictionary<double, double> vols)
        {
            this.Start = start;
            this.End = end;
            this.audioTimeline = new TimelineBuilderNET();
            audioTimeline.CreateTimeline(256, 256, 25, 25);
            audioTimeline.AddAudioTrack();
            audioTimeline.AddAudio(0, backgroundFile, 0, 0, end - start, true, vols, true);

            // Volume effects are built before the graph, so the vols map is part of the graph that
            // Run plays.
            audioTimeline.BuildVolumeEffects();
            audioTimeline.BuildGraph();
        }

        public void Stop()
        {
            audioTimeline.StopGraph();
        }

        public void Pause()
        {
            audioTimeline.PauseGraph();
        }

        public void Seek(double time)
        {
            // A negative time is clamped to 0. Any exception from Seek is traced and not rethrown,
            // so callers are never told a seek failed.
            if (time < 0) time = 0;
            try
            {
                System.Diagnostics.Trace.WriteLine("BackgroundMusicPlayer Seek: " + time);
                audioTimeline.Seek(time);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

        public void Run()
        {
            audioTimeline.RunGraph();
        }
    }
}
