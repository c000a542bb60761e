/*
 * Stores face-tracking samples as XML. FaceData reads and writes one sample: its time, a
 * face-found flag and four corner points. FaceStream writes the whole list into one file under
 * dorriro/faces, one face element per sample in list order, and reads such a file back through
 * FaceData.Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Drawing;
using System.Xml.Linq;

namespace WPFEffects
{
    public class FaceData
    {
        public double Time;
        public bool HasFace;
        public PointF []corners = new PointF[4];

        /// <summary>
        /// Numbers are written with at most three decimals, so a corner X of 1.23456 becomes
        /// "1.235". Corners are written as x1..x4 and y1..y4 for indexes 0..3.
        /// </summary>
        public void Serialize(XElement xElem)
        {
            xElem.SetAttributeValue("t", String.Format(CultureInfo.InvariantCulture, "{0:0.###}", Time));
            xElem.SetAttributeValue("hasFace", HasFace ? "True" : "False");

            CultureInfo enCulture = new CultureInfo("en-US");
            for (int i = 0; i < 4; ++i)
            {
                int ilabel = i + 1;
                xElem.SetAttributeValue(String.Concat("x", ilabel), String.Format(enCulture, "{0:0.###}", corners[i].X));
                xElem.SetAttributeValue(String.Concat("y", ilabel), String.Format(enCulture, "{0:0.###}", corners[i].Y));
            }
        }

        /// <summary>
        /// Each field is changed only when its attribute is present and parses. Otherwise the value
        /// already held stays, including values left over when an instance is reused.
        /// </summary>
        public void Deserialize(XElement xElem)
        {
            double t = 0.0;
            if (xElem.Attribute("t") != null 
                && double.TryParse(xElem.Attribute("t").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out t))
            {
                Time = t;
            }

            // This check can only set HasFace to true. A "False", a missing attribute or any other
            // text leaves the current value.
            if (xElem.Attribute("hasFace")!= null 
                && xElem.Attribute("hasFace").Value == "True")
            {
                HasFace = true;
            }

            for (int i = 0; i < 4; ++i)
            {
                int ilabel = i + 1;
                if (xElem.Attribute(String.Concat("x", ilabel)) != null)
                {
                    try
                    {
                        // The value is parsed as a double and narrowed to float. A parse failure
                        // is swallowed and leaves that coordinate unchanged.
                        corners[i].X = (float)double.Parse(xElem.Attribute(String.Concat("x", ilabel)).Value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {

                    }
                }

                if (xElem.Attribute(String.Concat("y", ilabel)) != null)
                {
                    try
                    {
                        corners[i].Y = (float)double.Parse(xElem.Attribute(String.Concat("y", ilabel)).Value, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// An ordered list of face samples kept in an XML file shaped as dorriro/faces/face.
    /// </summary>
    public class FaceStream : List<FaceData>
    {
        /// <summary>
        /// XDocument.Save replaces any existing file. An empty list still writes the dorriro and
        /// faces elements.
        /// </summary>
        public void Serialize(string fileName)
        {
            XElement xFaces;

            XDocument xDoc =
                new XDocument(
                    new XElement("dorriro",
                            xFaces = new XElement("faces")));

            XElement xFace;
            foreach (FaceData f in this)
            {
                xFace = new XElement("face");
                f.Serialize(xFace);
                xFaces.Add(xFace);
            }

            xDoc.Save(fileName);
        }

        /// <summary>
        /// Appends to the current contents without clearing them. A file that lacks the dorriro or
        /// faces element causes a null dereference.
        /// </summary>
        public void Deserialize(string fileName)
        {
            XDocument doc = XDocument.Load(fileName);
            foreach (XElement xelem in doc.Element("dorriro").Element("faces").Elements("face"))
            {
                FaceData elem = new FaceData();
                elem.Deserialize(xelem);
                this.Add(elem);
            }
        }
    }
}
