/*
 * Serves as the base for elements placed on a Grid-hosted canvas. Each instance owns a root Grid,
 * attaches its own storyboards to the Engine at construction, and saves its identity, visibility,
 * margin, size, alignment and rotation to and from an XML layer element. Serialize writes through
 * SavePosition and Deserialize reads back through LoadPosition, so both must agree on element and
 * attribute names. DeserializePath and SerializePath convert between absolute file paths and a
 * location-relative file element, resolved against the resources, assets, segment and project
 * directories. Subclasses override the empty virtual hooks for playback, properties and extra XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.IO;

namespace NewsMakerEffects
{
    public abstract class Layer
    {
        /// <summary>
        /// Root of the layer's visual tree. InsertTo and RemoveFrom add or remove this Grid, and
        /// all position, size and rotation state lives on it.
        /// </summary>
        protected Grid rootElem = new Grid();
        /// <summary>
        /// Written to XML only when nonzero. Initialize reads it with TryParse and Deserialize with
        /// Int32.Parse.
        /// </summary>
        protected int rank;
        private string id = "";
        protected Engine engine;

        /// <summary>
        /// LoadPosition can only set movable and sizable to true from XML, and nothing in this
        /// class clears them.
        /// </summary>
        protected bool movable = true;
        protected bool sizable = true;
        protected bool horzSizable = true;
        protected bool vertSizable = true;
        protected bool keepAspectRatio = true;
        protected bool selectable = true;
        protected bool selected = false;
        private string scriptID = "";
        protected string type;

        protected string resourcesDir = "";
        protected string assetsDir = "";
        protected string segmentDir = "";

        /// <summary>
        /// Added as children of the engine's Storyboard and PlaybackStoryboard in the constructor,
        /// so they run as part of those parent timelines.
        /// </summary>
        protected Storyboard storyboard = new Storyboard();
        protected Storyboard playbackStoryboard = new Storyboard();
        /// <summary>
        /// Shows the selection outline drawn by Select and Deselect. It is visible only in layers
        /// that add it to rootElem, as VideoLayer does.
        /// </summary>
        protected Border border = new Border();
        /// <summary>
        /// Degrees. Rotate keeps it in the range 0 to 270 in steps of 90, but LoadPosition may set
        /// any parsed value.
        /// </summary>
        private double rotation;

        #region Properties
        public Grid RootElem
        {
            get { return rootElem; }
        }

        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public Engine Engine
        {
            get { return engine; }
            set { engine = value; }
        }

        public bool Movable
        {
            get { return movable; }
            set { movable = value; }
        }

        public bool Sizable
        {
            get { return sizable; }
            set { sizable = value; }
        }

        public bool HorizontalSizable
        {
            get
            {
                return horzSizable;
            }
        }

        public bool VerticalSizable
        {
            get
            {
                return vertSizable;
            }
        }

        public bool KeepAspectRatio
        {
            get
            {
                return keepAspectRatio;
            }
        }

        public bool Selectable
        {
            get { return selectable; }
            set { selectable = value; }
        }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// Hidden, as set by Hide, reports false, and so does Collapsed.
        /// </summary>
        public bool IsVisible
        {
            get { return rootElem.Visibility == Visibility.Visible; }
        }

        public string ScriptID
        {
            get
            {
                return scriptID;
            }

            set
            {
                scriptID = value;
            }
        }

        public string Type
        {
            get { return type; }
        }

        public string ResourcesDir
        {
            get { return resourcesDir; }
            set { resourcesDir = value; }
        }

        public string AssetsDir
        {
            get { return assetsDir; }
            set { assetsDir = value; }
        }

        public string SegmentDir
        {
            get { return segmentDir; }
            set { segmentDir = value; }
        }

        /// <summary>
        /// Returns the parent of SegmentDir with a trailing backslash. For example, X\Proj\Seg\ is
        /// trimmed to X\Proj\Seg, its directory X\Proj is taken and X\Proj\ is returned. The strip
        /// is needed because GetDirectoryName of X\Proj\Seg\ would return X\Proj\Seg itself.
        /// </summary>
        public string ProjectDir
        {
            get
            {
                string projectDir = SegmentDir;
                if (projectDir.EndsWith("\\")) projectDir = projectDir.Substring(0, projectDir.Length - 1);
                return Path.GetDirectoryName(projectDir) + "\\";
            }
        }

        public double Rotation
        {
            get
            {
                return rotation;
            }
        }
        #endregion

        /// <summary>
        /// engine must be non-null. The layer's storyboards are attached to it here, before any
        /// subclass constructor code runs.
        /// </summary>
        public Layer(Engine engine, string type)
        {
            this.engine = engine;
            this.type = type;
            this.engine.Storyboard.Children.Add(storyboard);
            this.engine.PlaybackStoryboard.Children.Add(playbackStoryboard);
        }

        public virtual void Release()
        {

        }

        public void InsertTo(Grid grid)
        {
            grid.Children.Add(rootElem);
        }

        public void RemoveFrom(Grid grid)
        {
            grid.Children.Remove(rootElem);
        }

        public virtual void SetProperty(string name, object prop)
        {
        }

        /// <summary>
        /// Hidden keeps the element's layout space, unlike Collapsed. Serialize records this state
        /// as visible=0.
        /// </summary>
        public void Hide()
        {
            rootElem.Visibility = Visibility.Hidden;
        }

        public void Show()
        {
            rootElem.Visibility = Visibility.Visible;
        }

        public virtual void Select()
        {
            // Draws a white outline one unit thick. Deselect sets the thickness to 0 and leaves
            // the brush as it is.
            border.BorderThickness = new Thickness(1);
            border.BorderBrush = Brushes.White;
            selected = true;
        }

        public virtual void Deselect()
        {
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

        /// <summary>
        /// Seek the timeline to specific time. The interval is time - current time. This function should make the Layer play
        /// from current time to the specific time.
        /// </summary>
        /// <param name="time">Time to seek (in milliseconds)</param>

        public virtual void Seek(double time)
        {

        }

        /// <summary>
        /// This function is called by Engine when update play time
        /// </summary>
        /// <param name="currentTime">Current time (in milliseconds)</param>
        public virtual void Update(double currentTime)
        {

        }
        
        /// <summary>
        /// Reads only id and rank. An unparseable rank becomes 0 because TryParse writes 0 on
        /// failure, while a missing rank attribute keeps the current value.
        /// </summary>
        public virtual void Initialize(XElement xLayer)
        {

            // Update the unique ID for this layer
            if (xLayer.Attribute("id") != null)
            {
                ID = xLayer.Attribute("id").Value;
            }

            // Find the Rank for this layer.
            if (xLayer.Attribute("rank") != null)
            {
                int rank = 0;
                int.TryParse(xLayer.Attribute("rank").Value, out rank);
                this.rank = rank;
            }
        }

        /// <summary>
        /// Appends margin, size, align and rotation children, under the same names LoadPosition
        /// looks for.
        /// </summary>
        protected void SavePosition(XElement xLayer)
        {
            // Update margin
            if (this.rootElem.HorizontalAlignment == HorizontalAlignment.Left && this.rootElem.VerticalAlignment == VerticalAlignment.Top)
            {
                XElement xMargin = new XElement("margin");
                xMargin.SetAttributeValue("left", Math.Round(this.rootElem.Margin.Left));
                xMargin.SetAttributeValue("top", Math.Round(this.rootElem.Margin.Top));
                xMargin.SetAttributeValue("right", Math.Round(this.rootElem.Margin.Right));
                xMargin.SetAttributeValue("bottom", Math.Round(this.rootElem.Margin.Bottom));
                xLayer.Add(xMargin);
            }

            // Update size
            XElement xSizeNode = new XElement("size");
            // Double.Equals treats NaN as equal to itself, unlike ==, so this detects an auto
            // Width. In that case the rendered ActualWidth is saved instead, for example 319.6 is
            // stored as 320.
            if(!this.rootElem.Width.Equals(Double.NaN)){
                xSizeNode.SetAttributeValue("width", Math.Round(this.rootElem.Width));
            }else
            {
                xSizeNode.SetAttributeValue("width", Math.Round(this.rootElem.ActualWidth));
            }
            if (!this.rootElem.Height.Equals(Double.NaN))
            {
                xSizeNode.SetAttributeValue("height", Math.Round(this.rootElem.Height));
            }else
            {
                xSizeNode.SetAttributeValue("height", Math.Round(this.rootElem.ActualHeight));
            }
            xLayer.Add(xSizeNode);

            // save alignment
            if (this.rootElem.HorizontalAlignment != HorizontalAlignment.Left || this.rootElem.VerticalAlignment != VerticalAlignment.Top)
            {
                XElement xAlign = new XElement("align");
                if (this.rootElem.HorizontalAlignment != HorizontalAlignment.Left)
                {
                    if (this.rootElem.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        xAlign.SetAttributeValue("horizontal", "right");
                    }
                    else if (this.rootElem.HorizontalAlignment == HorizontalAlignment.Stretch)
                    {
                        xAlign.SetAttributeValue("horizontal", "stretch");
                    }
                }
                if (this.rootElem.VerticalAlignment != VerticalAlignment.Top)
                {
                    if (this.rootElem.VerticalAlignment == VerticalAlignment.Bottom)
                    {
                        xAlign.SetAttributeValue("vertical", "bottom");
                    }
                    else if (this.rootElem.VerticalAlignment == VerticalAlignment.Stretch)
                    {
                        xAlign.SetAttributeValue("vertical", "stretch");
                    }
                }
                xLayer.Add(xAlign);
            }

            // save rotation
            if (rotation != 0)
            {
                // Truncated to an int, so 90.7 is written as 90.
                XElement xRotation = new XElement("rotation", (int) rotation);
                xLayer.Add(xRotation);
            }
        }

        /// <summary>
        /// Every part is optional. For example, XML without a size element leaves Width and Height
        /// unchanged.
        /// </summary>
        protected void LoadPosition(XElement xLayer)
        {
            // Update margin
            if (xLayer.Element("margin") != null)
            {
                XElement xMargin = xLayer.Element("margin");
                // Values must be integers. int.TryParse leaves 0 for 12.5 or for text, which
                // SavePosition avoids by rounding.
                int left = 0;
                int top = 0;
                int right = 0;
                int bottom = 0;

                if (xMargin.Attribute("left") != null)
                {
                    int.TryParse(xMargin.Attribute("left").Value, out left);
                }

                if (xMargin.Attribute("top") != null)
                {
                    int.TryParse(xMargin.Attribute("top").Value, out top);
                }

                if (xMargin.Attribute("right") != null)
                {
                    int.TryParse(xMargin.Attribute("right").Value, out right);
                }

                if (xMargin.Attribute("bottom") != null)
                {
                    int.TryParse(xMargin.Attribute("bottom").Value, out bottom);
                }

                this.rootElem.Margin = new Thickness(left, top, right, bottom);

                // Only the value true has an effect; any other value leaves the field as it was.
                string movable = (xMargin.Attribute("movable") != null) ? xMargin.Attribute("movable").Value : "";
                if (movable == "true")
                {
                    this.movable = true;
                }
            }

            // Update size
            if (xLayer.Element("size") != null)
            {
                XElement xSize = xLayer.Element("size");
                int width = 0;
                int height = 0;

                if (xSize.Attribute("width") != null)
                {
                    int.TryParse(xSize.Attribute("width").Value, out width);
                    // Zero, negative or unparseable sizes are ignored, so the existing Width
                    // stays.
                    if (width > 0)
                    {
                        this.rootElem.Width = width;
                    }
                }
                if (xSize.Attribute("height") != null)
                {
                    int.TryParse(xSize.Attribute("height").Value, out height);
                    if (height > 0)
                    {
                        this.rootElem.Height = height;
                    }
                }

                string sizable = (xSize.Attribute("sizable") != null) ? xSize.Attribute("sizable").Value : "";
                if (sizable == "true")
                {
                    this.sizable = true;
                }
            }

            // Update alignment
            rootElem.HorizontalAlignment = HorizontalAlignment.Left;
            rootElem.VerticalAlignment = VerticalAlignment.Top;
            if (xLayer.Element("align") != null)
            {
                XElement xAlign = xLayer.Element("align");

                string horizontal = (xAlign.Attribute("horizontal") != null) ? xAlign.Attribute("horizontal").Value : "";
                if (horizontal == "stretch")
                {
                    rootElem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    // This runs after the size step, so stretch discards any loaded width and lets
                    // the Grid fill its slot.
                    rootElem.Width = Double.NaN;
                }
                else if (horizontal == "right")
                {
                    rootElem.HorizontalAlignment = HorizontalAlignment.Right;
                }

                string vertical = (xAlign.Attribute("vertical") != null) ? xAlign.Attribute("vertical").Value : "";
                if (vertical == "stretch")
                {
                    rootElem.VerticalAlignment = VerticalAlignment.Stretch;
                    rootElem.Height = Double.NaN;
                }
                else if (vertical == "bottom")
                {
                    rootElem.VerticalAlignment = VerticalAlignment.Bottom;
                }
            }

            // Update rotation
            if (xLayer.Element("rotation") != null)
            {
                // InvariantCulture makes 90.5 parse the same on every locale. A failed parse sets
                // rotation to 0.
                Double.TryParse(xLayer.Element("rotation").Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out rotation);
                rootElem.LayoutTransform = new RotateTransform(rotation);
            }
        }

        /// <summary>
        /// Returns an empty string for a null element. Otherwise it resolves the stored relative
        /// path to an absolute, backslash-separated path.
        /// </summary>
        protected string DeserializePath(XElement xFile)
        {
            if (xFile == null) return "";
            string path = xFile.Value;

            // Gracefully handle .mov/.mp4 files by swapping the extension
            HashSet<string> altExtSet = new HashSet<string> { ".mov", ".MOV", ".MP4", ".mp4" };
            // For example, clip.MP4 becomes clip.wmv. The set lists only the lower and upper case
            // spellings, so clip.Mp4 is kept as it is.
            if (altExtSet.Contains(Path.GetExtension(path)))
            {
                path = Path.ChangeExtension(path, ".wmv");
            }

            // A missing location means project. Any other unknown value returns the path without
            // resolving it.
            string location = (xFile.Attribute("location") != null) ? xFile.Attribute("location").Value : "project";
            if (location == "resources")
            {
                // The resources directory is tried first. The assets directory is the fallback,
                // whether or not the file exists there.
                string fullPath = Path.Combine(resourcesDir, path).Replace("/", "\\");
                if (File.Exists(fullPath))
                {
                    path = fullPath;
                }
                else
                {
                    path = Path.Combine(assetsDir, path).Replace("/", "\\");
                }
            }
            else if (location == "project")
            {
                // ../Resources/a.png becomes ProjectDir\Resources\a.png. Other paths are taken
                // relative to segmentDir.
                if (path.StartsWith("../Resources/"))
                {
                    path = Path.Combine(ProjectDir, path.Substring("../".Length)).Replace("/", "\\");
                }
                else
                {
                    path = Path.Combine(segmentDir, path).Replace("/", "\\");
                }
            }
            return path;
        }

        /// <summary>
        /// Rotate layer 90 degree.
        /// </summary>
        public virtual void Rotate(bool ccw)
        {
            // Steps clockwise 0, 90, 180, 270, then back to 0; ccw steps the other way.
            rotation += ccw ? 270 : 90;
            // For example, 270 + 90 = 360 becomes 0. Counterclockwise from 0 adds 270, which is
            // the same as turning back 90.
            rotation = rotation % 360;
            rootElem.LayoutTransform = new RotateTransform(rotation);
        }

        /// <summary>
        /// Works as the inverse of DeserializePath: the first matching directory prefix is stripped
        /// and the rest is written with forward slashes. Both the resources and assets prefixes map
        /// to location resources, which DeserializePath resolves by trying resources first, then
        /// assets.
        /// </summary>
        protected XElement SerializePath(string path)
        {
            if (path.StartsWith(ResourcesDir))
            {
                return new XElement("file", new XAttribute("location", "resources"), path.Substring(ResourcesDir.Length).Replace("\\", "/"));
            }
            else if (path.StartsWith(AssetsDir))
            {
                return new XElement("file", new XAttribute("location", "resources"), path.Substring(AssetsDir.Length).Replace("\\", "/"));
            }
            else if (path.StartsWith(SegmentDir))
            {
                return new XElement("file", new XAttribute("location", "project"), path.Substring(SegmentDir.Length).Replace("\\", "/"));
            }
            else if (path.StartsWith(ProjectDir))
            {
                // X\Proj\Resources\a.png yields ../Resources/a.png, the form that DeserializePath
                // maps back under ProjectDir.
                return new XElement("file", new XAttribute("location", "project"),  "../" + path.Substring(ProjectDir.Length).Replace("\\", "/"));
            }
            else
            {
                // Written without a location attribute, so DeserializePath treats it as project.
                // Path.Combine keeps a rooted path as it is.
                return new XElement("file", path);
            }
        }

        /// <summary>
        /// Copies alignment, margin and size, but not rotation.
        /// </summary>
        public void CopyPosition(Layer fromLayer)
        {
            rootElem.VerticalAlignment = fromLayer.RootElem.VerticalAlignment;
            rootElem.HorizontalAlignment = fromLayer.RootElem.HorizontalAlignment;
            rootElem.Margin = fromLayer.RootElem.Margin;
            rootElem.Width = fromLayer.RootElem.Width;
            rootElem.Height = fromLayer.RootElem.Height;
        }

        #region Serialize / Deserialize
        /// <summary>
        /// Overrides add their own content to the same element. Default values are omitted: an
        /// empty ID, rank 0 and a visible layer write no attribute.
        /// </summary>
        public virtual void Serialize(XElement xLayer)
        {
            // Basic info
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

        public virtual void Deserialize(XElement xLayer)
        {
            // Basic info
            if (xLayer.Attribute("id") != null)
            {
                ID = xLayer.Attribute("id").Value;
            }

            if (xLayer.Attribute("rank") != null)
            {
                // Int32.Parse throws FormatException on a non-numeric rank, unlike Initialize.
                rank = Int32.Parse(xLayer.Attribute("rank").Value);
            }

            // This only hides the layer. A layer that is already hidden is not shown again when
            // visible is absent.
            if ((xLayer.Attribute("visible") != null) && (xLayer.Attribute("visible").Value == "0"))
            {
                Hide();
            }

            LoadPosition(xLayer);
        }
        #endregion
    }
}
