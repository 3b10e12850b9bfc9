/*
 * Hardware service registered for producer ValnoRio, version 1.0.0. It forwards realtime device
 * snapshots to the injected handle and gives the base class this namespace's model binder factory.
 */
using VelraTro.Security.Hardware.ValnoRio.Abstractions;
using VelraTro.Security.Model;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.ValnoRio
{
    [HardwareProducer("ValnoRio")]
    [HardwareVersion("1.0.0")]
    public class ScrewNutService : ScrewNutServiceBase
    {
        private readonly IScrewNutHandle _handle;
        private readonly IServiceProvider _provider;
        private readonly ILogger _logger;

        public ScrewNutService(IScrewNutHandle handle, ILoggerFactory loggerFactory, IServiceProvider provider)
            : base(loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<ScrewNutService>();
            _provider = provider;
            _handle = handle;
            // The handle and the service now reference each other. The newest service built with
            // the same handle replaces any earlier DownstreamService.
            handle.DownstreamService = this;
        }

        public override Task<bool> RealtimeAsync(ScrewNutDevice item) => _handle.WriteAsync(item);

        /// <summary>
        /// The factory is resolved on each call, using the registration that AddValnoRio makes.
        /// </summary>
        protected override IModelBinderFactory GetModelBinderFactory() => _provider.GetService<Abstractions.IModelBinderFactory>();
    }
}
