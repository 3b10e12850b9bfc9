/*
 * The ValnoRio driver's model binder factory, adding nothing to the platform's.
 */
namespace VelraTro.Security.Hardware.ValnoRio.Abstractions
{
    public interface IModelBinderFactory : Security.IModelBinderFactory
    {
    }
}
