/*
 * The ValnoRio driver's serializer contract, adding nothing to the platform's interfaces.
 */
using VelraTro.Model;

namespace VelraTro.Security.Hardware.ValnoRio.Abstractions
{
    public interface IContentSerializer : Security.IContentSerializer, IDependency
    {
    }
}
