/*
 * Converts between the string form of stored values and typed data. It has a character-wise XOR
 * that encodes and decodes text, a lookup from type names to DataType values, and a parser that
 * turns a value string into a boxed object of the named type. The two type switches accept the
 * same spellings, but only DataTypeToEnum strips "Data" and rewrites "Array". So a name such as
 * "Int32Data" maps to a type there, yet falls to the default in StringToObject.
 */
using System;

namespace ZalviVel.DataFormat
{
    internal static class DataUtilities
    {
        // This is a very simple protection mecanism just to try to encode data as it's written to the file
        private static uint _key = 0x03;

        public static String EncryptDecrypt(String value)
        {
            // A null value makes ToCharArray throw; an empty string comes back empty.
            char[] chars = value.ToCharArray();
            int length = chars.Length;
            for (int i = 0; i < length; i++)
            {
                // XOR with the same key is its own inverse, so one method both encodes and
                // decodes; for example 'A' (0x41) becomes 'B' (0x42), and 'B' becomes 'A' again.
                chars[i] = (char)(chars[i] ^ _key);
            }
            return new string(chars);
        }
        // Translates a type name such as "UInt64" or "Int32Data" into a DataType.
        public static DataType DataTypeToEnum(string sTypeName)
        {
            // Replace removes every occurrence, not only a suffix: "ByteArrayData" becomes
            // "ByteArray", then "Byte[]", which gives ByteArrayData. Matching is case-sensitive.
            sTypeName = sTypeName.Replace("Data", "");
            sTypeName = sTypeName.Replace("Array", "[]");
            switch (sTypeName)
            {
                case "Boolean": return DataType.BooleanData;
                case "Byte": return DataType.ByteData;
                case "Byte[]": return DataType.ByteArrayData;
                case "Char": return DataType.CharData;
                case "Char[]": return DataType.CharArrayData;
                case "DateTime": return DataType.DateTimeData;
                case "Decimal": return DataType.DecimalData;
                case "Double": return DataType.DoubleData;
                case "Float": return DataType.SingleData;
                case "Guid": return DataType.GuidData;
                case "Int16": return DataType.Int16Data;
                case "Int32": return DataType.Int32Data;
                case "Int64": return DataType.Int64Data;
                case "Integer": return DataType.Int32Data;// From SQLSErver
                case "Long": return DataType.Int64Data;// From SQLSErver
                case "NCLOB": return DataType.NClobData;
                case "SByte": return DataType.SByteData;
                case "Short": return DataType.Int16Data;// From SQLSErver
                case "Single": return DataType.SingleData;
                case "String": return DataType.StringData;
                case "TimeSpan": return DataType.TimeSpanData;
                case "UInt16": return DataType.UInt16Data;
                case "UInt32": return DataType.UInt32Data;
                case "UInt64": return DataType.UInt64Data;
                // Any unrecognised or differently cased name is treated as a string rather than
                // rejected.
                default:
                    return DataType.StringData;
            }
        }

        // Converts a string value to an object of the named type.
        public static object StringToObject(string sTypeName, string sValue)
        {
            // A null or empty value returns an empty string for every type name before any
            // parsing, so no Parse call below sees empty input.
            if (string.IsNullOrEmpty(sValue)) { return ""; }

            // Type names must match exactly. A value in the wrong format makes the Parse calls
            // throw, and numeric and DateTime parsing follow the current culture.
            switch (sTypeName)
            {
                case "Boolean": return bool.Parse(sValue);
                case "Byte": return byte.Parse(sValue);
                // Array and NCLOB types are returned as the raw string, not converted.
                case "Byte[]": return sValue;
                case "Char": return char.Parse(sValue);
                case "Char[]": return sValue;
                case "DateTime":
                    DateTime dt = DateTime.Parse(sValue);
                    // A parsed DateTime.MinValue is reported as null, so the minimum date stands
                    // for no value.
                    if (dt == DateTime.MinValue)
                        return null;
                    return dt;
                case "Decimal": return decimal.Parse(sValue);
                case "Double": return double.Parse(sValue);
                case "Float": return float.Parse(sValue);
                case "Guid": return new Guid(sValue);
                case "Int16": return Int16.Parse(sValue);
                case "Int32": return Int32.Parse(sValue);
                case "Int64": return Int64.Parse(sValue);
                case "Integer": return Int32.Parse(sValue);
                case "Long": return Int64.Parse(sValue);
                case "NCLOB": return sValue;
                case "SByte": return sbyte.Parse(sValue);
                case "Short": return Int16.Parse(sValue);
                case "Single": return Single.Parse(sValue);
                case "String": return string.IsNullOrEmpty(sValue) ? null : sValue;
                case "TimeSpan": return TimeSpan.Parse(sValue);
                case "UInt16": return UInt16.Parse(sValue);
                case "UInt32": return UInt32.Parse(sValue);
                case "UInt64": return UInt64.Parse(sValue);
                // Unknown type names return the input string unchanged.
                default:
                    return sValue;
            }
        }
    }
}
