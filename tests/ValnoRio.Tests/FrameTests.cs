/*
 * Checks the frame path. The hardware service that GetHardwareService finds for ScrewNut and the
 * producer code ValnoRio must bind a byte frame into a ScrewNutDevice and hand it to the
 * RecordingHandle. This must work whether the JSON in the frame is plain or Base64.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.Security;
using VelraTro.Security.Hardware;
using VelraTro.Security.Hardware.Abstractions;
using VelraTro.Security.Model;
using Xunit;

namespace ValnoRio.Tests
{
    public class FrameTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task FrameIsBoundIntoTheDeviceThatIsWritten(bool base64)
        {
            RecordingHandle handle = new RecordingHandle();
            IHardwareService service = new ServiceCollection().AddLogging().AddSingleton<IScrewNutHandle>(handle).AddValnoRio()
                .BuildServiceProvider().GetHardwareService(new DeviceModel { DeviceType = DeviceType.ScrewNut, ProducerCode = "ValnoRio" });
            string json = @"{""Channel"":""SN-0001"",""Items"":[{""Port"":1,""AlarmLevel"":1}]}";
            // The frame is the text ScrewNutDevice, a NUL character, then the JSON, either as it
            // is or Base64-encoded.
            byte[] frame = Encoding.UTF8.GetBytes("ScrewNutDevice\0" + (base64 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : json));

            // The base class looks up a method named Realtime plus Async and returns that task's
            // boolean result as the object compared here.
            Assert.Equal(true, await service.ExecuteAsync("Realtime", frame));
            ScrewNutDevice device = Assert.Single(handle.Devices);
            // AlarmLevel 1 in the JSON binds to AlarmLevel.Alarm, the enum's second member.
            Assert.Equal(("SN-0001", AlarmLevel.Alarm), (device.Channel, device.Items.Single().AlarmLevel));
        }
    }
}
