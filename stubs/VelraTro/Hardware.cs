// Stand-in for the VelraTro platform: the hardware service base, its attributes and lookup,
// and ScrewNutHandle, the platform's realtime store, which prints each device as one line of JSON.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareProducerAttribute : Attribute
    {
        public HardwareProducerAttribute(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareVersionAttribute : Attribute
    {
        public HardwareVersionAttribute(string version) { }
    }

    public interface IScrewNutHandle
    {
        IHardwareService DownstreamService { get; set; }

        Task<bool> WriteAsync(ScrewNutDevice item);
    }

    public class ScrewNutHandle : IScrewNutHandle
    {
        public IHardwareService DownstreamService { get; set; }

        public Task<bool> WriteAsync(ScrewNutDevice item)
        {
            Console.WriteLine(JsonConvert.SerializeObject(item, new StringEnumConverter()));
            return Task.FromResult(true);
        }
    }

    public abstract class ScrewNutServiceBase : IHardwareService
    {
        protected ScrewNutServiceBase(ILoggerFactory loggerFactory) { }

        public DeviceType DeviceType => DeviceType.ScrewNut;

        public abstract Task<bool> RealtimeAsync(ScrewNutDevice item);

        protected abstract IModelBinderFactory GetModelBinderFactory();

        public Task<object> ExecuteAsync<TModel>(string dataType, TModel model) => InvokeAsync(dataType, method => model);

        public Task<object> ExecuteAsync(string dataType, byte[] buffer)
            => InvokeAsync(dataType, method => GetModelBinderFactory().GetComplexTypeModelBinder(method.GetParameters()[0]).Bind(buffer));

        private async Task<object> InvokeAsync(string dataType, Func<MethodInfo, object> bind)
        {
            MethodInfo method = GetType().GetMethod(dataType + "Async");
            Task task = (Task)method.Invoke(this, new[] { bind(method) });
            await task;
            return task.GetType().GetProperty("Result").GetValue(task);
        }
    }
}

namespace VelraTro.Security.Hardware.Abstractions
{
    public static class ServiceProviderExtensions
    {
        public static IHardwareService GetHardwareService(this IServiceProvider provider, DeviceModel model)
            => provider.GetServices<IHardwareService>().FirstOrDefault(service => service.DeviceType == model.DeviceType
                && service.GetType().GetCustomAttribute<HardwareProducerAttribute>()?.Code == model.ProducerCode);
    }
}
