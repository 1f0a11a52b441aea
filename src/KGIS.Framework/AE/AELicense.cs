/*
 * Checks out an ArcObjects Advanced license through a new AoInitialize object. With flag true it
 * first asks whether that license is available and stops if not. It reports success only when the
 * license is checked out or the session was already initialized.
 */
using ESRI.ArcGIS.esriSystem;

namespace KGIS.Framework.AE
{
    /// <summary>
    /// ArcObjects 许可初始化
    /// </summary>
    public static class AELicense
    {
        /// <summary>
        /// 初始化许可，成功返回 true。flag 为 true 时先查询许可是否可用。
        /// </summary>
        public static bool AoInit(bool flag)
        {
            IAoInitialize aoInitialize = new AoInitializeClass();
            if (flag && aoInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeAdvanced) != esriLicenseStatus.esriLicenseAvailable)
                return false;
            esriLicenseStatus status = aoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeAdvanced);
            // AlreadyInitialized counts as success, so calling this a second time in one process
            // still returns true.
            return status == esriLicenseStatus.esriLicenseCheckedOut || status == esriLicenseStatus.esriLicenseAlreadyInitialized;
        }
    }
}
