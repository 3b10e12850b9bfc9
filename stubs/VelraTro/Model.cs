// Stand-in for the VelraTro platform: the security models that the driver fills.
using System;
using System.Collections.Generic;

namespace VelraTro.Security.Model
{
    public interface IHardwareEntity { }

    public abstract class ResponseBase
    {
        public abstract bool IsSuccessful { get; }
    }

    public enum DeviceStatus { Normal, Offline }

    public enum AlarmLevel { None, Alarm }

    public enum DeviceType { ScrewNut }

    public class DeviceModel
    {
        public DeviceType DeviceType { get; set; }

        public string ProducerCode { get; set; }
    }

    public class ScrewNutDevice : IHardwareEntity
    {
        public string Channel { get; set; }

        public DateTime Time { get; set; }

        public int ItemsCount { get; set; }

        public int OfflineCount { get; set; }

        public int WarningCount { get; set; }

        public int Status { get; set; }

        public decimal Longitude { get; set; }

        public decimal Latitude { get; set; }

        public IEnumerable<ScrewNutItem> Items { get; set; }
    }

    public class ScrewNutItem
    {
        public int Port { get; set; }

        public DateTime Time { get; set; }

        public DeviceStatus Status { get; set; }

        public AlarmLevel AlarmLevel { get; set; }
    }
}
