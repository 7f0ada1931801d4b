/*
 * Converts text to integers, floating-point numbers and booleans without throwing, returning the
 * caller's default when the text can't be read. Each StrTo method first passes the text through
 * NoAllSpace and returns the default if that gives an empty string. Otherwise it tries the type's
 * ordinary decimal Parse, falls back to the matching HexStringTo method, and turns any exception
 * from that fallback into the default. The HexStringTo methods retry once without a leading "0x"
 * and otherwise let the exception reach their caller, so they throw when called directly.
 * StrToBool builds on StrToByte so that "1" and "0" also count as booleans.
 */
using System;
using System.Collections.Generic;

namespace DravoTix
{
    /// <summary>
    /// Every member is static, so the class keeps no per-instance state.
    /// </summary>
    public class TMath
    {
        /// <summary>
        /// 安全的转换为64位整型，转换失败，则返回默认值
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        public static Int64 StrToLong(string str, Int64 DefaultValue)
        {
            Int64 Result;
            // Every StrTo method cleans the text this way before comparing it with the empty
            // string, so input that cleans to nothing returns DefaultValue without any parse
            // attempt.
            str = Text.TStringTools.NoAllSpace(str);
            if (str != "")
            {
                try
                {
                    // With no style given, this reads signed decimal in the current culture, so
                    // "10" is ten and never hex 16. Hex is tried only after this throws: "1F"
                    // fails here and comes back as 31.
                    Result = Int64.Parse(str);
                }
                catch
                {
                    try
                    {
                        // Text that is neither decimal nor hex, or hex too large for 64 bits,
                        // throws inside HexStringToLong and ends at DefaultValue.
                        Result = HexStringToLong(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return Result;
                }
                return Result;
            }
            return DefaultValue;
        }

        /// <summary>
        /// 安全的转换为整数，转换失败，则返回默认值
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        public static int StrToInt(string str, int DefaultValue)
        {
            int Result;
            str = Text.TStringTools.NoAllSpace(str);
            if (str != "")
            {
                try
                {
                    // Decimal text outside the Int32 range, such as "3000000000", throws here. It
                    // is then retried as hex, where 0x3000000000 needs more than 32 bits and
                    // throws as well, so the default comes back.
                    Result = Int32.Parse(str);
                }
                catch
                {
                    try
                    {
                        Result = DravoTix.TMath.HexStringToInt(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return Result;
                }
                return Result;
            }
            return DefaultValue;
        }

        /// <summary>
        /// 安全的转换为实数/浮点数，转换失败，则返回默认值
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        public static double StrToReal(string str, double DefaultValue)
        {
            // This only forwards, so StrToReal and StrToDouble give the same result for every
            // input.
            return StrToDouble(str, DefaultValue);
        }

        /// <summary>
        /// 安全的转换为实数/浮点数，转换失败，则返回默认值
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        /// <returns>返回转换之后的 Double 值，转换失败，则返回默认值</returns>
        public static double StrToDouble(string str, double DefaultValue)
        {
            str = Text.TStringTools.NoAllSpace(str);
            if (str != "")
            {
                double Result;
                try
                {
                    // This accepts signs, exponents and group separators, and the current culture
                    // decides which characters serve as decimal and group separators. "1e3" gives
                    // 1000 here and never reaches the hex fallback.
                    Result = double.Parse(str);
                }
                catch
                {
                    try
                    {
                        // The fallback yields only whole numbers, so "1F" becomes 31.0, while hex
                        // text containing a point fails both parses and returns DefaultValue.
                        Result = HexStringToDouble(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return Result;
                }
                return Result;
            }
            return DefaultValue;
        }

        /// <summary>
        /// 安全的转换为单精度浮点数，转换失败，则返回默认值
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        public static float StrToFloat(string str, float DefaultValue)
        {
            str = Text.TStringTools.NoAllSpace(str);

            if (str != "")
            {
                float Result;
                try
                {
                    Result = float.Parse(str);
                }
                catch
                {
                    try
                    {
                        // As with StrToDouble, only digits that fail float.Parse reach this point,
                        // and the hex result is a whole number converted to float.
                        Result = TMath.HexStringToFloat(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return Result;
                }
                return Result;
            }
            return DefaultValue;
        }

        /// <summary>
        /// 安全的转换为16位整型，转换失败，则返回默认值
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        public static Int16 StrToShort(string str, Int16 DefaultValue)
        {
            str = Text.TStringTools.NoAllSpace(str);

            if (str != "")
            {
                Int16 Result;
                try
                {
                    // "40000" overflows as decimal, and the hex retry reads 0x40000, which also
                    // exceeds 16 bits, so DefaultValue is returned. "FFFF" fails here instead and
                    // comes back from the hex path as -1.
                    Result = short.Parse(str);
                }
                catch
                {
                    try
                    {
                        Result = TMath.HexStringToShort(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return Result;
                }
                return Result;
            }

            return DefaultValue;
        }

        /// <summary>
        /// 安全的转换为16位整型，转换失败，则返回默认值
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        public static UInt16 StrToUShort(string str, UInt16 DefaultValue)
        {
            str = Text.TStringTools.NoAllSpace(str);
            if (str != "")
            {
                UInt16 Result;
                try
                {
                    // "-1" throws for ushort, and the hex retry rejects the sign too, so any
                    // negative input ends at DefaultValue.
                    Result = ushort.Parse(str);
                }
                catch
                {
                    try
                    {
                        Result = TMath.HexStringToUShort(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return Result;
                }
                return Result;
            }
            return DefaultValue;
        }

        /// <summary>
        /// 字符串转换为8位整数
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <param name="DefaultValue">默认值</param>
        public static byte StrToByte(string str, byte DefaultValue)
        {

            str = Text.TStringTools.NoAllSpace(str);

            if (str != "")
            {
                byte Result;
                try
                {
                    // Decimal 0 to 255 passes here. "1A" fails and is read as hex 26, while "300"
                    // overflows both as decimal and as 0x300, giving DefaultValue.
                    Result = byte.Parse(str);
                }
                catch
                {
                    try
                    {
                        Result = TMath.HexStringToByte(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return Result;
                }
                return Result;
            }

            return DefaultValue;
        }

        public static bool StrToBool(string str, bool DefaultValue)
        {
            str = Text.TStringTools.NoAllSpace(str);

            if (str != "")
            {
                bool Result = false;
                try
                {
                    // This accepts "True" or "False" in any letter case. Anything else goes to the
                    // numeric path below.
                    Result = bool.Parse(str);
                }
                catch
                {
                    // 255 marks text that is not a byte at all. It lands in the final else along
                    // with any real byte other than 0 or 1, so "2", "FF" and "yes" all return
                    // DefaultValue. Because StrToByte also tries hex, "01" and "0x1" both mean
                    // true.
                    int number = StrToByte(str, 255);
                    if (number == 1)
                        return true;
                    else if (number == 0)
                        return false;
                    else
                        return DefaultValue;
                }

                return Result;
            }
            return DefaultValue;

        }

        /// <summary>
        /// 获得版本
        /// </summary>
        public static readonly int[] Version = new int[] { 1, 0, 0, 0 };

        /// <summary>
        /// 十六进制字符串转换为整数
        /// </summary>
        /// <param name="String">
        /// 要转换的十六进制字符串，可以带"0x"前缀
        /// </param>
        public static Int64 HexStringToLong(String String)
        {

            // HexNumber takes no sign, so a leading '-' always fails. Digits above
            // 7FFFFFFFFFFFFFFF instead read as negative: "FFFFFFFFFFFFFFFF" gives -1.
            Int64 Result;

            try
            {
                //开始转换
                Result = Int64.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                // This runs only when the plain hex parse failed, and it drops a "0x" prefix only.
                // For "0x1F", 'x' fails the first parse and "1F" then gives 31. Any other text
                // throws here, and StrToLong turns that into its default.
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                // A bare "0x" leaves an empty string, which throws here, and the exception goes to
                // the caller.
                Result = Int64.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return Result;
        }

        /// <summary>
        /// 十六进制字符串转换为整数
        /// </summary>
        /// <param name="String">
        /// 要转换的十六进制字符串，可以带"0x"前缀
        /// </param>
        public static Int32 HexStringToInt(String String)
        {

            // Up to eight hex digits fit this type's 32 bits. Anything larger throws
            // OverflowException on both attempts.
            Int32 Result;

            try
            {
                //开始转换
                Result = Int32.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                // Only a "0x" prefix is dropped. A hex value past Int32.MaxValue reads as two's
                // complement, so "FFFFFFFF" gives -1 rather than failing.
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                Result = Int32.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return Result;
        }

        /// <summary>
        /// 十六进制字符串转换为浮点数/实数
        /// </summary>
        /// <param name="String">
        /// 要转换的十六进制字符串，可以带"0x"前缀
        /// </param>
        public static double HexStringToDouble(String String)
        {
            double Result;
            try
            {
                //开始转换
                // Hex is not accepted for double parsing, so the digits are read as a whole number.
                Result = Int64.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                Result = Int64.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            // The Int64 is converted to double, so values above 2^53 can lose their low bits, and
            // "FFFFFFFFFFFFFFFF" comes back as -1.0.
            return Result;
        }

        /// <summary>
        /// 十六进制字符串转换为单精度浮点数
        /// </summary>
        /// <param name="String">
        /// 要转换的十六进制字符串，可以带"0x"前缀
        /// </param>
        public static float HexStringToFloat(String String)
        {
            float Result;
            try
            {
                //开始转换
                Result = Int64.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                Result = Int64.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            // Float holds 24 bits of precision, so hex "1000001" (16777217) comes back as
            // 16777216.
            return Result;
        }

        /// <summary>
        /// 十六进制字符串转换为16位整数
        /// </summary>
        /// <param name="String">
        /// 要转换的十六进制字符串，可以带"0x"前缀
        /// </param>
        public static Int16 HexStringToShort(String String)
        {
            // Four hex digits fill Int16: "8000" gives -32768, "FFFF" gives -1, and "10000"
            // overflows and throws.
            Int16 Result;
            try
            {
                //开始转换
                Result = Int16.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                Result = Int16.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return Result;
        }

        /// <summary>
        /// 十六进制字符串转换为16位整数
        /// </summary>
        /// <param name="String">
        /// 要转换的十六进制字符串，可以带"0x"前缀
        /// </param>
        public static UInt16 HexStringToUShort(String String)
        {
            // Four hex digits cover the whole range with no sign: "FFFF" gives 65535, and "10000"
            // throws on both attempts.
            UInt16 Result;
            try
            {
                //开始转换
                Result = UInt16.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                // Text with no "0x" prefix that still fails throws here. Callers catch this.
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                Result = UInt16.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return Result;
        }

        /// <summary>
        /// 十六进制字符串转换为8位整数
        /// </summary>
        /// <param name="String">
        /// 要转换的十六进制字符串，可以带"0x"前缀
        /// </param>
        public static byte HexStringToByte(String String)
        {
            // "0xFF" gives 255 after the prefix retry, while "100" overflows and throws.
            byte Result;
            try
            {
                //开始转换
                Result = byte.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                Result = byte.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return Result;
        }

        /// <summary>
        /// Bool值转换为Byte值，True=1，False=0
        /// </summary>
        /// <param name="value">要转换的布尔值</param>
        public static byte BoolToByte(bool value)
        {
            // The 1 and 0 returned here, written back as text, are read by StrToBool as true and
            // false.
            if (value == true)
                return 1;
            else
                return 0;
        }
    }
}
