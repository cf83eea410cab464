/*
 * Reads table rows from the binary .dat format through BinaryDataReader and runs OLAP queries over
 * that format. The stream-taking paths use a FileStream only for its path: they close it, derive a
 * .dat path beside it, and build that file from the XML with XmlToDataFile when it is missing.
 * DataReader builds a column-name index and per-column string converters at construction. Callers
 * then loop on Read and take values of the current row with GetAttribute or GetDecimal. InfoCube
 * hands the .dat path to Olap and returns results through its ref parameters.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace ZalviVel
{
    /// <summary>
    /// Reads rows from a binary data file through the BinaryDataReader. A file stream of XML data is first
    /// converted to a .dat file beside it when that file does not exist yet.
    /// </summary>
    public class DataReader : IDisposable
    {
        /// <summary>
        /// Row fetched by the last Read; GetAttribute and GetDecimal index into it, so it is null
        /// until Read is first called.
        /// </summary>
        object[] _aCurrentDataRow;
        /// <summary>
        /// One conversion delegate per column, taken from the column data types, which GetAttribute
        /// applies at the same index as the value.
        /// </summary>
        private Utilities.ObjectToStringMethod[] _aObjectToString;
        private DataFormat.BinaryDataReader _rdr;
        /// <summary>
        /// Maps each column name to its row index; Add throws if the file reports the same name
        /// twice.
        /// </summary>
        private Dictionary<string, int> _aColumnKey;

        /// <param name="sBinaryFilename">Full path to a local .DAT file for direct access.</param>
        public DataReader(String sBinaryFilename)
        {
            _rdr = new DataFormat.BinaryDataReader(sBinaryFilename);
            _aColumnKey = new Dictionary<string, int>();
            string[] aColumnNames = _rdr.ColumnNames;
            for (int i = 0; i < aColumnNames.Length; i++)
            {
                _aColumnKey.Add(aColumnNames[i], _rdr.ColumnNameToIndex(aColumnNames[i]));
            }
            _aObjectToString = Utilities.ObjectToString.GetConversionMethods(_rdr.DataTypes);
        }

        public DataReader(Stream DataStream)
        {
            Initialize(DataStream, true);
        }

        public DataReader(Stream DataStream, bool IsXml)
        {
            Initialize(DataStream, IsXml);
        }

        #region class methods -- supported for BinaryDataReader

        public void Close()
        {
            // The null check matters because the finalizer calls Close even when a constructor
            // threw before _rdr was set.
            if (_rdr != null)
                _rdr.Close();
        }

        /// <summary>
        /// Confirm that the reading has reached the end of the data.
        /// </summary>
        public bool EOF()
        {
            return _rdr.EOF;
        }

        /// <summary>
        /// Returns the value of the named column in the current row as a string.
        /// </summary>
        public string GetAttribute(string sDataColumn)
        {
            // Throws KeyNotFoundException for a name not in the file; names must match exactly.
            int iIndex = _aColumnKey[sDataColumn];
            return _aObjectToString[iIndex](_aCurrentDataRow[iIndex]);
        }

        public bool Read()
        {
            // The fetched row is stored first, then false is returned once the underlying reader
            // is at its end, so callers loop while Read returns true.
            _aCurrentDataRow = _rdr.GetRowValues();
            return !EOF();
        }

        /// <summary>
        /// Present for XmlReader-style callers; does nothing.
        /// </summary>
        public void MoveToContent() { }

        public System.Xml.XmlNodeType NodeType()
        { return System.Xml.XmlNodeType.Element; }

        public object[] RowValues()
        {
            // Fetches through the same call as Read but does not update the current row, so
            // GetAttribute still sees the row from the last Read.
            return _rdr.GetRowValues();

        }

        #endregion

        #region misc class methods
        public decimal GetDecimal(int i)
        {
            // This is an unboxing cast: the stored value must be a boxed decimal exactly, or it
            // throws InvalidCastException.
            return (decimal)_aCurrentDataRow[i];

        }       
        #endregion

        #region class internal methods
        protected void Initialize(Stream DataStream, bool IsXml)
        {
            if (DataStream == null)
            {
                throw (new Exception("Missing input data stream."));
            }
            // Compares the runtime type name, so any other stream type, including a FileStream
            // subclass, is rejected.
            if (!DataStream.GetType().Name.Equals("FileStream"))
            {
                throw (new Exception("Currently supports only filestreams."));
            }
            if (DataStream.CanRead)
            {
                // The stream is only used for its file name and is closed here; all reading goes
                // through the file path.
                DataStream.Close();
            }
            string sFilename = (DataStream as FileStream).Name;
            // Create a .dat file from the .xml file
            string sBinaryFilename = sFilename.Substring(0, sFilename.Length - 3) + "dat";
            // The last three characters are swapped for "dat", e.g. "sales.xml" becomes
            // "sales.dat". An existing .dat file is reused as it is, without comparing it to the
            // source.
            if (!File.Exists(sBinaryFilename))
            {
                Utilities.XmlToDataFile cv = new Utilities.XmlToDataFile(sFilename, false);
                cv.WriteBinaryFile(sBinaryFilename);
            }
            // Same setup as the file-name constructor.
            _rdr = new DataFormat.BinaryDataReader(sBinaryFilename);
            _aColumnKey = new Dictionary<string, int>();
            string[] aColumnNames = _rdr.ColumnNames;
            for (int i = 0; i < aColumnNames.Length; i++)
            {
                _aColumnKey.Add(aColumnNames[i], _rdr.ColumnNameToIndex(aColumnNames[i]));
            }
            _aObjectToString = Utilities.ObjectToString.GetConversionMethods(_rdr.DataTypes);
        }


        ~DataReader()
        {
            Dispose(false);
        }

        // Dispose() calls Dispose(true)
        public virtual void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            // The disposing flag is not used; both the finalizer and Dispose just close the
            // reader.
            Close();
        }
        #endregion
    }


    /// <summary>
    /// Runs an OLAP query over the binary form of an XML data file and keeps the row count of the
    /// last run.
    /// </summary>
    public class InfoCube
    {
        protected int _iRowCount;
        public int RowCount
        {
            get { return _iRowCount; }
        }

        public string GetXolapData(XmlElement eleOlapDefinition, ref Cube.XolapCellSet xcs, Stream XmlDataStream, ref XmlDocument CubeDataXml, XmlDocument xmlSettings)
        {
            if (XmlDataStream == null)
            {
                throw (new Exception("XML input data stream is undefined."));
            }
            if (!XmlDataStream.GetType().Name.Equals("FileStream"))
            {
                throw (new Exception("Incomming stream is " + XmlDataStream.GetType().Name + " it must be saved to a file before processing. Code update required."));
            }
            if (XmlDataStream.CanRead)
            {
                XmlDataStream.Close();
            }
            string sXmlFilename = (XmlDataStream as FileStream).Name;
            // Create a .dat file from the .xml file
            string sBinaryFilename = sXmlFilename.Substring(0, sXmlFilename.Length - 4) + ".dat";
            // Here four characters are dropped and ".dat" appended, which matches DataReader for
            // three-letter extensions. The row count is set from the converter only when it writes
            // a new file.
            if (!File.Exists(sBinaryFilename))
            {
                Utilities.XmlToDataFile cv = new Utilities.XmlToDataFile(sXmlFilename, false);
                _iRowCount = cv.WriteBinaryFile(sBinaryFilename);
            }
            // Looks for XolapQueryAxisDimension elements under DataLayer children whose Type is
            // XolapQuery. With none, the result is an empty rdData document, and RowCount keeps
            // its earlier value unless conversion just ran.
            XmlNodeList xDataLayers = eleOlapDefinition.SelectNodes("DataLayer[@Type='XolapQuery']/XolapQueryAxisDimension");
            if (xDataLayers.Count == 0)
            {
                CubeDataXml = new XmlDocument();
                CubeDataXml.LoadXml(@"<rdData rdDataLayerFormatted=""True"" />");
            }
            else
            {
                // Olap reads the .dat file and fills the caller's cell set through xcs; its row
                // count replaces the one from conversion.
                Olap olap = new Olap(sBinaryFilename);
                CubeDataXml = olap.GetData(eleOlapDefinition, ref xcs);
                _iRowCount = olap.RowCount;
            }
            // Always an empty string; the results come back through CubeDataXml and xcs.
            return "";
        }
    }
}
