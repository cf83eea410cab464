using System.Collections.Generic;
using System;
using ZalviVel.DataFormat;
using System.Xml;

namespace ZalviVel.Utilities
{

    /// <summary>
    /// Instantitate this class to convert a simple 1 level deep XML 
    ///  file into a binary data file
    /// </summary>
    internal class XmlToDataFile
    {
        /// <summary>
        /// XmlSchemaScan fills these three arrays together and keeps them index-aligned, so entry i
        /// of each describes the same column.
        /// </summary>
        private string[] _aColumnNames;
        private DataType[] _aColumnTypes;
        delegate object ConvertString(string sValue);
        private ConvertString[] _aConversions;

        private string _sXmlFilename = "";

        /// <summary>
        /// Instatitate and perform a schema scan of the xml input file
        /// Example
        ///     string sXmlFile = GarlanixCubeUtils.BinDirectory() + @"WorldBankRegionCountryDataTimes100.xml";
        ///     string sBinaryFile = GarlanixCubeUtils.BinDirectory() + @"WorldData_200401.dat";
        ///     int rowcount = new XmlToDataFile(sXmlFile, true).WriteBinaryFile(sBinaryFile);
        /// </summary>
        public XmlToDataFile(string XmlInputFilename, bool FullSchemaScan)
        {
            _sXmlFilename = XmlInputFilename;
            // Scanning in the constructor means the column arrays exist before WriteBinaryFile
            // runs.
            XmlSchemaScan(XmlInputFilename, FullSchemaScan);
        }
        /// <summary>
        /// Write out the entire XML input file 
        /// </summary>
        /// <param name="BinaryFilename">.Dat output filename</param>
        /// <returns>row count in the .dat output file</returns>
        public int WriteBinaryFile(string BinaryFilename)
        {
            int irow = 0;
            XmlDocument xldoc = new XmlDocument();
            using (BinaryDataWriter BinaryDataFile = new BinaryDataWriter(BinaryFilename, 0))
            {
                // One array is refilled for every row.
                Object[] aValues = new Object[_aColumnNames.Length];
                BinaryDataFile.SetupDataColumns(_aColumnNames, _aColumnTypes);
                using (XmlReader xlrData = XmlReader.Create(_sXmlFilename))
                {
                    while (!xlrData.EOF)
                    {
                        // Rows are the elements directly under the root, and each attribute is a
                        // column.
                        if ((xlrData.Depth == 1) && (xlrData.NodeType == XmlNodeType.Element))
                        {
                            // ReadNode advances the reader past the whole row, so this branch must
                            // not also call Read.
                            XmlElement xlnRow = (XmlElement)xldoc.ReadNode(xlrData);
                            for (int i = 0; i < _aColumnNames.Length; i++)
                            {
                                // A missing attribute reads as "", which the converters turn into
                                // null, or into false for boolean columns. After a partial scan, a
                                // later value outside the inferred type makes Parse throw.
                                aValues[i] = _aConversions[i](xlnRow.GetAttribute(_aColumnNames[i]));
                            }
                            BinaryDataFile.WriteDataRow(aValues);
                            irow++;
                        }
                        else
                        {
                            xlrData.Read();
                        }
                    }
                    xlrData.Close();
                }

                BinaryDataFile.Close();
            }
            return irow;
        }
        /// <summary>
        /// Read the XML input file and determine the schema
        /// There are 6 basic data types; details in W3C XMLSpy related links
        ///   xml attributes are all character data, must be converted
        ///   W3C guidelines to minimize guessing, taking some hint from SQL import
        ///   http://www.google.com/search?q=xsd+element+w3c
        ///      Glance at "xs:element for complex types"
        /// http://www.altova.com/manual/AltovaXMLEnterprise2010/XMLSpyenterprise/idh_nt_xml_intro.htm
        ///    Mentions 6 simple XML types, complex types overkill for csv/xml level 1 files
        /// W3C list of Xsc simple Extensions and Restrictions
        /// http://www.w3.org/TR/xmlschema11-1/#d0e207
        ///  Types:  boolean, int (Int32), long (Int64), decimal, string, DateTime
        /// </summary>
        /// <param name="sXmlFilename">input XML filename</param>
        /// <param name="bFullSchemaScan">Do full schema scan, else go to 20,000 rows</param>
        protected void XmlSchemaScan(string sXmlFilename, bool bFullSchemaScan)
        {
            // Without a full scan, only the first 20000 rows that carry attributes decide the
            // types.
            int iMaxRowCount = 20000;
            int irow = 0;
            XmlDocument xldoc = new XmlDocument();

            // <Column Name,DataType> 
            Dictionary<string, DataType> dColumns = new Dictionary<string, DataType>();
            // <Column Name,Data Type Sequence Order> - metadata
            //  'complex' Conversion nesting sequence, less to more specific values
            //   (0) string > (1) decimal > (2) long > (3) int > (4) bool > (5) DateTime
            Dictionary<string, int> dColumnSequence = new Dictionary<string, int>();

            DataType dtType = DataType.StringData;
            string sColumnName = null;
            string sColumnValue = null;
            DateTime dtTmp;
            int iTmp = 0;
            long lTmp = 0;
            decimal decTmp = 0;
            bool btTmp = false;

            //  data types (0) string > (1) decimal > (2) long > (3) int > (4) bool > (5) DateTime
            int iAttributeTypeSequence = 100;  // start with highest possible value

            using (XmlReader xlrData = XmlReader.Create(sXmlFilename))
            {
                while (!xlrData.EOF)
                {
                    if ((xlrData.NodeType == XmlNodeType.Element) && xlrData.Depth == 1 && xlrData.HasAttributes)
                    {
                        bool moreAttributes = xlrData.MoveToFirstAttribute();
                        while (moreAttributes)
                        {
                            sColumnName = xlrData.Name;
                            sColumnValue = xlrData.Value;

                            bool bNewColumnData = false;

                            // A column's rank only ever falls: 100 undecided, 5 DateTime, 4 bool,
                            // 3 int, 2 long, 1 decimal, 0 string. Example: "2147483648", then
                            // "0.5", then "n/a" moves it to 2, then 1, then 0, since the first
                            // value overflows Int32.
                            if (dColumnSequence.ContainsKey(sColumnName))
                            {
                                iAttributeTypeSequence = dColumnSequence[sColumnName];
                            }
                            else
                            {
                                iAttributeTypeSequence = 100;
                            }

                            // A first empty value registers the column as string but leaves the
                            // rank undecided, so a later value still picks the type.
                            if ((iAttributeTypeSequence == 100) && string.IsNullOrEmpty(sColumnValue))
                            {      // just treat it as string type, but skip for now
                                bNewColumnData = true;
                                dtType = DataType.StringData;
                                iAttributeTypeSequence = 100;
                            }
                            else if (string.IsNullOrEmpty(sColumnValue))
                            {               // just keep the previous type
                                bNewColumnData = false;
                            }
                            else
                            {
                                //  data types (0) string > (1) decimal > (2) long > (3) int > (4) bool > (5) DateTime
                                if (iAttributeTypeSequence == 0)       // zero equals full string type, no conversions left
                                {
                                    // The continue skips the advance at the bottom of the loop, so
                                    // the move to the next attribute has to happen here.
                                    moreAttributes = xlrData.MoveToNextAttribute();
                                    continue;
                                }
                                else if ((iAttributeTypeSequence >= 5) && (DateTime.TryParse(sColumnValue, out dtTmp)))
                                {
                                    if (iAttributeTypeSequence != 5)
                                        bNewColumnData = true;
                                    dtType = DataType.DateTimeData;
                                    iAttributeTypeSequence = 5;
                                }
                                else if ((iAttributeTypeSequence == 5) || ((iAttributeTypeSequence == 4) && !Boolean.TryParse(sColumnValue, out btTmp)))
                                {       // earlier date or bool values fit no other type but string
                                    bNewColumnData = true;
                                    dtType = DataType.StringData;
                                    iAttributeTypeSequence = 0;
                                }
                                else if ((iAttributeTypeSequence >= 4) && (Boolean.TryParse(sColumnValue, out btTmp)))
                                {
                                    if (iAttributeTypeSequence != 4)
                                        bNewColumnData = true;
                                    dtType = DataType.BooleanData;
                                    iAttributeTypeSequence = 4;
                                }
                                else if ((iAttributeTypeSequence >= 3) && (Int32.TryParse(sColumnValue, out iTmp)))
                                {
                                    if (iAttributeTypeSequence != 3)
                                        bNewColumnData = true;
                                    dtType = DataType.Int32Data;
                                    iAttributeTypeSequence = 3;
                                }
                                else if ((iAttributeTypeSequence >= 2) && (Int64.TryParse(sColumnValue, out lTmp)))
                                {
                                    if (iAttributeTypeSequence != 2)
                                        bNewColumnData = true;
                                    dtType = DataType.Int64Data;
                                    iAttributeTypeSequence = 2;
                                }
                                else if ((iAttributeTypeSequence >= 1) && (Decimal.TryParse(sColumnValue, out decTmp)))
                                {
                                    if (iAttributeTypeSequence != 1)
                                        bNewColumnData = true;
                                    dtType = DataType.DecimalData;
                                    iAttributeTypeSequence = 1;
                                }
                                else            // give up, its a string from here on out
                                {
                                    if (iAttributeTypeSequence != 0)
                                        bNewColumnData = true;
                                    dtType = DataType.StringData;
                                    iAttributeTypeSequence = 0;
                                }
                            }

                            // Only rank changes are written back, because seeing the same type
                            // again needs no update.
                            if (bNewColumnData)
                            {
                                if (!dColumns.ContainsKey(sColumnName))
                                {
                                    dColumns.Add(sColumnName, dtType);
                                    dColumnSequence.Add(sColumnName, iAttributeTypeSequence);
                                }
                                else
                                {
                                    dColumns[sColumnName] = dtType;
                                    dColumnSequence[sColumnName] = iAttributeTypeSequence;
                                }
                            }

                            moreAttributes = xlrData.MoveToNextAttribute();
                        }
                        // irow counts only elements with attributes. The limit is checked after
                        // the attribute loop, so the last row's attributes are always all applied.
                        irow++;
                        if ((!bFullSchemaScan) && (irow >= iMaxRowCount))
                            break;
                    }
                    else
                    {
                        // After the attribute loop the reader sits on an attribute node, and this
                        // Read moves it on toward the next element.
                        xlrData.Read();
                    }
                }
                xlrData.Close();
            }

            int ik = 0;
            _aColumnNames = new string[dColumns.Count];
            _aColumnTypes = new DataType[dColumns.Count];
            _aConversions = new ConvertString[dColumns.Count];
            // The order this loop yields becomes the column order that WriteBinaryFile passes to
            // SetupDataColumns.
            foreach (var item in dColumns)
            {
                _aColumnNames[ik] = item.Key;
                _aColumnTypes[ik] = item.Value;
                _aConversions[ik] = GetConversionMethod(item.Value);
                ik++;
            }
        }
        /// <summary>
        /// Switch over ColumnType to determine to the appropriate converstion method
        /// </summary>
        private ConvertString GetConversionMethod(DataType ColumnDataType)
        {
            // Any type without its own case, string included, passes the text through.
            switch (ColumnDataType)
            {
                case DataType.DateTimeData:
                    return new ConvertString(ToDateTime);
                case DataType.BooleanData:
                    return new ConvertString(ToBoolean);
                case DataType.Int32Data:
                    return new ConvertString(ToInt32);
                case DataType.Int64Data:
                    return new ConvertString(ToInt64);
                case DataType.DecimalData:
                    return new ConvertString(ToDecimal);
                default:
                    return new ConvertString(ToString);
            }
        }
        /// <summary>
        /// Convert to Bool, check for null and empty lengths
        /// </summary>
        private object ToBoolean(string sValue)
        {
            // Boolean columns never hold null: an empty or missing value becomes false.
            if(string.IsNullOrEmpty(sValue))
                return false;         // need to always return a TRUE / FALSE since column is Not Null
            return bool.Parse(sValue);
        }
        /// <summary>
        /// So there is a consistent style to the conversion methods, 
        /// but for this base case just pass the value through
        /// </summary>
        private object ToString(string sValue)
        {
            // An empty string is stored as null, matching the empty case of the numeric and date
            // converters.
            if(string.IsNullOrEmpty(sValue))
                return null;              // change empty length string for consistency with other types
            return sValue;
        }
        /// <summary>
        /// Convert to Int32, check for null and empty lengths
        /// </summary>
        private object ToInt32(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return null;
            return Int32.Parse(sValue);
        }
        /// <summary>
        /// Convert to Int64, check for null and empty lengths
        /// </summary>
        private object ToInt64(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return null;
            return Int64.Parse(sValue);
        }
        /// <summary>
        /// Convert to DateTime, check for null and empty lengths
        /// </summary>
        private object ToDateTime(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return null;
            // Parse uses the current culture, as TryParse did during the scan, so a value accepted
            // by the scan can be rejected here if the culture differs between scan and write.
            return DateTime.Parse(sValue);
        }
        /// <summary>
        /// Convert to Decimal, check for null and empty lengths
        /// </summary>
        private object ToDecimal(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return null;
            return Decimal.Parse(sValue);
        }
    }
}
