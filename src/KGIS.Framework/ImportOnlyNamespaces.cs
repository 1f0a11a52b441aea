// These namespaces are only named in using lines of the code in src/IDGForNDBG, never used;
// one internal type each lets the namespace exist.
namespace KGIS.Framework.Utils.Const
{
    internal static class ConstNamespace { }
}

namespace KGIS.Framework.AE.Authorize
{
    internal static class AuthorizeNamespace { }
}

namespace KGIS.Framework.AE.Factory
{
    internal static class FactoryNamespace { }
}

namespace KGIS.Framework.AE.ModelSpace
{
    internal static class ModelSpaceNamespace { }
}
