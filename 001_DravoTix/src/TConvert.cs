/*
 * Converts text to numbers and booleans without throwing, falling back to a default that the
 * caller supplies. Each StrTo method first passes the text through TStringTools.NoAllSpace and
 * returns the default for an empty result. It then tries the type's decimal Parse, then the
 * matching HexStringTo method, and returns the default only when both throw. The HexStringTo
 * methods parse hex digits and retry once with a leading "0x" removed; their double and float
 * versions read the digits as a long. StrToBool accepts Boolean words or the digits 1 and 0, which
 * are what BoolToStr writes.
 */
using System;
using System.Collections.Generic;
using DravoTix.Text;

namespace DravoTix
{
    public class TConvert
    {
        #region To Point

        /// <summary>
        /// Decimal is tried before hex, so "10" yields 10, never 16; "1F" fails as decimal and
        /// yields 31 from the hex step.
        /// </summary>
        public static long StrToLong(string str, long DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            // An input that is empty after space removal skips parsing and returns DefaultValue.
            if (str != "")
            {
                long ret;
                try
                {
                    // Parse without a format provider uses the current culture, and any exception,
                    // overflow included, moves on to the hex attempt.
                    ret = long.Parse(str);
                }
                catch
                {
                    try
                    {
                        // A string that is neither decimal nor hex, such as "-1F" or "12z", throws
                        // here, and the default is returned.
                        ret = HexStringToLong(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return ret;
                }
                return ret;
            }
            else return DefaultValue;
        }

        /// <summary>
        /// Same order as StrToLong. Hex digits fill all 32 bits, so "FFFFFFFF" fails int.Parse and
        /// then reads as -1 through the hex step.
        /// </summary>
        public static int StrToInt(string str, int DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            if (str != "")
            {
                int ret;
                try
                {
                    ret = int.Parse(str);
                }
                catch
                {
                    try
                    {
                        ret = HexStringToInt(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return ret;
                }
                return ret;
            }
            else return DefaultValue;

        }

        /// <summary>
        /// Delegates to StrToDouble with the same arguments.
        /// </summary>
        public static double StrToReal(string str, double DefaultValue)
        {
            return StrToDouble(str, DefaultValue);
        }

        public static double StrToDouble(string str, double DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            if (str != "")
            {
                double ret;
                try
                {
                    // The current culture decides the decimal separator; text that it rejects
                    // falls to HexStringToDouble, so "FF" yields 255.0 while "1.5x" returns the
                    // default.
                    ret = double.Parse(str);
                }
                catch
                {
                    try
                    {
                        ret = HexStringToDouble(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return ret;
                }
                return ret;
            }
            else return DefaultValue;
        }

        /// <summary>
        /// Same steps as StrToDouble, but parsed as float, with HexStringToFloat as the fallback.
        /// </summary>
        public static float StrToFloat(string str, float DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            if (str != "")
            {
                float ret;
                try
                {
                    ret = float.Parse(str);
                }
                catch
                {
                    try
                    {
                        ret = HexStringToFloat(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return ret;
                }
                return ret;
            }
            else return DefaultValue;
        }

        /// <summary>
        /// Four hex digits cover all 16 bits: "FFFF" yields -1, "10000" is decimal 10000, and
        /// "1FFFF" overflows in both steps and gives the default.
        /// </summary>
        public static short StrToShort(string str, short DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            if (str != "")
            {
                short ret;
                try
                {
                    ret = short.Parse(str);
                }
                catch
                {
                    try
                    {
                        ret = HexStringToShort(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return ret;
                }
                return ret;
            }
            else return DefaultValue;
        }

        /// <summary>
        /// Unsigned, so "-5" fails both steps and returns the default; "FFFF" gives 65535.
        /// </summary>
        public static ushort StrToUShort(string str, ushort DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            if (str != "")
            {
                ushort ret;
                try
                {
                    ret = ushort.Parse(str);
                }
                catch
                {
                    try
                    {
                        ret = HexStringToUShort(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return ret;
                }
                return ret;
            }
            else return DefaultValue;
        }

        /// <summary>
        /// Accepts 0 to 255 in decimal or 00 to FF in hex; "256" overflows as decimal, reads as hex
        /// 0x256 = 598, overflows again and gives the default.
        /// </summary>
        public static byte StrToByte(string str, byte DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            if (str != "")
            {
                byte ret;
                try
                {
                    ret = byte.Parse(str);
                }
                catch
                {
                    try
                    {
                        ret = HexStringToByte(str);
                    }
                    catch
                    {
                        return DefaultValue;
                    }
                    return ret;
                }
                return ret;
            }
            else return DefaultValue;
        }

        /// <summary>
        /// Paired with BoolToStr's "1" and "0" to round-trip flags through text.
        /// </summary>
        public static bool StrToBool(string str, bool DefaultValue)
        {
            str = TStringTools.NoAllSpace(str);
            if (str != "")
            {
                bool ret = false;
                try
                {
                    // bool.Parse takes "True" or "False" in any letter case.
                    ret = bool.Parse(str);
                }
                catch
                {
                    // 255 serves as the sentinel because only 1 and 0 are acted on; "01" and "0x1"
                    // both give 1 and so true, while "2" or "FF" give neither and fall through to
                    // the default.
                    int k = StrToByte(str, 255);
                    if (k == 1)
                    {
                        return true;
                    }
                    if (k == 0)
                    {
                        return false;
                    }

                    return DefaultValue;
                }
                return ret;
            }
            else return DefaultValue;
        }

        /// <summary>
        /// Writes "1" or "0" rather than "True" or "False"; StrToBool reads both forms.
        /// </summary>
        public static string BoolToStr(bool value)
        {
            if (value) return "1";
            return "0";
        }

        public static int BoolToInt(bool value)
        {
            if (value) return 1;
            return 0;
        }

        /// <summary>
        /// Also serves as the fallback for StrToLong.
        /// </summary>
        public static long HexStringToLong(string String)
        {
            long ret;
            try
            {
                ret = long.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                // A failed hex parse is retried without a "0x" prefix, which accepts "0x1F" as
                // 31. Any other text throws here.
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                // Only the first two characters are dropped, so "0x0x1" fails again and the second
                // Parse's exception reaches the caller.
                String = String.Remove(0, 2);
                return long.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>
        /// Same retry scheme as HexStringToLong, limited to 32 bits: "0x7FFFFFFF" yields
        /// int.MaxValue and "0xFFFFFFFF" yields -1.
        /// </summary>
        public static int HexStringToInt(string String)
        {
            int ret;
            try
            {
                ret = int.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                return int.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>
        /// Hex text can only produce whole numbers here; "0x10" yields 16.0.
        /// </summary>
        public static double HexStringToDouble(string String)
        {
            double ret;
            try
            {
                // NumberStyles.HexNumber is not accepted for double and float parsing, so the
                // hex digits are read as a whole number: "FF" gives 255.
                ret = long.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                return long.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>
        /// Same path as HexStringToDouble, with the long converted implicitly to float.
        /// </summary>
        public static float HexStringToFloat(string String)
        {
            float ret;
            try
            {
                ret = long.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                return long.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>
        /// At most four significant hex digits fit: "7FFF" is 32767 and "FFFF" is -1, while five
        /// significant digits overflow.
        /// </summary>
        public static short HexStringToShort(string String)
        {
            short ret;
            try
            {
                ret = short.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                return short.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>
        /// Range 0 to FFFF; the hex style allows no sign, so negative text always throws.
        /// </summary>
        public static ushort HexStringToUShort(string String)
        {
            ushort ret;
            try
            {
                ret = ushort.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                return ushort.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>
        /// Range 00 to FF: "0xFF" first fails, then yields 255 once the prefix is removed.
        /// </summary>
        public static byte HexStringToByte(string String)
        {
            byte ret;
            try
            {
                ret = byte.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                if (!String.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) throw;
                String = String.Remove(0, 2);
                return byte.Parse(String, System.Globalization.NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>
        /// Numeric counterpart of BoolToStr, returning 1 or 0 as a byte.
        /// </summary>
        public static byte BoolToByte(bool value)
        {
            if (value) return 1;
            return 0;
        }

        #endregion

    }
}
