/*
 * Turns each anim child of a scene layer into a storyboard that zooms or pans the engine grid's
 * parent. Each storyboard goes into the engine's storyboard for its trigger name, or into the one
 * for "" when there is no trigger.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media.Animation;
using System.Windows;
using System.Globalization;

namespace WPFEffects
{
    public class SceneLayer : Layer
    {
        public SceneLayer(Engine engine) : base(engine, "scene") {}

        /// <summary>
        /// The from, to, start, end and target attributes must all be present, or .Value throws and
        /// nothing here catches it. An unparsable number becomes 0 through TryParse.
        /// </summary>
        public override void Initialize(XElement xLayer)
        {
            foreach (XElement xe in xLayer.Elements("anim"))
            {
                double from = 0, to = 1, start = 0, end = 1;
                double.TryParse(xe.Attribute("from").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out from);
                double.TryParse(xe.Attribute("to").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out to);
                double.TryParse(xe.Attribute("start").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out start);
                double.TryParse(xe.Attribute("end").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out end);
                string triggerName = "";
                if (xe.Attribute("trigger") != null)
                {
                    triggerName = xe.Attribute("trigger").Value;
                }

                Storyboard sb = new Storyboard();
                // The storyboard is added before the target is checked. An unknown target
                // therefore still leaves an empty storyboard under its trigger.
                engine.GetStoryboard(triggerName).Children.Add(sb);
                if (xe.Attribute("target").Value == "zoom")
                {
                    // Each animation lasts end − start and begins at start. For example, start 2
                    // and end 5 give a 3-second animation beginning 2 seconds in.
                    DoubleAnimation zoomX = new DoubleAnimation(from, to, TimeSpan.FromSeconds(end - start));
                    Storyboard.SetTarget(zoomX, engine.Grid.Parent);
                    // The property paths expect the parent's RenderTransform to have a child 0
                    // with ScaleX and ScaleY and a child 1 with X and Y.
                    Storyboard.SetTargetProperty(zoomX, new PropertyPath("RenderTransform.Children[0].ScaleX"));

                    DoubleAnimation zoomY = new DoubleAnimation(from, to, TimeSpan.FromSeconds(end - start));
                    Storyboard.SetTarget(zoomY, engine.Grid.Parent);
                    Storyboard.SetTargetProperty(zoomY, new PropertyPath("RenderTransform.Children[0].ScaleY"));

                    sb.Children.Add(zoomX);
                    sb.Children.Add(zoomY);
                    sb.BeginTime = TimeSpan.FromSeconds(start);
                }
                else if (xe.Attribute("target").Value == "panX")
                {
                    DoubleAnimation da = new DoubleAnimation(from, to, TimeSpan.FromSeconds(end - start));
                    Storyboard.SetTarget(da, engine.Grid.Parent);
                    Storyboard.SetTargetProperty(da, new PropertyPath("RenderTransform.Children[1].X"));
                    sb.Children.Add(da);
                    sb.BeginTime = TimeSpan.FromSeconds(start);
                }
                else if (xe.Attribute("target").Value == "panY")
                {
                    DoubleAnimation da = new DoubleAnimation(from, to, TimeSpan.FromSeconds(end - start));
                    Storyboard.SetTarget(da, engine.Grid.Parent);
                    Storyboard.SetTargetProperty(da, new PropertyPath("RenderTransform.Children[1].Y"));
                    sb.Children.Add(da);
                    sb.BeginTime = TimeSpan.FromSeconds(start);
                }
            }
        }
    }
}
