/*
 * Runs the example host in memory with a RecordingHandle in place of the platform's store, and
 * checks the push endpoint and the write step. Host points the ValnoRio client at a fixed base URL
 * and, when given a vendor handler, routes that client's requests through it; PullTests reuses
 * Host. The facts cover a converted push, a push without values refused with 400, and a refused
 * write that raises FailException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using VelraTro;
using VelraTro.Security;
using VelraTro.Security.Hardware;
using VelraTro.Security.Hardware.ValnoRio;
using VelraTro.Security.Model;
using Xunit;

namespace ValnoRio.Tests
{
    // The platform's realtime store as a test sees it: keeps what it is given and answers as told.
    internal class RecordingHandle : IScrewNutHandle
    {
        /// <summary>
        /// This holds every device passed to WriteAsync, in call order, and it fills even when
        /// Answer is false, so a test can see that a refused write was still tried.
        /// </summary>
        public List<ScrewNutDevice> Devices { get; } = new List<ScrewNutDevice>();

        /// <summary>
        /// WriteAsync returns this value, which is true unless a test sets false, as
        /// WriteThatTheHandleRefusesFails does.
        /// </summary>
        public bool Answer { get; set; } = true;

        public IHardwareService DownstreamService { get; set; }

        public Task<bool> WriteAsync(ScrewNutDevice item)
        {
            Devices.Add(item);
            return Task.FromResult(Answer);
        }
    }

    public class HostTests
    {
        /// <summary>
        /// The trailing slash in the base URL keeps /api/ when a relative path is joined to it,
        /// which gives the .../api/lm/open address that PullTests expects.
        /// </summary>
        internal static WebApplicationFactory<Program> Host(RecordingHandle handle, HttpMessageHandler vendor = null)
            => new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
                .UseSetting("ValnoRio:BaseUrl", "http://127.0.0.1:5301/api/")
                .ConfigureTestServices(services =>
                {
                    // ConfigureTestServices runs after Program's registrations, so this later
                    // singleton is the one resolved for IScrewNutHandle.
                    services.AddSingleton<IScrewNutHandle>(handle);
                    if (vendor != null)
                    {
                        // This configures the same named client that Program set up, so requests
                        // keep its base address but are answered by the test handler.
                        services.AddHttpClient("ValnoRio").ConfigurePrimaryHttpMessageHandler(() => vendor);
                    }
                }));

        private static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        [Fact]
        public async Task PushOfTwoPortsIsWrittenAsTheConvertedDevice()
        {
            RecordingHandle handle = new RecordingHandle();
            using WebApplicationFactory<Program> host = Host(handle);
            // Ports 1 and 4 come from paras 101, 103 and 104, and port 1 gets Alarm from 103.
            // ItemsCount 2 is para 1's value. The device time of 09:05 is the latest item reading,
            // which comes from para 103.
            HttpResponseMessage response = await host.CreateClient().PostAsync("/ValnoRio/ScrewNut", Json(@"{""sn"":""SN-0001"",""values"":[
                {""para"":1,""vt"":1,""qds"":0,""time"":""2026-12-11 09:00:00"",""value"":2},
                {""para"":101,""vt"":1,""qds"":0,""time"":""2026-12-11 09:00:00"",""value"":1},
                {""para"":103,""vt"":1,""qds"":0,""time"":""2026-12-11 09:05:00"",""value"":1},
                {""para"":104,""vt"":1,""qds"":0,""time"":""2026-12-11 09:00:00"",""value"":1}]}"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            ScrewNutDevice device = Assert.Single(handle.Devices);
            Assert.Equal(("SN-0001", 2, new System.DateTime(2026, 12, 11, 9, 5, 0)), (device.Channel, device.ItemsCount, device.Time));
            Assert.Equal(new[] { (1, AlarmLevel.Alarm), (4, AlarmLevel.None) }, device.Items.Select(i => (i.Port, i.AlarmLevel)));
        }

        [Fact]
        public async Task PushWithoutValuesAnswers400AndWritesNothing()
        {
            RecordingHandle handle = new RecordingHandle();
            using WebApplicationFactory<Program> host = Host(handle);
            // A body with an sn but no values must be refused with 400 before anything reaches the
            // handle.
            HttpResponseMessage response = await host.CreateClient().PostAsync("/ValnoRio/ScrewNut", Json(@"{""sn"":""X""}"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Empty(handle.Devices);
        }

        [Fact]
        public async Task WriteThatTheHandleRefusesFails()
        {
            RecordingHandle handle = new RecordingHandle { Answer = false };
            using WebApplicationFactory<Program> host = Host(handle);
            using IServiceScope scope = host.Services.CreateScope();
            IPullSubscriberService subscriber = scope.ServiceProvider.GetRequiredService<IPullSubscriberService>();

            // The handle is still called once and answers false, and the subscriber turns that
            // refusal into a FailException.
            await Assert.ThrowsAsync<FailException>(() => subscriber.WriteScrewNutRealtimeAsync(new ScrewNutDevice { Channel = "SN-0001" }));
            Assert.Single(handle.Devices);
        }
    }
}
