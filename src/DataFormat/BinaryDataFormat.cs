using System;
using System.Collections.Generic;
using System.IO;

namespace ZalviVel.DataFormat
{
    /// <summary>
    /// Holds the header state shared by readers. Subclasses supply Close, which disposal calls.
    /// </summary>
    internal abstract class BinaryDataFormat : IDisposable 
    {
        #region Variable Initialization
        protected Stream _stream;
        protected string _sFilename = "";
        protected Dictionary<long, long> _aIndex = new Dictionary<long, long>();
        protected BinaryDataRow _DataRow;
        protected int _nMemoryLimit = 20971520;
        protected bool _bMonitorMemory = true;
        protected bool _bProfileData = false;
        /// <summary>
        /// Rows below this number are reached by scanning from the start of data rather than
        /// through the row index.
        /// </summary>
        protected long _nInterval = 10000;
        protected long _nNextBreak = 10000;
        protected bool _bEncrypted = true;
        protected bool _bDisposed;
        protected string _sDatFilename = "";

        /// <summary>
        /// Both dates default to the current time until a reader loads them from the file header.
        /// </summary>
        protected DateTime _dtCreated = DateTime.Now;
        protected DateTime _dtExpires = DateTime.Now;

        protected long _nCurrentRowNumber;

        protected String _sSchemaXML = "";

        protected Int64 _nStartOfData;


        #endregion variable initialization
        #region Reader methods

        #region descriptive properties
        protected Byte _byteFileType;
        public abstract void Close();

        protected Guid _FingerPrint;

        public Guid FingerPrint
        {
            get { return _FingerPrint; }
        }

        protected long _nFullRowCount;
        public long FullRowCount
        {
            get
            {
                return _nFullRowCount;
            }
            set
            {
                _nFullRowCount = value;
            }
        }

        protected long _nFirstRow;
        public long BufferFirstRow
        {
            get
            {
                return _nFirstRow;
            }
            set
            {
                _nFirstRow = value;
            }
        }

        protected long _nLastRow;
        public long BufferLastRow
        {
            get
            {
                return _nLastRow;
            }
            set
            {
                _nLastRow = value;
            }
        }

        public DateTime BufferExpires
        {
            get
            {
                return _dtExpires;
            }
            set
            {
                _dtExpires = value;
            }
        }

        public DateTime DateCreated
        {
            get
            {
                return _dtCreated;
            }
        }



        protected long _nIndexStart;
        protected long _nSchemaStart;
        #endregion descriptive properties
        #endregion Reader methods
        #region Add code
        public void DefineDataColumn(int nIndex, string ColumnName, DataType ColumnDataType)
        {
            _DataRow.DefineColumn(nIndex, ColumnName, ColumnDataType);
        }

        public void DefineDataColumn(int nIndex, string ColumnName, string DotNetDataType)
        {
            DefineDataColumn(nIndex, ColumnName, DotNetDataType, ColumnTypes.DataValue, "");
        }

        public void AddGlobalValueColumn(int nIndex, string ColumnName, string DotNetDataType, string SetValue)
        {
            DefineDataColumn(nIndex, ColumnName, DotNetDataType, ColumnTypes.GlobalValue, SetValue);
        }

        protected void DefineDataColumn(int nIndex, string ColumnName, string DotNetDataType, ColumnTypes ColumnType, string SetValue)
        {
            // A global value column holds one constant parsed from SetValue according to its type.
            // Data value columns get null and are read per row.
            object oColumnValue = ColumnType == ColumnTypes.GlobalValue ? DataUtilities.StringToObject(DotNetDataType, SetValue) : null;

            _DataRow.DefineColumn(nIndex, ColumnName, ColumnType, DotNetDataType, oColumnValue);
        }
        #endregion Add methods
        #region IDisposable Members

        ~BinaryDataFormat()
        {
            this.Dispose(false);
        }

        public virtual void Dispose()
        {
            this.Dispose(true);
            // This stops the finalizer from calling Close a second time after explicit disposal.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the finalizer and Dispose() end here, and Close runs whatever the flag is, so a
        /// subclass's Close must tolerate repeated calls.
        /// </summary>
        public void Dispose(bool disposing)
        {
            this.Close();
        }
        #endregion IDisposable Members
    }
}
