/*
 * Runs geoprocessing in a separate GPHelper.exe process and collects what that process writes to
 * standard output. One overload passes five quoted command-line arguments and returns all
 * non-empty output lines; another passes a Base64 payload through an environment variable and
 * returns the last line read. The GPParamClass overload serializes the parameters to XML, runs the
 * child through the payload overload, and opens the feature class named by the returned line into
 * a new layer. Callers share the single Instance.
 */
using ESRI.ArcGIS.Carto;
using IDEParameter;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace IDGForNDBG
{
    public class GPHelper
    {
        public GPHelper()
        {
        }

        public string ExeGPForProces(string inputPath, string inputPath2, string outputPath, string fields, string gpType)
        {
            // Blank values become the literal text "null" so each of the five positional arguments
            // is always present.
            if (string.IsNullOrWhiteSpace(inputPath))
                inputPath = "null";
            if (string.IsNullOrWhiteSpace(inputPath2))
                inputPath2 = "null";
            if (string.IsNullOrWhiteSpace(outputPath))
                outputPath = "null";
            if (string.IsNullOrWhiteSpace(fields))
                fields = "null";
            if (string.IsNullOrWhiteSpace(gpType))
                gpType = "null";
            ProcessStartInfo info = new ProcessStartInfo("GPHelper.exe", string.Format("{0} {1} {2} {3} {4}", QuoteArgument(inputPath), QuoteArgument(inputPath2), QuoteArgument(outputPath), QuoteArgument(fields), QuoteArgument(gpType)));
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardError = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            var process = Process.Start(info);
            // Standard error is drained in the background, so a child that writes a lot to it
            // cannot fill the pipe and stall.
            process.BeginErrorReadLine();
            StringBuilder sb = new StringBuilder();
            // Output is read line by line until the child closes the stream; blank lines are
            // skipped and the rest are joined with line breaks.
            StreamReader reader = process.StandardOutput;//截取输出流
            while (!reader.EndOfStream)
            {
                var text = reader.ReadLine();
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                else
                    sb.AppendLine(text);
            }
            process.WaitForExit();
            process.Close();
            var result= sb.ToString();
            sb.Clear();
            return result;
        }

        /// <summary>
        /// 将参数作为单个命令行参数传递
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            // Applies Windows argument quoting: backslashes before a quote are doubled and the
            // quote escaped, and trailing backslashes are doubled so the closing quote is not
            // escaped; a"b becomes "a\"b" and dir\ becomes "dir\\".
            var escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        public string ExeGPForProces(string arg)
        {
            string line = string.Empty;
            var byts = Encoding.UTF8.GetBytes(arg);
            var str = Convert.ToBase64String(byts);
            ProcessStartInfo info = new ProcessStartInfo("GPHelper.exe", "GP调用");
            // The payload travels as Base64 of its UTF-8 bytes in MY_ARGS, not on the command
            // line; the only argument is a fixed marker.
            info.EnvironmentVariables["MY_ARGS"] = str;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardError = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            var process = Process.Start(info);
            process.BeginErrorReadLine();
            StringBuilder sb = new StringBuilder();
            StreamReader reader = process.StandardOutput;//截取输出流
            while (!reader.EndOfStream)
            {
                line = reader.ReadLine();
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                else
                    sb.AppendLine(line);
            }
            process.WaitForExit();
            process.Close();
            // Returns the last line read; blank lines do not overwrite it, so it holds the last
            // non-blank output line, or empty if there was none.
            return line;
        }

        public void ExeGPForProces(GPParamClass gPParam, ref IFeatureLayer result)
        {
            string line = string.Empty;
            try
            {
                var str = KGIS.Framework.Utils.SerializeAPI.SerializeToXML<GPParamClass>(gPParam);
                line = ExeGPForProces(str);
                // Locks on this instance, so threads using the shared Instance open result layers
                // one at a time.
                lock(this)
                {
                    // MatchTabel runs and an "error" reply (any case) return without assigning
                    // result.
                    if (gPParam.GPType == EnumGPType.MatchTabel)
                        return;
                    if (line.ToLower() == "error")
                        return;
                    // When the child prints nothing, the requested output path is opened instead.
                    if (string.IsNullOrWhiteSpace(line))
                        line = gPParam.OutFeatureClassPath;
                    IFeatureLayer layer = new FeatureLayerClass();
                    // The path is split into folder and name; "...\NMDB.gdb\XZQ" gives workspace
                    // "...\NMDB.gdb" and feature class "XZQ". A path ending in .gdb with FcName
                    // set uses the .gdb itself as workspace and FcName as the class.
                    var info = new FileInfo(line.Replace("\r\n", ""));
                    var workName = info.DirectoryName;
                    var fc = info.Name;
                    if (info.Name.ToLower().EndsWith(".gdb")&&gPParam.FcName !=null)
                    {
                        workName = info.FullName;
                        fc = gPParam.FcName;
                    }
                    else if (fc.ToLower().EndsWith(".shp"))
                    {
                        KGIS.Framework.AE.IWorkspaceAPI ws = new KGIS.Framework.AE.WorkspaceAPI(workName, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.ShapeFile);
                        var fcAPI = ws.OpenFeatureClass(fc.Replace(".shp", ""));
                        layer.FeatureClass = fcAPI.FeatureClass;
                    }
                    // Any name not ending in .shp, including the .gdb case, is opened from a
                    // geodatabase workspace.
                    if (!fc.ToLower().EndsWith(".shp"))
                    {
                        KGIS.Framework.AE.IWorkspaceAPI ws2 = new KGIS.Framework.AE.WorkspaceAPI(workName, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.Geodatabase);
                        KGIS.Framework.AE.IFeatureClassAPI fcAPI2 = ws2.OpenFeatureClass(fc);
                        layer.FeatureClass = fcAPI2.FeatureClass;
                    }
                    result = layer;
                }
            }
            catch (Exception ex)
            {
                // Failures print the child's reply and the exception message; result is then left
                // unchanged.
                Console.WriteLine(line);
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 调起子进程执行GP逻辑
        /// </summary>
        /// <param name="pParam"></param>
        public void ExeGp(ESRI.ArcGIS.esriSystem.IVariantArray pParam)
        {
            string line = string.Empty;
            try
            {
                // The variant array is persisted to a string and handed to the child; the child's
                // reply is not returned.
                var paraStr = KGIS.Framework.AE.GeoDBAPI.SerialzedPersist(pParam);
                line = ExeGPForProces(paraStr);
            }
            catch (Exception ex)
            {
                Console.WriteLine(line);
                Console.WriteLine(ex.Message);
            }
        }

        public static GPHelper Instance { get; } = new GPHelper();
    }
}
