using System;

namespace ZalviVel.DataFormat
{
    /// <summary>
    /// class used to define a single row of data in a file.
    /// </summary>
    internal class BinaryDataRow
    {
        /// <summary>
        /// Defines the column names.
        /// </summary>
        public string[] aColumnNames;
        /// <summary>
        /// Defines how the column should be stored.
        /// </summary>
        public ColumnTypes[] aColumnTypes;
        /// <summary>
        /// Defines the format of the column.
        /// </summary>
        public DataType[] aDataTypes;
        /// <summary>
        /// The type of the value if it differs from the data type.   This is enum interpretation.
        /// </summary>
        public Type[] aRealTypes;
        /// <summary>
        /// The value of a column.
        /// </summary>
        public Object[] aValues;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nNumberOfColumns"></param>
        public BinaryDataRow(int nNumberOfColumns)
        {
            // All five arrays are parallel and indexed by column, so every column index must be
            // below nNumberOfColumns. DefineColumn never fills aRealTypes.
            aColumnNames = new string[nNumberOfColumns];
            aColumnTypes = new ColumnTypes[nNumberOfColumns];
            aDataTypes = new DataType[nNumberOfColumns];
            aRealTypes = new Type[nNumberOfColumns];
            aValues = new Object[nNumberOfColumns];

        }

        /// <summary>
        /// Defines a column in the row along with its datatype and column type
        /// </summary>
        /// <param name="nColumnIndex">column id</param>
        /// <param name="sColumnName">column name</param>
        /// <param name="sDataType">data type name</param>
        public void DefineColumn(int nColumnIndex, string sColumnName, string sDataType)
        {
            // Overloads without a column type define a DataValue column with no preset value.
            DefineColumn(nColumnIndex, sColumnName, ColumnTypes.DataValue, DataUtilities.DataTypeToEnum(sDataType), null);
        }

        /// <summary>
        /// Defines a column in the row along with its datatype and column type
        /// </summary>
        /// <param name="nColumnIndex">column id</param>
        /// <param name="sColumnName">column name</param>
        /// <param name="DataType">data type enum</param>
        public void DefineColumn(int nColumnIndex, string sColumnName, DataType DataType)
        {
            DefineColumn(nColumnIndex, sColumnName, ColumnTypes.DataValue, DataType, null);
        }

        /// <summary>
        /// Defines a column in the row along with its datatype and column type
        /// </summary>
        /// <param name="nColumnIndex">column id</param>
        /// <param name="sColumnName">column name</param>
        /// <param name="ColumnType">Column Type enum</param>
        /// <param name="sDataType">data type name</param>
        public void DefineColumn(int nColumnIndex, string sColumnName, ColumnTypes ColumnType, string sDataType, object oGlobalValue)
        {
            DefineColumn(nColumnIndex, sColumnName, ColumnType, DataUtilities.DataTypeToEnum(sDataType), oGlobalValue);
        }

        /// <summary>
        /// Defines a column in the row along with its datatype and column type
        /// </summary>
        /// <param name="nColumnIndex">column id</param>
        /// <param name="sColumnName">column name</param>
        /// <param name="ColumnType">Column Type enum</param>
        /// <param name="DataType">data type enum</param>
        public void DefineColumn(int nColumnIndex, string sColumnName, ColumnTypes ColumnType, DataType DataType, object oGlobalValue)
        {
            aColumnNames[nColumnIndex] = sColumnName;
            aColumnTypes[nColumnIndex] = ColumnType;
            aDataTypes[nColumnIndex] = DataType;
            // The value passed here becomes the column's value until something overwrites aValues.
            aValues[nColumnIndex] = oGlobalValue;
        }

        /// <summary>
        /// Returns the value stored at a given index.
        /// </summary>
        /// <param name="nIndex">Index of column to return value from</param>
        /// <returns>Value as a .net type</returns>
        public string AsString(int nIndex)
        {
            // Each case unboxes, which needs the exact boxed type. An Int32 stored in an Int64Data
            // column throws InvalidCastException, and a null value throws for every value type.
            switch (aDataTypes[nIndex])
            {
                case DataType.BooleanData:
                    return ((bool)aValues[nIndex]).ToString();
                case DataType.ByteArrayData:
                    // Byte arrays are not rendered, and every one yields the same fixed label.
                    return "ByteArray";
                case DataType.ByteData:
                    return ((byte)aValues[nIndex]).ToString();
                case DataType.CharArrayData:
                    return new string((char[])aValues[nIndex]);
                case DataType.CharData:
                    return ((char)aValues[nIndex]).ToString();
                case DataType.DateTimeData:
                    return ((DateTime)aValues[nIndex]).ToString("yyyy-MM-ddTHH:mm:sszzzzzz");
                case DataType.DecimalData:
                    return ((decimal)aValues[nIndex]).ToString();
                case DataType.DoubleData:
                    return ((double)aValues[nIndex]).ToString();
                case DataType.GuidData:
                    return ((Guid)aValues[nIndex]).ToString();
                case DataType.Int16Data:
                    return ((Int16)aValues[nIndex]).ToString();
                case DataType.Int32Data:
                    return ((Int32)aValues[nIndex]).ToString();
                case DataType.Int64Data:
                    return ((Int64)aValues[nIndex]).ToString();
                case DataType.SByteData:
                    return ((sbyte)aValues[nIndex]).ToString();
                case DataType.SingleData:
                    return ((float)aValues[nIndex]).ToString();
                case DataType.StringData:
                    // Strings go through the as-cast, so a null value returns null instead of
                    // throwing.
                    return aValues[nIndex] as string;
                case DataType.TimeSpanData:
                    return ((TimeSpan)aValues[nIndex]).ToString();
                case DataType.UInt16Data:
                    return ((UInt16)aValues[nIndex]).ToString();
                case DataType.UInt32Data:
                    return ((UInt32)aValues[nIndex]).ToString();
                case DataType.UInt64Data:
                    return ((UInt64)aValues[nIndex]).ToString();
            }
            // Reached for any DataType without a case above.
            throw new Exception(
                String.Format("{0} is not currently supported by the data row reader.",
                              aDataTypes[nIndex].ToString()));
        }
    }
}
