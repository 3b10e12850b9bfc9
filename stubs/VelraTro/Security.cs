// Stand-in for the VelraTro platform: the serializer, model binding and hardware service contracts.
using System;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using VelraTro.Security.Model;

namespace VelraTro.Security
{
    public interface IContentSerializer
    {
        T Deserialize<T>(string value);

        object Deserialize(string value, Type type);

        string Serialize<T>(T value);
    }

    public interface IModelBinderFactory
    {
        ModelBinding.ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo);
    }

    public abstract class ModelBinderFactory : IModelBinderFactory
    {
        public abstract ModelBinding.ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo);
    }

    public interface IHardwareService
    {
        DeviceType DeviceType { get; }

        Task<object> ExecuteAsync<TModel>(string dataType, TModel model);

        Task<object> ExecuteAsync(string dataType, byte[] buffer);
    }
}

namespace VelraTro.Security.ModelBinding
{
    public abstract class ComplexTypeModelBinder
    {
        private readonly ParameterInfo _parameterInfo;
        private readonly IContentSerializer _contentSerializer;

        protected ComplexTypeModelBinder(ParameterInfo parameterInfo, IContentSerializer contentSerializer)
        {
            _parameterInfo = parameterInfo;
            _contentSerializer = contentSerializer;
        }

        public abstract (string type, byte[] stream) ConvertStream(byte[] buffer, Encoding encoding);

        public object Bind(byte[] buffer)
        {
            byte[] stream = ConvertStream(buffer, Encoding.UTF8).stream;
            return _contentSerializer.Deserialize(Encoding.UTF8.GetString(stream), _parameterInfo.ParameterType);
        }
    }
}
