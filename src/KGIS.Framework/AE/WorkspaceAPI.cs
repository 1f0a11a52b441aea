/*
 * Opens a workspace from a path, as a shapefile folder or a file geodatabase, or wraps an existing
 * one. It then opens or creates feature classes in it, each wrapped in FeatureClassAPI. An opening
 * error is logged and leaves CurrentWorkspace null. CreateFeatureClass copies the given fields but
 * rebuilds the geometry field so that it carries the requested spatial reference.
 */
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.Utils;
using System;

namespace KGIS.Framework.AE
{
    /// <summary>
    /// 工作空间操作接口
    /// </summary>
    public interface IWorkspaceAPI
    {
        IWorkspace CurrentWorkspace { get; }
        IFeatureClassAPI OpenFeatureClass(string name);
        IFeatureClassAPI OpenFeatureClass2(string name);
        IFeatureClassAPI CreateFeatureClass(string name, ISpatialReference spatialReference, IFields fields);
    }

    /// <summary>
    /// 按路径打开工作空间；打不开时 CurrentWorkspace 为 null。
    /// </summary>
    public class WorkspaceAPI : IWorkspaceAPI
    {
        public IWorkspace CurrentWorkspace { get; private set; }

        public WorkspaceAPI(string path, WorkspaceTypeEnum type)
        {
            try
            {
                // Shapefile 目录由 Shapefile 工厂打开；文件地理数据库与 SQLite 库（.sqlite/.db/.mdb）都由工厂按路径识别。
                if (type == WorkspaceTypeEnum.ShapeFile)
                    CurrentWorkspace = new ShapefileWorkspaceFactoryClass().OpenFromFile(path, 0);
                else if (!string.IsNullOrWhiteSpace(path))
                    CurrentWorkspace = new FileGDBWorkspaceFactoryClass().OpenFromFile(path, 0);
            }
            catch (Exception ex)
            {
                LogAPI.Debug("打开工作空间失败：" + path + " " + ex.Message);
                // The exception is not rethrown; a null CurrentWorkspace is the only sign that
                // opening failed.
                CurrentWorkspace = null;
            }
        }

        public WorkspaceAPI(IWorkspace workspace)
        {
            CurrentWorkspace = workspace;
        }

        public IFeatureClassAPI OpenFeatureClass(string name)
        {
            return new FeatureClassAPI((CurrentWorkspace as IFeatureWorkspace).OpenFeatureClass(name));
        }

        public IFeatureClassAPI OpenFeatureClass2(string name)
        {
            // Makes exactly the same call as OpenFeatureClass.
            return OpenFeatureClass(name);
        }

        /// <summary>
        /// 按给定字段建要素类，空间参考取 spatialReference。
        /// </summary>
        public IFeatureClassAPI CreateFeatureClass(string name, ISpatialReference spatialReference, IFields fields)
        {
            FieldsClass newFields = new FieldsClass();
            // This is the shape field name used when fields contains no geometry field.
            string shapeFieldName = "SHAPE";
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField field = fields.get_Field(i);
                // The rebuilt geometry field carries over only the name, alias, type and geometry
                // type, plus the new spatial reference.
                if (field.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    // If several geometry fields are present, the last one becomes the shape
                    // field.
                    shapeFieldName = field.Name;
                    field = new FieldClass() { Name = field.Name, AliasName = field.AliasName, Type = field.Type, GeometryType = field.GeometryType, SpatialReference = spatialReference };
                }
                newFields.AddField(field);
            }
            return new FeatureClassAPI((CurrentWorkspace as IFeatureWorkspace).CreateFeatureClass(name, newFields, shapeFieldName));
        }
    }
}
