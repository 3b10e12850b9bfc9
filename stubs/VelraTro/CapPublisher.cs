// Stand-in for the VelraTro platform's message bus: an in-process publisher that runs the
// [CapSubscribe(name)] methods of the registered subscribers, as the CAP bus would.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DotNetCore.CAP;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using VelraTro.Services;

namespace VelraTro.CAP
{
    public interface ICapPublisher
    {
        Task PublishAsync(string name, object content);
    }

    public class CapPublisher : ICapPublisher
    {
        private readonly IServiceProvider _provider;
        private readonly ILogger _logger;

        public CapPublisher(IServiceProvider provider, ILogger<CapPublisher> logger)
        {
            _provider = provider;
            _logger = logger;
        }

        /// <summary>
        /// This awaits every matching subscriber before returning and only logs a subscriber's
        /// failure. The CAP bus instead hands the message to its transport and runs subscribers,
        /// with retries, apart from the publisher.
        /// </summary>
        public async Task PublishAsync(string name, object content)
        {
            JToken message = JToken.FromObject(content);
            using (IServiceScope scope = _provider.CreateScope())
            {
                foreach (IBaseSubscriberService subscriber in scope.ServiceProvider.GetServices<IBaseSubscriberService>())
                {
                    foreach (MethodInfo method in subscriber.GetType().GetMethods()
                        .Where(m => m.GetCustomAttributes<CapSubscribeAttribute>().Any(a => a.Name == name)))
                    {
                        try
                        {
                            await (Task)method.Invoke(subscriber, Bind(method.GetParameters(), message));
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, "Subscriber {Method} of {Name} failed", method.Name, name);
                        }
                    }
                }
            }
        }

        private static object[] Bind(ParameterInfo[] parameters, JToken content)
        {
            if (parameters.Length == 1)
            {
                return new[] { content.ToObject(parameters[0].ParameterType) };
            }
            return parameters
                .Select(p => ((JObject)content).GetValue(p.Name, StringComparison.OrdinalIgnoreCase)?.ToObject(p.ParameterType))
                .ToArray();
        }
    }
}
