/*
 * Drives a pull from end to end. Publishing PullScrewNutRealtimeByValnoRio on the in-process bus
 * makes the pull subscriber post to lm/open through the ValnoRio client, and Vendor answers from
 * its queue. The facts check four things: text before the JSON is skipped and the device is
 * written for the published channel; an empty cert is sent as a default; a 503 is retried; and an
 * unsuccessful answer writes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.CAP;
using VelraTro.Security.Model;
using Xunit;

namespace ValnoRio.Tests
{
    public class PullTests
    {
        private const string Answer = @"{""success"":true,""code"":0,""message"":""ok"",""data"":[
            {""para"":101,""vt"":1,""qds"":0,""time"":""2026-12-11 09:00:00"",""value"":1}]}";

        // The vendor's lm/open as a test sees it: gives its answers in turn and keeps each request.
        private class Vendor : HttpMessageHandler
        {
            /// <summary>
            /// These are the answers to give, one per request in arrival order; a request beyond
            /// them makes Dequeue throw InvalidOperationException.
            /// </summary>
            private readonly Queue<(HttpStatusCode, string)> _answers;

            public Vendor(params (HttpStatusCode, string)[] answers)
            {
                _answers = new Queue<(HttpStatusCode, string)>(answers);
            }

            public List<string> Requests { get; } = new List<string>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The full request URI and body are recorded so that a test can check both where
                // the pull went and what it sent.
                Requests.Add(request.RequestUri + " " + await request.Content.ReadAsStringAsync(cancellationToken));
                (HttpStatusCode status, string body) = _answers.Dequeue();
                return new HttpResponseMessage(status) { Content = new StringContent(body) };
            }
        }

        private static async Task<RecordingHandle> PullAsync(Vendor vendor, string cert)
        {
            RecordingHandle handle = new RecordingHandle();
            using WebApplicationFactory<Program> host = HostTests.Host(handle, vendor);
            await host.Services.GetRequiredService<ICapPublisher>()
                .PublishAsync("PullScrewNutRealtimeByValnoRio", new { channel = "SN-0001", cert });
            return handle;
        }

        [Fact]
        public async Task AnswerWithTextBeforeItsJsonIsWrittenForThePulledChannel()
        {
            // The answer is prefixed with jsonp( and has no closing bracket, yet the device must
            // still be written.
            Vendor vendor = new Vendor((HttpStatusCode.OK, "jsonp(" + Answer));
            ScrewNutDevice device = Assert.Single((await PullAsync(vendor, "")).Devices);

            Assert.Equal(("SN-0001", 1), (device.Channel, device.Items.Single().Port));
            // With the cert given as an empty string, the body carries YOUR-DEFAULT-CERT, and the
            // sn is the published channel.
            Assert.Equal(@"http://127.0.0.1:5301/api/lm/open {""cert"":""YOUR-DEFAULT-CERT"",""sn"":""SN-0001""}", Assert.Single(vendor.Requests));
        }

        [Fact]
        public async Task UnavailableVendorIsRetried()
        {
            // A 503 with an empty body is followed by a second request that gets the answer, so
            // two requests are made and one device is written.
            Vendor vendor = new Vendor((HttpStatusCode.ServiceUnavailable, ""), (HttpStatusCode.OK, Answer));

            Assert.Single((await PullAsync(vendor, "cert")).Devices);
            Assert.Equal(2, vendor.Requests.Count);
        }

        [Fact]
        public async Task UnsuccessfulAnswerWritesNothing()
        {
            Vendor vendor = new Vendor((HttpStatusCode.OK, @"{""success"":false,""code"":1,""message"":""wrong cert"",""data"":null}"));

            // An answer with success false and null data writes no device, even though its HTTP
            // status is 200.
            Assert.Empty((await PullAsync(vendor, "wrong")).Devices);
        }
    }
}
