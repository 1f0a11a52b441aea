// Part of the ArcObjects stand-in (stubs/ESRI.ArcGIS): a plain replacement that lets the
// project's code run; it is not ArcGIS. The ArcGIS geoprocessing engine is not rebuilt here:
// RepairGeometry is done with NTS, toolbox tools cannot run.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.Geometries.Utilities;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.DataManagementTools
{
    /// <summary>The Repair Geometry tool: in_features (a feature class or layer), delete_null ("DELETE_NULL"/"TRUE" or "KEEP_NULL").</summary>
    public class RepairGeometry
    {
        public object in_features { get; set; }

        public object delete_null { get; set; }
    }
}

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGeoProcessorResult
    {
        esriJobStatus Status { get; }
        /// <summary>The output value (IGPValue in ArcObjects).</summary>
        object GetOutput(int index);
    }

    public interface IGeoProcessor
    {
        bool OverwriteOutput { get; set; }
        void AddToolbox(string toolbox);
        IGeoProcessorResult Execute(string name, IVariantArray valueArray, object trackCancel);
        int MessageCount { get; }
        string GetMessage(int index);
        string GetMessages(ref object severity);
    }

    public interface IGPUtilities
    {
        void DecodeFeatureLayer(object gpValue, out IFeatureClass featureClass, out IQueryFilter queryFilter);
    }

    internal class GeoProcessorResult : IGeoProcessorResult
    {
        private readonly List<object> outputs;

        internal GeoProcessorResult(esriJobStatus status, List<object> outputs)
        {
            Status = status;
            this.outputs = outputs;
        }

        public esriJobStatus Status { get; private set; }

        public object GetOutput(int index)
        {
            return outputs[index];
        }
    }

    /// <summary>
    /// Runs toolbox tools in ArcGIS. No toolbox is available in the stand-in: every Execute
    /// fails with a message saying so.
    /// </summary>
    public class GeoProcessorClass : IGeoProcessor
    {
        private readonly List<string> toolboxes = new List<string>();
        private readonly List<string> messages = new List<string>();

        /// <summary>
        /// Stored but read by nothing in this stub, so it changes no behaviour; in ArcObjects it
        /// lets tools overwrite existing outputs.
        /// </summary>
        public bool OverwriteOutput { get; set; }

        public void AddToolbox(string toolbox)
        {
            toolboxes.Add(toolbox);
        }

        public IGeoProcessorResult Execute(string name, IVariantArray valueArray, object trackCancel)
        {
            messages.Clear();
            messages.Add("ERROR: the tool " + name + " cannot run: the toolbox (" + string.Join("; ", toolboxes)
                + ") is not available in the ArcObjects stand-in.");
            return new GeoProcessorResult(esriJobStatus.esriJobFailed, new List<object>());
        }

        public int MessageCount { get { return messages.Count; } }

        public string GetMessage(int index)
        {
            return messages[index];
        }

        public string GetMessages(ref object severity)
        {
            // Ignores severity and joins every message; ArcObjects returns only the messages of
            // the given severity.
            return string.Join(Environment.NewLine, messages);
        }
    }

    /// <summary>DecodeFeatureLayer: a layer gives its feature class and no filter.</summary>
    public class GPUtilitiesClass : IGPUtilities
    {
        public void DecodeFeatureLayer(object gpValue, out IFeatureClass featureClass, out IQueryFilter queryFilter)
        {
            IFeatureLayer layer = gpValue as IFeatureLayer;
            featureClass = layer != null ? layer.FeatureClass : gpValue as IFeatureClass;
            queryFilter = null;
            if (featureClass == null)
                throw new ArgumentException("Not a feature layer.");
        }
    }
}

namespace ESRI.ArcGIS.Geoprocessor
{
    using ESRI.ArcGIS.DataManagementTools;
    using ESRI.ArcGIS.Geoprocessing;

    /// <summary>Runs a tool object. The stand-in knows one tool, RepairGeometry, done with NTS.</summary>
    public class Geoprocessor
    {
        private readonly List<string> messages = new List<string>();

        public int MessageCount { get { return messages.Count; } }

        public string GetMessage(int index)
        {
            return messages[index];
        }

        /// <summary>Returns an IGeoProcessorResult; throws for a tool the stand-in does not know.</summary>
        public object Execute(object process, object trackCancel)
        {
            messages.Clear();
            RepairGeometry repair = process as RepairGeometry;
            if (repair == null)
                throw new NotSupportedException("The ArcObjects stand-in cannot run " + (process == null ? "null" : process.GetType().Name) + ".");
            messages.Add("Executing: RepairGeometry");
            IFeatureClass fc = repair.in_features as IFeatureClass;
            if (fc == null && repair.in_features is IFeatureLayer)
                fc = ((IFeatureLayer)repair.in_features).FeatureClass;
            if (fc == null)
            {
                // A bad input gives a failed result here; the ArcGIS Geoprocessor throws an
                // exception when a tool fails.
                messages.Add("ERROR: in_features is not a feature class or layer.");
                return new GeoProcessorResult(esriJobStatus.esriJobFailed, new List<object>());
            }
            string option = Convert.ToString(repair.delete_null ?? "DELETE_NULL").Trim().ToUpperInvariant();
            bool deleteNull = option == "TRUE" || option == "DELETE_NULL";
            int repaired = 0;
            List<int> empty = new List<int>();
            // trackCancel is never consulted, so the run cannot be cancelled as it can in ArcGIS.
            IFeatureCursor cursor = fc.Update(null, false);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
            {
                NtsGeometry g = GeometryConvert.ToNts(feature.Shape);
                if (g != null && !g.IsEmpty && !g.IsValid)
                {
                    // NTS GeometryFixer does the repair, so repaired shapes can differ from those
                    // of the ArcGIS tool.
                    g = GeometryConvert.Normalize(GeometryFixer.Fix(g), fc.ShapeType);
                    feature.Shape = GeometryConvert.FromNts(g, feature.Shape.SpatialReference);
                    cursor.UpdateFeature(feature);
                    repaired++;
                }
                if (g == null || g.IsEmpty)
                    empty.Add(feature.OID);
            }
            if (deleteNull && empty.Count > 0)
                ((GdbTable)fc).DeleteOids(empty);
            messages.Add("Repaired " + repaired + " feature(s); " + (deleteNull ? "deleted " : "kept ") + empty.Count + " feature(s) with an empty shape.");
            messages.Add("Succeeded");
            return new GeoProcessorResult(esriJobStatus.esriJobSucceeded, new List<object> { repair.in_features });
        }
    }
}
