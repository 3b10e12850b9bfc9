/*
 * Pulls screw-nut realtime data from the vendor's HTTP API and stores it through a hardware
 * service. A CAP message carrying a channel and a cert triggers a POST to "lm/open". Any text
 * before the JSON in the reply is trimmed, the reply is parsed and converted, and a non-empty
 * record is republished on the write topic. That topic is consumed by this same class, which
 * resolves the hardware service for the screw-nut device type and this producer and throws when
 * the write reports failure.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DotNetCore.CAP;
using VelraTro.CAP;
using VelraTro.Json;
using VelraTro.Security.Hardware.Abstractions;
using VelraTro.Security.Model;
using VelraTro.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ICapPublisher = VelraTro.CAP.ICapPublisher;

namespace VelraTro.Security.Hardware.ValnoRio
{
    public class PullSubscriberService : BaseSubscriberService, IPullSubscriberService
    {
        private readonly ILogger _logger;
        private readonly IServiceProvider _provider;
        private readonly ICapPublisher _capPublisher;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Used only when the named HttpClient has no BaseAddress configured.
        /// </summary>
        private static readonly Uri BASE_URL = new Uri("https://www.vendor-platform.example/api/");
        private const string DefaultAuthString = "YOUR-DEFAULT-CERT";
        /// <summary>
        /// Serves both as the HttpClient registration name and as the producer code used to look up
        /// the hardware service.
        /// </summary>
        internal const string ProviderName = "ValnoRio";
        private const string REALTIME = "Realtime";

        public PullSubscriberService(ILogger<PullSubscriberService> logger, ICapPublisher capPublisher, IServiceProvider provider, IHttpClientFactory httpClientFactory) : base(provider)
        {
            this._logger = logger;
            this._provider = provider;
            this._capPublisher = capPublisher;
            this._httpClientFactory = httpClientFactory;
        }

        [CapSubscribe("PullScrewNutRealtimeByValnoRio")]
        public async Task PullScrewNutRealtimeDataAsync(string channel, string cert)
        {
            // An empty cert from the message falls back to the default cert constant.
            if (cert.IsEmpty())
            {
                cert = DefaultAuthString;
            }

            string res = string.Empty;
            using (HttpClient http = this._httpClientFactory.CreateClient(ProviderName))
            {
                try
                {
                    // Because the base ends with "/", the relative path is appended to it, giving
                    // ".../api/lm/open".
                    Uri url = new Uri(http.BaseAddress ?? BASE_URL, "lm/open");
                    using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        message.Content = new StringContent(JsonConvert.SerializeObject(new PullRequest { Cert = cert, Channel = channel }, Constant.WebApiSerializerSettings), Encoding.UTF8, "application/json");
                        using (HttpResponseMessage response = await http.SendAsync(message))
                        {
                            response.EnsureSuccessStatusCode();
                            res = await response.Content.ReadAsStringAsync();
                        }
                    }

                    // Drops any prefix before a JSON object: "OK{"a":1}" ends with "}", its "{"
                    // sits at index 2, so it becomes "{"a":1}".
                    int index = 0;
                    if (res.EndsWith("}") && res.Contains("{"))
                    {
                        index = res.IndexOf("{");
                        if (index > 0)
                        {
                            res = res.Remove(0, index);
                        }
                    }

                    // Applies the same trimming to a JSON array, e.g. "data=[1]" becomes "[1]"; a
                    // body already starting with the bracket has index 0 and is left unchanged.
                    if (res.EndsWith("]") && res.Contains("["))
                    {
                        index = res.IndexOf("[");
                        if (index > 0)
                        {
                            res = res.Remove(0, index);
                        }
                    }
                }
                catch (Exception e)
                {
                    this._logger.LogError(e, e.Message);
                    throw e;
                }
            }

            // Parsing sits outside the try block, so a malformed body propagates to the CAP
            // consumer without being logged here.
            PullResponse pullResponse = JsonConvert.DeserializeObject<PullResponse>(res, Constant.WebApiSerializerSettings);
            if (pullResponse.IsSuccessful)
            {
                // The pull channel is passed in so the record is tied to the channel that was
                // requested.
                ScrewNutDevice screwNutDevice = pullResponse.ToScrewNutDevice(channel);
                if (screwNutDevice.HasVal())
                {
                    // The write goes out as its own message rather than inline, so the pull and
                    // the store succeed or fail separately.
                    await this._capPublisher.PublishAsync("WriteScrewNutRealtimeByValnoRio", screwNutDevice);
                }
            }
        }

        [CapSubscribe("WriteScrewNutRealtimeByValnoRio")]
        public async Task WriteScrewNutRealtimeAsync(ScrewNutDevice item)
        {
            // A false result is turned into an exception so the CAP consumer sees the message as
            // failed.
            if (!(await ExecuteAsync(DeviceType.ScrewNut, REALTIME, item)))
            {
                throw new FailException("写入螺母实时数据失败");
            }
        }

        /// <summary>
        /// Looks up the hardware service by device type and this provider's producer code, runs the
        /// given data type against the model, and converts the object result to bool.
        /// </summary>
        private async Task<bool> ExecuteAsync<TModel>(DeviceType type, string dataType, TModel model) where TModel : IHardwareEntity
        {
            object res = await this._provider.GetHardwareService(new DeviceModel { DeviceType = type, ProducerCode = ProviderName })
                .ExecuteAsync<TModel>(dataType, model);

            return res.ChangeType<bool>();
        }
    }
}
