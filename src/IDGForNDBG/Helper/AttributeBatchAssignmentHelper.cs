/*
 * Fills in and tidies the attributes of change parcels from the base land-class parcels they
 * overlap, using dictionary tables read from BGTJ.sqlite, and gives each stored parcel a new BSM.
 * AttributeBatchAssignment copies a template gdb and intersects the two layers into it through
 * GPHelper. CopyAttributesToSQLite then writes the intersect attributes into a copy of result.db,
 * in batches that InsertDB spreads over five tasks, each running ExcuteThead with its own
 * connection and transaction. The main method reads that table back into a DataTable and walks the
 * change layer with an update cursor, filling blanks from the largest overlapping piece and
 * clearing codes that do not fit the parcel's land class.
 */
using KGIS.Framework.AE;
using IDEParameter;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using System.Diagnostics;

namespace IDGForNDBG.Helper
{
    /// <summary>
    /// Has no fields, so nothing is kept between calls; every path, connection and table name lives
    /// inside one AttributeBatchAssignment call and is passed down to the helpers.
    /// </summary>
    public class AttributeBatchAssignmentHelper
    {
        /// <summary>
        /// 属性批量维护并输出结果
        /// </summary>
        /// <param name="jldltbFeatureLayer">基础地类图斑要素层</param>
        /// <param name="bgtbFeatureLayer">变更图斑要素层</param>
        public void AttributeBatchAssignment(IFeatureLayer jldltbFeatureLayer,IFeatureLayer bgtbFeatureLayer,string xzqdm,string temppath)
        {
            // Declared outside the try so the finally block can release whichever feature and
            // cursor are live when the loop ends or an exception escapes.
            IFeature feature = null;
            IFeatureCursor featureCursor = null;
            List<string> codes;
            IFeatureLayer featureLayer = null;
            // One helper variable serves two databases in turn: first the dictionary database
            // BGTJ.sqlite, later the per-run result .db. The finally block disconnects whichever
            // one is open at that point.
            IRDBHelper obj = null;
            try
            {
                string file = temppath + "\\BGTJ.sqlite";
                obj = RDBFactory.CreateDbHelper("Data Source=" + file, KGIS.Framework.DBOperator.DatabaseType.SQLite);
                if (obj == null)
                {
                    throw new Exception("数据库连接打开失败：" + file);
                }
                // Dictionary with OWNERDIC 2 maps a land-class code (CODE) to its name (NAME); it
                // is used further down to fill DLMC from DLBM.
                DataTable dataTable = obj.ExecuteDatatable("Sys_DicType", "SELECT CODE,NAME FROM Sys_DicDetail WHERE OWNERDIC='2' ");
                DataTable dataTable2 = obj.ExecuteDatatable("Dic", $"SELECT * from Sys_Dicdetail where OWNERDIC=32");
                // Dictionary 32 (galist) supplies ZZSXMC names by ZZSXDM code, and dictionary 31
                // (xmlist) supplies TBXHMC names by TBXHDM code. Both are read before the
                // connection is switched to the result database.
                List<DataDicTionary> galist = dataTable2.ToList<DataDicTionary>();
                dataTable2 = obj.ExecuteDatatable("Dic", $"SELECT * from Sys_Dicdetail where OWNERDIC=31");
                List<DataDicTionary> xmlist = dataTable2.ToList<DataDicTionary>();
                
                // resultName and resultFileName are built from the same clock string, so the feature class, the
                // gdb and the db share a name such as result143025. A second run within the same
                // second reuses these paths.
                string resultName = "result" + DateTime.Now.ToString("HHmmss");
                string resultFileName = "result" + DateTime.Now.ToString("HHmmss");
                // Template geodatabase under the application folder. It is copied so the intersect
                // output has an existing gdb to be written into.
                string sourceDirName = Path.Combine(SysAppPath.GetCurrentAppPath(), "Template", "TempGDB.gdb");
                
                string temptempPath = Path.Combine(temppath, "Union_DLTBBG_DLTB");
                if (!Directory.Exists(temptempPath))
                {
                    Directory.CreateDirectory(temptempPath);
                }
                string resultGdbPath = Path.Combine(temptempPath, resultFileName + ".gdb");
                // Must run before the intersect, since intersectPath points inside this copied
                // gdb.
                CopyDirectory(sourceDirName, resultGdbPath, true);
                string intersectPath = Path.Combine(resultGdbPath, resultName);
                //准备执行相交模型
                GPParamClass gPParamClass = new GPParamClass
                {
                    FirstFeatureLayer = bgtbFeatureLayer,
                    SecondFeatureLayer = jldltbFeatureLayer,
                    OutFeatureClassPath = intersectPath,
                    IsGetOutPutFeature = true
                };
                // This parameter object is the one handed to the GP run: the change layer is the
                // first input and the base layer the second, writing to intersectPath.
                GPParamClass gPParamClass2 = new GPParamClass();
                gPParamClass2.FirstFeatureLayer = bgtbFeatureLayer;
                gPParamClass2.SecondFeatureLayer = jldltbFeatureLayer;
                gPParamClass2.OutFeatureClassPath = intersectPath;
                gPParamClass2.GPType = EnumGPType.Intersect;
                GPHelper gPHelper = new GPHelper();
                // featureLayer comes back through the ref argument and is the intersect result;
                // its FeatureClass is read just below, so this step must succeed for the rest to
                // work.
                gPHelper.ExeGPForProces(gPParamClass2, ref featureLayer);

                string templateDbPath = Path.Combine(SysAppPath.GetCurrentAppPath(), "Template", "result.db");
                string dbPath = Path.Combine(temptempPath, resultFileName + ".db");
                // The template result.db is overwritten on every run, so the CREATE TABLE inside
                // CopyAttributesToSQLite starts on a database without this table.
                File.Copy(templateDbPath, dbPath, true);
                // The dictionary tables are already in memory as DataTables and lists, so the BGTJ
                // connection can be closed before obj is pointed at the new result database.
                obj.DisConnect();
                obj = RDBFactory.CreateDbHelper($"Data Source={dbPath};Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10;", KGIS.Framework.DBOperator.DatabaseType.SQLite);
                // Stages every intersect row into a SQLite table named resultName so the per-parcel
                // lookups below run against a DataTable and not the geodatabase.
                CopyAttributesToSQLite(featureLayer.FeatureClass, obj, dbPath, resultName);

                int num = 0;
                // FeatureClass.Update with recycling true hands back the same feature object on
                // each NextFeature; each parcel's edits are written through feature.Store before
                // the cursor moves on.
                int num2 = bgtbFeatureLayer.FeatureClass.FeatureCount(null);
                featureCursor = bgtbFeatureLayer.FeatureClass.Update(null, true);
                // Every field below must exist on the change layer. FindField returns -1 for a
                // missing name, and that index is passed unchecked to get_Value and set_Value; any
                // exception then ends the whole batch in the catch block.
                int iQSDWDM = bgtbFeatureLayer.FeatureClass.Fields.FindField("QSDWDM");
                int iQSDWMC = bgtbFeatureLayer.FeatureClass.Fields.FindField("QSDWMC");
                int iZLDWDM = bgtbFeatureLayer.FeatureClass.Fields.FindField("ZLDWDM");
                int iZLDWMC = bgtbFeatureLayer.FeatureClass.Fields.FindField("ZLDWMC");
                int iMSSM = bgtbFeatureLayer.FeatureClass.Fields.FindField("MSSM");
                int iDLBM = bgtbFeatureLayer.FeatureClass.Fields.FindField("DLBM");
                int iDLMC = bgtbFeatureLayer.FeatureClass.Fields.FindField("DLMC");
                int iQSXZ = bgtbFeatureLayer.FeatureClass.Fields.FindField("QSXZ");
                int iGDPDJB = bgtbFeatureLayer.FeatureClass.Fields.FindField("GDPDJB");
                int iKCXS = bgtbFeatureLayer.FeatureClass.Fields.FindField("KCXS");
                int iKCDLBM = bgtbFeatureLayer.FeatureClass.Fields.FindField("KCDLBM");
                int iGDLX = bgtbFeatureLayer.FeatureClass.Fields.FindField("GDLX");
                int iGDDB = bgtbFeatureLayer.FeatureClass.Fields.FindField("GDDB");
                int iTBXHDM = bgtbFeatureLayer.FeatureClass.Fields.FindField("TBXHDM");
                int iTBXHMC = bgtbFeatureLayer.FeatureClass.Fields.FindField("TBXHMC");
                int iZZSXDM = bgtbFeatureLayer.FeatureClass.Fields.FindField("ZZSXDM");
                int iZZSXMC = bgtbFeatureLayer.FeatureClass.Fields.FindField("ZZSXMC");
                int iCZCSXM = bgtbFeatureLayer.FeatureClass.Fields.FindField("CZCSXM");
                int iXZDWKD = bgtbFeatureLayer.FeatureClass.Fields.FindField("XZDWKD");
                int iBZ = bgtbFeatureLayer.FeatureClass.Fields.FindField("BZ");
                int iFRDBS = bgtbFeatureLayer.FeatureClass.Fields.FindField("FRDBS");
                int iBSM = bgtbFeatureLayer.FeatureClass.Fields.FindField("BSM");
                // The _1 columns hold the base layer's values: it was the second intersect input,
                // and its field names clash with the change layer's. FID_DLTBBG links each
                // intersect piece back to the OID of its change parcel.
                DataTable dataTable3 = obj.ExecuteDatatable("table", "select FID_DLTBBG,SHAPE_Area,QSDWDM_1,QSDWMC_1,ZLDWDM_1,ZLDWMC_1,MSSM_1,QSXZ_1,FRDBS_1 from  " + resultName + " ");
                // The first stored parcel gets sequence 00000001. With xzqdm 110101 its BSM is
                // 110101211000000001, and the next stored parcel ends in 00000002.
                int bsmSeq = 1;
                // bsmSeq counts stored features only. Skipped parcels do not use up a BSM sequence
                // number.
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    // When the intersect produced no rows, the loop stops before any parcel is
                    // changed. Flush still runs after the loop.
                    if (dataTable3.Rows.Count <= 0) break;
                    num++;
                    // dlbmGroup is the two-digit land-class group, for example 0101 becomes 01. Codes
                    // of two or fewer characters are kept whole.
                    string dlbmGroup = feature.get_Value(iDLBM).ToTrim();
                    if (!string.IsNullOrEmpty(dlbmGroup) && dlbmGroup.Length > 2)
                    {
                        dlbmGroup = dlbmGroup.Substring(0, 2);
                    }
                    // Sorting by SHAPE_Area descending puts the largest overlap first. For
                    // example, a change parcel split 800 m² and 200 m² across two base parcels
                    // takes its defaults from the 800 m² piece.
                    DataRow[] array = dataTable3.Select($"FID_DLTBBG={feature.OID} ", "SHAPE_Area desc");
                    DataRow dataRow = null;
                    if (array.Length != 0)
                    {
                        dataRow = array[0];
                    }
                    else
                    {
                        // A parcel with no overlapping base parcel is left exactly as it was. It
                        // is not stored and gets no BSM.
                        Console.WriteLine($"Warning:属性批量维护失败：未查找到{feature.OID}对应的基础地类图斑数据！");
                        continue;
                    }
                    // These four ownership and location fields are only filled when blank; values
                    // already on the change parcel are kept.
                    if (string.IsNullOrEmpty(feature.get_Value(iQSDWDM).ToTrim())) feature.set_Value(iQSDWDM, dataRow["QSDWDM_1"]);
                    if (string.IsNullOrEmpty(feature.get_Value(iQSDWMC).ToTrim())) feature.set_Value(iQSDWMC, dataRow["QSDWMC_1"]);
                    if (string.IsNullOrEmpty(feature.get_Value(iZLDWDM).ToTrim())) feature.set_Value(iZLDWDM, dataRow["ZLDWDM_1"]);
                    if (string.IsNullOrEmpty(feature.get_Value(iZLDWMC).ToTrim())) feature.set_Value(iZLDWMC, dataRow["ZLDWMC_1"]);
                    //2、当地类编码有值，
                    if (!string.IsNullOrEmpty(feature.get_Value(iDLBM).ToTrim()))
                    {
                        // Single quotes are doubled so a code that contains a quote cannot break
                        // the DataTable filter expression. If the code is not in the dictionary,
                        // DLMC keeps its current value.
                        DataRow[] array2 = dataTable.Select("CODE = '" + feature.get_Value(iDLBM).ToString().Replace("'", "''") + "'");
                        if (array2.Length != 0) feature.set_Value(iDLMC, array2[0]["NAME"].ToString());
                    }
                    // Tenure codes 21 and 41 force MSSM to 01. In every other case QSXZ is copied
                    // from the base piece, and only when it is blank; a non-empty QSXZ is kept.
                    if (feature.get_Value(iQSXZ).ToString()== "21" || feature.get_Value(iQSXZ).ToString()=="41")
                    {
                        feature.set_Value(iMSSM, "01");
                    }
                    else if (string.IsNullOrEmpty(feature.get_Value(iQSXZ).ToTrim()))
                    {
                        feature.set_Value(iQSXZ, dataRow["QSXZ_1"]);
                    }
                    if (!string.IsNullOrEmpty(feature.get_Value(iDLBM).ToTrim()))
                    {
                        // For any land class outside group 01, the farmland-only attributes are
                        // removed. GDDB, KCDLBM and GDPDJB are set to null, while KCXS is set to 0
                        // instead.
                        if (dlbmGroup != "01" && !string.IsNullOrEmpty(feature.get_Value(iGDDB).ToTrim()))
                        {
                            feature.set_Value(iGDDB, null);
                        }
                        if (dlbmGroup != "01" && !string.IsNullOrEmpty(feature.get_Value(iKCXS).ToTrim()))
                        {
                            feature.set_Value(iKCXS, 0);
                        }
                        if (dlbmGroup != "01" && !string.IsNullOrEmpty(feature.get_Value(iKCDLBM).ToTrim()))
                        {
                            feature.set_Value(iKCDLBM, null);
                        }
                        if (dlbmGroup != "01" && !string.IsNullOrEmpty(feature.get_Value(iGDPDJB).ToTrim()))
                        {
                            feature.set_Value(iGDPDJB, null);
                        }
                    }
                    if (!string.IsNullOrEmpty(feature.get_Value(iDLBM).ToTrim()))
                    {
                        // GDLX is cleared to an empty string for the same non-01 case. GDDB is
                        // tested again with IsNullOrWhiteSpace, which also catches values made
                        // only of whitespace.
                        if (!dlbmGroup.Equals("01") && !string.IsNullOrWhiteSpace(feature.get_Value(iGDLX).ToTrim()))
                        {
                            feature.set_Value(iGDLX, "");
                        }
                        if (dlbmGroup != "01" && !string.IsNullOrWhiteSpace(feature.get_Value(iGDDB).ToTrim()))
                        {
                            feature.set_Value(iGDDB, null);
                        }
                    }
                    if (!string.IsNullOrEmpty(feature.get_Value(iDLBM).ToTrim()))
                    {
                        // These TBXHDM codes are allowed only on group 01 land. Each rule below
                        // reads the current TBXHDM, so a code cleared by an earlier rule is an
                        // empty string and matches no later list.
                        codes = new List<string>
                        {
                            "HDGD",
                            "HQGD",
                            "LQGD",
                            "MQGD",
                            "SHGD",
                            "SMGD",
                            "YJGD"
                        };
                        if (dlbmGroup != "01" && codes.Contains(feature.get_Value(iTBXHDM).ToString()))
                        {
                            feature.set_Value(iTBXHDM, "");
                            feature.set_Value(iTBXHMC, "");
                        }
                        codes = new List<string>
                        {
                            "HDGY",
                            "GTGY",
                            "MTGY",
                            "SNGY",
                            "BLGY",
                            "DLGY"
                        };
                        // This set of TBXHDM codes is kept only when the land class is group 06.
                        if (dlbmGroup != "06" && codes.Contains(feature.get_Value(iTBXHDM).ToString()))
                        {
                            feature.set_Value(iTBXHDM, "");
                            feature.set_Value(iTBXHMC, "");
                        }
                        // GCCD is kept only in group 04. LJTM, handled next, is kept in group 03
                        // or when DLBM is exactly 0404.
                        if (dlbmGroup != "04" && feature.get_Value(iTBXHDM).ToString() == "GCCD")
                        {
                            feature.set_Value(iTBXHDM, "");
                            feature.set_Value(iTBXHMC, "");
                        }
                        if (dlbmGroup != "03" && feature.get_Value(iDLBM).ToString() != "0404" && feature.get_Value(iTBXHDM).ToString() == "LJTM")
                        {
                            feature.set_Value(iTBXHDM, "");
                            feature.set_Value(iTBXHMC, "");
                        }
                        // Whitelist mixing two-digit groups with full codes. DLBM 0701 has group
                        // 07 and full code 0701, neither listed, so TBXHDM and TBXHMC are cleared.
                        // DLBM 0303 is kept because the full code is listed.
                        codes = new List<string>
                        {
                            "01",
                            "02",
                            "03",
                            "04",
                            "0601",
                            "0602",
                            "1001",
                            "1003",
                            "0303",
                            "0304",
                            "0306",
                            "0402",
                            "0603",
                            "1105",
                            "1106",
                            "1108"
                        };
                        if (!codes.Contains(dlbmGroup) && !codes.Contains(feature.get_Value(iDLBM).ToString()) && !codes.Contains(feature.get_Value(iDLBM).ToString()))
                        {
                            feature.set_Value(iTBXHDM, "");
                            feature.set_Value(iTBXHMC, "");
                        }
                    }
                    // Runs after the clearing rules, so only a surviving TBXHDM gets its name
                    // refreshed from dictionary 31. An unknown code leaves TBXHMC unchanged.
                    if (!string.IsNullOrWhiteSpace(feature.get_Value(iTBXHDM).ToTrim()))
                    {
                        DataDicTionary dataDicTionary = xmlist.FirstOrDefault((DataDicTionary x) => x.CODE == feature.get_Value(iTBXHDM).ToTrim());
                        if (dataDicTionary != null) feature.set_Value(iTBXHMC, dataDicTionary.NAME);
                    }
                    // ZZSXDM codes that are only valid on group 01 land; they are cleared together
                    // with ZZSXMC for any other land class.
                    codes = new List<string>
                    {
                        "LS",
                        "FLS",
                        "LYFL",
                        "XG",
                        "LLJZ",
                        "WG"
                    };
                    if (!string.IsNullOrEmpty(feature.get_Value(iDLBM).ToTrim()))
                    {
                        // Because dlbmGroup is never more than two characters, the StartsWith test
                        // adds nothing beyond dlbmGroup != "01".
                        if (dlbmGroup != "01" && !dlbmGroup.StartsWith("01") && codes.Contains(feature.get_Value(iZZSXDM).ToTrim()))
                        {
                            feature.set_Value(iZZSXDM, "");
                            feature.set_Value(iZZSXMC, "");
                        }
                        codes = new List<string>
                        {
                            "0301",
                            "0302",
                            "0305",
                            "0307",
                            "0404",
                            "1104",
                            "1104A",
                            "0201",
                            "0202",
                            "0203",
                            "0204",
                            "0201K",
                            "0202K",
                            "0203K",
                            "0204K",
                            "0301K",
                            "0302K",
                            "0307K",
                            "0403K",
                            "1104K"
                        };
                        // JKHF and GCHF are kept only when the full DLBM, after trimming, is one
                        // of the codes listed above; otherwise both ZZSXDM fields are cleared.
                        if (!codes.Contains(feature.get_Value(iDLBM).ToTrim()) && (feature.get_Value(iZZSXDM).ToTrim() == "JKHF" || feature.get_Value(iZZSXDM).ToTrim() == "GCHF"))
                        {
                            feature.set_Value(iZZSXDM, "");
                            feature.set_Value(iZZSXMC, "");
                        }
                        codes = new List<string>
                        {
                            "04",
                            "05",
                            "06",
                            "07",
                            "08",
                            "09",
                            "10",
                            "11",
                            "12",
                            "0303",
                            "0304",
                            "0306",
                            "0402",
                            "0603",
                            "1105",
                            "1106",
                            "1108"
                        };
                        List<string> list = new List<string>
                        {
                            "0404",
                            "0403K",
                            "1104",
                            "1104A",
                            "1104K"
                        };
                        // DLBM 0602 matches group 06 and is not exempt, so ZZSXDM is cleared. DLBM
                        // 0404 matches group 04 but is in the exemption list, so its ZZSXDM
                        // survives. DLBM 0303 matches by full code.
                        if ((codes.Contains(dlbmGroup) || codes.Contains(feature.get_Value(iDLBM).ToTrim())) && !list.Contains(feature.get_Value(iDLBM).ToTrim()))
                        {
                            feature.set_Value(iZZSXDM, "");
                            feature.set_Value(iZZSXMC, "");
                        }
                    }
                    // Same lookup pattern as for TBXHMC, but using dictionary 32. It runs after
                    // all the ZZSXDM clearing rules.
                    if (!string.IsNullOrWhiteSpace(feature.get_Value(iZZSXDM).ToTrim()))
                    {
                        DataDicTionary dataDicTionary2 = galist.FirstOrDefault((DataDicTionary x) => x.CODE == feature.get_Value(iZZSXDM).ToTrim());
                        if (dataDicTionary2 != null) feature.set_Value(iZZSXMC, dataDicTionary2.NAME);
                    }
                    if (!string.IsNullOrEmpty(feature.get_Value(iDLBM).ToTrim()))
                    {
                        codes = new List<string>
                        {
                            "1001",
                            "1002",
                            "1003",
                            "1007",
                            "1008",
                            "1009",
                            "1109"
                        };
                        // CZCSXM is cleared for the DLBM codes listed here; the match is on the
                        // untrimmed DLBM string.
                        if (codes.Contains(feature.get_Value(iDLBM).ToString()))
                        {
                            feature.set_Value(iCZCSXM, "");
                        }
                    }
                    if (!string.IsNullOrEmpty(feature.get_Value(iDLBM).ToTrim()))
                    {
                        codes = new List<string>
                        {
                            "1001",
                            "1002",
                            "1003",
                            "1004",
                            "1006",
                            "1009",
                            "1101",
                            "1107",
                            "1107A",
                            "1203"
                        };
                        // XZDWKD is reset to 0 unless DLBM is one of the listed codes. The current
                        // value is compared by its string form, so a stored 0 is left untouched.
                        if (!codes.Contains(feature.get_Value(iDLBM).ToString()) && feature.get_Value(iXZDWKD).ToString() != "0")
                        {
                            feature.set_Value(iXZDWKD, 0);
                        }
                    }
                    //BSM赋值为  xzqdm 2110 8位数字
                    feature.set_Value(iBSM, xzqdm + "2110" + bsmSeq++.ToString().PadLeft(8, '0'));
                    // Writes every change for this parcel, including the new BSM. Skipped parcels
                    // never reach this call.
                    feature.Store();
                }
                // Pushes any buffered cursor writes to the feature class once all parcels have
                // been processed.
                featureCursor.Flush();
            }
            catch (Exception ex)
            {
                // Any failure in setup, the intersect, staging or the loop is only written to the
                // console. The method then returns normally, and parcels stored before the failure
                // keep their changes.
                Console.WriteLine("Err:属性批量维护失败"+ex.Message+ex.StackTrace);
            }
            finally
            {
                if (featureCursor != null)
                {
                    // ArcObjects cursors and rows are COM objects and are released explicitly
                    // rather than left to the garbage collector.
                    if (Marshal.IsComObject(featureCursor)) Marshal.ReleaseComObject(featureCursor);
                }
                if (feature != null)
                {
                    if (Marshal.IsComObject(feature)) Marshal.ReleaseComObject(feature);
                }
                if (obj != null)
                {
                    obj.DisConnect();
                    obj = null;
                }
            }
        }
        /// <summary>
        /// Recursively copies every file and subfolder. When overwriteexisting is false, a file
        /// that already exists makes CopyTo throw. If SourcePath does not exist, nothing is copied
        /// and no error is raised.
        /// </summary>
        public static void CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting)
        {
            try
            {
                // A trailing backslash is added to both paths so that DestinationPath + name gives
                // a proper child path, for example C:\out\ + a.gdbtable.
                SourcePath = (SourcePath.EndsWith("\\") ? SourcePath : (SourcePath + "\\"));
                DestinationPath = (DestinationPath.EndsWith("\\") ? DestinationPath : (DestinationPath + "\\"));
                if (Directory.Exists(SourcePath))
                {
                    if (!Directory.Exists(DestinationPath))
                        Directory.CreateDirectory(DestinationPath);
                    foreach (string files in Directory.GetFiles(SourcePath))
                    {
                        var fileInfo = new FileInfo(files);
                        fileInfo.CopyTo(DestinationPath + fileInfo.Name, overwriteexisting);
                    }
                    foreach (string directories in Directory.GetDirectories(SourcePath))
                    {
                        var dirInfo = new DirectoryInfo(directories);
                        CopyDirectory(directories, DestinationPath + dirInfo.Name, overwriteexisting);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 将要素类属性转换成SQLITE
        /// </summary>
        /// <param name="featureClass"></param>
        private void CopyAttributesToSQLite(IFeatureClass featureClass, IRDBHelper rdbHelper, string dbPath, string tableName)
        {
            ICursor cursor = null;
            IRow row = null;
            try
            {
                // A null feature class simply returns, so no table is created. The caller's later
                // SELECT on that table would then fail.
                if (featureClass == null)
                {
                    return;
                }
                IFeatureClassAPI featureClassAPI = new FeatureClassAPI(featureClass);
                int iShape = featureClass.Fields.FindField("SHAPE");
                if (iShape < 0)
                {
                    throw new Exception("未找到SHAPE字段");
                }
                List<string> insertSQL = new List<string>();
                string strCreateSQL = string.Empty;
                string strField = string.Empty;
                // Maps field index to whether the value must be quoted as text. Fields of other
                // types, such as geometry, blob or GUID, are left out of the table completely.
                Dictionary<int, bool> dicFiledTextType = new Dictionary<int, bool>();
                int i = 0;
                while (i < featureClassAPI.FeatureClass.Fields.FieldCount)
                {
                    IField field = featureClassAPI.FeatureClass.Fields.get_Field(i);
                    // SHAPE is skipped by exact name, ignoring case. Geometry is not staged; only
                    // SHAPE_Area and the other attribute fields are.
                    if (!(field.Name.ToUpper() == "SHAPE"))
                    {
                        switch (field.Type)
                        {
                            case esriFieldType.esriFieldTypeSmallInteger:
                            case esriFieldType.esriFieldTypeInteger:
                            case esriFieldType.esriFieldTypeOID:
                                {
                                    strCreateSQL = strCreateSQL + field.Name + " INTEGER,";
                                    strField = strField + field.Name + ",";
                                    dicFiledTextType.Add(i, false);
                                    break;
                                }
                            case esriFieldType.esriFieldTypeSingle:
                            case esriFieldType.esriFieldTypeDouble:
                                {
                                    strCreateSQL = strCreateSQL + field.Name + " NUMERIC,";
                                    strField = strField + field.Name + ",";
                                    dicFiledTextType.Add(i, false);
                                    break;
                                }
                            case esriFieldType.esriFieldTypeString:
                            case esriFieldType.esriFieldTypeDate:
                                {
                                    strCreateSQL = strCreateSQL + field.Name + " TEXT,";
                                    strField = strField + field.Name + ",";
                                    dicFiledTextType.Add(i, true);
                                    break;
                                }
                        }
                    }
                    i++;
                }
                // Builds CREATE TABLE tableName (col TYPE, ...). It throws if the table already
                // exists, which is why the caller starts from a fresh copy of result.db.
                string strSQL = string.Format("CREATE TABLE {1} ({0})", strCreateSQL.TrimEnd(',')
                    , tableName);
                rdbHelper.ExecuteNonQueryWithException(strSQL, CommandType.Text);
                // The {0} placeholder receives the value list. The column order matches the values
                // only because the dictionary is filled and then read in the same ascending field
                // order.
                string strInsertSQL = "insert into " + tableName + "(" + strField.TrimEnd(',') + ")values({0});";

                // The final partial batch is flushed when the processed count equals this
                // FeatureCount(null), so the cursor must return exactly that many rows for the
                // tail to be written.
                int intFeatureCount = featureClassAPI.FeatureClass.FeatureCount(null);
                int intProcessCount = 0;

                // The row object is recycled by the cursor, so its values are read at once into
                // strings and the row is not kept between iterations.
                cursor = (featureClass as ITable).Search(null, recycling: true);
                while ((row = cursor.NextRow()) != null)
                {
                    string strValue = string.Empty;
                    foreach (KeyValuePair<int, bool> filed_TextType in dicFiledTextType)
                    {
                        object objValue = row.get_Value(filed_TextType.Key);
                        if (filed_TextType.Value)
                        {
                            // Null, DBNull or blank text becomes an empty string literal.
                            // Otherwise single quotes are removed from the value, so O'Neil is
                            // stored as ONeil.
                            if (objValue == null || string.IsNullOrWhiteSpace(objValue.ToString()))
                            {
                                strValue = strValue + "'"+ "'" +",";
                            }
                            else
                            {
                                strValue = strValue + "'" + objValue.ToString().Replace("'", "") + "'" + ",";
                            }
                        }
                        else
                        {
                            // A missing numeric value is written as 0, so the staged table cannot
                            // tell 0 apart from a null.
                            if (objValue == null || string.IsNullOrWhiteSpace(objValue.ToString()))
                            {
                                objValue = 0;
                            }
                            strValue = strValue + objValue + ",";
                        }
                    }
                    insertSQL.Add(string.Format(strInsertSQL, strValue.TrimEnd(',')));
                    intProcessCount++;
                    // With 13000 rows, batches are written at rows 6001 and 12002 (6001 statements
                    // each). The remaining 998 are written when intProcessCount reaches 13000.
                    if (insertSQL.Count > 6000)
                    {
                        InsertDB(insertSQL, dbPath);
                        insertSQL.Clear();
                    }
                    else if (intProcessCount == intFeatureCount)
                    {
                        InsertDB(insertSQL, dbPath);
                        insertSQL.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (cursor != null)
                {
                    if (Marshal.IsComObject(cursor)) Marshal.ReleaseComObject(cursor);
                }
                if (row != null)
                {
                    if (Marshal.IsComObject(row)) Marshal.ReleaseComObject(row);
                }
            }
        }

        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="listSQL"></param>
        private void InsertDB(List<string> listSQL, string dbPath)
        {
            try
            {
                // All statements are queued and CompleteAdding is called before any consumer
                // starts. Each task's GetConsumingEnumerable therefore ends once the queue is
                // empty, instead of waiting forever.
                using (BlockingCollection<string> blockingCollection = new BlockingCollection<string>())
                {
                    listSQL.ForEach(x => blockingCollection.Add(x));
                    blockingCollection.CompleteAdding();

                    // Five tasks share the queue, and each takes statements as they come, so how
                    // the rows are split between the tasks varies from run to run.
                    int threadCount = 5;
                    Task[] aryTask = new Task[threadCount];

                    for (int i = 0; i < threadCount; i++)
                    {
                        aryTask[i] = Task.Factory.StartNew(() => { ExcuteThead(blockingCollection,dbPath); });
                    }

                    // Waits until every task has committed or failed. If any task fails, WaitAll
                    // throws an AggregateException, which InsertDB passes on to its caller.
                    Task.WaitAll(aryTask);

                    for (int i = 0; i < threadCount; i++)
                    {
                        aryTask[i].Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 多线程执行入库
        /// </summary>
        /// <param name="blockingCollection"></param>
        private void ExcuteThead(BlockingCollection<string> blockingCollection,string dbPath)
        {
            IRDBHelper db = null;
            // Holds the statement being executed, so that a failure message can show the SQL that
            // failed.
            string strSQL = string.Empty;

            try
            {
                db = RDBFactory.CreateDbHelper($"Data Source={dbPath};Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10;", KGIS.Framework.DBOperator.DatabaseType.SQLite);
                if (db == null)
                {
                    throw new Exception("执行成果接收时打开数据库连接字符串失败！");
                }

                db.BeginTransaction();

                foreach (string item in blockingCollection.GetConsumingEnumerable())
                {
                    strSQL = item;
                    db.ExecuteNonQueryWithException(item, CommandType.Text);
                }

                // Only this task's share of statements is committed here. If another task fails,
                // it rolls back its own share only, so rows already committed by other tasks stay
                // in the table.
                db.Commit();
            }
            catch (Exception ex)
            {
                if (db != null)
                {
                    // Rolls back every statement this task ran, then logs the last statement
                    // together with the error before rethrowing to InsertDB.
                    db.Rollback();
                }

                Console.WriteLine("Msg:ExcuteThead异常：" + strSQL);
                Console.WriteLine("Msg:ExcuteThead异常：" + ex.Message);
                Console.WriteLine("Msg:ExcuteThead异常：" + ex.StackTrace);

                throw ex;
            }
            finally
            {
                if (db != null)
                {
                    // The connection is closed whether the task committed or rolled back.
                    db.DisConnect();
                }
            }
        }
    }
}
