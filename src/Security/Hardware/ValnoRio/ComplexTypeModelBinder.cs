/*
 * Splits an incoming byte buffer into a type name and a payload for the base model binder, and
 * decodes the payload from Base64 text when it can. The ModelBinderFactory in this namespace
 * creates one of these for each parameter, passing in the serializer it resolved.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging;

namespace VelraTro.Security.Hardware.ValnoRio
{
    public class ComplexTypeModelBinder : Security.ModelBinding.ComplexTypeModelBinder
    {
        private readonly ILogger _logger;

        public ComplexTypeModelBinder(ParameterInfo parameterInfo, IContentSerializer contentSerializer, ILoggerFactory loggerFactory)
            : base(parameterInfo, contentSerializer)
        {
            _logger = loggerFactory.CreateLogger<ComplexTypeModelBinder>();
        }

        public override (string type, byte[] stream) ConvertStream(byte[] buffer, Encoding encoding)
        {
            // The expected layout is the encoded type name, then one zero byte, then the encoded
            // payload text.
            int separatorIndex = Array.IndexOf(buffer, (byte)0);
            string typeName = encoding.GetString(buffer, 0, separatorIndex);

            // Everything after the first zero byte is the payload, including any later zero bytes.
            byte[] raw = buffer.Skip(separatorIndex + 1).ToArray();
            try
            {
                // If the payload text is not valid Base64, the error is logged and the undecoded
                // bytes after the separator are returned instead.
                raw = Convert.FromBase64String(encoding.GetString(raw));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }

            return (typeName, raw);
        }
    }
}
