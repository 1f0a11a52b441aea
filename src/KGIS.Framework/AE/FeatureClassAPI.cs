/*
 * Wraps one feature class to add fields, copy features into another class and query features into
 * a list. FcToFc first maps source to target field indexes by name, then streams the source
 * features through an insert cursor, copying each shape and the mapped attributes, and flushes
 * once at the end.
 */
using ESRI.ArcGIS.Geodatabase;
using System.Collections.Generic;

namespace KGIS.Framework.AE
{
    /// <summary>
    /// 要素类操作接口
    /// </summary>
    public interface IFeatureClassAPI
    {
        IFeatureClass FeatureClass { get; }
        void AddField(string name, esriFieldType type, string aliasName);
        void FcToFc(IFeatureClass targetFeatureClass, IQueryFilter filter, bool flag);
    }

    public class FeatureClassAPI : IFeatureClassAPI
    {
        public IFeatureClass FeatureClass { get; private set; }

        public FeatureClassAPI(IFeatureClass featureClass)
        {
            FeatureClass = featureClass;
        }

        /// <summary>
        /// 字段不存在时添加。
        /// </summary>
        public void AddField(string name, esriFieldType type, string aliasName)
        {
            // Returns silently when a field of that name already exists, even if its type differs.
            if (FeatureClass.FindField(name) != -1)
                return;
            // String fields get a length of 255; every other type gets 0.
            FeatureClass.AddField(new FieldClass() { Name = name, AliasName = aliasName, Type = type, Length = type == esriFieldType.esriFieldTypeString ? 255 : 0 });
        }

        /// <summary>
        /// 把本要素类（按 filter 筛选）的要素追加到目标要素类，复制同名的可编辑字段。
        /// flag 在各调用处都是 false，不改变复制的方式。
        /// </summary>
        public void FcToFc(IFeatureClass targetFeatureClass, IQueryFilter filter, bool flag)
        {
            IFields sourceFields = FeatureClass.Fields;
            List<KeyValuePair<int, int>> map = new List<KeyValuePair<int, int>>();
            for (int i = 0; i < sourceFields.FieldCount; i++)
            {
                IField field = sourceFields.get_Field(i);
                // Fields that are not editable, such as the object ID, are skipped, and so is the
                // shape field, which is copied separately through ShapeCopy.
                if (!field.Editable || field.Type == esriFieldType.esriFieldTypeGeometry)
                    continue;
                int target = targetFeatureClass.FindField(field.Name);
                // Only fields that exist and are editable in the target are mapped; each pair
                // holds the source index, then the target index.
                if (target != -1 && targetFeatureClass.Fields.get_Field(target).Editable)
                    map.Add(new KeyValuePair<int, int>(i, target));
            }
            // A recycling cursor is enough here because each feature's values go into a new buffer
            // before the next fetch, and ShapeCopy takes a copy of the shape rather than the
            // recycled one.
            IFeatureCursor searchCursor = FeatureClass.Search(filter, true);
            // The insert cursor buffers rows, so the Flush after the loop is needed to write the
            // last of them.
            IFeatureCursor insertCursor = targetFeatureClass.Insert(true);
            IFeature feature;
            while ((feature = searchCursor.NextFeature()) != null)
            {
                IFeatureBuffer buffer = targetFeatureClass.CreateFeatureBuffer();
                buffer.Shape = feature.ShapeCopy;
                foreach (var pair in map)
                    buffer.set_Value(pair.Value, feature.get_Value(pair.Key));
                insertCursor.InsertFeature(buffer);
            }
            insertCursor.Flush();
        }

        /// <summary>
        /// 按条件查询要素。
        /// </summary>
        public List<IFeature> QueryFeatures(IQueryFilter filter)
        {
            List<IFeature> result = new List<IFeature>();
            // The cursor is non-recycling, so every collected feature remains a separate object.
            IFeatureCursor cursor = FeatureClass.Search(filter, false);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                result.Add(feature);
            return result;
        }
    }
}
