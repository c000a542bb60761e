using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NewsMaker2.Models
{
    /// <summary>
    /// A Speak project: its project.xml lists the segments, each with its layers, audio and question
    /// files; the files it names sit beside it (FolderPath) and the learner's recordings go to SavePath.
    /// </summary>
    public class Project
    {
        private List<Segment> segments = new List<Segment>();
        public List<Segment> Segments { get { return segments; } }

        public string FolderPath { get; private set; }

        /// <summary>
        /// Where the recordings are kept; the project's own folder until it is set.
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// Reads the project's &lt;segment&gt; elements; the layouts are built later by Segment.LoadLayout.
        /// </summary>
        public void Load(string filePath)
        {
            FolderPath = Path.GetDirectoryName(filePath);
            SavePath = FolderPath;
            segments = XDocument.Load(filePath).Root.Elements("segment").Select(xSegment => new Segment(this, xSegment)).ToList();
        }
    }
}
