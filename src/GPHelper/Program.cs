using ESRI.ArcGIS.esriSystem;
using IDEParameter;
using KGIS.Framework.AE;
using KGIS.Framework.AE.GPHelper;
using KGIS.Framework.Utils;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace GPHelper
{
    /// <summary>
    /// GPHelper.exe, the child program IDGForNDBG.GPHelper starts. Three forms:
    /// five arguments (input, second input, output, fields joined by ';', GP type name; "null" is absent);
    /// "GP调用" with MY_ARGS = Base64(UTF-8(XML of a GPParamClass));
    /// "GP调用" with MY_ARGS = Base64(UTF-8(GeoDBAPI.SerialzedPersist(IVariantArray))), a named model.
    /// The last line printed is the output class path, or "error". It never reads standard input;
    /// logging goes to LogAPI.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string line;
            try
            {
                if (args.Length == 5)
                    line = Run(new ParmForGP() { InFeaturePath = Arg(args[0]), InFeaturePath2 = Arg(args[1]), OutFeaturePath = Arg(args[2]), Columns = Arg(args[3]), GPType = Arg(args[4]) });
                else if (args.Length == 1 && args[0] == "GP调用")
                    line = Run(Encoding.UTF8.GetString(Convert.FromBase64String(Environment.GetEnvironmentVariable("MY_ARGS") ?? "")));
                else
                    throw new ArgumentException("GPHelper.exe: five arguments, or GP调用 with MY_ARGS.");
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex);
                line = "error";
            }
            if (!string.IsNullOrEmpty(line))
                Console.WriteLine(line);
        }

        private static string Arg(string arg)
        {
            return arg == "null" ? null : arg;
        }

        private static string Run(ParmForGP parm)
        {
            return GeoprocessorHelper.Execute(new GPParamClass()
            {
                FirstFeatureClassPath = parm.InFeaturePath,
                SecondFeatureClassPath = parm.InFeaturePath2,
                OutFeatureClassPath = parm.OutFeaturePath,
                ListDissolveFiledName = (parm.Columns ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                GPType = (EnumGPType)Enum.Parse(typeof(EnumGPType), parm.GPType, true),
            });
        }

        /// <summary>MY_ARGS: a GPParamClass (prints the output path) or a named model (prints nothing).</summary>
        private static string Run(string text)
        {
            if (XDocument.Parse(text).Root.Name.LocalName != "Array")
                return GeoprocessorHelper.Execute(SerializeAPI.DeserializeToObject<GPParamClass>(text));
            IVariantArray array = (IVariantArray)GeoDBAPI.DeSerialzedPersist(text);
            Models.Run(array);
            return null;
        }
    }
}
