/*
 * Converts a feature layer, any other value as text, null, or an IVariantArray of these to a
 * compact XML string and back. A single value becomes one element; an array becomes an Array root
 * whose children keep the original order. Reading a layer back reopens its feature class from the
 * recorded workspace path and feature class name.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using KGIS.Framework.AE.Enum;
using System.Xml.Linq;

namespace KGIS.Framework.AE
{
    /// <summary>
    /// 图层、参数数组与字符串之间的序列化，用于跨进程传递。
    /// 图层记为（工作空间路径、要素类名、图层名），数组按顺序记其元素（图层、字符串、null）。
    /// </summary>
    public static class GeoDBAPI
    {
        public static string SerialzedPersist(object obj)
        {
            // Null input gives null rather than an empty element.
            if (obj == null)
                return null;
            IVariantArray array = obj as IVariantArray;
            // Anything that is not an IVariantArray is written as a single element.
            if (array == null)
                return ToElement(obj).ToString(SaveOptions.DisableFormatting);
            XElement root = new XElement("Array");
            for (int i = 0; i < array.Count; i++)
                root.Add(ToElement(array.get_Element(i)));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// 每次读取都得到新的对象。
        /// </summary>
        public static object DeSerialzedPersist(string str)
        {
            // Null, empty or whitespace-only input gives null.
            if (string.IsNullOrWhiteSpace(str))
                return null;
            XElement root = XElement.Parse(str);
            // A root named anything but Array is read as one value.
            if (root.Name != "Array")
                return FromElement(root);
            IVariantArray array = new VarArrayClass();
            foreach (XElement element in root.Elements())
                array.Add(FromElement(element));
            return array;
        }

        private static XElement ToElement(object obj)
        {
            if (obj == null)
                return new XElement("Null");
            IFeatureLayer layer = obj as IFeatureLayer;
            if (layer == null)
                return new XElement("String", obj.ToString());
            IDataset dataset = layer.FeatureClass as IDataset;
            // The layer name falls back to the dataset name when it is null.
            return new XElement("Layer",
                new XAttribute("Workspace", dataset.Workspace.PathName),
                new XAttribute("FeatureClass", dataset.Name),
                new XAttribute("Name", layer.Name ?? dataset.Name));
        }

        private static object FromElement(XElement element)
        {
            if (element.Name == "Null")
                return null;
            if (element.Name == "String")
                return element.Value;
            // Any element name other than Null or String is read as a Layer, and its workspace is
            // always opened as FileGDB.
            IWorkspaceAPI workspaceAPI = new WorkspaceAPI((string)element.Attribute("Workspace"), WorkspaceTypeEnum.FileGDB);
            return new FeatureLayerClass()
            {
                FeatureClass = workspaceAPI.OpenFeatureClass((string)element.Attribute("FeatureClass")).FeatureClass,
                Name = (string)element.Attribute("Name")
            };
        }
    }
}
