using System;
using System.Windows.Threading;

namespace WPFEffects
{
    /// <summary>
    /// Stopped comes first, so a new timeline or engine starts out stopped.
    /// </summary>
    public enum TimelineState
    {
        Stopped,
        Run,
        Paused
    }

    public enum EngineState
    {
        Stopped,
        Run,
        Paused
    }

    /// <summary>
    /// A timeline played on the wall clock. timerClock ticks at 25 fps, the frame rate of the
    /// engines' timelines, and each tick calls HandleClockTick; the derived class starts and
    /// stops the clock and moves position and state.
    /// </summary>
    public abstract class VideoTimeline
    {
        protected double position;
        protected TimelineState state;
        protected DispatcherTimer timerClock;

        public EventHandler PositionChanged;
        public EventHandler Completed;

        public TimelineState State { get { return state; } }
        public abstract double Duration { get; }

        public VideoTimeline()
        {
            timerClock = new DispatcherTimer();
            timerClock.Interval = TimeSpan.FromMilliseconds(40);
            timerClock.Tick += delegate(object sender, EventArgs e) { HandleClockTick(); };
        }

        protected abstract void HandleClockTick();
        public abstract void Run();
        public abstract void Pause();
        public abstract void Stop();
        public abstract void Seek(double time);
    }
}
