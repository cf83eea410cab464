using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace ZalviVel.DataFormat
{
    /// <summary>
    /// Reads a file laid out as a fixed header, then data rows, then a row index, then the schema
    /// string. A type 0 file holds the values itself. In a type 1 file, each row's first column is
    /// an Int64 offset into a separate source data file.
    /// </summary>
    internal class BinaryDataReader : BinaryDataFormat
    {
        protected BinaryReader _br;
        protected long _nEndOfData;
        protected ReadData[] _aReadDataColumn;
        protected Dictionary<BinaryFileInfo, object> _aHeaderInformation;
        protected BinaryDataReader _drSourceData;
        protected const decimal DEFAULT_DECIMAL = decimal.MinValue; // null marker written by BinaryDataWriter.WriteDecimal

        #region Properties
        public bool EOF
        {
            get
            {
                if (_br.BaseStream.Position >= _nEndOfData) return true;
                return false;
            }
        }
        public long Position
        {
            get
            {
                if (_stream != null && _stream.CanRead) return _stream.Position;
                return -1;
            }
        }
        public Dictionary<BinaryFileInfo, object> HeaderInformation
        {
            get { return _aHeaderInformation; }
        }

        public string[] ColumnNames
        {
            get
            {
                // Any file type other than 0 defers to the source reader, which is only created
                // for type 1.
                if(_byteFileType == 0) return _DataRow.aColumnNames;
                
                return _drSourceData.ColumnNames;
            }
        }

        public DataType[] DataTypes
        {
            get { 
                if(_byteFileType == 0) return _DataRow.aDataTypes;
                return _drSourceData.DataTypes;
            }
        }
        #endregion

        #region Delegates
        protected delegate object ReadData();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new DataReader using a GarlanixCube binary data stream.
        /// </summary>
        /// <param name="InputStream">Binary datastream</param>
        public BinaryDataReader(Stream InputStream)
        {
            Initialize(InputStream);
        }

        /// <summary>
        /// Creates a new DataReader using a GarlanixCube binary data file.
        /// </summary>
        /// <param name="sFilename">Full path to binary data file.</param>
        public BinaryDataReader(string sFilename)
        {
            // FileShare.Read lets other readers open the same file at the same time.
            if (!File.Exists(sFilename)) throw new Exception(string.Format("{0} data file not found.", sFilename));

            _sFilename = sFilename;
            Initialize(new FileStream(sFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
        }
        #endregion

        #region Public Access
        /// <summary>
        /// Returns the column index for a give column
        /// </summary>
        /// <param name="sColumnName">Column to look up</param>
        /// <returns>Index of column</returns>
        public int ColumnNameToIndex(string sColumnName)
        {
            // Names are compared case-sensitively, and the first match wins when names repeat.
            for(int i = 0; i < ColumnNames.Length; i++)
            {
                if (sColumnName.Equals(ColumnNames[i])) return i;
            }
            //Didnt find it?
            throw new Exception(string.Format("No matching column found for {0}", sColumnName));
        }

        public DataType ColumnDataType(string sColumnName)
        {
            return ColumnDataType(ColumnNameToIndex(sColumnName));
        }

        public DataType ColumnDataType(int i)
        {
            return DataTypes[i];
        }

        /// <summary>
        /// Move stream to a particular byte.  This method does NO error checking.  It assumes this entry point isnt the absolute end or that the row buffer is less than the index.
        /// </summary>
        /// <param name="nOffset">Starting point in bytes</param>
        public void MoveToByteOffset(long nOffset)
        {
            _br.BaseStream.Position = nOffset;
        }

        /// <summary>
        /// Move Stream to given row number.   This method handles row buffer and indexing transparently.  MoveToRow will always leave the stream at the 
        /// start of a row definition.  Call ReadDataRow() while still in a non EOF condition will get the next rown definition and move to the start of the next row.
        /// Row count is 1 based.  Reading from an index will actually stop at the row immediately prior to the given index.
        /// </summary>
        /// <param name="nRowNumber">Row Number</param>
        public void MoveToRow(long nRowNumber)
        {
            // Rows are numbered from 1, and row 0 is treated as row 1.
            if(nRowNumber == 0) nRowNumber = 1;

            //set to the first row of data.
            _nCurrentRowNumber = _nFirstRow;
            
            //Find out what kind of request to maximize performance.
            if(nRowNumber > _nFullRowCount)
            {//we're out of range of any available data.. it simply isnt there.
                // A row past the full count throws nothing. The stream is left at end of data and
                // the counter reports the last buffered row.
                _br.BaseStream.Position = _nEndOfData;
                _nCurrentRowNumber = _nLastRow;
                return;
            }

            //Is it in our row buffer?  
            if(nRowNumber > _nLastRow)
            {//it isnt in our buffer.. were looking for the last row simply.  We've already checked for this above and the code return would never get here but its good to put in anyway
                _br.BaseStream.Position = _nEndOfData;
                _nCurrentRowNumber = _nLastRow;
                return;
            }

            //Is it in our initial buffer?
            if (nRowNumber < _nInterval)
            {
                // A row below the interval is reached by scanning from the first data row. With a
                // first row of 1 and a target of 5, four skips leave the stream at the start of
                // row 5.
                _br.BaseStream.Position = _nStartOfData;
            }
            else
            {   
                //Should use an index?
                if (_aIndex.Count > 0)
                {
                    long nIntervalRow = 0;
                    long nIntervalOffset = 0;

                    //search the index to find the nearest index entry
                    //this search could be optimized with a binary search but the index is
                    //usually quite smaller so its not really that important right now.
                    foreach (KeyValuePair<long, long> d in _aIndex)
                    {
                        // The scan stops at the first key at or past the target, so it relies on
                        // entries enumerating in ascending row order, the order they were added
                        // from the file.
                        if (d.Key >= nRowNumber)
                        {
                            break;
                        }
                        // Keeps the last entry strictly before the target. With entries at 10000
                        // and 20000 and a target of 20000, the search starts from the 10000 entry
                        // and skips forward 10000 rows.
                        nIntervalRow = d.Key;
                        nIntervalOffset = d.Value;
                    }

                    // The skip loop below counts forward from the indexed row.
                    _nCurrentRowNumber = nIntervalRow;
                    _br.BaseStream.Position = nIntervalOffset;
                }
            }

            //Move to the specifed row using skip when possible. 
            while (!EOF && _nCurrentRowNumber < nRowNumber)
            {
                SkipDataRow();                
            }
        }


        public override void Close()
        {
            // Fields are nulled after closing, so a repeated Close does nothing. After Close, EOF
            // and the read methods throw.
            if (_drSourceData != null) _drSourceData.Close();
            if (_br != null) _br.Close();
            if (_stream != null) _stream.Close();
            _drSourceData = null;
            _br = null;
            _stream = null;
        }
        #endregion

        #region Data Access
        /// <summary>
        /// Method will move through all columns reading the next set of values
        /// </summary>
        /// <returns>Object[] containing a list of objects for each column.  Same as a row.Values()</returns>
        public Object[] GetRowValues()
        {
            Object[] aReturn = new Object[_DataRow.aColumnNames.Length];
            for (int i = 0; i < _DataRow.aColumnNames.Length; i++)
            {
                // Global value columns take no bytes in a row. Every row shares the one value
                // parsed from the schema.
                if (_DataRow.aColumnTypes[i] == ColumnTypes.GlobalValue)
                    aReturn[i] = _DataRow.aValues[i];
                else
                    aReturn[i] = _aReadDataColumn[i]();
            }
            _nCurrentRowNumber++;
            return aReturn;
        }

        /// <summary>
        /// Method will skip a single line of data.. this really just moves the stream past the value.
        /// </summary>
        public void SkipDataRow()
        {
            for (int i = 0; i < _DataRow.aColumnNames.Length; i++)
            {
                // Only data value columns occupy stream bytes, so skipping reads just those and
                // builds no row array.
                if (_DataRow.aColumnTypes[i] == ColumnTypes.DataValue) _aReadDataColumn[i]();
            }
            _nCurrentRowNumber++;
        }

        /// <summary>
        /// Read a piece of row data from a given file offset.  Returns populated BinaryDataRow and advances stream offset.
        /// </summary>
        /// <param name="FileOffset">Position in file to move to</param>
        /// <returns>BinaryDataRow</returns>
        public BinaryDataRow ReadRowData(long FileOffset)
        {
            _br.BaseStream.Position = FileOffset;
            return ReadRowData();
        }

        /// <summary>
        /// Reads next vector of row data and returns it one value at a time.
        /// </summary>
        /// <returns>BinaryDataRow</returns>
        public BinaryDataRow ReadRowData()
        {
            _DataRow.aValues = GetRowValues();
            // For a type 1 file, column 0 must hold a non-null Int64 offset, and the row returned
            // belongs to the source reader. Each call replaces aValues on the same row object, so
            // callers must copy values before the next read.
            if (_byteFileType == 0) return _DataRow;
            //This is a linked file so we need to read from it using the index.
            return _drSourceData.ReadRowData((Int64)_DataRow.aValues[0]);            
        }
        #endregion

        #region Initializers
        protected void Initialize(Stream InputStream)
        {
            _stream = InputStream;
            _br = new BinaryReader(_stream, new UTF8Encoding());

            try
            {
                // If the header fails to read, the BinaryReader is closed, which also closes the
                // stream, and the original exception is rethrown.
                ReadHeader();
            }
            catch
            {
                if (_br != null) _br.Close();
                throw;
            }

            //Initialize read method delegates for each column.
            _aReadDataColumn = new ReadData[_DataRow.aDataTypes.Length];
            for(int i = 0; i < _aReadDataColumn.Length; i++)
            {
                // Read delegates are chosen once from the schema, so per-row reads do no type
                // switching. An unsupported type throws during construction.
                _aReadDataColumn[i] = GetReadMethod(_DataRow.aDataTypes[i]);
            }
        }

        /// <summary>
        /// Read information about the current file.
        /// </summary>
        protected void ReadHeader()
        {
            //Reset file position to the start
            _br.BaseStream.Position = 0;

            //Read first several bytes of the file.
            _byteFileType = _br.ReadByte();
            // Header fields are read in a fixed order: type byte, encrypted flag, length-prefixed
            // fingerprint bytes, dat file name, row count, first row, last row, index start,
            // schema start, then created and expires ticks. Any change must match the writer byte
            // for byte.
            _bEncrypted = _br.ReadBoolean();
            // Guid requires exactly 16 bytes; any other length prefix throws.
            _FingerPrint = new Guid(_br.ReadBytes(_br.ReadInt32()));
            _sDatFilename = _br.ReadString();
            _nFullRowCount = _br.ReadInt64();
            _nFirstRow = _br.ReadInt64();
            _nLastRow = _br.ReadInt64();
            _nIndexStart = _br.ReadInt64();
            _nSchemaStart = _br.ReadInt64();
            _dtCreated = new DateTime(_br.ReadInt64());
            _dtExpires = new DateTime(_br.ReadInt64());

            // Data ends where the index begins, so EOF means the reader has reached the index, not
            // the end of the file.
            _nEndOfData = _nIndexStart;
            _nStartOfData = _br.BaseStream.Position;

            //Read index if there is any.
            _br.BaseStream.Position = _nIndexStart;
            // The index is a run of (row number, byte offset) Int64 pairs between index start and
            // schema start. Each pair takes 16 bytes, so three entries span 48 bytes.
            while (_br.BaseStream.Position < _nSchemaStart)
            {
                // C# evaluates arguments left to right, so the row number is read before the byte
                // offset. A duplicate row number throws from Dictionary.Add.
                _aIndex.Add(_br.ReadInt64(), _br.ReadInt64());
            }

            //Read schema
            _br.BaseStream.Position = _nSchemaStart;
            XmlDocument xmlSchema = new XmlDocument();
            // With no resolver, LoadXml fetches no external DTDs or entities.
            xmlSchema.XmlResolver = null;

            string sSchema = _br.ReadString();
            //Decrypt Schema for processing if encrypted.
            if (_bEncrypted) sSchema =  DataUtilities.EncryptDecrypt(sSchema);
            _sSchemaXML = sSchema;

            // Header information is filled only after the schema text is known, because it
            // includes SchemaXML.
            PopulateHeaderInformation();

            xmlSchema.LoadXml(sSchema);
            // Columns take their indices in document order, and that order must match the order
            // values are stored in each row.
            XmlNodeList xnlSchema = xmlSchema.SelectNodes("//DataInfo/DataColumn");

            //Start at beginning of data portion.            
            _br.BaseStream.Position = _nStartOfData;
            int i = 0;
            _DataRow = new BinaryDataRow(xnlSchema.Count);

            //Define each column.
            foreach (XmlElement xe in xnlSchema)
            {
                ColumnTypes iColumnType = ColumnTypes.DataValue;
                string sColumnName = xe.GetAttribute("Name");
                string sDataType = xe.GetAttribute("DataType");
                string sGlobalValue = xe.GetAttribute("GlobalValue");
                object oGlobalValue = null;
                // The ColumnType attribute is matched case-sensitively. A missing attribute reads
                // as empty, which leaves the column as a data value.
                if (xe.GetAttribute("ColumnType").Equals("GlobalValue"))
                {
                    iColumnType = ColumnTypes.GlobalValue;
                    oGlobalValue = DataUtilities.StringToObject(sDataType, sGlobalValue);
                    
                }
                _DataRow.DefineColumn(i, sColumnName, iColumnType, sDataType, oGlobalValue);
                i++;
            }

            //if this is a pointer type file, setup the source file as well
            if (_byteFileType == 1)
            {

                // The source file is looked for in the same directory as this file. For example,
                // this file at C:\data\a.bin with a dat name of b.dat resolves to C:\data\b.dat.
                string sFullPath = Path.GetDirectoryName(Path.GetFullPath(string.IsNullOrEmpty(_sFilename) ? _sDatFilename : _sFilename));

                if (!sFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())) sFullPath += Path.DirectorySeparatorChar;
                sFullPath += _sDatFilename;
            
                if (!File.Exists(sFullPath)) throw new FileNotFoundException(string.Format("Could not find the {0} data file.", sFullPath));
                // The source is opened as a full reader, so its own header, index and schema are
                // loaded the same way.
                _drSourceData = new BinaryDataReader(sFullPath);
            }
        }

        /// <summary>
        /// Reads the header data from the file and sets up header public property
        /// </summary>
        private void PopulateHeaderInformation()
        {
            _aHeaderInformation = new Dictionary<BinaryFileInfo, object>();
            _aHeaderInformation.Add(BinaryFileInfo.DateCreated, _dtCreated);
            _aHeaderInformation.Add(BinaryFileInfo.Encrypted, _bEncrypted);
            _aHeaderInformation.Add(BinaryFileInfo.DateExpires, _dtExpires);
            _aHeaderInformation.Add(BinaryFileInfo.FileType, _byteFileType);
            _aHeaderInformation.Add(BinaryFileInfo.FingerPrint, _FingerPrint);
            _aHeaderInformation.Add(BinaryFileInfo.BufferFirstRow, _nFirstRow);
            _aHeaderInformation.Add(BinaryFileInfo.BufferLastRow, _nLastRow);
            _aHeaderInformation.Add(BinaryFileInfo.RowCount, _nFullRowCount);
            _aHeaderInformation.Add(BinaryFileInfo.DatFilename, _sDatFilename);
            _aHeaderInformation.Add(BinaryFileInfo.SchemaXML, _sSchemaXML);
        }
        #endregion

        #region Column Read Method Providers
        /// <summary>
        /// Returns the read method delegate to use for a given column
        /// </summary>
        /// <param name="ColumnDataType">The data type for the column </param>
        /// <returns>Read Method Delegate</returns>
        protected ReadData GetReadMethod(DataType ColumnDataType)
        {
            switch (ColumnDataType)
            {
                case DataType.BooleanData:
                    return new ReadData(ReadBoolean);
                case DataType.ByteArrayData:
                    return new ReadData(ReadByteArray);
                case DataType.ByteData:
                    return new ReadData(ReadByte);
                case DataType.CharArrayData:
                    return new ReadData(ReadCharArray);
                case DataType.CharData:
                    return new ReadData(ReadChar);
                case DataType.DateTimeData:
                    return new ReadData(ReadDateTime);
                case DataType.DecimalData:
                    return new ReadData(ReadDecimal);
                case DataType.DoubleData:
                    return new ReadData(ReadDouble);
                case DataType.GuidData:
                    return new ReadData(ReadGuid);
                case DataType.Int16Data:
                    return new ReadData(ReadInt16);
                case DataType.Int32Data:
                    return new ReadData(ReadInt32);
                case DataType.Int64Data:
                    return new ReadData(ReadInt64);
                case DataType.SByteData:
                    return new ReadData(ReadSByte);
                case DataType.SingleData:
                    return new ReadData(ReadSingle);
                case DataType.StringData:
                    // The encrypted flag fixes, once per column, whether strings go through
                    // EncryptDecrypt when read.
                    if(_bEncrypted) 
                        return new ReadData(ReadStringEncrypted);
                    return new ReadData(ReadString);
                case DataType.TimeSpanData:
                    return new ReadData(ReadTimeSpan);
                case DataType.UInt16Data:
                    return new ReadData(ReadUInt16);
                case DataType.UInt32Data:
                    return new ReadData(ReadUInt32);
                case DataType.UInt64Data:
                    return new ReadData(ReadUInt64);
            }
            
            /* 
             * Should never get here.
             */
            throw new Exception(string.Format("Data type {0} is not currently supported by the data engine.", ColumnDataType.ToString()));
        }
        #endregion

        #region Column Read Methods
        #region Native Types
        protected object ReadBoolean()
        {
            return _br.ReadBoolean();
        }

        protected object ReadByte()
        {
            byte byteRead = _br.ReadByte();
            // A stored zero reads back as null. Unsigned types and char use zero as their null
            // marker, and signed types use their minimum value.
            if (byteRead == 0) return null;
            return byteRead;
        }

        protected object ReadByteArray()
        {
            return _br.ReadBytes(_br.ReadInt32());
        }

        protected object ReadChar()
        {
            char cRead = _br.ReadChar();
            if (cRead == '\0') return null;
            return cRead;
        }

        protected object ReadCharArray()
        {
            // The count is in characters, decoded as UTF-8, not in bytes.
            return _br.ReadChars(_br.ReadInt32());
        }

        protected object ReadDateTime()
        {
            DateTime dtRead = new DateTime(_br.ReadInt64());
            /* A date of min value should never exist in a data file.  it is only valid to denote that our storage is an unknown value. */
            if (dtRead == DateTime.MinValue) return null;
            return dtRead;
        }

        protected object ReadDecimal()
        {
            decimal decRead = _br.ReadDecimal();
            if (decRead == DEFAULT_DECIMAL) return null;
            return decRead;
        }

        protected object ReadDouble()
        {
            double dbRead = _br.ReadDouble();
            // NaN never equals double.MinValue, so a stored NaN reads back as NaN.
            if (dbRead == double.MinValue) return null;
            return dbRead;
        }

        protected object ReadGuid()
        {
            string sGuid = _br.ReadString();
            // An empty string stands for a null Guid. Any other text must parse as a Guid, or a
            // FormatException is thrown.
            if (string.IsNullOrEmpty(sGuid)) return null;
            return new Guid(sGuid);
        }

        protected object ReadInt16()
        {
            Int16 iRead = _br.ReadInt16();
            if (iRead == Int16.MinValue) return null;
            return iRead;
        }

        protected object ReadInt32()
        {
            Int32 iRead = _br.ReadInt32();
            if (iRead == Int32.MinValue) return null;
            return iRead;
        }

        protected object ReadInt64()
        {
            Int64 iRead = _br.ReadInt64();
            if (iRead == Int64.MinValue) return null;
            return iRead;
        }

        protected object ReadSByte()
        {
            sbyte sbyteRead = _br.ReadSByte();
            if (sbyteRead == sbyte.MinValue) return null;
            return sbyteRead;
        }

        protected object ReadSingle()
        {
            float fRead = _br.ReadSingle();
            if (fRead == float.MinValue) return null;
            return fRead;
        }

        protected object ReadString()
        {
            // A leading true flag marks null, and no string bytes follow it.
            if (_br.ReadBoolean()) return null;
            return _br.ReadString();
        }

        protected object ReadStringEncrypted()
        {
            if (_br.ReadBoolean()) return null;
            return DataUtilities.EncryptDecrypt(_br.ReadString());
        }

        protected object ReadTimeSpan()
        {
            TimeSpan tsRead = new TimeSpan(_br.ReadInt64());
            if (tsRead == TimeSpan.MinValue) return null;
            return tsRead;
        }

        protected object ReadUInt16()
        {
            UInt16 uiRead = _br.ReadUInt16();
            if (uiRead == 0) return null;
            return uiRead;
        }

        protected object ReadUInt32()
        {
            UInt32 uiRead = _br.ReadUInt32();
            if (uiRead == 0) return null;
            return uiRead;
        }

        protected object ReadUInt64()
        {
            UInt64 uiRead = _br.ReadUInt64();
            if (uiRead == 0) return null;
            return uiRead;
        }
        #endregion
        #endregion
    }
}
