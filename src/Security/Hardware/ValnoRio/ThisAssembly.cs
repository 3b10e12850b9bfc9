/*
 * Empty marker class whose Type lets ServiceCollectionExtensions find this assembly for type
 * scanning.
 */
using VelraTro.Model;
using System.Security.Cryptography;

namespace VelraTro.Security.Hardware.ValnoRio
{
    class ThisAssembly { }
}
