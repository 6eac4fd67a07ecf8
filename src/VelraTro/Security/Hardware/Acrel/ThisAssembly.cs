/*
 * Empty marker type whose typeof gives ServiceCollectionExtensions this assembly.
 */
namespace VelraTro.Security.Hardware.Acrel
{
    internal class ThisAssembly
    {
    }
}
