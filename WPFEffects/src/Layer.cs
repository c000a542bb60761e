/*
 * Provides the base for visual layers placed on an engine's canvas. Each layer owns a Grid that
 * hosts its content, reads and writes its placement as XML, and builds its animations into
 * storyboards that the engine plays. The constructor attaches the layer's two storyboards to the
 * engine's. Initialize then applies attributes, position, an optional map rectangle and animations
 * in that order, and Serialize and Deserialize save and restore id, rank, visibility and
 * placement. File references pass through DeserializePath and SerializePath, which translate
 * between absolute paths and entries relative to the resources, assets, segment or project folder.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace WPFEffects
{
    /// <summary>
    /// Subclasses supply the content and playback behaviour. This base keeps shared state such as
    /// placement, selection flags and folder paths, and works directly on rootElem so that every
    /// layer is positioned the same way.
    /// </summary>
    public abstract class Layer
    {
        /// <summary>
        /// The container the layer is shown through; margin, alignment, size, opacity, visibility
        /// and transforms are all set on it, and InsertTo and RemoveFrom move it in and out of a
        /// host grid.
        /// </summary>
        protected Grid rootElem = new Grid();
        public Grid RootElem { get { return rootElem; } }

        /// <summary>
        /// Written to XML only when non-zero; Initialize and Deserialize read it back.
        /// </summary>
        protected int rank = 0;
        public int Rank { get { return rank; } set { rank = value; } }

        String id = "";
        public string ID { get { return id; } set { id = value; } }

        protected Engine engine;
        public Engine Engine { get { return engine; } set { engine = value; } }

        protected bool movable = true;
        public bool Movable { get { return movable; } set { movable = value; } }

        protected bool sizable = true;
        public bool Sizable { get { return sizable; } set { sizable = value; } }

        /// <summary>
        /// These three flags expose only getters, so only subclasses can change them from their
        /// defaults.
        /// </summary>
        protected bool horzSizable = true;
        public bool HorizontalSizable { get { return horzSizable; } }

        protected bool vertSizable = true;
        public bool VerticalSizable { get { return vertSizable; } }

        protected bool keepAspectRatio = true;
        public bool KeepAspectRatio { get { return keepAspectRatio; } }

        protected bool selectable = true;
        public bool Selectable { get { return selectable; } set { selectable = value; } }
        protected bool selected = false;
        public bool Selected { get { return selected; } set { selected = value; } }

        /// <summary>
        /// Hide sets Collapsed, so the layer takes no layout space; any value other than Visible
        /// counts as hidden here and is saved as visible=0.
        /// </summary>
        public bool IsVisible { get { return rootElem.Visibility == Visibility.Visible; } }

        String scriptID = "";
        public String ScriptID { get { return scriptID; } set { scriptID = value; } }

        protected string type;
        public string Type { get { return type; } }

        protected string resourcesDir = "";
        public string ResourcesDir { get { return resourcesDir; } set { resourcesDir = value; } }

        protected string assetsDir = "";
        public string AssetsDir { get { return assetsDir; } set { assetsDir = value; } }

        protected string segmentDir = "";
        public string SegmentDir { get { return segmentDir; } set { segmentDir = value; } }
        /// <summary>
        /// The parent folder of SegmentDir, with a trailing backslash. A trailing backslash is
        /// stripped first because GetDirectoryName of a path ending in a separator returns that
        /// same folder: D:\Show\Part1\ becomes D:\Show\Part1 and yields D:\Show\.
        /// </summary>
        public string ProjectDir { get { String path = SegmentDir.EndsWith("\\") ? SegmentDir.Substring(0, SegmentDir.Length - 1) : SegmentDir; return System.IO.Path.GetDirectoryName(path) + "\\"; } }

        /// <summary>
        /// Angle in degrees applied as a LayoutTransform; set by LoadPosition and Rotate, and
        /// written back by SavePosition as a whole number.
        /// </summary>
        double rotation = 0.0;
        public double Rotation { get { return rotation; } }

        /// <summary>
        /// Select and Deselect show or hide the white outline by changing only its thickness.
        /// </summary>
        protected Border border = new Border();

        /// <summary>
        /// The constructor attaches both storyboards as children of the engine's storyboards, so
        /// they begin and stop with them; LoadAnims puts each layer animation into
        /// playbackStoryboard.
        /// </summary>
        protected Storyboard storyboard = new Storyboard();
        protected Storyboard playbackStoryboard = new Storyboard();


        /// <summary>
        /// The engine must be non-null because its storyboards are reached at once; type is stored
        /// as given and is what Serialize writes.
        /// </summary>
        public Layer(Engine engine, String type)
        {
            this.engine = engine;
            this.type = type;

            this.engine.Storyboard.Children.Add(storyboard);
            this.engine.PlaybackStoryboard.Children.Add(playbackStoryboard);
        }

        public virtual void Release()
        {
        }

        /// <summary>
        /// Only rootElem is added or removed; adding it while it is still a child of another panel
        /// throws, since a WPF element can have one parent.
        /// </summary>
        public void InsertTo(Grid grid)
        {
            grid.Children.Add(rootElem);
        }

        public void RemoveFrom(Grid grid)
        {
            grid.Children.Remove(rootElem);
        }

        public virtual void SetProperty(String name, Object prop)
        {
        }

        public void Hide()
        {
            rootElem.Visibility = Visibility.Collapsed;
        }

        public void Show()
        {
            rootElem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets a 1-pixel white outline on border and flags the layer as selected, keeping the
        /// visual state and the flag in step.
        /// </summary>
        public virtual void Select()
        {
            border.BorderThickness = new Thickness(1);
            border.BorderBrush = Brushes.White;
            selected = true;
        }

        public virtual void Deselect()
        {
            // The brush stays White; the zero thickness is what hides the outline.
            border.BorderThickness = new Thickness(0);
            selected = false;
        }

        public virtual void Run()
        {
        }

        public virtual void Pause()
        {
        }

        public virtual void Stop()
        {
        }

        public virtual void Seek(double time)
        {
        }

        public virtual void Update(double currentTime)
        {
        }

        /// <summary>
        /// Reads a layer definition: optional id, rank and opacity attributes, then placement, map
        /// rectangle and animations. The order matters, because LoadMapping can overwrite the
        /// margin and size set by LoadPosition, and LoadAnims computes move key frames from the
        /// margin in place at that moment.
        /// </summary>
        public virtual void Initialize(XElement xLayer)
        {
            if (xLayer.Attribute("id") != null)
            {
                ID = xLayer.Attribute("id").Value;
            }

            if (xLayer.Attribute("rank") != null)
            {
                // TryParse sets the out value to 0 when the text is not an integer, so a malformed
                // rank becomes 0.
                int rank = 0;
                int.TryParse(xLayer.Attribute("rank").Value, out rank);
                this.rank = rank;
            }

            if (xLayer.Attribute("opacity") != null)
            {
                // TryParse replaces the 1.0, so text that does not parse gives opacity 0.
                // InvariantCulture makes a dot the decimal separator whatever the system locale.
                double opacity = 1.0;
                double.TryParse(xLayer.Attribute("opacity").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out opacity);
                rootElem.Opacity = opacity;
            }

            LoadPosition(xLayer);
            LoadMapping(xLayer);
            LoadAnims(xLayer);
        }

        /// <summary>
        /// Writes margin, size, align and rotation children into xLayer, in the shape LoadPosition
        /// reads. Margin is written only when the element is aligned top-left; otherwise the align
        /// element records its placement.
        /// </summary>
        protected void SavePosition(XElement xLayer)
        {
            if (rootElem.HorizontalAlignment == HorizontalAlignment.Left && rootElem.VerticalAlignment == VerticalAlignment.Top)
            {
                XElement xMargin = new XElement("margin");
                xMargin.SetAttributeValue("left", Math.Round(rootElem.Margin.Left));
                xMargin.SetAttributeValue("top", Math.Round(rootElem.Margin.Top));
                xMargin.SetAttributeValue("right", Math.Round(rootElem.Margin.Right));
                xMargin.SetAttributeValue("bottom", Math.Round(rootElem.Margin.Bottom));
                xLayer.Add(xMargin);
            }

            XElement xSize = new XElement("size");
            // Width is NaN when unset or stretched, since LoadPosition sets NaN for stretch, so
            // the rendered ActualWidth is saved instead; a stretched layer rendered 640.4 wide is
            // stored as 640.
            if (!double.IsNaN(rootElem.Width))
            {
                xSize.SetAttributeValue("width", Math.Round(rootElem.Width));
            }
            else
            {
                xSize.SetAttributeValue("width", Math.Round(rootElem.ActualWidth));
            }
            if (!double.IsNaN(rootElem.Height))
            {
                xSize.SetAttributeValue("height", Math.Round(rootElem.Height));
            }
            else
            {
                xSize.SetAttributeValue("height", Math.Round(rootElem.ActualHeight));
            }
            xLayer.Add(xSize);

            // LoadPosition falls back to Left and Top, so align is written only when either axis
            // differs from them, and then only for the differing axis.
            if (rootElem.HorizontalAlignment != HorizontalAlignment.Left || rootElem.VerticalAlignment != VerticalAlignment.Top)
            {
                XElement xAlign = new XElement("align");
                if (rootElem.HorizontalAlignment != HorizontalAlignment.Left)
                {
                    if (rootElem.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        xAlign.SetAttributeValue("horizontal", "right");
                    }
                    else if (rootElem.HorizontalAlignment == HorizontalAlignment.Stretch)
                    {
                        xAlign.SetAttributeValue("horizontal", "stretch");
                    }
                    else if (rootElem.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                        xAlign.SetAttributeValue("horizontal", "center");
                    }
                }
                if (rootElem.VerticalAlignment != VerticalAlignment.Top)
                {
                    if (rootElem.VerticalAlignment == VerticalAlignment.Bottom)
                    {
                        xAlign.SetAttributeValue("vertical", "bottom");
                    }
                    else if (rootElem.VerticalAlignment == VerticalAlignment.Stretch)
                    {
                        xAlign.SetAttributeValue("vertical", "stretch");
                    }
                    else if (rootElem.VerticalAlignment == VerticalAlignment.Center)
                    {
                        xAlign.SetAttributeValue("vertical", "center");
                    }
                }
                xLayer.Add(xAlign);
            }

            // The cast truncates, so 45.7 degrees is saved as 45.
            if (rotation != 0)
            {
                XElement xRotation = new XElement("rotation", (int)rotation);
                xLayer.Add(xRotation);
            }
        }

        /// <summary>
        /// Reads the margin, align and rotation children. Margin values are pixels unless unit is
        /// viewport, in which case they are fractions of the engine canvas: left 0.25 on an
        /// 800-wide canvas becomes 200. Alignment is reset to top-left before align is read, so a
        /// missing element or an unknown value leaves that default.
        /// </summary>
        protected void LoadPosition(XElement xLayer)
        {
            if (xLayer.Element("margin") != null)
            {
                XElement xMargin = xLayer.Element("margin");
                double left = 0, top = 0, right = 0, bottom = 0;
                if (xMargin.Attribute("left") != null)
                {
                    double.TryParse(xMargin.Attribute("left").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out left);
                }
                if (xMargin.Attribute("top") != null)
                {
                    double.TryParse(xMargin.Attribute("top").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out top);
                }
                if (xMargin.Attribute("right") != null)
                {
                    double.TryParse(xMargin.Attribute("right").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out right);
                }
                if (xMargin.Attribute("bottom") != null)
                {
                    double.TryParse(xMargin.Attribute("bottom").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out bottom);
                }
                if (xMargin.Attribute("unit") != null && xMargin.Attribute("unit").Value == "viewport")
                {
                    left *= engine.CanvasWidth;
                    top *= engine.CanvasHeight;
                    right *= engine.CanvasWidth;
                    bottom *= engine.CanvasHeight;
                }
                rootElem.Margin = new Thickness(left, top, right, bottom);

                // Only the value true is acted on; any other value leaves movable as it was.
                string move = xMargin.Attribute("movable") != null ? xMargin.Attribute("movable").Value : "";
                if (move == "true")
                {
                    movable = true;
                }
            }

            rootElem.HorizontalAlignment = HorizontalAlignment.Left;
            rootElem.VerticalAlignment = VerticalAlignment.Top;

            if (xLayer.Element("align") != null)
            {
                XElement xAlign = xLayer.Element("align");
                string horz = xAlign.Attribute("horizontal") != null ? xAlign.Attribute("horizontal").Value : "";
                // Stretch clears any explicit Width, because a set Width would keep the element
                // from filling its parent.
                if (horz == "stretch")
                {
                    rootElem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    rootElem.Width = double.NaN;
                }
                else if (horz == "right")
                {
                    rootElem.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else if (horz == "center")
                {
                    rootElem.HorizontalAlignment = HorizontalAlignment.Center;
                }
                string vert = xAlign.Attribute("vertical") != null ? xAlign.Attribute("vertical").Value : "";
                if (vert == "stretch")
                {
                    rootElem.VerticalAlignment = VerticalAlignment.Stretch;
                    rootElem.Height = double.NaN;
                }
                else if (vert == "bottom")
                {
                    rootElem.VerticalAlignment = VerticalAlignment.Bottom;
                }
                else if (vert == "center")
                {
                    rootElem.VerticalAlignment = VerticalAlignment.Center;
                }
            }

            if (xLayer.Element("rotation") != null)
            {
                // Text that does not parse sets rotation to 0. A LayoutTransform, unlike a
                // RenderTransform, makes layout use the rotated bounds.
                double.TryParse(xLayer.Element("rotation").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out rotation);
                rootElem.LayoutTransform = new RotateTransform(rotation);
            }
        }

        /// <summary>
        /// Builds one child storyboard for each anim element and adds it to playbackStoryboard.
        /// Every anim element needs a target attribute, since reading it when absent throws a
        /// NullReferenceException. Targets other than opacity and move produce no animation.
        /// </summary>
        protected void LoadAnims(XElement xLayer)
        {
            foreach (XElement xAnim in xLayer.Elements("anim"))
            {
                // These defaults apply only when an attribute is absent; an attribute that is
                // present but does not parse sets the value to 0.
                double from = 0, to = 1, start = 0, end = 1;
                if (xAnim.Attribute("from") != null)
                {
                    double.TryParse(xAnim.Attribute("from").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out from);
                }
                if (xAnim.Attribute("to") != null)
                {
                    double.TryParse(xAnim.Attribute("to").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out to);
                }
                if (xAnim.Attribute("start") != null)
                {
                    double.TryParse(xAnim.Attribute("start").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out start);
                }
                if (xAnim.Attribute("end") != null)
                {
                    double.TryParse(xAnim.Attribute("end").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out end);
                }

                Storyboard animStoryboard = new Storyboard();

                if (xAnim.Attribute("target").Value == "opacity")
                {
                    // Animates the layer's opacity over end minus start seconds, beginning at
                    // start: start 2 and end 5 give a 3-second fade that begins 2 seconds into
                    // playback.
                    DoubleAnimation doubleAnimation = new DoubleAnimation(from, to, TimeSpan.FromSeconds(end - start));
                    Storyboard.SetTarget(doubleAnimation, rootElem);
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(UIElement.Opacity)"));
                    animStoryboard.Children.Add(doubleAnimation);

                    animStoryboard.BeginTime = TimeSpan.FromSeconds(start);
                    playbackStoryboard.Children.Add(animStoryboard);
                }
                
                if (xAnim.Attribute("target").Value == "move")
                {
                    // Moves the layer by key frames on its Margin. No BeginTime is set, so key
                    // times count from the start of playback, and the start and end attributes
                    // play no part for this target.
                    ThicknessAnimationUsingKeyFrames animation = new ThicknessAnimationUsingKeyFrames();
                    Storyboard.SetTarget(animation, rootElem);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("Margin"));

                    foreach (XElement xKey in xAnim.Elements("key"))
                    {
                        double time = 0.0;
                        // Each key is offset from the margin the layer has when animations are
                        // loaded, not from the previous key. dx and dy are fractions of the
                        // canvas: with left 100, dx 0.1 and an 800-wide canvas, the key's left is
                        // 180. Right and bottom go to 0, and the time, dx and dy attributes must
                        // all be present.
                        double left = rootElem.Margin.Left, top = rootElem.Margin.Top;
                        double dx = 0, dy = 0;

                        double.TryParse(xKey.Attribute("time").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out time);
                        double.TryParse(xKey.Attribute("dx").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out dx);
                        double.TryParse(xKey.Attribute("dy").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out dy);
                        dx *= engine.CanvasWidth;
                        dy *= engine.CanvasHeight;

                        KeyTime keyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(time));
                        Thickness value = new Thickness(left + dx, top + dy, 0, 0);

                        // A SplineThicknessKeyFrame with no KeySpline interpolates linearly from
                        // the previous frame's value.
                        animation.KeyFrames.Add(new SplineThicknessKeyFrame(value, keyTime));
                    }

                    animStoryboard.Children.Add(animation);
                    playbackStoryboard.Children.Add(animStoryboard);
                }

                // Stop returns opacity or margin to its base value when the animation ends;
                // otherwise the final value is held.
                if (xAnim.Attribute("fill") != null && xAnim.Attribute("fill").Value == "stop")
                {
                    animStoryboard.FillBehavior = FillBehavior.Stop;
                }
                else
                {
                    animStoryboard.FillBehavior = FillBehavior.HoldEnd;
                }
            }
        }

        /// <summary>
        /// For an effect of type map with a rect target, places the layer on a rectangle given as
        /// fractions of the engine grid's Width and Height: x1 0.1 and x2 0.6 on a 1000-wide grid
        /// give a left margin of 100 and a width of 500. The effect element needs a type attribute,
        /// and a map effect needs a target with a type and all four coordinates.
        /// </summary>
        protected void LoadMapping(XElement xLayer)
        {
            if (xLayer.Element("effect") != null && xLayer.Element("effect").Attribute("type").Value == "map")
            {
                XElement xMap = xLayer.Element("effect");
                XElement xTarget = xMap.Element("target");

                string type = xTarget.Attribute("type").Value;
                if (type == "rect")
                {
                    double x1 = 0, y1 = 0, x2 = 1, y2 = 1;
                    double.TryParse(xTarget.Attribute("x1").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out x1);
                    double.TryParse(xTarget.Attribute("y1").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out y1);
                    double.TryParse(xTarget.Attribute("x2").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out x2);
                    double.TryParse(xTarget.Attribute("y2").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out y2);

                    // Right and bottom margins are zeroed, so any margin from LoadPosition is
                    // replaced entirely. The declared Grid Width and Height are used, not
                    // ActualWidth and ActualHeight.
                    rootElem.Margin = new Thickness(x1 * engine.Grid.Width, y1 * engine.Grid.Height, 0, 0);
                    rootElem.Width = (x2 - x1) * engine.Grid.Width;
                    rootElem.Height = (y2 - y1) * engine.Grid.Height;
                }
            }
            // This TranslateTransform is set on every layer, whether or not a map effect is
            // present, and replaces any earlier RenderTransform on rootElem.
            rootElem.RenderTransform = new TranslateTransform(0, 0);
        }

        /// <summary>
        /// Turns a file element into a path on disk. The element text is the path, and its location
        /// attribute, defaulting to project, chooses the base folder. Forward slashes become
        /// backslashes after combining, and a null element gives an empty string.
        /// </summary>
        protected string DeserializePath(XElement xFile)
        {
            if (xFile == null)
            {
                return "";
            }

            string filePath = xFile.Value;
            // Only these exact spellings match, so a mixed-case extension such as .Mov keeps its
            // name. Matching files are loaded as the .wmv file of the same name.
            HashSet<string> altExtSet = new HashSet<string> { ".mov", ".MOV", ".mp4", ".MP4" };
            if (altExtSet.Contains(System.IO.Path.GetExtension(filePath)))
            {
                filePath = System.IO.Path.ChangeExtension(filePath, ".wmv");
            }

            string location = xFile.Attribute("location") != null ? xFile.Attribute("location").Value : "project";
            // A resources file is looked up under resourcesDir first; when it does not exist
            // there, it is taken from assetsDir without checking that it exists.
            if (location == "resources")
            {
                string resourceFilePath = System.IO.Path.Combine(resourcesDir, filePath).Replace("/", "\\");
                if (System.IO.File.Exists(resourceFilePath))
                {
                    filePath = resourceFilePath;
                }
                else
                {
                    filePath = System.IO.Path.Combine(assetsDir, filePath).Replace("/", "\\");
                }
            }
            else if (location == "project")
            {
                // A path beginning ../Resources/ points from the segment folder to the project's
                // Resources folder, so ../ is dropped and the rest is joined to ProjectDir:
                // ../Resources/a.png becomes ProjectDir plus Resources\a.png. Other paths are
                // joined to segmentDir, and a rooted path stays as it is because Path.Combine
                // returns a rooted second argument unchanged.
                if (filePath.StartsWith("../Resources/"))
                {
                    filePath = System.IO.Path.Combine(ProjectDir, filePath.Substring("../".Length)).Replace("/", "\\");
                }
                else
                {
                    filePath = System.IO.Path.Combine(segmentDir, filePath).Replace("/", "\\");
                }
            }

            // A location other than resources or project returns the element text with only the
            // extension change applied.
            return filePath;
        }
        
        /// <summary>
        /// Each call turns 90 degrees, clockwise or with ccw counterclockwise, and wraps at 360,
        /// giving 0, 90, 180, 270, 0 (or 0, 270, 180, 90, 0).
        /// </summary>
        public virtual void Rotate(bool ccw)
        {
            // Adding 270 instead of subtracting 90 keeps the result non-negative, since % keeps
            // the sign of its left operand. A loaded angle that is not a multiple of 90 keeps its
            // offset, so 45 turns to 135 clockwise.
            rotation = (rotation + (ccw ? 270.0 : 90.0)) % 360.0;
            rootElem.LayoutTransform = new RotateTransform(rotation);
        }

        /// <summary>
        /// Reverses DeserializePath: the first folder the path starts with decides the location,
        /// that prefix is cut off, and backslashes become forward slashes. Segment is tested before
        /// project because ProjectDir is SegmentDir's parent, so every segment path also starts
        /// with ProjectDir and would otherwise get a ../ prefix.
        /// </summary>
        protected XElement SerializePath(string path)
        {
            if (path.StartsWith(ResourcesDir))
            {
                return new XElement("file",
                                        new XAttribute("location", "resources"),
                                        path.Substring(ResourcesDir.Length).Replace("\\", "/"));
            }
            else if (path.StartsWith(AssetsDir))
            {
                // Assets files are saved with location resources as well; DeserializePath finds
                // them through its assetsDir fallback when the file is not under resourcesDir.
                return new XElement("file",
                                        new XAttribute("location", "resources"),
                                        path.Substring(AssetsDir.Length).Replace("\\", "/"));
            }
            else if (path.StartsWith(SegmentDir))
            {
                return new XElement("file",
                                        new XAttribute("location", "project"),
                                        path.Substring(SegmentDir.Length).Replace("\\", "/"));
            }
            else if (path.StartsWith(ProjectDir))
            {
                // A project path outside the segment folder is written relative to the segment:
                // ProjectDir plus Resources\a.png becomes ../Resources/a.png, which
                // DeserializePath maps back onto ProjectDir.
                return new XElement("file",
                                        new XAttribute("location", "project"),
                                        "../" + path.Substring(ProjectDir.Length).Replace("\\", "/"));
            }
            else
            {
                // With no location attribute, DeserializePath treats the entry as project, and
                // Path.Combine keeps a rooted path unchanged.
                return new XElement("file", path);
            }
        }

        /// <summary>
        /// Copies alignment, margin and explicit size from another layer's root, NaN sizes
        /// included; rotation and transforms are not copied.
        /// </summary>
        public void CopyPosition(Layer fromLayer)
        {
            rootElem.VerticalAlignment = fromLayer.RootElem.VerticalAlignment;
            rootElem.HorizontalAlignment = fromLayer.RootElem.HorizontalAlignment;
            rootElem.Margin = fromLayer.RootElem.Margin;
            rootElem.Width = fromLayer.RootElem.Width;
            rootElem.Height = fromLayer.RootElem.Height;
        }

        /// <summary>
        /// Writes type and the attributes that differ from their defaults, then the placement
        /// children through SavePosition.
        /// </summary>
        public virtual void Serialize(XElement xLayer)
        {
            xLayer.SetAttributeValue("type", type);

            if (ID != "")
            {
                xLayer.SetAttributeValue("id", ID);
            }

            if (rank != 0)
            {
                xLayer.SetAttributeValue("rank", rank);
            }

            if (!IsVisible)
            {
                xLayer.SetAttributeValue("visible", 0);
            }

            SavePosition(xLayer);
        }

        /// <summary>
        /// Reads back the id, rank and visibility that Serialize wrote; placement is not read here.
        /// Unlike Initialize, rank uses int.Parse, which throws a FormatException on text that is
        /// not an integer. Only visible="0" hides the layer, and other values do not show a layer
        /// that is already hidden.
        /// </summary>
        public virtual void Deserialize(XElement xLayer)
        {
            if (xLayer.Attribute("id") != null)
            {
                ID = xLayer.Attribute("id").Value;
            }

            if (xLayer.Attribute("rank") != null)
            {
                rank = int.Parse(xLayer.Attribute("rank").Value);
            }

            if (xLayer.Attribute("visible") != null && xLayer.Attribute("visible").Value == "0")
            {
                Hide();
            }
        }
    }
}
