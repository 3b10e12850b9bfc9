/*
 * Request body for a pull: an authorization code sent as "cert", and the collection channel or
 * device identifier sent as "sn".
 */
using VelraTro.Model;
using Newtonsoft.Json;
using System.ComponentModel;

namespace VelraTro.Security.Hardware.ValnoRio
{
    public class PullRequest : IRequest
    {
        [JsonProperty("cert")]
        [DisplayName("授权码")]
        public string Cert { get; set; }

        [JsonProperty("sn")]
        [DisplayName("采集通道（或：设备名称/序号）")]
        public string Channel { get; set; }
    }
}
