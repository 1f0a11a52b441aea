namespace Kingo.PluginServiceInterface.Interface
{
    // Only imported by a using line in the code in src/IDGForNDBG, never used; this type lets the namespace exist.
    internal static class InterfaceNamespace
    {
    }
}
