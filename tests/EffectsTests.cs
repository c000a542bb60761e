using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using WPFEffects;
using WPFEffects.Utils;
using Xunit;

namespace DorriRo.Tests
{
    public class EffectsTests
    {
        // What the record page saves to scene.FaceFile is what the face playback layer replays.
        [Fact]
        public void FaceStreamSavesAndLoadsBack()
        {
            var face = new FaceData { Time = 1.23456, HasFace = true };
            face.corners = new[] { new PointF(1.5f, 2), new PointF(3, 4.25f), new PointF(5, 6), new PointF(7, 8.125f) };
            var faces = new FaceStream { face, new FaceData { Time = 1.27 } };
            string file = Path.Combine(Path.GetTempPath(), "faces-" + Guid.NewGuid() + ".xml");
            faces.Serialize(file);

            var read = new FaceStream();
            read.Deserialize(file);
            File.Delete(file);
            Assert.Equal(2, read.Count);
            Assert.Equal(1.235, read[0].Time);
            Assert.True(read[0].HasFace);
            Assert.Equal(face.corners, read[0].corners);
            Assert.Equal(1.27, read[1].Time);
            Assert.False(read[1].HasFace);
        }

        // Chinese scene text is split into the characters shown and the pinyin under each.
        [Fact]
        public void ChineseWordsComeWithTheirPinyin()
        {
            List<string> pinyins;
            Assert.Equal("你好。", TextUtils.ExtractChineseWords("你(ni)好(hao)。", out pinyins));
            Assert.Equal(new[] { "ni", "hao", "" }, pinyins);
        }

        // Words on two lines or split by a tab count one each.
        [Fact]
        public void WordsCountAcrossLineBreaksAndTabs()
        {
            Assert.Equal(4, TextUtils.CountWords("The fox\nran.\tHome", false));
        }
    }
}
