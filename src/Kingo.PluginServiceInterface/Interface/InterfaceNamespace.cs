namespace Kingo.PluginServiceInterface.Interface
{
    // Only imported by a using line in the first commit's code, never used; this type lets the namespace exist.
    internal static class InterfaceNamespace
    {
    }
}
