/*
 * Enumerations for binary data files: header information entries, column value types and column
 * index kinds. When XmlToDataFile infers a schema, it picks only the DateTime, Boolean, Int32,
 * Int64, Decimal and String members of DataType.
 */
using System;

namespace ZalviVel.DataFormat
{
        /// <summary>
        /// Members take implicit values from zero in declaration order, as the trailing comments
        /// record; adding one in the middle renumbers every member after it.
        /// </summary>
        internal enum BinaryFileInfo
        {
            BufferFirstRow      // 0
            ,BufferLastRow      // 1
            ,DateCreated        // 2
            ,DateExpires        // 3
            ,DatFilename        // 4
            ,Encrypted          // 5
            ,FileType           // 6
            ,FingerPrint        // 7
            ,RowCount           // 8
            ,SchemaXML          // 9
        }
        internal enum DataType
        {
             /// <summary>
             /// Values run from 0 to 19 in declaration order. XmlToDataFile's conversion switch
             /// sends any type without its own converter to string handling.
             /// </summary>
             BooleanData        //0
            ,ByteData           //1
            ,ByteArrayData      //2
            ,CharData           //3
            ,CharArrayData      //4
            ,DateTimeData       //5
            ,DecimalData        //6
            ,DoubleData         //7
            ,GuidData           //8
            ,Int16Data          //9
            ,Int32Data          //10
            ,Int64Data          //11
            // Large Object. Can be up to 4000 characters
            ,NClobData          //12  
            ,SByteData          //13
            ,SingleData         //14
            ,StringData         //15
            ,TimeSpanData       //16
            ,UInt16Data         //17
            ,UInt32Data         //18
            ,UInt64Data         //19
        }
        /// <summary>
        /// Used to identify which column index structure outptu storage page corresponds to, a 
        /// specific dimension or a measure
        /// </summary>
        internal enum ColumnTypes
        {
             /// <summary>
             /// DataValue is 0 and GlobalValue is 1, matching the trailing comments.
             /// </summary>
             DataValue          //0
            ,GlobalValue        //1
        }
}
