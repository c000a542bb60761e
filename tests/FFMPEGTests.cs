using NewsMaker2.Utils;
using Xunit;

namespace DorriRo.Tests
{
    public class FFMPEGTests
    {
        [Fact]
        public void ProbeReadsDurationAndFrameSize()
        {
            var ff = new FFMPEG(Media.Clip("probe.mp4", 2, 320, 240));
            ff.GetFileInfo();
            Assert.Equal(2.0, ff.Duration, 1);
            Assert.Equal(320, ff.FrameWidth);
            Assert.Equal(240, ff.FrameHeight);
            Assert.Equal("aac", ff.AudioCodec.Split(' ')[0]);
            Assert.True(ff.FileSize > 0);
        }
    }
}
