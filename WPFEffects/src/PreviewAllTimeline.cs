/*
 * Plays a list of engines back to back as one timeline in seconds, with background music players
 * laid over it. Position always equals seconds since startTime; Run, Seek and SeekToSegment move
 * startTime to keep that true. On each clock tick the timeline moves to the next engine with a
 * positive SelectedDuration once position passes the current engine's End, and it completes when
 * none is left. The tick also swaps music when position leaves the current player's span and
 * drives the current engine with its own local time. Duration is the last engine's End, so the
 * list is expected in time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Diagnostics;


namespace WPFEffects
{
    public class PreviewAllTimeline : VideoTimeline
    {
        /// <summary>
        /// currentIndex indexes this list directly, so CurrentEngine throws on an empty list. Run,
        /// Pause and Stop return early in that case.
        /// </summary>
        private List<Engine> engines = new List<Engine>();
        private List<BackgroundMusicPlayer> backgroundMusicPlayers = new List<BackgroundMusicPlayer>();
        private int currentIndex;

        /// <summary>
        /// Raised with null sender and arguments after the current engine changes.
        /// </summary>
        public EventHandler SegmentChanged;

        /// <summary>
        /// The player whose Start to End span holds position, or null when position falls in a gap.
        /// </summary>
        BackgroundMusicPlayer currentMusicPlayer;

        public List<Engine> Engines
        {
            get { return this.engines; }
        }


        /// <summary>
        /// Wall-clock time that corresponds to position 0.
        /// </summary>
        private DateTime startTime;

        // Constructor 
        public PreviewAllTimeline()
        { }

        // Clock tick : Update.
        protected override void HandleClockTick()
        {

            TimeSpan elapsed = DateTime.Now - this.startTime;
            this.position = elapsed.TotalSeconds;


            if (this.PositionChanged != null)
                this.PositionChanged(this, null);


            // Change the engine.
            if (position > this.CurrentEngine.End)
            {
                // Skips engines with no selected duration. From engine 1, with engine 2 at zero
                // and engine 3 positive, the next engine is 3.
                int nextIndex = currentIndex + 1;
                for (; nextIndex < engines.Count; nextIndex++)
                {
                    if (engines[nextIndex].SelectedDuration.TotalSeconds > 0)
                        break;
                }

                if (nextIndex < engines.Count)
                {
                    Trace.WriteLine("Engine -> " + nextIndex);
                    CurrentEngine.Stop();
                    CurrentEngine.Hide();

                    currentIndex = nextIndex;

                    CurrentEngine.Show();
                    CurrentEngine.Run();

                    if (this.SegmentChanged != null)
                        this.SegmentChanged(null, null);
                }
                else
                {
                    if (Completed != null)
                        Completed(null, null);
                    // Stop also rewinds to 0, and because the state becomes Stopped, this tick
                    // does not update the engine.
                    Stop();
                }
            }

            // Music is switched on its own, when the position passes the current player's end.
            if (currentMusicPlayer != null && position > currentMusicPlayer.End)
            {
                // Dropping the player lets the next step pick the player that covers the new
                // position.
                currentMusicPlayer.Stop();
                currentMusicPlayer = null;
            }

            if (currentMusicPlayer == null)
            {
                this.SelectCurrentMusic();
                if (currentMusicPlayer != null)
                    currentMusicPlayer.Run();
            }


            if (state == TimelineState.Run)
            {
                // Converts timeline time to the engine's own time. With Start 10, ClippingStart 2
                // and position 13, the engine is updated to 5.
                CurrentEngine.Update(elapsed.TotalSeconds - CurrentEngine.Start + CurrentEngine.ClippingStart);
            }
        }


        public List<Engine> SelectableEngines
        {
            // Builds a new filtered list on each read.
            get { return this.Engines.Where(eng => eng.IsSelectable).ToList(); }
        }

        public int CurrentIndex
        {
            get { return this.currentIndex; }
        }

        public Engine CurrentEngine
        {
            get { return engines[currentIndex]; }
        }

        public override double Duration
        {
            get
            {
                if (engines.Count == 0)
                    return 0;

                return engines.Last().End;
            }
        }

        public List<BackgroundMusicPlayer> BackgroundMusicPlayers
        {
            get { return this.backgroundMusicPlayers; }
        }

        /// <summary>
        /// Rewind to the beginning.
        /// </summary>
        public void SeekToBegin()
        {
            // Stops, rewinds and hides every engine, then shows only the first. The new music
            // player is chosen here but only started by Run.
            for (int i = 0; i < engines.Count; i++)
            {
                engines[i].Stop();
                engines[i].Seek(engines[i].ClippingStart);
                engines[i].Hide();
            }

            engines[0].Show();
            currentIndex = 0;

            this.startTime = DateTime.Now;
            this.position = engines[0].Start;

            if (currentMusicPlayer != null)
            {
                currentMusicPlayer.Stop();
                currentMusicPlayer.Seek(0);
            }
            SelectCurrentMusic();
        }

        /// <summary>
        /// Seek to a given segment.
        /// </summary>
        /// <param name="ind">The index of the segment.</param>
        public void SeekToSegment(int ind)
        {
            // Every engine, the target included, is rewound to its clip start. A negative index
            // only rewinds and raises PositionChanged.
            for (int i = 0; i < engines.Count; i++)
            {
                engines[i].Seek(engines[i].ClippingStart);
            }

            if (ind >= 0)
            {
                Trace.WriteLine("Seek to segment: " + ind);
                if (ind == currentIndex)
                {
                    CurrentEngine.Show();
                }
                else
                {
                    CurrentEngine.Stop();
                    CurrentEngine.Hide();

                    currentIndex = ind;
                    CurrentEngine.Show();

                    if (this.SegmentChanged != null)
                        this.SegmentChanged(null, null);
                }

                var time = CurrentEngine.StartTime.TotalSeconds;

                // Back-dates the clock by the target engine's StartTime, so ticks continue from
                // that point.
                startTime = DateTime.Now.Subtract(CurrentEngine.StartTime);
                position = time;

                SelectCurrentMusic();
                // Every player except the chosen one is stopped and rewound. The chosen player is
                // seeked to the offset of the position within its span.
                foreach (var m in backgroundMusicPlayers)
                {
                    if (m != currentMusicPlayer)
                    {
                        m.Stop();
                        m.Seek(0);
                    }
                }

                if (currentMusicPlayer != null)
                    currentMusicPlayer.Seek(time - currentMusicPlayer.Start);


                // While running, the engine and music resume. Otherwise the engine is only updated
                // once so that it shows the frame at that time.
                if (state == TimelineState.Run)
                {
                    CurrentEngine.Run();
                    if (currentMusicPlayer != null)
                        currentMusicPlayer.Run();
                }
                else
                    CurrentEngine.Update(time - engines[ind].Start + engines[ind].ClippingStart);
            }


            if (this.PositionChanged != null)
                this.PositionChanged(this, null);
        }

        public override void Seek(double time)
        {
            int ind = -1;
            // Seek to the current ind.
            // Seek other engines to the begining.
            for (int i = 0; i < engines.Count; i++)
            {
                // The span is half-open, so a time equal to one engine's End selects the next
                // engine. A time at or past the last End finds none, and every engine is only
                // rewound.
                if (engines[i].Start <= time && time < engines[i].End)
                {
                    ind = i;
                    break;
                }
            }

            for (int i = 0; i < engines.Count; i++)
            {
                if (i == ind)
                    continue;
                else
                    engines[i].Seek(engines[i].ClippingStart);
            }

            if (ind >= 0)
            {
                Trace.WriteLine("Seek to segment: " + ind);
                if (ind == currentIndex)
                {
                    CurrentEngine.Seek(time - CurrentEngine.Start + CurrentEngine.ClippingStart);
                    CurrentEngine.Show();
                }
                else
                {
                    engines[ind].Seek(time - engines[ind].Start + engines[ind].ClippingStart);
                    CurrentEngine.Stop();
                    CurrentEngine.Hide();

                    currentIndex = ind;
                    CurrentEngine.Show();

                    if (this.SegmentChanged != null)
                        this.SegmentChanged(null, null);
                }

                // Keeps position equal to seconds since startTime.
                startTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(time));
                position = time;

                SelectCurrentMusic();
                foreach (var m in backgroundMusicPlayers)
                {
                    if (m != currentMusicPlayer)
                    {
                        m.Stop();
                        m.Seek(0);
                    }
                }

                if (currentMusicPlayer != null)
                    currentMusicPlayer.Seek(time - currentMusicPlayer.Start);


                if (state == TimelineState.Run)
                {
                    CurrentEngine.Run();
                    if (currentMusicPlayer != null)
                        currentMusicPlayer.Run();
                }
                else
                    CurrentEngine.Update(time - engines[ind].Start + engines[ind].ClippingStart);
            }


            if (this.PositionChanged != null)
                this.PositionChanged(this, null);
        }

        public void SelectCurrentMusic()
        {
            this.currentMusicPlayer = null;
            foreach (var m in this.backgroundMusicPlayers)
            {
                // Picks the first player whose half-open span holds position.
                if (m.Start <= position && m.End > position)
                {
                    this.currentMusicPlayer = m;
                    break;
                }
            }
        }

        public override void Run()
        {
            if (engines.Count == 0)
                return;
  
            // Back-dates startTime by the current position, so a run after Pause continues from
            // where it stopped.
            this.startTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(position));
            this.timerClock.Start();
            CurrentEngine.Run();
            if (currentMusicPlayer != null)
                currentMusicPlayer.Run();

            this.state = TimelineState.Run;
        }

        public override void Pause()
        {
            if (engines.Count == 0)
                return;

            // Stopping the clock freezes position, because the tick is the only place that
            // advances it.
            this.timerClock.Stop();
            CurrentEngine.Pause();
            state = TimelineState.Paused;
            if (currentMusicPlayer != null)
                currentMusicPlayer.Pause();
        }

        public override void Stop()
        {
            // A second Stop returns at once.
            if (state == TimelineState.Stopped)
                return;
            if (engines.Count == 0)
                return;

            try
            {
                    timerClock.Stop();
                    CurrentEngine.Stop();

                    if (null != currentMusicPlayer)
                        currentMusicPlayer.Stop();

                    state = TimelineState.Stopped;
                    // Called after the state is set to Stopped, so Seek updates the first engine
                    // instead of running it. Any exception is logged and not rethrown.
                    Seek(0);
            }
            catch (Exception expt)
            {
                Trace.WriteLine(expt.Message + "\r\n" + expt.ToString());
            }
        }
    }


}
