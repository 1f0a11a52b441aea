/*
 * Converts loosely typed values, DBNull included, into strings, integers, doubles and decimals,
 * and checks whether such conversions can succeed. The To* extension methods parse the value's
 * ToString text in the current culture and fall back to zero or an empty string instead of
 * throwing. The Get*ByObject methods first call the matching JudgeIsCould* check and only then
 * convert. Every check rejects null and whitespace-only text before parsing, and turns any
 * exception into false.
 */
using System;

namespace IDGForNDBG
{
    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class ExtendMethd
    {
        /// <summary>
        /// Object转字符串
        /// </summary>
        /// <param name="value">要转换的成字符串的对象</param>
        /// <returns>返回的字符串，如果为null或DBNull转为string.Empty</returns>
        public static string ToTrim(this object value)
        {
            // DBNull is matched against the single DBNull.Value instance, and its ToString text
            // would be empty anyway. Any other value has its surrounding whitespace removed, e.g.
            // " 01 " gives "01".
            if (value == null || value == DBNull.Value)
                return string.Empty;
            else return value.ToString().Trim();
        }

        /// <summary>
        /// Object转Int32值
        /// </summary>
        /// <param name="value">要转换的成Int32类型的对象</param>
        /// <returns>返回的Int32值，如果为null转换失败，返回0</returns>
        public static int ToInt(this object value)
        {
            // Text that is not a whole number in the current culture leaves v at 0. So "3.7",
            // "abc" and DBNull all give 0, and so does "1,234", because the default integer style
            // allows no group separators.
            if (value == null) return 0;
            else { int v; int.TryParse(value.ToString(), out v); return v; }
        }

        /// <summary>
        /// Object转Double
        /// </summary>
        /// <param name="value">要转换为Double类型的对象</param>
        /// <returns>返回Double值，如果为null转换失败，返回0</returns>
        public static double ToDouble(this object value)
        {
            // Same fallback as ToInt: DBNull and unparsable text give 0, so a real 0 and a failed
            // parse look the same to the caller.
            if (value == null) return 0;
            else { double v; double.TryParse(value.ToString(), out v); return v; }
        }

        /// <summary>
        /// Object转Double
        /// </summary>
        /// <param name="value">要转换的成Double类型的对象</param>
        /// <param name="w">保留小数点位数</param>
        /// <returns>返回Double值，如果为null转换失败，返回0</returns>
        public static double ToDouble(this object value, int w)
        {
            // Values of either sign are rounded away from zero at the midpoint, e.g. 2.345 with
            // w=2 gives 2.35 and -2.346 gives -2.35; a failed parse gives 0.
            if (value == null) return 0;
            else { double v; double.TryParse(value.ToString(), out v); if (v != 0d) { v = Math.Round(v, w, MidpointRounding.AwayFromZero); } return v; }
        }

        /// <summary>
        /// 四舍五入
        /// </summary>
        /// <param name="v"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private static double Round(double v, int x)
        {
            //是否负数
            bool isF = false;
            // Works on the absolute value and restores the sign at the end, so -1.234 is processed
            // as 1.234 and then negated.
            if (v < 0d)
            {
                isF = true;
                v = -v;
            }
            int fact = 1;
            // fact becomes 10 to the power x, e.g. 100 for x=2; an x of 0 or less leaves it at 1.
            for (int i = 1; i <= x; i++)
            {
                fact *= 10;
            }
            // Adds 0.5 to the scaled value, then rounds to whole units. For v=1.234 and x=2,
            // 123.4+0.5=123.9 rounds to 124, which gives 1.24.
            double Tmp = Math.Round((v * fact) + 0.5, 0);
            v = Tmp / fact;
            if (isF)
            {
                v = -v;
            }
            return v;
        }

        /// <summary>
        /// Object转Decima
        /// </summary>
        /// <param name="value">要转换为Decimal类型的对象</param>
        /// <param name="w">保留小数点位数</param>
        /// <returns>返回Decimal值，如果为null转换失败，返回0</returns>
        public static decimal ToDecimal(this object value, int w)
        {
            if (value == null) return decimal.Zero;
            else
            {
                // A failed parse leaves decStr at zero, which skips the rounding step.
                decimal decStr; decimal.TryParse(value.ToString(), out decStr);
                // As with the double overload, amounts of either sign are rounded.
                if (decStr != decimal.Zero)
                {
                    // Decimal keeps base-10 digits exactly, so 2.345 with w=2 gives 2.35 without
                    // binary drift. A w below 0 or above 28 makes Math.Round throw for any nonzero
                    // value, and nothing here catches it.
                    decStr = Math.Round(decStr, w, MidpointRounding.AwayFromZero);
                }
                return decStr;
            }
        }

        /// <summary>
        /// Object转Decimal
        /// </summary>
        /// <param name="value">要转换为Decimal类型的对象</param>
        /// <returns>返回Decimal值，如果为null转换失败，返回0</returns>
        public static decimal ToDecimal(this object value)
        {
            // DBNull, empty text and text that does not parse as a decimal in the current culture
            // all give decimal.Zero.
            if (value == null) return decimal.Zero;
            else { decimal v; decimal.TryParse(value.ToString(), out v); return v; }
        }

        /// <summary>
        /// 判断是否能够转换为SQL日期类型
        /// </summary>
        /// <param name="sTheValue">用于判断的字符串</param>
        /// <returns>TRUE:能转换为 FALSE:不能转换为</returns>
        public static bool JudgeIsCouldConversionDateTime(object sTheValue)
        {
            // The try turns any exception, such as one thrown by an object's own ToString, into
            // false.
            try
            {
                if (sTheValue == null)
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(sTheValue.ToString()))
                {
                    return false;
                }
                DateTime theTempNum = new DateTime();
                // Parsing follows the current culture, so the same text can pass under one culture
                // setting and fail under another. The parsed date itself is discarded.
                if (!DateTime.TryParse(sTheValue.ToString(), out theTempNum))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// （重载）公开方法 - 通过Object获得int值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int GetIntByObject(object obj)
        {
            int iRet = 0;
            try
            {
                // The check parses the ToString text, while Convert.ToInt32 converts the object
                // itself. So a boxed double 3.0 passes as "3" and converts to 3, but 3.5 fails the
                // check and gives 0 instead of being rounded.
                iRet = JudgeIsCouldConversionInt(obj) ? Convert.ToInt32(obj) : 0;
                return iRet;
            }
            catch (Exception)
            {
                // Exceptions from Convert.ToInt32 also give 0, the same result as a failed check.
                return 0;
            }
        }

        /// <summary>
        /// 判断是否能够转换为Int
        /// </summary>
        /// <param name="sTheValue">用于判断的字符串</param>
        /// <returns>TRUE:能转换为 FALSE:不能转换为</returns>
        public static bool JudgeIsCouldConversionInt(object sTheValue)
        {
            try
            {
                if (sTheValue == null)
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(sTheValue.ToString()))
                {
                    return false;
                }
                Int32 theTempNum = 0;
                // Only text within the Int32 range in integer form passes: "2147483648" and "1.0"
                // are both rejected.
                if (!Int32.TryParse(sTheValue.ToString(), out theTempNum))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// （重载）公开方法 - 通过Object获得String值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetStringByObject(object obj)
        {
            string sRet = "";
            try
            {
                // Unlike ToTrim, the text comes back untrimmed, e.g. " ab " keeps its spaces.
                // Whitespace-only text gives an empty string.
                sRet = JudgeIsCouldConversionStringOrHasValue(obj) ? obj.ToString() : "";
                return sRet;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 判断是否能够转换为String
        /// </summary>
        /// <param name="sTheValue">用于判断的字符串</param>
        /// <returns>TRUE:能转换为 FALSE:不能转换为</returns>
        public static bool JudgeIsCouldConversionStringOrHasValue(object sTheValue)
        {
            try
            {
                if (sTheValue == null)
                {
                    return false;
                }
                // DBNull.Value's ToString is empty, so DBNull is rejected here along with null.
                if (string.IsNullOrWhiteSpace(sTheValue.ToString()))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// 判断是否能够转换为double
        /// </summary>
        /// <param name="obj">用于判断的字符串</param>
        /// <returns>TRUE:能转换为 FALSE:不能转换为</returns>
        public static bool JudgeIsCouldConversionDouble(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(obj.ToString()))
                {
                    return false;
                }
                Double theTempNum = 0;
                // Double parsing also accepts exponent forms such as "1e3" and the current
                // culture's group separators, which the Int32 check rejects.
                if (!Double.TryParse(obj.ToString(), out theTempNum))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
