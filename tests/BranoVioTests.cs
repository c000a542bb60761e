using System.Drawing;
using BranoVio;
using Xunit;

namespace DorriRo.Tests
{
    public class BranoVioTests
    {
        [Fact]
        public void DevicesManagerListsTheDevicesTheEngineFinds()
        {
            using (var devices = new DevicesManagerNET())
            {
                Assert.Empty(devices.GetVideoDevicesName());
                devices.QueryVideoDevices();
                devices.QueryAudioDevices();
                Assert.Equal(new[] { "BranoVio Stand-in Camera" }, devices.GetVideoDevicesName());
                Assert.Equal(new[] { "BranoVio Stand-in Microphone" }, devices.GetAudioDevicesName());
            }
        }

        [Fact]
        public void RecordGraphBuildsACaptureGraphForTheAudioDevice()
        {
            using (var devices = new DevicesManagerNET())
            {
                devices.QueryAudioDevices();
                var record = new RecordGraphBuilderNET(devices);
                record.SelfDiagnose();
                record.SetProfileFile(@"Profiles\wmv_640x480.prx");
                record.SetAudioDevice(devices.GetAudioDevicesName()[0]);
                record.BuildCaptureGraphVirtualCam(640, 480, "scene.wmv");
            }
        }

        [Fact]
        public void FaceTransformTakesEachSourcePointOntoItsDestination()
        {
            var src = new[] { new PointF(1, 1), new PointF(3, 1), new PointF(1, 4) };
            var dst = new[] { new PointF(10, 20), new PointF(12, 30), new PointF(40, 24) };
            var m = EngineCV.GetAffine(src, dst);
            for (int i = 0; i < 3; i++)
            {
                var p = m.Transform(new System.Windows.Point(src[i].X, src[i].Y));
                Assert.Equal(dst[i].X, p.X, 4);
                Assert.Equal(dst[i].Y, p.Y, 4);
            }
        }
    }
}
