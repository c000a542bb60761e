// Stand-in for the native BranoVio engine: the DirectShow graphs (webcam preview, capture, DES timelines and their
// transcode), the capture devices and the media probe. Nothing is rendered or captured; the engine objects and entry
// points below keep only the state the managed wrappers read back (sizes, total time, track handles, play position,
// graph) and post the completion event to the timeline's notify window once a run has played it through. A capture
// leaves at its output file a placeholder holding only how many seconds it ran (plain text), and the media probe
// reads that back as the clip's length; any other file probes as empty.
// Blocks come from one allocator family (the process heap) and are handed out zeroed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using BranoVio;

namespace BranoVio
{
    // Fields sit where ClipInfoNET reads them by offset.
    [StructLayout(LayoutKind.Explicit, Size = 88)]
    internal unsafe struct ClipInfo
    {
        [FieldOffset(32)] internal bool hasVideo;
        [FieldOffset(48)] internal double videoDuration;
        [FieldOffset(57)] internal bool hasAudio;
        [FieldOffset(64)] internal double audioDuration;

        // A capture's placeholder has video and sound of the length it holds; other files keep zeros.
        internal int Initialize(char* fileName)
        {
            string file = new string(fileName);
            double seconds;
            if (File.Exists(file) && double.TryParse(File.ReadAllText(file), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                hasVideo = hasAudio = true;
                videoDuration = audioDuration = seconds;
            }
            return 0;
        }
        internal void ReSet() { }
        internal void UnInitialize() { }
    }

    internal unsafe struct DevicesManager
    {
        // The devices this machine stands in with: one webcam and one microphone.
        static readonly string[] videoNames = { "BranoVio Stand-in Camera" }, audioNames = { "BranoVio Stand-in Microphone" };
        internal int videoCount, audioCount;
        internal DevicesManager* Construct() { fixed (DevicesManager* p = &this) return p; }
        internal int QueryVideoDevices() { videoCount = videoNames.Length; return 0; }
        internal int QueryAudioDevices() { audioCount = audioNames.Length; return 0; }
        internal string GetVideoDeviceName(int i) { return videoNames[i]; }
        internal string GetAudioDeviceName(int i) { return audioNames[i]; }
    }

    // Fields sit where Module1 reads them by offset (enableVMR: SetVideoRendererEnabled).
    [StructLayout(LayoutKind.Explicit, Size = 104)]
    internal struct GraphBuilder
    {
        [FieldOffset(16)] internal int width;
        [FieldOffset(20)] internal int height;
        [FieldOffset(84)] internal bool enableVMR;
    }

    // Fields sit where Module1 reads them by offset (HasGraph, GetFrameWidth/Height, GetDuration, SetVideoRendererEnabled).
    [StructLayout(LayoutKind.Explicit, Size = 176)]
    internal unsafe struct TimelineBuilder
    {
        [FieldOffset(0)] internal int m_hwndNotify;
        [FieldOffset(4)] internal uint m_msgNotify;
        [FieldOffset(8)] internal int m_nEvent;
        [FieldOffset(12)] internal int m_nRun;
        [FieldOffset(16)] internal long m_rtRunStart;
        [FieldOffset(24)] internal void* m_pGraph;
        [FieldOffset(32)] internal long m_rtPosition;
        [FieldOffset(40)] internal int m_nTracks;
        [FieldOffset(44)] internal bool m_bRunning;
        [FieldOffset(56)] internal int m_nWidth;
        [FieldOffset(60)] internal int m_nHeight;
        [FieldOffset(88)] internal long m_rtTotalTimeLarge;
        [FieldOffset(96)] internal bool m_bEnableVideoRenderer;
        [FieldOffset(97)] internal bool m_bEnableAudioRenderer;
    }

    internal unsafe struct FrameObserver
    {
        // The managed observer sits behind the handle 4 bytes in, where Module1 looks for it.
        internal static FrameObserver* Construct(void* mem, FrameObserverNET owner)
        {
            Module1.SetHandleTarget(Module1.AllocateHandle((FrameObserverHandle*)((byte*)mem + 4)), owner);
            return (FrameObserver*)mem;
        }
    }

    internal unsafe struct FXTrack
    {
        // No face tracker here: the block stays as allocated.
        internal static IFXTrack* Construct(void* mem) { return (IFXTrack*)mem; }
    }
}

internal unsafe partial class Module1
{
    const int E_ABORT = -2147467260;

    internal static void* New(uint size) { byte* p = (byte*)Marshal.AllocHGlobal((int)size); for (uint i = 0; i < size; ++i) p[i] = 0; return p; }
    internal static void delete(void* p) { Marshal.FreeHGlobal((IntPtr)p); }
    internal static void* AllocateBlock(uint size) { return New(size); }
    internal static void FreeMemoryBlock(void* p) { delete(p); }
    internal static void* AllocateArray(uint size) { return New(size); }
    internal static void FreeArray(void* p) { delete(p); }
    internal static void Sleep(uint ms) { System.Threading.Thread.Sleep((int)ms); }
    internal static uint timeGetTime() { return (uint)Environment.TickCount; }

    // Webcam preview: the graph takes the size asked for.
    internal static GraphBuilder* ConstructGraphBuilder(GraphBuilder* mem, DevicesManager* devices, IFrameObserver* observer) { return mem; }
    internal static int SetVideoDevice(GraphBuilder* g, char* name) { return 0; }
    internal static int BuildGraph(GraphBuilder* g, int width, int height) { g->width = width; g->height = height; return 0; }
    internal static int BuildAudioGraph(GraphBuilder* g) { return 0; }
    internal static int RunGraph(GraphBuilder* g) { return 0; }
    internal static int PauseGraph(GraphBuilder* g, bool wait) { return 0; }
    internal static int StopGraph(GraphBuilder* g) { return 0; }
    internal static void DestroyGraph(GraphBuilder* g) { }
    internal static int GetSoundLevel(GraphBuilder* g) { return 0; }
    internal static int ShowVideoPropPage(GraphBuilder* g, int hwnd) { return 0; }

    // Capture: the virtual camera stream and the ASF writer are not part of the stand-in. Each graph keeps its output
    // file and when it started; stopping writes the placeholder there.
    static readonly Dictionary<IntPtr, string> captureFiles = new Dictionary<IntPtr, string>();
    static readonly Dictionary<IntPtr, DateTime> captureStarts = new Dictionary<IntPtr, DateTime>();
    internal static RecordGraphBuilder* ConstructRecordGraphBuilder(RecordGraphBuilder* mem, DevicesManager* devices) { return mem; }
    internal static int SetProfileFile(RecordGraphBuilder* r, char* profile) { return 0; }
    internal static int SetAudioDevice(RecordGraphBuilder* r, char* name) { return 0; }
    internal static int BuildCaptureGraphVirtualCam(RecordGraphBuilder* r, int width, int height, char* outputFile) { captureFiles[(IntPtr)r] = new string(outputFile); return 0; }
    internal static int RunCaptureGraph(RecordGraphBuilder* r) { captureStarts[(IntPtr)r] = DateTime.UtcNow; return 0; }
    internal static int StopCaptureGraph(RecordGraphBuilder* r)
    {
        DateTime start;
        if (captureStarts.TryGetValue((IntPtr)r, out start))
            File.WriteAllText(captureFiles[(IntPtr)r], (DateTime.UtcNow - start).TotalSeconds.ToString(CultureInfo.InvariantCulture));
        captureStarts.Remove((IntPtr)r);
        return 0;
    }
    internal static int SelfDiagnose(RecordGraphBuilder* r) { return 0; }
    internal static void SetVirtualCamObserver(int stream, IFrameObserver* observer) { }

    internal static FrameProcessor* ConstructFrameProcessor(FrameProcessor* mem, FrameProcessorWPF owner)
    {
        SetProcessorTarget(AllocateProcessorHandle((FrameProcessorHandle*)((byte*)mem + 4)), owner);
        return mem;
    }

    // Timelines: times are kept in 100 ns units, like the engine's own.
    internal static TimelineBuilder* ConstructTimelineBuilder(TimelineBuilder* mem, IFrameObserver* observer) { return mem; }
    internal static void TimelineBuilderSetNotifyWindow(TimelineBuilder* t, int hwnd, uint msg) { t->m_hwndNotify = hwnd; t->m_msgNotify = msg; }
    internal static int TimelineBuilderCreateTimeline(TimelineBuilder* t, int width, int height, double vidFrameRate, double audFrameRate)
    {
        t->m_nWidth = width; t->m_nHeight = height;
        TimelineBuilderRemoveAllTracks(t);
        return 0;
    }
    internal static IAMTimelineTrack* TimelineBuilderAddVideoTrack(TimelineBuilder* t) { return (IAMTimelineTrack*)++t->m_nTracks; }
    internal static IAMTimelineTrack* TimelineBuilderAddAudioTrack(TimelineBuilder* t) { return (IAMTimelineTrack*)++t->m_nTracks; }
    // A duration of 0 adds the clip whole, from clipStart.
    internal static int TimelineBuilderAddClip(TimelineBuilder* t, ClipInfo* clip, double clipStart, double duration, double timelineDuration, bool video, bool audio)
    {
        return TimelineBuilderAddBlank(t, duration > 0 ? duration : Math.Max(0, clip->videoDuration - clipStart));
    }
    internal static int TimelineBuilderAddClipOverlap(TimelineBuilder* t, ClipInfo* clip, double overlap, int flags) { return 0; }
    internal static int TimelineBuilderAddBlank(TimelineBuilder* t, double duration) { t->m_rtTotalTimeLarge += (long)(duration * 1e7); return 0; }
    internal static int TimelineBuilderAddColorSource(TimelineBuilder* t, uint argb, double duration) { return TimelineBuilderAddBlank(t, duration); }
    internal static int TimelineBuilderAddAudio(TimelineBuilder* t, int track, char* file, double clipStart, double start, double end, bool loop, double* times, double* volumes, int count, bool fade)
    {
        t->m_rtTotalTimeLarge = Math.Max(t->m_rtTotalTimeLarge, (long)(end * 1e7));
        return 0;
    }
    internal static int TimelineBuilderBuildVolumeEffects(TimelineBuilder* t) { return 0; }
    internal static int TimelineBuilderSetProfileFile(TimelineBuilder* t, char* profile) { return 0; }
    internal static int TimelineBuilderSetSyncClock(TimelineBuilder* t, TimelineBuilder* master, double offset) { return 0; }
    // The builder stands in for its own graph.
    internal static int TimelineBuilderBuildGraph(TimelineBuilder* t) { t->m_pGraph = t; return 0; }
    internal static int TimelineBuilderBuildTranscodeGraph(TimelineBuilder* t, char* outputFile, FrameProcessor* processor) { return TimelineBuilderBuildGraph(t); }
    internal static void TimelineBuilderDestroyGraph(TimelineBuilder* t) { TimelineBuilderStopGraph(t); t->m_pGraph = null; }
    internal static void TimelineBuilderDestroyTimeline(TimelineBuilder* t) { TimelineBuilderRemoveAllTracks(t); }
    internal static void TimelineBuilderRemoveAllTracks(TimelineBuilder* t) { t->m_nTracks = 0; t->m_rtTotalTimeLarge = 0; t->m_rtPosition = 0; }
    internal static void TimelineBuilderResetAllTracks(TimelineBuilder* t) { }
    internal static void TimelineBuilderDisableClock(TimelineBuilder* t) { }

    internal static long TimelineBuilderPosition(TimelineBuilder* t)
    {
        return t->m_bRunning ? Math.Min(t->m_rtTotalTimeLarge, t->m_rtPosition + DateTime.UtcNow.Ticks - t->m_rtRunStart) : t->m_rtPosition;
    }
    internal static double TimelineBuilderGetCurrentPosition(TimelineBuilder* t) { return TimelineBuilderPosition(t) / 1e7; }

    /// <summary>
    /// Plays from the current position; once the rest of the timeline has elapsed the notify window gets its message,
    /// unless the run was stopped, paused or moved meanwhile.
    /// </summary>
    internal static int TimelineBuilderRunGraph(TimelineBuilder* t)
    {
        if (t->m_bRunning) return 0;
        t->m_bRunning = true;
        t->m_rtRunStart = DateTime.UtcNow.Ticks;
        int run = ++t->m_nRun;
        IntPtr builder = (IntPtr)t;
        uint msg = t->m_msgNotify;
        Control window = Control.FromHandle((IntPtr)t->m_hwndNotify);
        if (window != null)
            Task.Delay(TimeSpan.FromTicks(t->m_rtTotalTimeLarge - t->m_rtPosition)).ContinueWith(_ => window.BeginInvoke(new Action(() =>
            {
                TimelineBuilder* tb = (TimelineBuilder*)builder;
                if (window.IsDisposed || tb->m_nRun != run) return;
                tb->m_rtPosition = tb->m_rtTotalTimeLarge;
                tb->m_bRunning = false;
                tb->m_nEvent = 1; // EC_COMPLETE
                Message m = Message.Create(window.Handle, (int)msg, IntPtr.Zero, IntPtr.Zero);
                window.WindowTarget.OnMessage(ref m);
            })));
        return 0;
    }
    internal static int TimelineBuilderPauseGraph(TimelineBuilder* t)
    {
        t->m_rtPosition = TimelineBuilderPosition(t);
        t->m_bRunning = false;
        ++t->m_nRun;
        return 0;
    }
    internal static int TimelineBuilderPauseGraphAndWait(TimelineBuilder* t) { return TimelineBuilderPauseGraph(t); }
    internal static int TimelineBuilderStopGraph(TimelineBuilder* t) { return TimelineBuilderPauseGraph(t); }
    internal static int TimelineBuilderStopWhenReady(TimelineBuilder* t) { return TimelineBuilderPauseGraph(t); }
    internal static int TimelineBuilderWaitForCompletion(TimelineBuilder* t) { return 0; }
    internal static int TimelineBuilderSeek(TimelineBuilder* t, double time)
    {
        bool running = t->m_bRunning;
        TimelineBuilderPauseGraph(t);
        t->m_rtPosition = Math.Min(t->m_rtTotalTimeLarge, (long)(time * 1e7));
        return running ? TimelineBuilderRunGraph(t) : 0;
    }
    internal static int TimelineBuilderSeekToBegin(TimelineBuilder* t) { return TimelineBuilderSeek(t, 0); }
    internal static int TimelineBuilderGetEvent(TimelineBuilder* t, int* code, int* param1, int* param2)
    {
        if (t->m_nEvent == 0) return E_ABORT;
        *code = t->m_nEvent; *param1 = 0; *param2 = 0;
        t->m_nEvent = 0;
        return 0;
    }
}
