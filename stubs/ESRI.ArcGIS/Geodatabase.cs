// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. Tables and feature classes are SQLite tables.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriDatasetType
    {
        esriDTAny = 1,
        esriDTFeatureClass = 5,
        esriDTTable = 10,
    }

    /// <summary>
    /// Lists field types up to geometry only; ArcObjects also has Blob, Raster, GUID, GlobalID and
    /// XML field types.
    /// </summary>
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger = 0,
        esriFieldTypeInteger = 1,
        esriFieldTypeSingle = 2,
        esriFieldTypeDouble = 3,
        esriFieldTypeString = 4,
        esriFieldTypeDate = 5,
        esriFieldTypeOID = 6,
        esriFieldTypeGeometry = 7,
    }

    /// <summary>
    /// Only Intersects is declared here; ArcObjects also has Touches, Overlaps, Crosses, Within,
    /// Contains and other relations.
    /// </summary>
    public enum esriSpatialRelEnum
    {
        esriSpatialRelIntersects = 1,
    }

    public interface IWorkspaceName
    {
        string PathName { get; }
    }

    public interface IDatasetName
    {
        string Name { get; set; }
        IWorkspaceName WorkspaceName { get; set; }
    }

    /// <summary>
    /// A table's name. Empty in ArcObjects; here it is an IDatasetName so that code which sets a
    /// table name's workspace and name through ITableName compiles.
    /// </summary>
    public interface ITableName : IDatasetName
    {
    }

    public interface IDataset
    {
        string Name { get; }
        /// <summary>IWorkspaceName for a workspace, IDatasetName for a table or feature class.</summary>
        object FullName { get; }
        IWorkspace Workspace { get; }
        void Delete();
    }

    public interface IEnumDataset
    {
        void Reset();
        IDataset Next();
    }

    public interface IWorkspace
    {
        string PathName { get; }
        IEnumDataset get_Datasets(esriDatasetType datasetType);
    }

    /// <summary>Lets NameExists be read with the indexer form of the COM property.</summary>
    public struct NameExistsIndexer
    {
        private readonly IWorkspace2 workspace;

        public NameExistsIndexer(IWorkspace2 workspace)
        {
            this.workspace = workspace;
        }

        public bool this[esriDatasetType type, string name]
        {
            get { return workspace.get_NameExists(type, name); }
        }
    }

    public interface IWorkspace2
    {
        bool get_NameExists(esriDatasetType type, string name);
        NameExistsIndexer NameExists { get; }
    }

    /// <summary>
    /// CreateFeatureClass takes three arguments here; the ArcObjects method also takes a CLSID, an
    /// EXTCLSID, a feature type and a configuration keyword.
    /// </summary>
    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
        ITable OpenTable(string name);
        /// <summary>The geometry type and spatial reference come from the geometry field of fields.</summary>
        IFeatureClass CreateFeatureClass(string name, IFields fields, string shapeFieldName);
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
        IWorkspaceName Create(string parentDirectory, string name, object connectionProperties, int hWnd);
    }

    public interface IField
    {
        string Name { get; }
        string AliasName { get; }
        esriFieldType Type { get; }
        int Length { get; }
        bool Editable { get; }
        /// <summary>For the geometry field only.</summary>
        esriGeometryType GeometryType { get; }
        /// <summary>For the geometry field only.</summary>
        ISpatialReference SpatialReference { get; }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
        int FindField(string name);
        int FindFieldByAliasName(string name);
    }

    public interface IEnumFieldError
    {
    }

    public interface IFieldChecker
    {
        IWorkspace InputWorkspace { set; }
        IWorkspace ValidateWorkspace { set; }
        void Validate(IFields fields, out IEnumFieldError error, out IFields fixedFields);
    }

    public interface IQueryFilter
    {
        string WhereClause { get; set; }
        string SubFields { get; set; }
    }

    public interface ISpatialFilter : IQueryFilter
    {
        IGeometry Geometry { get; set; }
        esriSpatialRelEnum SpatialRel { get; set; }
    }

    public interface IRow
    {
        IFields Fields { get; }
        int OID { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
        void Store();
    }

    public interface ICursor
    {
        IRow NextRow();
    }

    public interface ITable
    {
        IFields Fields { get; }
        int FindField(string name);
        ICursor Search(IQueryFilter queryFilter, bool recycling);
        void DeleteSearchedRows(IQueryFilter queryFilter);
        void AddField(IField field);
    }

    /// <summary>
    /// Does not derive from IRow here, unlike ArcObjects, where IFeature inherits IObject and IRow;
    /// the stub's Feature class implements IRow as well.
    /// </summary>
    public interface IFeature
    {
        IFields Fields { get; }
        int OID { get; }
        IGeometry Shape { get; set; }
        IGeometry ShapeCopy { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
        void Store();
    }

    public interface IFeatureBuffer
    {
        IFields Fields { get; }
        IGeometry Shape { get; set; }
        object get_Value(int index);
        void set_Value(int index, object value);
    }

    public interface IFeatureCursor
    {
        IFeature NextFeature();
        /// <summary>Returns the new OID.</summary>
        object InsertFeature(IFeatureBuffer buffer);
        void UpdateFeature(IFeature obj);
        void Flush();
    }

    public interface IFeatureClass
    {
        string AliasName { get; }
        IFields Fields { get; }
        string OIDFieldName { get; }
        string ShapeFieldName { get; }
        esriGeometryType ShapeType { get; }
        int FindField(string name);
        IFeatureBuffer CreateFeatureBuffer();
        int FeatureCount(IQueryFilter queryFilter);
        IFeature GetFeature(int id);
        IFeatureCursor Insert(bool useBuffering);
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
        IFeatureCursor Update(IQueryFilter filter, bool recycling);
        void AddField(IField field);
    }

    public interface IFeatureClassLoad
    {
        bool LoadOnlyMode { get; set; }
    }

    public interface IGeoDataset
    {
        ISpatialReference SpatialReference { get; }
    }

    public interface IFeatureEdit
    {
        /// <summary>Splits the feature at the point; returns the new features (an ISet in ArcObjects).</summary>
        object Split(IGeometry point);
    }

    public interface IFeatureDataConverter
    {
        /// <summary>Returns the rows that could not be copied (IEnumInvalidObject in ArcObjects).</summary>
        object ConvertTable(IDatasetName inputDatasetName, IQueryFilter inputQueryFilter, IDatasetName outputDatasetName, IFields outputFields, string configKey, int flushInterval, int parentHWND);
    }

    public interface ITableSort
    {
        ITable Table { set; }
        string Fields { set; }
        void set_Ascending(string field, bool value);
        void Sort(object trackCancel);
        ICursor Rows { get; }
    }

    public class QueryFilterClass : IQueryFilter
    {
        public string WhereClause { get; set; }
        /// <summary>
        /// SubFields starts as null here; a new ArcObjects query filter has SubFields "*".
        /// </summary>
        public string SubFields { get; set; }
    }

    public class SpatialFilterClass : ISpatialFilter
    {
        public string WhereClause { get; set; }
        public string SubFields { get; set; }
        public IGeometry Geometry { get; set; }
        public esriSpatialRelEnum SpatialRel { get; set; }
    }

    public class TableNameClass : IDatasetName, ITableName
    {
        public string Name { get; set; }
        public IWorkspaceName WorkspaceName { get; set; }
    }
}
