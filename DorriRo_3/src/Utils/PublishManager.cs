/*
 * Copies a list of preview scene engines into a PublishTimeline and lays out its audio so the
 * scenes play back to back for publishing. SetupPublishTimeline walks the engines in order and
 * skips any with no selected duration. Each kept engine is detached and copied into a new engine
 * attached to the publisher's renderer. It also gets a black placeholder clip on the publisher's
 * TimelineBuilder, and the length of that clip decides where the next scene starts. Scene layers
 * are moved onto the copies rather than duplicated, so RestorePreviewTimeline has to be called
 * afterwards to reattach the preview engines to their grid and point the layers back at them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Windows;
using BranoVio;
using WPFEffects;
using NewsMakerEffects;

using DorriRo_SDK.Utils;

namespace DorriRo_3.Utils
{
    public class PublishManager
    {
        private TimelineBuilderNET timelineBuilder;
        private Window owner;

        public PublishManager(TimelineBuilderNET timelineBuilder, Window owner)
        {
            this.timelineBuilder = timelineBuilder;
            this.owner = owner;
        }

        /// <summary>
        /// Background music runs are tracked across iterations: lastBackgroundMusic holds the music
        /// of the current run and continuousEngines the engines in it. A run is written as a single
        /// audio track when the music changes, and once more after the loop. Example: engines A and
        /// B with music m, C with none and D with music n give one track for m from A.Start to
        /// B.End, none for C, and one track for n covering D.
        /// </summary>
        public void SetupPublishTimeline(PublishTimeline publisher, List<Engine> engines)
        {
            System.Diagnostics.Trace.WriteLine("SetupPublishTimeline");

            String lastBackgroundMusic = "";
            List<WPFEffects.Engine> continuousEngines = new List<WPFEffects.Engine>();

            foreach (WPFEffects.Engine engine in engines)
            {
                // Engines with zero or negative selected duration get no copy, clip or audio and
                // stay attached where they were.
                if (engine.SelectedDuration.TotalSeconds <= 0)
                    continue;
                engine.Detach();

                WPFEffects.Engine newEngine = new Engine(engine);
                // The start is the builder's total time before this scene's clip is added, so for
                // scenes of 4 s and 6 s the starts are 0 and 4.
                newEngine.StartTime = TimeSpan.FromSeconds(publisher.TimelineBuilder.GetTotalTime());

                newEngine.Duration = engine.SelectedDuration;
                newEngine.ManualSync = true;

                newEngine.Attach(publisher.Renderer);

                double startTime = publisher.TimelineBuilder.GetTotalTime();
                // The black.jpg clip spans the scene's selected duration, and it is what advances
                // GetTotalTime for the next scene; startTime is read before the clip is added.
                publisher.TimelineBuilder.AddClip(AppDomain.CurrentDomain.BaseDirectory + "black.jpg", 0, engine.SelectedDuration.TotalSeconds, true, false);

                // Background music
                String backgroundMusic = "";
                foreach (int key in engine.BackgroundAudioTracks.Keys)
                {
                    AudioTrack track = engine.BackgroundAudioTracks[key];
                    // Skip background music since it needs to be crossfaded when two scenes share the same music.
                    if (track.IsBackgroundMusic)
                    {
                        backgroundMusic = track.FileName;
                        continue;
                    }

                    // Non-music tracks are added per scene, from startTime to startTime plus the
                    // selected duration, offset into the file by the scene's ClippingStart.
                    publisher.TimelineBuilder.AddAudio(key, track.FileName, engine.ClippingStart, startTime, startTime + engine.SelectedDuration.TotalSeconds, false, track.volume, false);
                }

                // An empty backgroundMusic never joins a run, so a scene without music ends the
                // open run and is not covered by any merged track.
                if (backgroundMusic == lastBackgroundMusic)
                {
                    if (backgroundMusic != "")
                        continuousEngines.Add(engine);
                }
                else 
                {
                    if (continuousEngines.Count > 0)
                    {
                        SortedDictionary<double, double> volumeEnvelope = new SortedDictionary<double, double>();
                        foreach (Engine runEngine in continuousEngines)
                        {
                            // Volume points are keyed by each engine's absolute Start and read
                            // from track key 1; if two engines share a Start, the one later in the
                            // list sets the volume.
                            volumeEnvelope[runEngine.Start] = runEngine.BackgroundAudioTracks[1].volume;
                        }

                        // One track runs from the first engine's Start to the last engine's End
                        // with the volume envelope, replacing the music tracks skipped above; a
                        // run of a single engine is written too.
                        publisher.TimelineBuilder.AddAudio(1, lastBackgroundMusic, 0, continuousEngines[0].Start, continuousEngines.Last().End, true, volumeEnvelope, true);
                    }
                    lastBackgroundMusic = backgroundMusic;
                    continuousEngines.Clear();
                    if (backgroundMusic != "")
                        continuousEngines.Add(engine);
                }

                foreach (WPFEffects.Layer layer in engine.Layers)
                {
                    // Share the layers in the preview. So that the changes of the text made by the player can be seen in the preview.
                    newEngine.Layers.Add(layer);
                    // Pointing the layer at the copy is undone by RestorePreviewTimeline.
                    layer.Engine = newEngine;
                }

                newEngine.WebcamOn = engine.WebcamOn;
                newEngine.Storyboards = engine.Storyboards;

                newEngine.PlaybackMode = true;
                newEngine.ClippingStart = engine.ClippingStart;
                newEngine.ClippingEnd = engine.ClippingEnd;

                publisher.Engines.Add(newEngine);
            }

            // Writes the run still open after the last engine, because the loop writes a run only
            // when the music changes.
            if (continuousEngines.Count >= 1)
            {
                SortedDictionary<double, double> volumeEnvelope = new SortedDictionary<double, double>();
                foreach (Engine runEngine in continuousEngines)
                {
                    volumeEnvelope[runEngine.Start] = runEngine.BackgroundAudioTracks[1].volume;
                }

                publisher.TimelineBuilder.AddAudio(1, lastBackgroundMusic, 0, continuousEngines[0].Start, continuousEngines.Last().End, true, volumeEnvelope, true);
            }

            // Called after every AddAudio so the volume effects are built from all the tracks
            // added above.
            publisher.TimelineBuilder.BuildVolumeEffects();

            // Restore previous state.
            foreach (WPFEffects.Engine engine in publisher.Engines)
            {
                engine.Stop();
                engine.Seek(engine.ClippingStart);
                engine.Hide();
            }
            // Only the first engine is left visible, so publishing opens on the first scene; an
            // empty list shows nothing.
            if (publisher.Engines.Count > 0)
            {
                publisher.Engines[0].Show();
            }

            System.Diagnostics.Trace.WriteLine("publisher Duration: " + publisher.TimelineBuilder.GetDuration());
        }

        /// <summary>
        /// Reverses the move done by SetupPublishTimeline: each preview engine is unmuted if it has
        /// an internal engine, attached to rootGrid again and made the owner of its layers once
        /// more.
        /// </summary>
        public void RestorePreviewTimeline(PreviewAllTimeline timeline, System.Windows.Controls.Grid rootGrid)
        {
            foreach (WPFEffects.Engine engine in timeline.Engines)
            {
                if (engine.InternalEngine != null) {
                    engine.InternalEngine.Muted = false;
                }
                engine.Attach(rootGrid);
                foreach (WPFEffects.Layer layer in engine.Layers)
                {
                    layer.Engine = engine;
                }
            }
        }
    }
}
