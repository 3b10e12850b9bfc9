/*
 * Checks that a vendor push and a successful pull answer turn the same readings into the same
 * ScrewNutDevice, including its ports, device time, counts and coordinates. It also checks that an
 * unsuccessful pull answer gives no device. Each fact runs its assertions on both conversions that
 * Convert yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraTro.Security.Hardware.ValnoRio;
using VelraTro.Security.Model;
using Xunit;

namespace ValnoRio.Tests
{
    public class ConversionTests
    {
        private static readonly DateTime T0 = new DateTime(2026, 12, 11, 9, 0, 0);

        /// <summary>
        /// Builds one reading whose time is counted in minutes from T0; vt defaults to 1, and the
        /// tests pass vt 2 only for the coordinate readings.
        /// </summary>
        internal static SMValue V(int para, int value, int minutes = 0, int vt = 1)
            => new SMValue { Para = para, Vt = vt, Value = value, Time = T0.AddMinutes(minutes) };

        // A push and a successful pull answer convert the same values the same way.
        private static IEnumerable<ScrewNutDevice> Convert(params SMValue[] values)
        {
            // The push is yielded first, then the pull; a pull answer carries no sn of its own, so
            // the channel is passed in.
            yield return new PushRequest { Sn = "SN-1", Values = values }.ToScrewNutDevice();
            yield return new PullResponse { Success = true, Values = values }.ToScrewNutDevice("SN-1");
        }

        [Fact]
        public void PortsComeFromPresenceStatusAndAlarmValues()
        {
            // The readings are read in threes per port. Paras 101 to 103 make port 1 present with
            // status 0 and alarm 1, so it is Offline and Alarm. Paras 104 to 106 make port 4
            // Normal with no alarm. Para 107 is 0, so no third item appears even though 108 and
            // 109 are set.
            foreach (ScrewNutDevice device in Convert(
                V(101, 1), V(102, 0), V(103, 1),
                V(104, 1), V(105, 1), V(106, 0),
                V(107, 0), V(108, 1), V(109, 1)))
            {
                Assert.Equal("SN-1", device.Channel);
                Assert.Collection(device.Items.OrderBy(i => i.Port),
                    i => Assert.Equal((1, DeviceStatus.Offline, AlarmLevel.Alarm), (i.Port, i.Status, i.AlarmLevel)),
                    i => Assert.Equal((4, DeviceStatus.Normal, AlarmLevel.None), (i.Port, i.Status, i.AlarmLevel)));
            }
        }

        [Fact]
        public void DeviceTimeComesFromItemsWhenItHasItemsElseFromValues()
        {
            // With items, the expected 10 minutes is the later of port 1's readings (5 and 10).
            // Para 108 at 40 belongs to no item because 107 is absent, and para 1 at 30 is not
            // used. Without items, the time is 30, the latest of the readings.
            foreach (ScrewNutDevice device in Convert(V(1, 1, 30), V(101, 1, 5), V(102, 1, 10), V(108, 1, 40)))
            {
                Assert.Equal(T0.AddMinutes(10), device.Time);
            }
            foreach (ScrewNutDevice device in Convert(V(1, 1, 30), V(2, 0, 5)))
            {
                Assert.Equal(T0.AddMinutes(30), device.Time);
            }
        }

        [Fact]
        public void CountsAreIntegersAndFloatValuesBecomeDecimals()
        {
            // Paras 1 to 4 map in order to ItemsCount, OfflineCount, WarningCount and Status.
            // Paras 13 and 14, sent with vt 2, must come out as Longitude 121.5 and Latitude
            // -0.75.
            foreach (ScrewNutDevice device in Convert(V(1, 3), V(2, 1), V(3, 2), V(4, 1), V(13, 1123221504, vt: 2), V(14, -1086324736, vt: 2)))
            {
                Assert.Equal((3, 1, 2, 1), (device.ItemsCount, device.OfflineCount, device.WarningCount, device.Status));
                Assert.Equal((121.5m, -0.75m), (device.Longitude, device.Latitude));
            }
        }

        [Fact]
        public void UnsuccessfulPullAnswerGivesNoDevice()
            => Assert.Null(new PullResponse { Success = false, Values = new[] { V(1, 1) } }.ToScrewNutDevice("SN-1"));
    }
}
