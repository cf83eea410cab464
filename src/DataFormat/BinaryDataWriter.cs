using System;
using System.IO;
using System.Collections.Generic;

namespace ZalviVel.DataFormat
{
    internal class BinaryDataWriter : BinaryDataFormat
    {
        delegate void WriteData(ref object o, bool bIsNull);

        private BinaryWriter _bw;
        private byte[] _aFingerPrint;
        private WriteData[] _aWriteMethods;

        private System.Xml.XmlElement _xToRecreate; // XML stored in the .byn file for re-creating the DAT file.
        private int _nColumnCount;

        public string SchemaXML { get { return _sSchemaXML; } }

        /// <summary>
        /// Defaults to a 20 megabyte in-memory buffer, no DAT file name and a freshly generated
        /// fingerprint.
        /// </summary>
        public BinaryDataWriter(String sFilename) : this(sFilename, 20, "", Guid.Empty, null) { }

        public BinaryDataWriter(String sFilename, int nMemoryLimitMegabytes) : this(sFilename, nMemoryLimitMegabytes, "", Guid.Empty, null) { }

        private Dictionary<string, string[]> _aGlobalValues = new Dictionary<string, string[]>();

        // Key = column name, Value = list of profile entries: Profile, DataType, Value.
        protected Dictionary<string, List<string[]>> _aColumnProfiles = new Dictionary<string, List<string[]>>();

        // Constructor
        // An empty FingerPrint creates a new unique one; pass in an existing file's fingerprint to keep it.
        public BinaryDataWriter(String sFilename, int nMemoryLimitMegabytes, string DatFilename, Guid FingerPrint, System.Xml.XmlElement xToRecreate)
        {
            _sFilename = sFilename;
            _sDatFilename = DatFilename;
            _byteFileType = 1;
            _FingerPrint = FingerPrint;
            _xToRecreate = xToRecreate;
            // An empty fingerprint marks a new file (type 0) and gets a new Guid. Any other
            // fingerprint is kept and marks type 1.
            if (FingerPrint.Equals(Guid.Empty))
            {
                _byteFileType = 0;
                _FingerPrint = Guid.NewGuid();
            }
            _aFingerPrint = _FingerPrint.ToByteArray();

            if (!string.IsNullOrEmpty(_sDatFilename))
            {
                // Only the bare file name is stored in the header, so a path is cut down to its
                // last segment.
                if (_sDatFilename.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    _sDatFilename = Path.GetFileName(_sDatFilename);
                }
            }

            // -1 keeps everything in memory for good. A positive value buffers in memory until
            // CheckMemoryLimit spills to sFilename. 0 or any other negative value writes straight
            // to the file.
            if (nMemoryLimitMegabytes == -1)
            {
                _stream = new MemoryStream();
                _bMonitorMemory = false;
            }
            else if (nMemoryLimitMegabytes > 0) // 0 or other = use a physical file.
            {
                // Example: 20 gives 20,971,520 bytes. The product is int arithmetic, so it stays
                // in range only up to 2047 megabytes.
                _nMemoryLimit = nMemoryLimitMegabytes * 1024 * 1024;
                _stream = new MemoryStream();
            }
            else
            {
                _stream = new FileStream(sFilename, FileMode.Create, FileAccess.Write, FileShare.None);
                _bMonitorMemory = false;
            }

            _bw = new BinaryWriter(_stream, new System.Text.UTF8Encoding());
            // Reserves the header at the front so rows start after it. Close rewrites the header
            // in place with the final offsets. The rewrite only fits because every header field
            // except the DAT file name is fixed width, and that name does not change after this
            // constructor.
            WriteEmptyHeader();
        }

        public void SetupDataColumns(int iNumberOfColumns)
        {
            // Only allocates the row. Columns must be defined and AttachColumnWriters called
            // before WriteDataRow.
            _DataRow = new BinaryDataRow(iNumberOfColumns);
        }

        public void SetupDataColumns(string[] aColumnNames, DataType[] aDataTypes)
        {
            _DataRow = new BinaryDataRow(aColumnNames.Length);
            for (int i = 0; i < aColumnNames.Length; i++)
            {
                DefineDataColumn(i, aColumnNames[i], aDataTypes[i]);
            }
            SetupColumnWriters();
        }

        // Assume string version will generally be coming from XML: (0) = Column Name, (1) = Data Type
        public void SetupDataColumns(string[,] ColumnNames_Types)
        {
            int i = ColumnNames_Types.GetLength(0);
            _DataRow = new BinaryDataRow(i);
            for (int x = 0; x < i; x++)
            {
                // Column 0 of each entry is the name and column 1 the data type name.
                DefineDataColumn(x, ColumnNames_Types[x, 0], ColumnNames_Types[x, 1]);
            }
            SetupColumnWriters();
        }

        public void SetupDataColumns(System.Data.IDataReader rdr)
        {
            int i = rdr.FieldCount;
            _DataRow = new BinaryDataRow(i);
            for (int x = 0; x < i; x++)
            {
                // The CLR type name, such as "Int32" or "String", is used as the data type name.
                DefineDataColumn(x, rdr.GetName(x), rdr.GetFieldType(x).Name);
            }
            SetupColumnWriters();
        }

        public void AttachColumnWriters()
        {
            // Writers are built once, so columns defined after this call keep the writers already
            // chosen.
            if (_aWriteMethods == null)
            {
                SetupColumnWriters();
            }
        }

        // Ex: UpdateGlobalValue("Name", "String", "John");
        public void UpdateGlobalValue(string sColumnName, string sDataType, string sValue)
        {
            // A repeated column name replaces the earlier type and value. Global values go only
            // into the schema, never into row data.
            if (_aGlobalValues.ContainsKey(sColumnName))
                _aGlobalValues[sColumnName] = new string[] {sDataType, sValue};
            else
                _aGlobalValues.Add(sColumnName, new string[] { sDataType, sValue });
        }

        public void UpdateColumnProfile(string sColumnName, List<string[]> aProfile)
        {
            // Dictionary.Add throws ArgumentException if the column already has a profile.
            _aColumnProfiles.Add(sColumnName, aProfile);
        }

        public void WriteDataRow(object[] aData)
        {
            if (_bMonitorMemory)
            {
                // The limit is checked before each row, so one row may push past it and the spill
                // happens on the next call.
                CheckMemoryLimit();
            }

            // Every _nInterval rows, the row number and the stream position where that row starts
            // are recorded for the index written in Close.
            if (_nCurrentRowNumber == _nNextBreak)
            {
                _aIndex.Add(_nCurrentRowNumber, _bw.BaseStream.Position);
                _nNextBreak += _nInterval;
            }
            // aData needs at least as many entries as there are columns, each boxed as the exact
            // type its writer casts to. Extra entries are ignored.
            for (int i = 0; i < _nColumnCount; i++)
            {
                bool bIsNull = false;
                if (aData[i] == null)
                {
                    bIsNull = true;
                }
                _aWriteMethods[i].Invoke(ref aData[i], bIsNull);
            }
            _nCurrentRowNumber++;
        }

        public Stream GetFinalStream()
        {
            return GetFinalStream("");
        }

        public Stream GetFinalStream(String sFinalDataFilename)
        {
            // Close runs first so the header holds the final offsets before the stream is handed
            // out.
            Close();

            // This matches the exact type name, so only a plain FileStream takes this branch.
            if (_stream != null && _stream.GetType().Name.Equals("FileStream"))
            {
                // Rename the original file.
                String sOriginalFilename = (_stream as FileStream).Name;
                if (string.IsNullOrEmpty(sFinalDataFilename))
                    sFinalDataFilename = sOriginalFilename;
                if (!string.IsNullOrEmpty(sFinalDataFilename) && !sFinalDataFilename.Equals(sOriginalFilename))
                {
                    // An existing file at the target name is deleted so File.Move can succeed.
                    if (File.Exists(sFinalDataFilename))
                        File.Delete(sFinalDataFilename);

                    File.Move(sOriginalFilename, sFinalDataFilename);
                }
                return new FileStream(sFinalDataFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            if (_stream != null)
            {
                // The memory stream was only flushed, not closed, so it is rewound and returned
                // itself for reading.
                _stream.Position = 0;
            }

            return _stream;
        }

        public override void Close()
        {
            // Repeat calls do nothing.
            if (_bDisposed) return;

            // Write the row index.
            _nIndexStart = _bw.BaseStream.Position;
            // Each index entry is two Int64 values, row number then stream offset, so 16 bytes per
            // entry.
            foreach (KeyValuePair<long, long> kv in _aIndex)
            {
                _bw.Write(kv.Key);
                _bw.Write(kv.Value);
            }

            // Save the column schema.
            _nSchemaStart = _bw.BaseStream.Position;

            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.LoadXml("<FileInfo><DataInfo /></FileInfo>");
            // Global values and the Recreate element are written only when row columns exist.
            if ((_DataRow != null) && (_DataRow.aColumnNames != null))
            {
                for (int i = 0; i < _DataRow.aColumnNames.Length; i++)
                {
                    string sColumnName = _DataRow.aColumnNames[i];
                    System.Xml.XmlElement eleColumn = xd.CreateElement("DataColumn");
                    eleColumn.SetAttribute("Name", _DataRow.aColumnNames[i]);
                    eleColumn.SetAttribute("DataType", _DataRow.aDataTypes[i].ToString());
                    eleColumn.SetAttribute("ColumnType", _DataRow.aColumnTypes[i].ToString());

                    if (_aColumnProfiles.ContainsKey(sColumnName))
                    {
                        List<string[]> aProfiles = _aColumnProfiles[sColumnName];
                        for (int j = 0; j < aProfiles.Count; j++)
                        {
                            // The first profile entry becomes the element name, so it must be a
                            // valid XML name or CreateElement throws.
                            System.Xml.XmlElement eleProfile = xd.CreateElement(aProfiles[j][0]);
                            eleProfile.SetAttribute("DataType", aProfiles[j][1]);
                            eleProfile.SetAttribute("Value", aProfiles[j][2]);
                            eleColumn.AppendChild(eleProfile);
                        }
                    }
                    xd.DocumentElement.FirstChild.AppendChild(eleColumn);
                }
                // Global value columns follow all row columns.
                foreach (KeyValuePair<string, string[]> kv in _aGlobalValues)
                {
                    System.Xml.XmlElement eleColumn = xd.CreateElement("DataColumn");
                    eleColumn.SetAttribute("Name", kv.Key);  // Key = ColumnName
                    eleColumn.SetAttribute("DataType", kv.Value[0]);
                    eleColumn.SetAttribute("ColumnType", "GlobalValue");
                    eleColumn.SetAttribute("GlobalValue", kv.Value[1]);
                    xd.DocumentElement.FirstChild.AppendChild(eleColumn);
                }

                // Support for recreating .dat files from .byn files.
                if (_xToRecreate != null)
                {
                    System.Xml.XmlElement eleRecreate = xd.CreateElement("Recreate");
                    eleRecreate.AppendChild(xd.ImportNode(_xToRecreate, true));
                    xd.DocumentElement.AppendChild(eleRecreate);
                }
            }

            // SchemaXML always holds the plain XML, even when the file stores it encrypted.
            _sSchemaXML = xd.OuterXml;
            if (_bEncrypted)
                _bw.Write(DataUtilities.EncryptDecrypt(xd.OuterXml));
            else
                _bw.Write(xd.OuterXml);

            // The index and schema are written first because WriteHeader records where they start.
            // Both offsets and _dtCreated must be set before this final header rewrite.
            _dtCreated = DateTime.Now;

            // Go to front of steam and write the updated _HEADER_ stuff.
            WriteHeader();

            // Closing the writer also closes a file stream. A memory stream is only flushed so
            // GetFinalStream can still read it.
            if (_stream != null && _stream.GetType().Name.Equals("FileStream"))
            {
                if (_bw != null)
                {
                    _bw.Close();
                }
                _stream.Close();
            }
            else if (_bw != null)
            {
                // Flush so the memory stream holds all written data.
                _bw.Flush();
            }

            _bDisposed = true;
        }

        private void SetupColumnWriters()
        {
            int iLength = _DataRow.aColumnTypes.Length;
            _aWriteMethods = new WriteData[iLength];
            for (int i = 0; i < iLength; i++)
            {
                // The array element is passed by reference so GetWriteMethod can replace the
                // stored type with the widened on-disk type, which the schema then records. For
                // example, a ByteData column is saved as Int32Data.
                _aWriteMethods[i] = GetWriteMethod(ref _DataRow.aDataTypes[i]);
            }
            _nColumnCount = _DataRow.aColumnNames.Length;
        }

        private void WriteEmptyHeader()
        {
            WriteHeader();
        }

        private void WriteHeader()
        {
            // Update the header
            _bw.BaseStream.Position = 0;
            // Readers must follow this exact field order.
            _bw.Write(_byteFileType);
            _bw.Write(_bEncrypted);

            _bw.Write(_aFingerPrint.Length);
            _bw.Write(_aFingerPrint);
            _bw.Write(_sDatFilename);

            _bw.Write(_nFullRowCount);
            _bw.Write(_nFirstRow);
            _bw.Write(_nLastRow);

            _bw.Write(_nIndexStart);
            _bw.Write(_nSchemaStart);
            _bw.Write(_dtCreated.Ticks);
            _bw.Write(_dtExpires.Ticks);
        }

        private void CheckMemoryLimit()
        {
            if (_bw.BaseStream.Position >= _nMemoryLimit)
            {
                // The buffered bytes are copied to the file and writing continues at its end.
                // Monitoring stops after the spill.
                FileStream fsNew = new FileStream(_sFilename, FileMode.Create, FileAccess.Write, FileShare.None);
                _stream.Position = 0;
                MemoryStream msOld = (_stream as MemoryStream);
                msOld.WriteTo(fsNew);
                _stream = fsNew;
                _bw = new BinaryWriter(_stream);
                _bMonitorMemory = false;
            }
        }

        private WriteData GetWriteMethod(ref DataType ColumnDataType)
        {
            // Small integer types widen to Int32, UInt32 to Int64, and Single and UInt64 to
            // Double. The caller's stored type is updated to match.
            switch (ColumnDataType)
            {
                case DataType.BooleanData:
                    return new WriteData(WriteBoolean);
                case DataType.ByteArrayData:
                    return new WriteData(WriteByteArray);
                case DataType.ByteData:
                    ColumnDataType = DataType.Int32Data;
                    return new WriteData(WriteByte);
                case DataType.CharArrayData:
                    return new WriteData(WriteCharArray);
                case DataType.CharData:
                    return new WriteData(WriteChar);
                case DataType.DateTimeData:
                    return new WriteData(WriteDateTime);
                case DataType.DecimalData:
                    return new WriteData(WriteDecimal);
                case DataType.DoubleData:
                    return new WriteData(WriteDouble);
                case DataType.GuidData:
                    return new WriteData(WriteGuid);
                case DataType.Int16Data:
                    ColumnDataType = DataType.Int32Data;
                    return new WriteData(WriteInt16);
                case DataType.Int32Data:
                    return new WriteData(WriteInt32);
                case DataType.Int64Data:
                    return new WriteData(WriteInt64);
                case DataType.SByteData:
                    ColumnDataType = DataType.Int32Data;
                    return new WriteData(WriteSByte);
                case DataType.SingleData:
                    ColumnDataType = DataType.DoubleData;
                    return new WriteData(WriteSingle);
                case DataType.StringData:
                    // The choice between plain and encrypted strings is fixed when writers are
                    // built, so _bEncrypted must be set before then.
                    if (_bEncrypted)
                    {
                        return new WriteData(WriteStringEncrypted);
                    }
                    else
                    {
                        return new WriteData(WriteString);
                    }
                case DataType.TimeSpanData:
                    return new WriteData(WriteTimeSpan);
                case DataType.UInt16Data:
                    ColumnDataType = DataType.Int32Data;
                    return new WriteData(WriteUInt16);
                case DataType.UInt32Data:
                    ColumnDataType = DataType.Int64Data;
                    return new WriteData(WriteUInt32);
                case DataType.UInt64Data:
                    ColumnDataType = DataType.DoubleData;
                    return new WriteData(WriteUInt64);
                default:
                    throw new Exception(string.Format("Data type {0} is not currently supported by the data engine.", ColumnDataType.ToString()));
            }
        }

        private void WriteBoolean(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                // A null boolean is written as false and cannot be told apart from a real false.
                _bw.Write(false);
                return;
            }
            _bw.Write((bool)o);
        }

        private void WriteByte(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                // Null is int.MinValue, which lies outside the byte range and cannot clash with a
                // real value.
                _bw.Write(int.MinValue);
                return;
            }
            _bw.Write((int)(byte)o);
        }

        private void WriteByteArray(ref object o, bool bIsNull)
        {
            byte[] value = null;
            if (bIsNull)
            {
                // A null array is stored as zero length, the same as an empty array.
                value = new byte[0];
            }
            else
            {
                value = (byte[])o;
            }
            _bw.Write(value.Length);
            _bw.Write(value);
        }

        private void WriteChar(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write((char)0);
                return;
            }
            _bw.Write((char)o);
        }

        private void WriteCharArray(ref object o, bool bIsNull)
        {
            char[] value = null;
            if (bIsNull)
            {
                value = new char[0];
            }
            else
            {
                value = (char[])o;
            }
            _bw.Write(value.Length);
            _bw.Write(value);
        }

        private void WriteDateTime(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(DateTime.MinValue.Ticks);
                return;
            }
            // Only Ticks are stored, so DateTimeKind is lost.
            _bw.Write(((DateTime)o).Ticks);
        }

        private void WriteDecimal(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(decimal.MinValue);
                return;
            }
            _bw.Write((decimal)o);
        }

        private void WriteDouble(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(double.MinValue);
                return;
            }
            _bw.Write((double)o);
        }

        private void WriteGuid(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                // Null is an empty string, and a value is its default ToString form.
                _bw.Write("");
                return;
            }
            _bw.Write(((Guid)o).ToString());
        }

        private void WriteInt16(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(int.MinValue);
                return;
            }
            _bw.Write((int)(Int16)o);
        }

        private void WriteInt32(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                // A genuine int.MinValue reads back the same as null.
                _bw.Write(int.MinValue);
                return;
            }
            _bw.Write((int)o);
        }

        private void WriteInt64(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(Int64.MinValue);
                return;
            }
            _bw.Write((Int64)o);
        }

        private void WriteSByte(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(int.MinValue);
                return;
            }
            _bw.Write((int)(sbyte)o);
        }

        private void WriteSingle(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(double.MinValue);
                return;
            }
            // Every float converts to double exactly.
            _bw.Write((double)(Single)o);
        }

        private void WriteString(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                // A leading true flag marks null with no string after it. False is followed by the
                // length-prefixed string.
                _bw.Write(true);
                return;
            }
            _bw.Write(false);
            _bw.Write(o as string);
        }

        private void WriteStringEncrypted(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(true);
                return;
            }
            _bw.Write(false);
            _bw.Write(DataUtilities.EncryptDecrypt(o as string));
        }

        private void WriteTimeSpan(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(TimeSpan.MinValue.Ticks);
                return;
            }
            _bw.Write(((TimeSpan)o).Ticks);
        }

        private void WriteUInt16(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(int.MinValue);
                return;
            }
            _bw.Write((int)(UInt16)o);
        }

        private void WriteUInt32(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(Int64.MinValue);
                return;
            }
            // Every UInt32 fits in Int64, so nothing is lost.
            _bw.Write((Int64)(UInt32)o);
        }

        private void WriteUInt64(ref object o, bool bIsNull)
        {
            if (bIsNull)
            {
                _bw.Write(double.MinValue);
                return;
            }
            // Double loses precision above 2^53. For example, 9,007,199,254,740,993 is stored as
            // 9,007,199,254,740,992.
            _bw.Write((double)(UInt64)o);
        }
    }
}
