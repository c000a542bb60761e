using System.Collections.Generic;
using System.Linq;

namespace NewsMaker2.Models
{
    /// <summary>
    /// A kind of segment, named by the type attribute of its &lt;segment&gt; element.
    /// </summary>
    public class SegmentType
    {
        public string Code { get; private set; }

        public SegmentType(string code)
        {
            Code = code;
        }
    }

    /// <summary>
    /// The segment types a project may use: "webcam" segments are the questions the learner answers
    /// on camera, "video" and "image" segments are played between them.
    /// </summary>
    public class SegmentTypes
    {
        private static SegmentTypes instance;
        public static SegmentTypes Instance { get { if (instance == null) instance = new SegmentTypes(); return instance; } }

        private List<SegmentType> types = new List<SegmentType>();

        public void Init()
        {
            types = new List<SegmentType>() { new SegmentType("webcam"), new SegmentType("video"), new SegmentType("image") };
        }

        /// <summary>
        /// Null for a code that is not a known type.
        /// </summary>
        public SegmentType Find(string code)
        {
            return types.FirstOrDefault(type => type.Code == code);
        }
    }
}
