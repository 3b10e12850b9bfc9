// Stand-in for the VelraTro platform: its exception, markers, JSON settings and subscriber base.
using System;
using Newtonsoft.Json;

namespace VelraTro
{
    public class FailException : Exception
    {
        public FailException(string message) : base(message) { }
    }
}

namespace VelraTro.Model
{
    public interface IRequest { }

    public interface IDependency { }
}

namespace VelraTro.Json
{
    public static class Constant
    {
        public static readonly JsonSerializerSettings WebApiSerializerSettings = new JsonSerializerSettings();
    }
}

namespace VelraTro.Swagger
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HiddenAttribute : Attribute { }
}

namespace VelraTro.Services
{
    public interface IBaseSubscriberService : Model.IDependency { }

    public abstract class BaseSubscriberService : IBaseSubscriberService
    {
        protected BaseSubscriberService(IServiceProvider provider) { }
    }
}
