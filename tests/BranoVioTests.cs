/*
 * Exercises the BranoVio managed layer. The device manager lists nothing until it is queried, then
 * names the devices the engine reports. A non-public clock helper, reached by reflection, must
 * keep counting past a long interval.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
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
                // The list is empty before any Query call, so only QueryVideoDevices and
                // QueryAudioDevices fill the names.
                Assert.Empty(devices.GetVideoDevicesName());
                devices.QueryVideoDevices();
                devices.QueryAudioDevices();
                Assert.Equal(new[] { "BranoVio Stand-in Camera" }, devices.GetVideoDevicesName());
                Assert.Equal(new[] { "BranoVio Stand-in Microphone" }, devices.GetAudioDevicesName());
            }
        }

        [Fact]
        public void ClockTimeKeepsCountingPastSevenMinutes()
        {
            // A clock whose base time (sample time 0) was set eight minutes ago.
            IntPtr clock = Marshal.AllocHGlobal(112);
            Marshal.WriteInt64(clock, 96, 0);
            Marshal.WriteInt32(clock, 104, Environment.TickCount - 8 * 60 * 1000);
            // GetClockTime is a non-public static method on a type named Module1, so it is found
            // by reflection on the assembly.
            var getClockTime = typeof(DevicesManagerNET).Assembly.GetType("Module1").GetMethod("GetClockTime", BindingFlags.NonPublic | BindingFlags.Static);
            long time = (long)getClockTime.Invoke(null, new object[] { clock });
            // The block is unmanaged and freed right after the call, so nothing may read it
            // afterwards.
            Marshal.FreeHGlobal(clock);
            // 8 * 60 * 10000000 is eight minutes at ten million units per second. The upper bound
            // adds one second of slack for the call itself.
            Assert.InRange(time, 8 * 60 * 10000000L, 8 * 60 * 10000000L + 10000000L);
        }
    }
}
