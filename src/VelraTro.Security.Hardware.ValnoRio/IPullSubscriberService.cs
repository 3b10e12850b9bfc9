/*
 * Contract for pulling screw-nut realtime data from the vendor and writing the resulting device
 * records.
 */
using System.Threading.Tasks;
using VelraTro.Security.Hardware.Abstractions;
using VelraTro.Security.Model;
using VelraTro.Services;

namespace VelraTro.Security.Hardware.ValnoRio
{
    public interface IPullSubscriberService : IBaseSubscriberService
    {
        Task PullScrewNutRealtimeDataAsync(string channel, string cert);

        Task WriteScrewNutRealtimeAsync(ScrewNutDevice item);
    }
}
