/*
 * Gives the base binder infrastructure this namespace's ComplexTypeModelBinder. The content
 * serializer is resolved from the service provider on every call, and the logger factory is passed
 * through. Each call returns a new binder, so nothing is cached between parameters.
 */
using VelraTro.Security.Hardware.ValnoRio.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Reflection;

namespace VelraTro.Security.Hardware.ValnoRio
{
    internal class ModelBinderFactory : Security.ModelBinderFactory, Abstractions.IModelBinderFactory, Security.IModelBinderFactory
    {
        private readonly IServiceProvider _provider;
        private readonly ILoggerFactory _loggerFactory;

        public ModelBinderFactory(IServiceProvider provider, ILoggerFactory loggerFactory)
        {
            _provider = provider;
            _loggerFactory = loggerFactory;
        }

        public override Security.ModelBinding.ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo)
        {
            // The serializer is looked up by the abstractions interface, which ContentSerializer
            // implements.
            Abstractions.IContentSerializer serializer = _provider.GetService<Abstractions.IContentSerializer>();
            return new ComplexTypeModelBinder(parameterInfo, serializer, _loggerFactory);
        }
    }
}
