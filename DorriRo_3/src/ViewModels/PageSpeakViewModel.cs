/*
 * Drives a page where the user records and plays back answers to questions built from a loaded
 * project. Load reads the project, keeps its segments, gives each typed segment its own effects
 * engine on RootGrid, and makes a Question for every segment of code webcam. Choosing
 * SelectedQuestion stops playback, hides and detaches every other engine, and attaches the chosen
 * one to the grid with the app's webcam frame; the engine field then points at it. Recording runs
 * PrepareRecord, StartRecord, StopRecord, and playback runs StartPlayback and StopPlayback. Each
 * of these sets State, whose setter raises changes for all the derived button properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NewsMaker2.Models;
using NotifyPropertyChanged = DorriRo_SDK.Models.NotifyPropertyChanged;

namespace DorriRo_3.ViewModels
{
public class PageSpeakViewModel : NotifyPropertyChanged
{
    #region Properties

    /// <summary>
    /// Read on every use; the as cast yields null if the current application is not an App.
    /// </summary>
    private App app { get { return Application.Current as App; } }

    private Grid rootGrid = null;
    /// <summary>
    /// Must be set before Load, because each engine is built on this grid, and before a question is
    /// selected, because selection attaches the engine to it.
    /// </summary>
    public Grid RootGrid
    {
        get { return rootGrid; }
        set
        {
            rootGrid = value;
        }
    }

    Project project = new Project();

    private List<Question> questions = new List<Question>();
    public List<Question> Questions
    {
        get { return questions; }
    }

    Question selectedQuestion = null;
    public Question SelectedQuestion
    {
        get { return selectedQuestion; }
        set
        {
            // Assigning the current question again does nothing, so playback is not stopped and
            // nothing is re-attached.
            if (selectedQuestion != value)
            {
                // Runs before the field changes, while engine still refers to the old question's
                // engine, so the old playback is the one stopped.
                if (selectedQuestion != null)
                    StopPlayback();

                selectedQuestion = value;

                // Update question selections
                foreach (Question question in questions)
                {
                    // Setting null matches no question, so every engine is detached and hidden
                    // while the engine field keeps its previous value.
                    if (question != selectedQuestion)
                    {
                        question.IsSelected = false;
                        if (question.Segment.Engine != null)
                        {
                            question.Segment.Engine.Detach();
                            question.Segment.Engine.Hide();
                        }
                    }
                    else
                    {
                        // Attach the camera object event to this one
                        question.IsSelected = true;
                        // This engine is the one the playback and record methods use.
                        engine = selectedQuestion.Segment.Engine;
                        engine.Detach();
                        engine.Attach(rootGrid);
                        engine.Show();
                        engine.WebcamFrame = app.GraphBuilder.FrameObserver.Frame;
                    }
                }

                OnPropertyChanged("SelectedQuestion");
                UpdateUI();
            }
        }
    }

    private List<Segment> segments = new List<Segment>();
    public List<Segment> Segments
    {
        get { return segments; }
    }

    // All properties related to engine
    WPFEffects.Engine engine = null;
    UIState state = UIState.Null;
    public UIState State
    {
        get { return state; }
        set { state = value; UpdateUI(); }
    }

    // Record
    public Visibility RecordVisibility
    { get { if (state != UIState.Record) return Visibility.Visible; return Visibility.Hidden; } }
    public bool PreviewEnabled
    { get { return (state == UIState.Null); } }
    public bool ListenEnabled
    { get { return (state == UIState.Null); } }
    public bool RecordEnabled
    { get { if (state == UIState.Null) return true; return false; } }


    // Stop Record
    public Visibility StopRecordVisibility
    { get { if (state != UIState.Record) return Visibility.Hidden; return Visibility.Visible; } }


    // Play
    public bool PlayEnabled
    {
        get
        {
            // Play needs an idle state, a selected question, and a segment that reports itself
            // playable.
            return (state == UIState.Null) && selectedQuestion != null &&
                selectedQuestion.Segment.IsPlayable;
        }
    }
    public Visibility PlayVisibility
    { get { if (state != UIState.Play) return Visibility.Visible; return Visibility.Hidden; } }


    // Stop
    public Visibility StopVisibility
    { get { if (state != UIState.Play) return Visibility.Hidden; return Visibility.Visible; } }


    // Flag to help determine that the page is active
    bool isPageActive = false;
    /// <summary>
    /// Checked by the audio-end handlers, so StopPlayback runs from them only while this flag is
    /// set.
    /// </summary>
    public bool IsPageActive
    {
        get { return isPageActive; }
        set { isPageActive = value; }
    }
    #endregion

    public PageSpeakViewModel()
    { }

    #region Methods

    // Update all UI
    void UpdateUI()
    {
        // Every derived property depends on state or the selection, so all of them are raised
        // together.
        OnPropertyChanged("RecordVisibility");
        OnPropertyChanged("StopRecordVisibility");
        OnPropertyChanged("RecordEnabled");
        OnPropertyChanged("PlayVisibility");
        OnPropertyChanged("PlayEnabled");
        OnPropertyChanged("StopVisibility");
        OnPropertyChanged("PreviewEnabled");
        OnPropertyChanged("ListenEnabled");
    }

    public void Load(string filePath, string savePath)
    {
        // A fresh project replaces the old one, and the app is handed the same instance.
        project = new Project();

        // Pass project to App
        app.SpeakProject = project;

        project.Load(filePath);

        // Save path needs to be updated (in case)
        project.SavePath = savePath;

        Trace.WriteLine("Segments count: " + project.Segments.Count);
        Trace.WriteLine("SavePath: " + project.SavePath);

        // Keep a copy of the project segments
        segments = new List<Segment>(project.Segments);

        // Build up project questions
        questions = new List<Question>();
        int questionCounter = 0;
        foreach (Segment segment in project.Segments)
        {
            // Segments with no type get no engine and no question; ReleaseEngines skips them
            // through its null check.
            if (segment.SegmentType != null)
            {
                segment.Engine = new WPFEffects.Engine(rootGrid);
                segment.LoadLayout(app.ResourcesDir);
                if (segment.SegmentType.Code == "webcam")
                {
                    String audioPath = "";
                    // Only a relative path starting with ../ is resolved; for example
                    // ../audio/a.wav becomes FolderPath\audio\a.wav. Any other value leaves
                    // audioPath empty.
                    if (segment.SpeakAudioFile != "" && segment.SpeakAudioFile.StartsWith("../"))
                    {
                        audioPath = Path.Combine(project.FolderPath, segment.SpeakAudioFile.Substring("../".Length));
                        audioPath = audioPath.Replace("/", "\\");
                    }

                    // Get thumbnail path for Question creation
                    String thumbPath = Path.Combine(project.FolderPath, "Resources", String.Format("Q{0}.jpg", questionCounter + 1));

                    // The thumbnail name uses the count before the pre-increment, so the first
                    // webcam segment gets Q1.jpg and number 1, the second Q2.jpg and 2.
                    questions.Add(new Question(segment, ++questionCounter, audioPath, thumbPath));

                    Trace.WriteLine("Playable: " + segment.IsPlayable);
                }

                // Audio graph completed
                bool isQuestion = segment.SegmentType.Code == "webcam";
                // The handler captures isQuestion per segment, so only webcam segments stop
                // playback when their audio graph ends, and only while IsPageActive is set.
                segment.Engine.AudioTimeline.OnGraphCompleted += () =>
                    {
                        if (IsPageActive)
                        {
                            if (isQuestion)
                            {
                                Trace.WriteLine("StopPlayback");
                                StopPlayback();
                            }
                        }
                    };
            }
        }

        // Questions now refers to a new list, so bindings must be told to read it again.
        OnPropertyChanged("Questions");
    }

    bool preparingRecord = false;
    public void PrepareRecord()
    {
        // StartRecord reads this flag to tell whether the capture graph is still being built.
        preparingRecord = true;
        Trace.WriteLine("PrepareRecord outputFile: " + selectedQuestion.Segment.OutputFile);
        DateTime startTime = DateTime.Now;
        // Builds a 640x480 capture into the selected segment's output file and feeds it from the
        // app's webcam frame observer; a question must be selected.
        app.RecordGraph.BuildCaptureGraphVirtualCam(640, 480, selectedQuestion.Segment.OutputFile);
        app.RecordGraph.SetSourcePipe(app.GraphBuilder.FrameObserver);
        Trace.WriteLine("BuildCaptureGraph time: " + (DateTime.Now - startTime).TotalSeconds);
        preparingRecord = false;
    }

    public void StartRecord()
    {
        // If preparation is still marked as running, waits a fixed 1000 sleeps of 5 ms, about 5
        // seconds, then throws if the flag is still set.
        if (preparingRecord)
        {
            Trace.WriteLine("recording not ready, wait...");
            for (int i = 0; i < 1000; i++)
                System.Threading.Thread.Sleep(5);
        }

        if (preparingRecord)
            throw new Exception("Recording not ready");

        app.RecordGraph.RunCaptureGraph();
        selectedQuestion.Segment.Engine.Run();

        // Disable all controls for recording
        State = UIState.Record;
    }

    public void StopRecord()
    {
        Trace.WriteLine("StopRecord");

        app.RecordGraph.StopCaptureGraph();
        Trace.WriteLine("CaptureGraph stopped");
        selectedQuestion.Segment.Engine.Stop();
        Trace.WriteLine("engine stopped");
        selectedQuestion.Segment.InitPlayback(false);

        // engine is the selected question's engine, the same one stopped above, as set by
        // SelectedQuestion.
        if (engine.BackgroundAudioTracks.Count > 0)     // Background audio track
        {
            engine.RebuildBackgroundAudio();
            // The rebuild makes a new audio timeline, so its end is hooked again as in Load.
            engine.AudioTimeline.OnGraphCompleted += () => { if (IsPageActive) StopPlayback(); };
        }

        // Enable all controls
        State = UIState.Null;
    }

    public void StartPlayback()
    {
        // PlaybackMode stays on until StopPlayback clears it, which also happens when a question's
        // audio graph ends.
        engine.PlaybackMode = true;
        engine.Run();
        State = UIState.Play;
    }

    public void StopPlayback()
    {
        // Nothing to stop before any question has been selected.
        if (engine == null)
            return;

        try
        {
            // Stop audio playback
            engine.Stop();
            // Rewinding to zero makes the next StartPlayback begin from the start.
            engine.Seek(0); 

            engine.PlaybackMode = false;
            State = UIState.Null;
        }
        catch (Exception e)
        {
            // Failures are only traced, so State stays at Play if Stop or Seek throws.
            Trace.WriteLine("StopPlayback failed: " + e.Message + "\r\n" + e.ToString());
        }
    }

    public void ReleaseEngines()
    {
        // Releases every engine made in Load, including those of typed segments that are not
        // questions.
        foreach (Segment segment in segments)
        {
            if (segment.Engine != null)
                segment.Engine.Release();
        }
    }

    #endregion

}
}
