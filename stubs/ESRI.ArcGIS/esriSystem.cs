// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriJobStatus
    {
        esriJobSucceeded = 4,
        esriJobFailed = 5,
    }

    public interface IVariantArray
    {
        int Count { get; }
        void Add(object element);
        object get_Element(int index);
    }

    public class VarArrayClass : IVariantArray
    {
        private readonly List<object> elements = new List<object>();

        public int Count { get { return elements.Count; } }

        public void Add(object element)
        {
            elements.Add(element);
        }

        public object get_Element(int index)
        {
            return elements[index];
        }
    }
}

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriLicenseProductCode
    {
        esriLicenseProductCodeAdvanced = 60,
    }

    public enum esriLicenseStatus
    {
        esriLicenseAvailable = 10,
        esriLicenseNotLicensed = 20,
        esriLicenseAlreadyInitialized = 50,
        esriLicenseCheckedOut = 70,
    }

    public interface IAoInitialize
    {
        esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode);
        esriLicenseStatus Initialize(esriLicenseProductCode productCode);
    }

    /// <summary>
    /// The ArcObjects licence. This stand-in has no licence to give: every product is
    /// reported not licensed and every initialisation refused.
    /// </summary>
    public class AoInitializeClass : IAoInitialize
    {
        public esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode)
        {
            return esriLicenseStatus.esriLicenseNotLicensed;
        }

        public esriLicenseStatus Initialize(esriLicenseProductCode productCode)
        {
            return esriLicenseStatus.esriLicenseNotLicensed;
        }
    }
}
