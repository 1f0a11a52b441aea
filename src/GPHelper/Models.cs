using ESRI.ArcGIS.esriSystem;
using System;
using System.Collections.Generic;

namespace GPHelper
{
    /// <summary>
    /// The named models (IDGForNDBG.GPHelper.ExeGp): the last element of the array names the model, the
    /// others are its inputs; the caller opens the outputs by fixed names. A model is added to All.
    /// </summary>
    internal static class Models
    {
        private static readonly Dictionary<string, Action<IVariantArray>> All = new Dictionary<string, Action<IVariantArray>>()
        {
            // "CJDCQBG", "CJDCQJX", "XZQBG", "XZQJX": each with its own job's issue
        };

        /// <summary>Runs the model the array names; throws when it is not one of All.</summary>
        internal static void Run(IVariantArray array)
        {
            string name = array.Count == 0 ? null : array.get_Element(array.Count - 1) as string;
            Action<IVariantArray> model;
            if (name == null || !All.TryGetValue(name, out model))
                throw new NotSupportedException("GPHelper has no model " + name + ".");
            model(array);
        }
    }
}
