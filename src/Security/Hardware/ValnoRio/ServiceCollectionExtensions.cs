/*
 * Registers this assembly's services with the container. Exported concrete classes for which
 * Implemented<IDependency>() holds are bound transiently to each qualifying interface. Every
 * concrete IHardwareService is added as another transient IHardwareService, and the model binder
 * factory is bound. A named HttpClient gets a retry policy based on status codes.
 */
using VelraTro.Model;
using Polly;
using VelraTro.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        private static Assembly _thisAssembly;
        /// <summary>
        /// The assembly is found once through the ThisAssembly marker type and cached in a static
        /// field.
        /// </summary>
        private static Assembly ThisAssembly
            => _thisAssembly ?? (_thisAssembly = typeof(VelraTro.Security.Hardware.ValnoRio.ThisAssembly).Assembly);

        private static IEnumerable<Type> ThisTypes()
            => ThisAssembly.ExportedTypes.Where(t => t.IsClass && !t.IsAbstract && t.Implemented<IDependency>());

        private static readonly Type HardwareServiceType = typeof(IHardwareService);

        /// <summary>
        /// Only responses with these statuses are retried. HandleResult does not cover thrown
        /// exceptions such as connection failures.
        /// </summary>
        private static readonly HttpStatusCode[] httpStatusCodesWorthRetrying = {
           HttpStatusCode.NotFound, // 404
           HttpStatusCode.RequestTimeout, // 408
           HttpStatusCode.InternalServerError, // 500
           HttpStatusCode.BadGateway, // 502
           HttpStatusCode.ServiceUnavailable, // 503
           HttpStatusCode.GatewayTimeout // 504
        };

        public static IServiceCollection AddValnoRio(this IServiceCollection services)
        {
            foreach (Type type in ThisTypes())
            {
                foreach (Type serviceType in type.GetInterfaces().Where(i => i.Implemented<IDependency>()))
                {
                    services.AddTransient(serviceType, type);
                }
            }
            foreach (Type type in ThisAssembly.ExportedTypes.Where(t => t.IsClass && !t.IsAbstract && HardwareServiceType.IsAssignableFrom(t)))
            {
                // Each hardware class adds another IHardwareService registration, so resolving the
                // enumerable gives all of them.
                services.AddTransient(HardwareServiceType, type);
            }
            services.AddTransient<VelraTro.Security.Hardware.ValnoRio.Abstractions.IModelBinderFactory, VelraTro.Security.Hardware.ValnoRio.ModelBinderFactory>();
            // The policy waits 200, 400 and then 600 ms before its three retries, so one send
            // makes at most four attempts.
            services.AddHttpClient(VelraTro.Security.Hardware.ValnoRio.PullSubscriberService.ProviderName)
                .AddPolicyHandler(Policy.HandleResult<HttpResponseMessage>(response => httpStatusCodesWorthRetrying.Contains(response.StatusCode))
                    .WaitAndRetryAsync(3, attempt => TimeSpan.FromMilliseconds(200 * attempt)));
            return services;
        }
    }
}
