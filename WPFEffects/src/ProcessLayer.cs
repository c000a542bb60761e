/*
 * Hosts a nested Engine inside a fixed 640x480 grid wrapped in a Viewbox, so the nested content
 * scales to whatever size the layer has. Run, Seek, Pause and Stop are forwarded to that engine.
 */
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace WPFEffects
{
    public class ProcessLayer : Layer
    {
        private Viewbox viewbox = new Viewbox();
        private Grid viewboxRoot = new Grid();
        private Engine effectEngine;
        public Engine EffectEngine
        {
            get { return effectEngine; }
            // Clearing viewboxRoot first removes the previous engine's content before the new one
            // attaches. The value must not be null, since Attach is called on it.
            set 
            {
                viewboxRoot.Children.Clear();
                effectEngine = value;
                effectEngine.Attach(viewboxRoot);
            }
        }

        public ProcessLayer(Engine engine)
            : base(engine, "process")
        {
            rootElem.Background = System.Windows.Media.Brushes.Brown;
            rootElem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            rootElem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            rootElem.SizeChanged += new System.Windows.SizeChangedEventHandler(rootElem_SizeChanged);

            viewbox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            viewbox.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            rootElem.Children.Add(viewbox);
            viewbox.Child = viewboxRoot;
            // The nested engine always lays out at 640x480, and the Viewbox scales that grid to
            // fit rootElem.
            viewboxRoot.Width = 640;
            viewboxRoot.Height = 480;
            viewboxRoot.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);

            effectEngine = new Engine(viewboxRoot);
            effectEngine.Show();
        }

        void rootElem_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) { }

        public override void Run()
        {
            if (effectEngine != null)
            {
                effectEngine.Run();
            }
        }

        public override void Seek(double time)
        {
            if (effectEngine != null)
            {
                effectEngine.Seek(time);
            }
        }
        public override void Pause()
        {
            if (effectEngine != null)
            {
                effectEngine.Pause();
            }
        }

        public override void Stop()
        {
            if (effectEngine != null)
            {
                effectEngine.Stop();
            }
        }
    }
}
