/*
 * Models a pushed batch of readings: a channel "sn" and a list of SMValue. ToScrewNutDevice
 * converts it to a ScrewNutDevice with the same Para mapping as the pull reply, but without a
 * success check. The file also defines SMValue, the single-reading record that both push and pull
 * use.
 */
using VelraTro.Model;
using VelraTro.Security.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace VelraTro.Security.Hardware.ValnoRio
{
    public class PushRequest : IRequest
    {
        [JsonProperty("sn")]
        [DisplayName("采集通道（或：设备名称/序号）")]
        public string Sn { get; set; }

        [JsonProperty("values")]
        [DisplayName("数据值")]
        public IEnumerable<SMValue> Values { get; set; }

        public ScrewNutDevice ToScrewNutDevice()
        {
            // Channel comes from the pushed sn. The starting time is the SQL minimum, so real
            // readings always move it forward.
            ScrewNutDevice device = new ScrewNutDevice { Channel = Sn, Time = System.Data.SqlTypes.SqlDateTime.MinValue.Value };
            IList<ScrewNutItem> items = new List<ScrewNutItem>();

            // Ascending Para order makes a port's presence reading come before its status (next
            // Para) and alarm (Para after that).
            foreach (var value in Values.OrderBy(v => v.Para).ToArray())
            {
                if(value.Para == 1)
                {
                    device.ItemsCount = value.Convert<int>();
                }
                if(value.Para == 2)
                {
                    device.OfflineCount = value.Convert<int>();
                }
                if(value.Para == 3)
                {
                    device.WarningCount = value.Convert<int>();
                }
                if(value.Para == 4)
                {
                    device.Status = value.Convert<int>();
                }
                if(value.Para == 13)
                {
                    device.Longitude = value.Convert<decimal>();
                }
                if(value.Para == 14)
                {
                    device.Latitude = value.Convert<decimal>();
                }
                if (value.Para > 100)
                {
                    // code picks the role within a port's group of three: 0 is presence, 1 is
                    // status, 2 is alarm. For example, Para 101, 102 and 103 all map to port 1.
                    int code = (value.Para - 101) % 3;
                    int port = value.Para - (100 + code);
                    ScrewNutItem item = items.FirstOrDefault(v => v.Port == port);
                    if (code == 0)
                    {
                        // Only a positive presence value keeps a port. A second positive value for
                        // the same port leaves the first item unchanged.
                        if (value.Convert<int>() > 0)
                        {
                            if (item == null)
                            {
                                item = new ScrewNutItem
                                {
                                    Port = port,
                                    Time = value.Time,
                                };
                                items.Add(item);
                            }
                        }
                        else
                        {
                            if (item != null)
                            {
                                items.Remove(item);
                            }
                        }
                    }
                    else
                    {
                        // Without a presence item, the port's status and alarm values are ignored.
                        if (item == null)
                            continue;

                        if (code == 1)
                        {
                            // Any positive value counts as Normal or Alarm, and zero or negative
                            // counts as Offline or None. The item time only moves forward.
                            item.Status = value.Convert<int>() > 0 ? DeviceStatus.Normal : DeviceStatus.Offline;
                            item.Time = item.Time < value.Time ? value.Time : item.Time;
                        }
                        if (code == 2)
                        {
                            item.AlarmLevel = value.Convert<int>() > 0 ? AlarmLevel.Alarm : AlarmLevel.None;
                            item.Time = item.Time < value.Time ? value.Time : item.Time;
                        }
                    }
                }
                if(device.Time < value.Time)
                {
                    device.Time = value.Time;
                }
            }
            device.Items = items;
            // When HasVal accepts the port items, their latest time replaces the device time
            // gathered from all readings.
            if (items.HasVal())
            {
                device.Time = items.Select(item => item.Time).Max();
            }

            return device;
        }
    }

    /// <summary>
    /// One reading. Para identifies what it measures, and Vt chooses how FloatExtensions.Convert
    /// reads Value: 1 means a plain integer, and any other value means raw float bits.
    /// </summary>
    public class SMValue
    {
        [JsonProperty("para")]
        public int Para { get; set; }

        [JsonProperty("vt")]
        public int Vt { get; set; }

        [JsonProperty("qds")]
        public int Qds { get; set; }

        [JsonProperty("time")]
        public DateTime Time { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }
}
