/*
 * Builds one node of an OLAP-style dimension tree from flat data rows, then writes the accumulated
 * results both into a cell set (axes, positions, hierarchies) and into XML row elements. The
 * constructor and AddSubdimensions/AddExpandedDimension set up the tree: nested subdimensions for
 * cross-joined dimensions, expanded children for drilled members, and an optional cloned column
 * dimension. UpdateMeasures is then called once per data row and pushes the row down the same
 * tree. GetDataInfoVersion is called afterwards, walking the tree again, sharing aParentMembers
 * and aParentDimensionNames across recursive calls and appending rows to the XML document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalviVel.OlapUtilities;
using ZalviVel.Cube.ChildCounter;
using ZalviVel.DataFormat;
using ZalviVel.Utilities;
using System.Xml;
using ZalviVel.Cube.Cell;

namespace ZalviVel.Cube
{
    /// <summary>
    /// Base node of the dimension tree; subclasses supply storage for expanded children, the child
    /// count and per-child output, while this class holds the shared configuration, row
    /// accumulation and output logic.
    /// </summary>
    internal abstract class Dimension
    {
        /// <summary>
        /// Unique name of a dimension's All member; for a dimension named Time it yields
        /// "[Time].[All Time]".
        /// </summary>
        protected const string ALL_TEMPLATE = "[{0}].[All {0}]";
        /// <summary>
        /// Name of the dimension this node belongs to; used as the first bracketed part of every
        /// unique name built here.
        /// </summary>
        protected string _sDimensionName;
        /// <summary>
        /// Field (level) name at position _iLevel of this dimension's field list, set by the
        /// constructor.
        /// </summary>
        protected string _sFieldName;
        protected string _sCaption;
        protected string _sFormat;
        /// <summary>
        /// Element name for XML rows created in SetupXmlOutputRow; passed down to subdimensions.
        /// </summary>
        protected string _sDataRowElement;
        /// <summary>
        /// Field of the level above; equals _sFieldName at level 0. Member properties are looked up
        /// under this field, not under _sFieldName.
        /// </summary>
        protected string _sParentFieldName;
        protected string _sSubDimensionName;
        /// <summary>
        /// Unique-name prefix that limits output; only members whose unique name starts with it
        /// produce positions and rows.
        /// </summary>
        protected string _sTopMember;
        protected string _sLevelName;

        /// <summary>
        /// Metadata keyed first by dimension name and then by field name; shared by reference with
        /// every node built from this one.
        /// </summary>
        protected Dictionary<string, Dictionary<string, DimensionDetail>> _aDimensionDetails;
        /// <summary>
        /// Ordered field names per dimension; the index in each list is the level number.
        /// </summary>
        protected Dictionary<string, List<string>> _aDimensionFields;
        
        protected int _iLevel;
        /// <summary>
        /// Index into the per-row value array passed to UpdateMeasures holding this level's member
        /// key.
        /// </summary>
        protected int _iFieldIndex;
        /// <summary>
        /// Index into the row value array whose value is counted as a child key and tested for null
        /// before routing a row to an expanded child.
        /// </summary>
        protected int _iChildIndex;
        
        protected DataType _eFieldType;
        protected DataType _eChildType;

        /// <summary>
        /// Counts child keys for unexpanded expandable levels; created only when the level is not
        /// the last one.
        /// </summary>
        protected IChildCounter _oChildCounter;
        
        protected bool _bCubeTopLeftCorner;
        protected bool _bExpanded;
        protected bool _bExpandable;
        protected bool _bHasSubDimension;
        protected bool _bHasColumns;
        protected bool _bIsFilterList;
        protected bool _bIsItemDimension;
        protected bool _bTopMember;
        protected bool _bIsColumn;
        protected bool _bFromDrill;
        /// <summary>
        /// Starts true and is cleared when no measures are supplied or when a subdimension is
        /// attached, so only the innermost nodes accumulate measures.
        /// </summary>
        protected bool _bCalculateMeasures = true;
        
        /// <summary>
        /// Column dimension template as assigned; every clone and subdimension receives a fresh
        /// clone of it rather than the working copy.
        /// </summary>
        protected Dimension _oBaseLineColumns;
        /// <summary>
        /// Working column dimension that accumulates values for this node's rows.
        /// </summary>
        protected Dimension _oColumns;
        protected Dimension _oSubDimension;

        /// <summary>
        /// Full cross-join order of dimension names, used by AddSubdimensions to find the next
        /// dimension.
        /// </summary>
        protected string[] _aDimensionNames;

        protected Measure[] _aMeasures;

        /// <summary>
        /// Member properties this node emits, keyed by row value index; values are filled in from
        /// data rows by UpdateMeasures.
        /// </summary>
        protected Dictionary<int, XolapCellSet.XolapMemberProperty> _aMemberProperties = new Dictionary<int, XolapCellSet.XolapMemberProperty>();
        /// <summary>
        /// Parallel to _aMemberProperties; records which properties have already received a value
        /// so later rows do not overwrite it.
        /// </summary>
        protected Dictionary<int, bool> _aMemberPropertyHasValue = new Dictionary<int, bool>();
        /// <summary>
        /// True means no more property values are collected; the IsItemDimension setter clears it
        /// when properties exist.
        /// </summary>
        protected bool _bMemberPropertiesLoaded =true;

        #region Abstract members

        /// <summary>
        /// Storage for expanded child dimensions; its concrete type is chosen by each subclass.
        /// </summary>
        public abstract object Children
        {
            get;
            set;
        }

        /// <summary>
        /// Number of children reported in emitted members and row attributes, and checked by
        /// GetDataInfoVersion's early return.
        /// </summary>
        public abstract int ChildCount
        {
            get;
        }

        /// <summary>
        /// Returns the child dimension for oKey, creating it when absent; bAdded tells the caller
        /// whether a new child was made so it can configure it.
        /// </summary>
        protected abstract Dimension AddExpanded(object oKey, out bool bAdded);

        /// <summary>
        /// Copies this node's expanded children into oDimension; Clone calls it only when the copy
        /// is marked expanded.
        /// </summary>
        protected abstract void CloneExpanded(Dimension oDimension);

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Emits output for each expanded child, receiving the same shared cell set and
        /// parent-member state that GetDataInfoVersion uses.
        /// </summary>
        protected abstract void GetExpandedItemsMeasures(XmlElement eleDataRow,
                                                         string sLeftPrefix, 
                                                         string sPrefix,
                                                         XmlElement eleRow,
                                                         bool bNewRow,
                                                         bool bInColumns,
                                                         ref XolapCellSet xcs, 
                                                         ref Dictionary<int, Dictionary<int, string>> aParentDimension,
                                                         string sParentSortPosition,
                                                         ref Dictionary<int, List<XolapCellSet.XolapMember>> aParentMembers,
                                                         Dimension oParentColumns);

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves all fields at their defaults, so a dimension made this way needs its properties
        /// assigned before use.
        /// </summary>
        public Dimension()
        {
        }

        /// <summary>
        /// Initialises a node for level iLevel of sDimensionName from the shared metadata. Both
        /// dictionaries must contain the dimension, and the field list must have an entry at
        /// iLevel, or the indexers throw.
        /// </summary>
        public Dimension(string sDimensionName,
                         int iLevel,
                         Dictionary<string, Dictionary<string, DimensionDetail>> aDimensionDetails,
                         Dictionary<string, List<string>> aDimensionFields,
                         Measure[] aMeasures)
        {
            _sDimensionName = sDimensionName;
            _iLevel = iLevel;
            _aDimensionDetails = aDimensionDetails;
            _aDimensionFields = aDimensionFields;
            // The level's field name is read from the ordered list, and every other field-level
            // setting below is read from that field's DimensionDetail.
            _sFieldName = aDimensionFields[_sDimensionName][iLevel];
            _sCaption = aDimensionDetails[_sDimensionName][_sFieldName].Caption;
            _sFormat = aDimensionDetails[_sDimensionName][_sFieldName].Format;
            _iFieldIndex = aDimensionDetails[_sDimensionName][_sFieldName].ColumnIndex;
            _eFieldType = aDimensionDetails[_sDimensionName][_sFieldName].ColumnDataType;
            _sLevelName = aDimensionDetails[_sDimensionName][_sFieldName].LevelName;
            // At level 0 there is no level above, so the parent field defaults to this level's own
            // field.
            _sParentFieldName = _sFieldName;

            if (iLevel > 0)
            {
                _sParentFieldName = aDimensionFields[_sDimensionName][iLevel - 1];
            }
                        
            // Each measure goes through Clone before being stored here; a null array turns off
            // measure calculation for this node altogether.
            if (aMeasures != null)
            {
                _aMeasures = new Measure[aMeasures.Length];
                for (int i = 0; i < aMeasures.Length; i++)
                {
                    _aMeasures[i] = aMeasures[i].Clone();
                }
            }
            else
            {
                _bCalculateMeasures = false;
            }
            
            // Only levels above the last one can be drilled into; the last level stays
            // non-expandable and gets no child counter.
            if (iLevel < aDimensionFields[_sDimensionName].Count - 1)
            {
                string sChildFieldName = aDimensionFields[_sDimensionName][iLevel];
                _iChildIndex = aDimensionDetails[_sDimensionName][sChildFieldName].ColumnIndex;
                _eChildType = aDimensionDetails[_sDimensionName][sChildFieldName].ColumnDataType;
                _oChildCounter = Utility.CreateChildCounter(_eChildType);
                _bExpandable = true;
            }

            // Member properties come from the parent field's details; only those flagged in
            // aEmitMemberProperty are copied, without a value, and each is marked as not yet
            // filled.
            if (_aDimensionDetails[_sDimensionName][_sParentFieldName].MemberProperties.Count > 0)
            {
                Dictionary<int, XolapCellSet.XolapMemberProperty> aExistingMemberProperties = _aDimensionDetails[_sDimensionName][_sParentFieldName].MemberProperties;
                _aMemberProperties = new Dictionary<int, XolapCellSet.XolapMemberProperty>();
                foreach (KeyValuePair<int, XolapCellSet.XolapMemberProperty> kvp in aExistingMemberProperties)
                {
                    if (_aDimensionDetails[_sDimensionName][_sParentFieldName].aEmitMemberProperty[kvp.Key])
                    {
                        // A new property object is built per node so values written by
                        // UpdateMeasures stay local to this node.
                        XolapCellSet.XolapMemberProperty oMemberProperty = new XolapCellSet.XolapMemberProperty();
                        oMemberProperty.DataColumn = kvp.Value.DataColumn;
                        oMemberProperty.Dimension = kvp.Value.Dimension;
                        oMemberProperty.Format = kvp.Value.Format;
                        oMemberProperty.Level = kvp.Value.Level;
                        oMemberProperty.Name = kvp.Value.Name;
                        oMemberProperty.UniqueName = kvp.Value.UniqueName;
                        _aMemberProperties.Add(kvp.Key, oMemberProperty);
                        _aMemberPropertyHasValue.Add(kvp.Key, false);
                    }
                }
            }
        }

        #endregion

        #region Properties

        public string DimensionName
        {
            get
            {
                return _sDimensionName;
            }
            set
            {
                _sDimensionName = value;
            }
        }

        public string FieldName
        {
            get
            {
                return _sFieldName;
            }
            set
            {
                _sFieldName = value;
            }
        }

        public string ParentFieldName
        {
            get
            {
                return _sParentFieldName;
            }
            set
            {
                _sParentFieldName = value;
            }
        }

        public string Caption
        {
            get
            {
                return _sCaption;
            }
            set
            {
                _sCaption = value;
            }
        }

        public string FieldFormat
        {
            get
            {
                return _sFormat;
            }
            set
            {
                _sFormat = value;
            }
        }

        public string SubDimensionName
        {
            get
            {
                return _sSubDimensionName;
            }
            set
            {
                _sSubDimensionName = value;
            }
        }

        public string LevelName
        {
            get
            {
                return _sLevelName;
            }
            set
            {
                _sLevelName = value;
            }
        }

        /// <summary>
        /// Null or empty values are ignored, so an element name already set is never cleared, for
        /// instance when Clone copies an unset name.
        /// </summary>
        public string DataRowElement
        {
            get
            {
                return _sDataRowElement;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _sDataRowElement = value;
                }
            }
        }

        /// <summary>
        /// Also sets _bTopMember, which is true only for a non-empty value; all top-member checks
        /// test that flag first.
        /// </summary>
        public string TopMember
        {
            get
            {
                return _sTopMember;
            }
            set
            {
                _sTopMember = value;
                _bTopMember = true;
                if (string.IsNullOrEmpty(value))
                {
                    _bTopMember = false;
                }
            }
        }

        public string[] DimensionNames
        {
            get
            {
                return _aDimensionNames;
            }
            set
            {
                _aDimensionNames = value;
            }
        }

        public int Level
        {
            get
            {
                return _iLevel;
            }
            set
            {
                _iLevel = value;
            }
        }

        public int FieldIndex
        {
            get
            {
                return _iFieldIndex;
            }
            set
            {
                _iFieldIndex = value;
            }
        }

        public int ChildIndex
        {
            get
            {
                return _iChildIndex;
            }
            set
            {
                _iChildIndex = value;
            }
        }

        public DataType FieldType
        {
            get
            {
                return _eFieldType;
            }
            set
            {
                _eFieldType = value;
            }
        }

        public DataType ChildType
        {
            get
            {
                return _eChildType;
            }
            set
            {
                _eChildType = value;
            }
        }

        public IChildCounter ChildCounter
        {
            get
            {
                return _oChildCounter;
            }
            set
            {
                _oChildCounter = value;
            }
        }

        public bool CubeTopLeftCorner
        {
            get
            {
                return _bCubeTopLeftCorner;
            }
            set
            {
                _bCubeTopLeftCorner = value;
            }
        }

        public bool IsColumn
        {
            get
            {
                return _bIsColumn;
            }
            set
            {
                _bIsColumn = value;
            }
        }

        public bool Expanded
        {
            get
            {
                return _bExpanded;
            }
            set
            {
                _bExpanded = value;
            }
        }

        public bool Expandable
        {
            get
            {
                return _bExpandable;
            }
            set
            {
                _bExpandable = value;
            }
        }

        public bool HasSubDimension
        {
            get
            {
                return _bHasSubDimension;
            }
            set
            {
                _bHasSubDimension = value;
            }
        }

        public bool CalculateMeasures
        {
            get
            {
                return _bCalculateMeasures;
            }
            set
            {
                _bCalculateMeasures = value;
            }
        }

        public bool IsFilterList
        {
            get
            {
                return _bIsFilterList;
            }
            set
            {
                _bIsFilterList = value;
            }
        }

        public bool FromDrill
        {
            get
            {
                return _bFromDrill;
            }
            set
            {
                _bFromDrill = value;
            }
        }

        /// <summary>
        /// Turning this on for a node whose parent field has member properties makes UpdateMeasures
        /// start collecting their values from data rows.
        /// </summary>
        public bool IsItemDimension
        {
            get
            {
                return _bIsItemDimension;
            }
            set
            {
                _bIsItemDimension = value;
                if (value && _aDimensionDetails[_sDimensionName][_sParentFieldName].MemberProperties.Count > 0)
                {
                    _bMemberPropertiesLoaded = false;
                }
            }
        }

        /// <summary>
        /// The setter stores a Clone of each measure, not the caller's objects; a null array throws
        /// on value.Length.
        /// </summary>
        public Measure[] Measures
        {
            get
            {
                return _aMeasures;
            }
            set
            {
                _aMeasures = new Measure[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    _aMeasures[i] = value[i].Clone();
                }
            }
        }
        
        public Dictionary<string, Dictionary<string, DimensionDetail>> DimensionDetails
        {
            get
            {
                return _aDimensionDetails;
            }
            set
            {
                _aDimensionDetails = value;
            }
        }

        public Dictionary<string, List<string>> DimensionFields
        {
            get
            {
                return _aDimensionFields;
            }
            set
            {
                _aDimensionFields = value;
            }
        }

        public Dimension SubDimension
        {
            get
            {
                return _oSubDimension;
            }
            set
            {
                _oSubDimension = value;
            }
        }

        /// <summary>
        /// The getter returns the working copy, while the setter keeps the assigned dimension as
        /// the template and accumulates into a clone of it.
        /// </summary>
        public Dimension Columns
        {
            get
            {
                return _oColumns;
            }
            set
            {
                _oBaseLineColumns = value;
                _oColumns = _oBaseLineColumns.Clone();
                _bHasColumns = true;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the chain of nested subdimensions following sCurrentDimensionName in
        /// aDimensionNames. For ["Product","Time","Region"] and current "Product", the position is
        /// 1, so a Time subdimension is created and then recurses with "Time" to add Region at
        /// position 2; at 3 the recursion stops.
        /// </summary>
        public void AddSubdimensions(string sCurrentDimensionName, 
                                     string[] aDimensionNames, 
                                     bool bIsColumn)
        {
            // With no cross-join list there is nothing to nest.
            if (aDimensionNames == null)
            {
                return;
            }
            // If sCurrentDimensionName is not in the list, the position stays 0 and the first name
            // is used. The array is indexed at this position without a bounds check, so a name
            // must follow the current one.
            int iDimensionPosition = 0;

            for (int i = 0; i < aDimensionNames.Length; i++)
            {
                if (sCurrentDimensionName.Equals(aDimensionNames[i]))
                {
                    iDimensionPosition = i + 1;
                    break;
                }
            }

            _bHasSubDimension = true;
            // Once a subdimension exists, measures are accumulated in the nested nodes and not in
            // this one.
            _bCalculateMeasures = false;
            _aDimensionNames = aDimensionNames;
            _sSubDimensionName = aDimensionNames[iDimensionPosition];
            // The new subdimension starts at level 0 and receives this node's measures, which its
            // constructor clones.
            _oSubDimension = Utility.CreateDimensionInstance(aDimensionNames[iDimensionPosition], 
                                                            0, 
                                                            _aDimensionDetails, 
                                                            _aDimensionFields, 
                                                            _aMeasures);
            _oSubDimension.DataRowElement = _sDataRowElement;
            _oSubDimension.IsFilterList = _bIsFilterList;
            _oSubDimension.IsColumn = bIsColumn;

            // The subdimension gets the column template, not the working copy, so its Columns
            // setter clones a fresh column dimension for it.
            if (_oColumns != null)
            {
                _oSubDimension.Columns = _oBaseLineColumns;
            }

            if (iDimensionPosition + 1 < aDimensionNames.Length)
            {
                _oSubDimension.AddSubdimensions(_sSubDimensionName,
                                                aDimensionNames,
                                                bIsColumn);
            }
        }

        /// <summary>
        /// Applies one drill path to this tree. aDrillParts holds one member unique name per
        /// cross-joined dimension, and the first part must belong to this dimension or the call
        /// does nothing.
        /// </summary>
        public void AddExpandedDimension(string sCurrentDimensionName, 
                                         string[] aDrillParts, 
                                         int iLevel, 
                                         bool bIsColumn)
        {
            if (aDrillParts[0].StartsWith(string.Format("[{0}]",_sDimensionName)))
            {                
                // The drill marks the final node expanded only when the path has exactly iLevel+1
                // parts; for example, 2 parts with iLevel 1 gives true.
                bool bIsExpanded = aDrillParts.Length - 1 == iLevel;
                AddExpandedChild(aDrillParts[0], 
                                 iLevel, 
                                 bIsExpanded, 
                                 aDrillParts, 
                                 0, 
                                 sCurrentDimensionName, 
                                 bIsColumn);
            }
        }

        /// <summary>
        /// Accumulates one data row into this node and everything below it. aValues is indexed by
        /// the column indexes held in the fields and member properties, so it must be long enough
        /// for all of them.
        /// </summary>
        public virtual void UpdateMeasures(object[] aValues)
        {
            // Property values are taken from the first row that has a non-null value for each
            // property. When a row adds no new value, collection stops for good.
            if (_bIsItemDimension && !_bMemberPropertiesLoaded && _aMemberProperties.Count > 0)
            {
                bool bMorePropsFound = false;
                foreach (KeyValuePair<int, XolapCellSet.XolapMemberProperty> kvp in _aMemberProperties)
                {
                    if (!_aMemberPropertyHasValue[kvp.Key] && aValues[kvp.Key] != null)
                    {
                        _aMemberProperties[kvp.Key].Value = General.UnBoxValueToString(aValues[kvp.Key]);
                        _aMemberPropertyHasValue[kvp.Key] = true;
                        bMorePropsFound = true;
                    }
                }

                if (!bMorePropsFound)
                {
                    _bMemberPropertiesLoaded = true;
                }
            }

            // An unexpanded but expandable node only counts distinct child keys; the children
            // themselves are not built.
            if (!_bExpanded && _bExpandable)
            {
                UpdateChildCount(aValues[_iChildIndex]);
            }
            if (_bCalculateMeasures && _aMeasures != null)
            {
                for (int i = 0; i < _aMeasures.Length; i++)
                {
                    _aMeasures[i].Update(aValues);
                }
            }

            // The column dimension sees every row of this node, giving this row's values split by
            // column members.
            if (_bHasColumns)
            {
                _oColumns.UpdateMeasures(aValues);
            }

            // Rows whose child column is null are not routed to any expanded child but still count
            // in this node's own measures above.
            if (_bExpanded && aValues[_iChildIndex] != null)
            {
                // Finds or creates the child for this row's key and accumulates the row there too,
                // so parent and child totals both include it.
                Dimension oDimension = AddExpanded(aValues[_iFieldIndex]);
                oDimension.UpdateMeasures(aValues);
            }

            if (_bHasSubDimension)
            {
                _oSubDimension.UpdateMeasures(aValues);
            }
        }

        /// <summary>
        /// Copies this node's configuration into a new instance obtained from the factory for
        /// _eFieldType. Metadata dictionaries and the name array are shared by reference, the child
        /// counter is created anew, and measures and columns pass through their cloning setters.
        /// </summary>
        public Dimension Clone()
        {
            Dimension oDimension = Utility.CreateDimensionInstance(_eFieldType);
            oDimension.DimensionDetails = _aDimensionDetails;
            oDimension.DimensionFields = _aDimensionFields;
            oDimension.DimensionNames = _aDimensionNames;
            oDimension.DimensionName = _sDimensionName;
            oDimension.FieldName = _sFieldName;
            oDimension.ParentFieldName = _sParentFieldName;
            oDimension.Caption = _sCaption;
            oDimension.FieldFormat = _sFormat;
            oDimension.Level = _iLevel;
            oDimension.LevelName = _sLevelName;
            oDimension.IsColumn = _bIsColumn;
            // The expanded state is copied only for drilled column nodes; other clones start
            // collapsed and so skip CloneExpanded below.
            if (_bFromDrill && _bIsColumn)
            {
                oDimension.Expanded = _bExpanded;
            }
            oDimension.Expandable = _bExpandable;
            oDimension.HasSubDimension = _bHasSubDimension;
            oDimension.CalculateMeasures = _bCalculateMeasures;
            oDimension.SubDimensionName = _sSubDimensionName;
            oDimension.IsFilterList = _bIsFilterList;
            oDimension.DataRowElement = _sDataRowElement;
            oDimension.TopMember = _sTopMember;
            oDimension.FieldType = _eFieldType;
            oDimension.FieldIndex = _iFieldIndex;
            oDimension.ChildIndex = _iChildIndex;
            oDimension.ChildType = _eChildType;
            // A new counter is created instead of sharing this node's counter, so child counts
            // start over in the clone.
            oDimension.ChildCounter = Utility.CreateChildCounter(_eChildType);
            // Set after DimensionDetails, DimensionName and ParentFieldName because this setter
            // reads the details under those two names.
            oDimension.IsItemDimension = _bIsItemDimension;
            
            if (oDimension.Expanded)
            {
                CloneExpanded(oDimension);
            }
            
            if (oDimension.HasSubDimension)
            {
                // Subdimensions are cloned recursively, so the whole nested chain below this node
                // is copied.
                oDimension.SubDimension = _oSubDimension.Clone();
            }
            
            if (_bHasColumns)
            {
                // Passing the template makes the clone's Columns setter build its own working copy
                // from it.
                oDimension.Columns = _oBaseLineColumns;
            }
            
            if (_bCalculateMeasures && _aMeasures != null)
            {
                oDimension.Measures = _aMeasures;
            }

            return oDimension;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Walks one drill part, one member key at a time, creating expanded children along the
        /// way. For "[Time].[All Time].[2020].[Q1]" on dimension Time the prefix is stripped to
        /// "[2020].[Q1]", key "2020" is added, and ".[Q1]" is passed to that child, which strips
        /// the dot and adds "Q1".
        /// </summary>
        protected void AddExpandedChild(string sDrill, 
                                      int iLevel,
                                      bool bIsExpanded,
                                      string[] aDrillParts, 
                                      int iDrillPos,
                                      string sCurrentDimensionName,
                                      bool bIsColumn)
        {
            // Marks this node as created by a drill, which Clone uses to decide whether to copy
            // the expanded state.
            _bFromDrill = true;
            // Nodes visited while processing the last drill part are marked expanded when the
            // drill asks for it; an already expanded node is left as it is.
            if (iDrillPos == aDrillParts.Length - 1 && !_bExpanded)
            {
                if (bIsExpanded)
                {
                    _bExpanded = true;
                }
            }

            string sAllDimension = string.Format(ALL_TEMPLATE, _sDimensionName);

            // A drill that names only the dimension or its All member adds no member; any
            // remaining parts are applied to the subdimension.
            if (sAllDimension.Equals(sDrill) 
                || sDrill.Equals(string.Format("[{0}]", _sDimensionName)))
            {
                if (aDrillParts.Length > iDrillPos + 1)
                {
                    AddExpandedSubDimension(sCurrentDimensionName, 
                                            aDrillParts, 
                                            iDrillPos + 1, 
                                            0,
                                            bIsColumn);
                }
                return;
            }

            // Leading dots remain after a parent removed its own key segment, as in ".[Q1]".
            if (sDrill[0] == '.')
            {
                sDrill = sDrill.Substring(1);
            }

            string sNewDrill = sDrill.Replace(sAllDimension + ".", "");

            string sKey = sDrill;

            // The key is the text between the first '[' and the first ']' of the remaining drill;
            // "[2020].[Q1]" gives "2020".
            if(sKey.IndexOf(']')>-1)
            {
                sKey  = sNewDrill.Substring(1, sNewDrill.IndexOf(']') - 1);                
            }

            bool bAdded = false;
            Dimension oDimension = AddExpanded(sKey, out bAdded);
            
            // Only a newly created child takes the drill settings, so repeating the same drill
            // leaves existing children unchanged.
            if (bAdded)
            {
                oDimension.IsColumn = bIsColumn;
                oDimension.Expanded = bIsExpanded;
                oDimension.TopMember = _sTopMember;
                oDimension.FromDrill = true;
            }
            
            // Removes the consumed key segment; an empty result means this drill part is fully
            // applied.
            sNewDrill = sNewDrill.Replace(string.Format("[{0}]", sKey), "");
            if (!string.IsNullOrEmpty(sNewDrill))
            {
                oDimension.AddExpandedChild(sNewDrill,
                                            iLevel + 1,
                                            bIsExpanded,
                                            aDrillParts,
                                            iDrillPos,
                                            sCurrentDimensionName,
                                            bIsColumn);
            }
            else
            {
                // With more parts left, the next part is applied to this child's subdimension,
                // starting again at level 0.
                if (iDrillPos + 1 < aDrillParts.Length)
                {
                    string sSubDimensionName = oDimension.SubDimension.DimensionName;
                    oDimension.AddExpandedSubDimension(sCurrentDimensionName, 
                                                       aDrillParts, 
                                                       iDrillPos + 1, 
                                                       0,
                                                       bIsColumn);
                }
            }
        }

        /// <summary>
        /// Appends a subdimension at the end of the nested chain, recursing until it reaches a node
        /// that has none.
        /// </summary>
        protected void AddSubDimension(string sDimensionName, int iLevel)
        {
            if (_bHasSubDimension)
            {
                _oSubDimension.AddSubDimension(sDimensionName, iLevel);
            }
            else
            {
                _bHasSubDimension = true;
                _sSubDimensionName = sDimensionName;
                _oSubDimension = Utility.CreateDimensionInstance(sDimensionName,
                                                                 iLevel, 
                                                                _aDimensionDetails,
                                                                _aDimensionFields,
                                                                 _aMeasures);
                _oSubDimension.DataRowElement = _sDataRowElement;
                _oSubDimension.IsFilterList = _bIsFilterList;
            }
        }

        /// <summary>
        /// Applies drill part iDrillPos to the subdimension when it names that dimension; parts
        /// naming any other dimension are ignored.
        /// </summary>
        protected void AddExpandedSubDimension(string sCurrentDimensionName, 
                                             string[] aDrill, 
                                             int iDrillPos, 
                                             int iLevel,
                                             bool bIsColumn)
        {
            string sSubDimension = string.Format("[{0}]", _sSubDimensionName);
            if (aDrill[iDrillPos].StartsWith(sSubDimension))
            {
                bool bIsExpanded = false;
                // Only the final drill part marks the path it creates as expanded.
                if (iDrillPos == aDrill.Length - 1)
                {
                    bIsExpanded = true;
                }
                _oSubDimension.AddExpandedChild(aDrill[iDrillPos],
                                                0,
                                                bIsExpanded,
                                    aDrill,
                                                iDrillPos,
                                                sCurrentDimensionName,
                                                bIsColumn);
            }
        }
                
        /// <summary>
        /// Writes this node's members into the cell set and its values into XML rows, recursing
        /// into subdimensions, columns and expanded children. Row label, column prefix and parent
        /// sort position describe the member being written; an empty row label means the All
        /// member. aParentMembers and aParentDimensionNames are shared across the recursion and
        /// rewritten per axis.
        /// </summary>
        public void GetDataInfoVersion(XmlElement eleDocument, 
                                       string sLeftPrefix,                                        
                                       string sColumnPrefix,
                                       XmlElement eleRow,
                                       bool bNewRow,
                                       bool bInColumns,
                                       string sRowLabel,
                                       string sRowLabelFormat,
                                       ref XolapCellSet xcs,
                                       ref Dictionary<int, Dictionary<int, string>> aParentDimensionNames,
                                       string sParentSortPosition,
                                       ref Dictionary<int, List<XolapCellSet.XolapMember>> aParentMembers,
                                       Dimension oParentColumns)
        {
            
            // An expandable node with no measures, no subdimension, no counted children and no
            // columns produces no output.
            if (_aMeasures == null 
                && _oSubDimension == null
                && ChildCount == 0
                && _bExpandable
                && _oColumns == null)
            {
                return;
            }

            // Axis 1 is rows and axis 0 is columns, matching the indexes used on xcs.Axes.
            int iAxis = 1;
            
            if (bInColumns)
            {
                iAxis = 0;
            }

            if (iAxis == 1 && (string.IsNullOrEmpty(sLeftPrefix)))
            {
                sLeftPrefix = string.Format(ALL_TEMPLATE, _sDimensionName);
            }

            // The default level name is "[Dimension].[Level]", and the unique name is the prefix
            // of the axis being written.
            string sLabel = sRowLabel;
            string sLevelName = string.Format("[{0}].[{1}]", _sDimensionName, _sLevelName);
            string sUniqueName = sLeftPrefix;
            if (iAxis == 0)
            {
                sUniqueName = sColumnPrefix;
            }
            // Without a label this is the All member: for Time the caption is "All Time", the
            // level "[Time].[(All)]" and the unique name "[Time].[All Time]".
            if (string.IsNullOrEmpty(sLabel))
            {
                sLabel = string.Format("All {0}", _sDimensionName);
                sLevelName = string.Format("[{0}].[(All)]", _sDimensionName);
                sUniqueName = string.Format(ALL_TEMPLATE, _sDimensionName);
            }
            
            // The top member itself is reported at the All level.
            if (_bTopMember && sUniqueName.Equals(_sTopMember))
            {
                sLevelName = string.Format("[{0}].[(All)]", _sDimensionName);
            }
            
            if (_bHasSubDimension)
            {                
                // Rebuilds the parent dimension names from the stored parent members up to the
                // first member of this dimension, then drops that member and everything after it,
                // so sibling calls replace earlier entries instead of stacking. For members
                // [Product ..., Time ...] with this dimension Time, names become {0:"Product"} and
                // only the Product member remains.
                if (aParentMembers.ContainsKey(iAxis) && aParentMembers[iAxis].Count > 0)
                {
                    aParentDimensionNames[iAxis] = new Dictionary<int, string>();
                    int iDimensionPosition = -1;
                    for (int i = 0; i < aParentMembers[iAxis].Count; i++)
                    {
                        if (aParentMembers[iAxis][i].UniqueName.StartsWith(string.Format("[{0}]", _sDimensionName)))
                        {
                            iDimensionPosition = i;
                            break;
                        }
                        // Takes the text between the leading '[' and the first ']', so
                        // "[Product].[All Product]" gives "Product".
                        string sDimension = aParentMembers[iAxis][i].UniqueName.Substring(1, aParentMembers[iAxis][i].UniqueName.IndexOf("]") - 1);
                        aParentDimensionNames[iAxis].Add(aParentDimensionNames[iAxis].Count, sDimension);
                    }
                    if (iDimensionPosition > -1)
                    {
                        aParentMembers[iAxis].RemoveRange(iDimensionPosition, aParentMembers[iAxis].Count - iDimensionPosition);
                    }
                }
                                
                // The entries for iAxis must exist here even when the block above did not run.
                aParentMembers[iAxis].Add(CreateXolapMember(sLabel, iAxis, sUniqueName, sLevelName));
                aParentDimensionNames[iAxis].Add(aParentDimensionNames[iAxis].Count, _sDimensionName);
                // The subdimension receives this member's unique name followed by "*" as its
                // parent sort position.
                string sParentPosition = string.Format("{0}*", sUniqueName);
                StringBuilder sbParentDimensionAlls = new StringBuilder();
                for (int i = 0; i < aParentDimensionNames[iAxis].Count; i++)
                {
                    // Collects one All label per parent dimension, for example "[All Product]*[All
                    // Time]*".
                    sbParentDimensionAlls.AppendFormat("[All {0}]*", aParentDimensionNames[iAxis][i]);
                }
                // With a parent sort position and an existing row, the row is rewritten for this
                // member; otherwise a row is set up from this node's prefix and label.
                if (!string.IsNullOrEmpty(sParentSortPosition) && eleRow != null)
                {
                    SetupXmlOutputRow(ref eleDocument,
                                         ref eleRow, "", "", "",
                                         sParentSortPosition, "",
                                         aParentMembers, iAxis);
                }
                else
                {
                    SetupXmlOutputRow(ref eleDocument,
                                         ref eleRow, sLeftPrefix, sRowLabel, sRowLabelFormat,
                                         "", sbParentDimensionAlls.ToString(), 
                                         aParentMembers, iAxis);
                }
                // The subdimension starts at its All member (empty label and column prefix) and
                // gets no parent columns.
                _oSubDimension.GetDataInfoVersion(eleDocument,
                                                    sLeftPrefix, "",
                                                    eleRow,
                                                    bNewRow,
                                                    bInColumns, "", "",
                                                    ref xcs,
                                                    ref aParentDimensionNames,
                                                    sParentPosition,
                                                    ref aParentMembers,
                                                    null);
            }
            else if (!string.IsNullOrEmpty(sParentSortPosition) && eleRow != null)
            {
                SetupXmlOutputRow(ref eleDocument,
                                     ref eleRow, "", "", "",
                                     sParentSortPosition, "",
                                     aParentMembers, iAxis);
            }

            // A node with a subdimension adds no position of its own; the innermost node adds the
            // combined position.
            bool bAddValue = true;

            if (_bHasSubDimension)
            {
                bAddValue = false;
            }
            // On the column axis a position is skipped if one already exists for the same parent
            // members and this member. For "[Product].[All Product]-[Time].[All Time].[2020]", a
            // position whose members are Product, that Time member and a measure matches, because
            // the last member of each position is left out of the comparison.
            if (iAxis == 0 && xcs.Axes[0].Positions.Count > 0)
            {
                string sMemberUniqueName = "";
                for (int i = 0; i < aParentMembers[iAxis].Count; i++)
                {
                    sMemberUniqueName = sMemberUniqueName + aParentMembers[iAxis][i].UniqueName + "-";
                }
                sMemberUniqueName = sMemberUniqueName + sUniqueName;

                for (int i = 0; i < xcs.Axes[0].Positions.Count; i++)
                {

                    XolapCellSet.XolapPosition oPosition = (XolapCellSet.XolapPosition)xcs.Axes[0].Positions[i];
                    string sLastMemberName = "";
                    for (int j = 0; j < oPosition.Members.Count - 1; j++)
                    {
                        if (j > 0)
                        {
                            sLastMemberName += "-";
                        }
                        sLastMemberName += oPosition.Members[j].UniqueName;
                    }
                    if (sMemberUniqueName.Equals(sLastMemberName))
                    {
                        bAddValue = false;
                        break;
                    }
                    if (!bAddValue)
                    {
                        break;
                    }
                }
            }

            // Nodes of the subclass with this exact type name never add positions.
            if (GetType().Name.Equals("EmptyLeftDimension"))
            {
                bAddValue = false;
            }

            if (bAddValue)
            { 
                // Hierarchies are registered only on calls without a row label; AddHierarchy
                // reports whether a name is still missing, and each name is added at most once per
                // axis.
                if (string.IsNullOrEmpty(sRowLabel))
                {
                    for (int i = 0; i < aParentDimensionNames[iAxis].Count; i++)
                    {
                        if (AddHierarchy(aParentDimensionNames[iAxis][i], ref xcs, iAxis))
                        {
                            XolapCellSet.XolapHierarchy oHierarchy = new XolapCellSet.XolapHierarchy();
                            oHierarchy.UniqueName = aParentDimensionNames[iAxis][i];
                            xcs.Axes[iAxis].Set.Hierarchies.Add(oHierarchy);
                        }
                    }

                    if (AddHierarchy(_sDimensionName, ref xcs, iAxis))
                    {
                        XolapCellSet.XolapHierarchy oHierarchy = new XolapCellSet.XolapHierarchy();
                        oHierarchy.UniqueName = _sDimensionName;
                        xcs.Axes[iAxis].Set.Hierarchies.Add(oHierarchy);
                    }
                    if (iAxis == 0)
                    {
                        if (AddHierarchy("Measures", ref xcs, 0))
                        {
                            XolapCellSet.XolapHierarchy oHierarchy = new XolapCellSet.XolapHierarchy();
                            oHierarchy.UniqueName = "Measures";
                            xcs.Axes[0].Set.Hierarchies.Add(oHierarchy);
                        }                        
                    }
                }           

                // On columns, one position is added per emitted measure, made of copies of the
                // parent members, this member and the measure member.
                if (bInColumns && _bCalculateMeasures && _aMeasures != null)
                {
                    // With a top member set, only members whose unique name starts with it are
                    // written; for "[Time].[All Time].[2020]", "[Time].[All Time].[2020].[Q1]"
                    // passes but "[Time].[All Time].[2021]" does not.
                    if (!_bTopMember || _bTopMember && !string.IsNullOrEmpty(sUniqueName) && sUniqueName.StartsWith(_sTopMember))
                    {
                        for (int i = 0; i < _aMeasures.Length; i++)
                        {
                            if (_aMeasures[i].Emit)
                            {
                                XolapCellSet.XolapPosition oPosition = new XolapCellSet.XolapPosition();
                                if (aParentMembers.ContainsKey(iAxis))
                                {
                                    // Parent members are copied, including their property lists,
                                    // so each position owns separate member objects.
                                    for (int j = 0; j < aParentMembers[iAxis].Count; j++)
                                    {
                                        XolapCellSet.XolapMember oMember = new XolapCellSet.XolapMember();
                                        oMember.Caption = aParentMembers[iAxis][j].Caption;
                                        oMember.ChildCount = aParentMembers[iAxis][j].ChildCount;
                                        oMember.DrilledDown = aParentMembers[iAxis][j].DrilledDown;
                                        oMember.Format = aParentMembers[iAxis][j].Format;
                                        oMember.FullName = aParentMembers[iAxis][j].FullName;
                                        oMember.LevelDepth = aParentMembers[iAxis][j].LevelDepth;
                                        oMember.LevelName = aParentMembers[iAxis][j].LevelName;
                                        oMember.UniqueName = aParentMembers[iAxis][j].UniqueName;
                                        oMember.MemberProperties = CopyMemberProperties(aParentMembers[iAxis][j].MemberProperties);
                                        oPosition.Members.Add(oMember);
                                    }
                                }
                                XolapCellSet.XolapMember oChildMember = new XolapCellSet.XolapMember();
                                oChildMember.Caption = sLabel;
                                oChildMember.ChildCount = ChildCount;
                                oChildMember.DrilledDown = _bExpanded;
                                oChildMember.Format = sRowLabelFormat;
                                // Row-axis members get no full name; column members use the unique
                                // name.
                                if (iAxis == 1)
                                {
                                    oChildMember.FullName = null;
                                }
                                else
                                {
                                    oChildMember.FullName = sUniqueName;
                                }
                                // Depth counts the levels below the All member, so "[Time].[All
                                // Time].[2020]" has depth 1.
                                oChildMember.LevelDepth = Depth(sUniqueName);
                                oChildMember.LevelName = sLevelName;
                                oChildMember.UniqueName = sUniqueName;
                                oChildMember.MemberProperties = CopyMemberProperties(_aMemberProperties);
                                oPosition.Members.Add(oChildMember);
                                oPosition.Members.Add(GetMeasureMember(_aMeasures[i].Name, sColumnPrefix, _aMeasures[i].Format));
                                xcs.Axes[iAxis].Positions.Add(oPosition);
                            }
                        }
                    }
                }
                else
                {
                    // Without measures on columns, a single position holding the parent members
                    // and this member is added.
                    if (!_bTopMember || _bTopMember && !string.IsNullOrEmpty(sUniqueName) && sUniqueName.StartsWith(_sTopMember))
                    {
                        XolapCellSet.XolapPosition oPosition = new XolapCellSet.XolapPosition();
                        if (aParentMembers.ContainsKey(iAxis))
                        {
                            for (int j = 0; j < aParentMembers[iAxis].Count; j++)
                            {
                                XolapCellSet.XolapMember oMember = new XolapCellSet.XolapMember();
                                oMember.Caption = aParentMembers[iAxis][j].Caption;
                                oMember.ChildCount = aParentMembers[iAxis][j].ChildCount;
                                oMember.DrilledDown = aParentMembers[iAxis][j].DrilledDown;
                                oMember.Format = aParentMembers[iAxis][j].Format;
                                oMember.FullName = aParentMembers[iAxis][j].FullName;
                                oMember.LevelDepth = aParentMembers[iAxis][j].LevelDepth;
                                oMember.LevelName = aParentMembers[iAxis][j].LevelName;
                                oMember.UniqueName = aParentMembers[iAxis][j].UniqueName;
                                oMember.MemberProperties = CopyMemberProperties(aParentMembers[iAxis][j].MemberProperties);
                                oPosition.Members.Add(oMember);
                            }
                        }
                        XolapCellSet.XolapMember oChildMember = new XolapCellSet.XolapMember();
                        oChildMember.Caption = sLabel;
                        oChildMember.ChildCount = ChildCount;
                        oChildMember.DrilledDown = _bExpanded;
                        oChildMember.Format = sRowLabelFormat;
                        if (iAxis == 1)
                        {
                            oChildMember.FullName = null;
                        }
                        else
                        {
                            oChildMember.FullName = sUniqueName;
                        }
                        oChildMember.LevelDepth = Depth(sUniqueName);
                        oChildMember.LevelName = sLevelName;
                        oChildMember.UniqueName = sUniqueName;
                        oChildMember.MemberProperties = CopyMemberProperties(_aMemberProperties);
                        oPosition.Members.Add(oChildMember);

                        xcs.Axes[iAxis].Positions.Add(oPosition);
                    }
                }
            }
            // Cell values for columns are written as attributes on the current row, defaulting the
            // column prefix to this dimension's All member.
            if (bInColumns)
            {
                if (string.IsNullOrEmpty(sColumnPrefix))
                {
                    sColumnPrefix = string.Format(ALL_TEMPLATE, _sDimensionName);
                }
                if (_bCalculateMeasures && _aMeasures != null)
                {
                    // The attribute key starts with the parent column members joined by "-",
                    // giving names such as "[Product].[All Product]-[Time].[All
                    // Time].[2020]-[Measures].[Sales]" before XML encoding.
                    string sKeyPrefix = "";
                    if (iAxis == 0)
                    {
                        if (aParentMembers.ContainsKey(iAxis))
                        {
                            if (aParentMembers[iAxis].Count > 0)
                            {
                                for (int i = 0; i < aParentMembers[iAxis].Count; i++)
                                {
                                    sKeyPrefix = sKeyPrefix + aParentMembers[iAxis][i].UniqueName + "-";
                                }
                            }
                        }
                    }
                    for (int i = 0; i < _aMeasures.Length; i++)
                    {
                        if (_aMeasures[i].Emit)
                        {
                            // Calculated measures receive the whole measure array so they can be
                            // computed from the other measures of this node.
                            if (_aMeasures[i].IsCalculated)
                            {
                                eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("{2}{0}-[Measures].[{1}]",
                                                                                sColumnPrefix,
                                                                                _aMeasures[i].Name,
                                                                                sKeyPrefix)),
                                                    _aMeasures[i].GetString(_aMeasures));
                            }
                            else if (oParentColumns != null && _aMeasures[i].IsPercentOfTotal)
                            {                                                                
                                // Percent-of-total uses the parent columns' measure at the same
                                // index as the total, so both measure arrays must be in the same
                                // order.
                                object oPercentTotal = oParentColumns.Measures[i].GetValue();
                                string sPercentValue = _aMeasures[i].GetString(oPercentTotal);
                                eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("{2}{0}-[Measures].[{1}]",
                                                                                sColumnPrefix,
                                                                                _aMeasures[i].Name,
                                                                                sKeyPrefix)),
                                                    sPercentValue);
                            }
                            else
                            {
                                eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("{2}{0}-[Measures].[{1}]",
                                                                                sColumnPrefix,
                                                                                _aMeasures[i].Name,
                                                                                sKeyPrefix)),
                                                    _aMeasures[i].GetString());
                            }
                        }
                    }
                }
            }
            if (_bHasColumns)
            {
                // Column dimensions write into a row, so one is created first when the caller did
                // not supply it.
                if (eleRow == null)
                {
                    SetupXmlOutputRow(ref eleDocument,
                                         ref eleRow, sLeftPrefix, sRowLabel, sRowLabelFormat,
                                         sParentSortPosition, "", aParentMembers, iAxis);
                }
                // The columns write their cells into this node's row, with bInColumns true and
                // bNewRow false.
                _oColumns.GetDataInfoVersion(eleDocument,
                                            sLeftPrefix,
                                            sColumnPrefix,
                                            eleRow,
                                            false,
                                            true, "", "",
                                            ref xcs,
                                            ref aParentDimensionNames,
                                            sParentSortPosition,
                                            ref aParentMembers, oParentColumns);
            }
            // Measures on a row-only node are written directly as "[Measures].[Name]" attributes,
            // while the measure headers go to axis 0.
            if (_bCalculateMeasures && !bInColumns && !(_bHasColumns) && _aMeasures != null)
            {
                if (eleRow == null)
                {
                    SetupXmlOutputRow(ref eleDocument,
                                         ref eleRow, sLeftPrefix, sRowLabel, sRowLabelFormat,
                                         sParentSortPosition, "", aParentMembers, iAxis);
                }
                if (AddHierarchy("Measures", ref xcs, 0))
                {
                    XolapCellSet.XolapHierarchy oHierarchy = new XolapCellSet.XolapHierarchy();
                    oHierarchy.UniqueName = "Measures";
                    xcs.Axes[0].Set.Hierarchies.Add(oHierarchy);
                }
                for (int i = 0; i < _aMeasures.Length; i++)
                {
                    if (_aMeasures[i].Emit)
                    {
                        // Measure positions are added to axis 0 until their count equals the
                        // number of emitted measures, so only the first row adds them. With 2
                        // emitted measures and an empty axis, counts 0 and 1 add positions and
                        // later rows see 2 and skip.
                        if (xcs.Axes[0].Positions.Count != _aMeasures.Count(oMeasure => oMeasure.Emit))
                        {
                            XolapCellSet.XolapPosition oPosition = new XolapCellSet.XolapPosition();
                            oPosition.Members.Add(
                                GetMeasureMember(_aMeasures[i].Name, sColumnPrefix, _aMeasures[i].Format));
                            xcs.Axes[0].Positions.Add(oPosition);
                        }
                        if (_aMeasures[i].IsCalculated)
                        {
                            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("[Measures].[{1}]",
                                                                            sColumnPrefix,
                                                                            _aMeasures[i].Name)),
                                                _aMeasures[i].GetString(_aMeasures));
                        }
                        else if (oParentColumns != null && _aMeasures[i].IsPercentOfTotal)
                        {
                            object oPercentTotal = oParentColumns.Measures[i].GetValue();
                            string sPercentValue = _aMeasures[i].GetString(oPercentTotal);
                            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("[Measures].[{1}]",
                                                                            sColumnPrefix,
                                                                            _aMeasures[i].Name)),
                                                sPercentValue);
                        }
                        else
                        {
                            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("[Measures].[{1}]",
                                                                            sColumnPrefix,
                                                                            _aMeasures[i].Name)),
                                                _aMeasures[i].GetString());
                        }
                    }
                }
            }

            // For columns, children write into this same row; for rows, eleNewRow stays null so
            // each child sets up its own row.
            if (_bExpanded)
            {
                XmlElement eleNewRow = null;
                if (bInColumns)
                {
                    eleNewRow = eleRow;
                }
                if (bInColumns)
                {
                    GetExpandedItemsMeasures(eleDocument, sUniqueName, sColumnPrefix, eleNewRow,
                                            bNewRow, true,
                                            ref xcs, ref aParentDimensionNames, sParentSortPosition, ref aParentMembers, oParentColumns);
                }
                else if (!_bHasColumns)
                {
                    // Without columns, this node is the parent for percent-of-total; with columns,
                    // the working column dimension is.
                    GetExpandedItemsMeasures( eleDocument, sUniqueName, sColumnPrefix, eleNewRow, 
                                              bNewRow, bInColumns,
                                              ref xcs, ref aParentDimensionNames, sParentSortPosition, ref aParentMembers, this);
                }
                else
                {
                    GetExpandedItemsMeasures(eleDocument, sUniqueName, sColumnPrefix, eleNewRow,
                                             bNewRow, bInColumns, 
                                             ref xcs, ref aParentDimensionNames, sParentSortPosition, ref aParentMembers, _oColumns);
                }
            }
        }

        /// <summary>
        /// Convenience overload that discards whether the child was newly created.
        /// </summary>
        protected virtual Dimension AddExpanded(object oKey)
        {
            bool bNewlyAdded = false;
            return AddExpanded(oKey, out bNewlyAdded);
        }

        /// <summary>
        /// Delegates to the counter created for the child column's data type; only called for
        /// unexpanded expandable nodes.
        /// </summary>
        protected void UpdateChildCount(object oKey)
        {
            _oChildCounter.UpdateChildCount(oKey);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds the member for one measure, using "#,##0.##" when no format is given. The unique
        /// name is built from the caption alone, for example "[Measures].[Sales]".
        /// </summary>
        protected XolapCellSet.XolapMember GetMeasureMember(string sCaption, string sColumnPrefix, string sFormat)
        {
            XolapCellSet.XolapMember oMember = new XolapCellSet.XolapMember();
            oMember.Caption = sCaption;
            oMember.ChildCount = 0;
            oMember.DrilledDown = false;
            if (string.IsNullOrEmpty(sFormat))
            {
                oMember.Format = "#,##0.##";
            }
            else
            {
                oMember.Format = sFormat;
            }
            oMember.FullName = "";
            oMember.LevelDepth = 0;
            oMember.LevelName = "[Measures].[MeasuresLevel]";
            oMember.UniqueName = string.Format("[Measures].[{1}]", sColumnPrefix, sCaption);

            return oMember;
        }

        /// <summary>
        /// Creates or updates the XML row for this node and writes the drill, depth, sort and
        /// caption attributes. An existing row with no parent dimensions string is left untouched;
        /// a missing row is created with _sDataRowElement and appended to the document element.
        /// </summary>
        protected void SetupXmlOutputRow(ref XmlElement eleDocument,
                                         ref XmlElement eleRow,
                                         string sLeftPrefix,
                                         string sRowLabel,
                                         string sRowLabelFormat,
                                         string sParentDimensions,
                                         string sParentDimensionAlls,
                                         Dictionary<int, List<XolapCellSet.XolapMember>> aParentMembers,
                                         int iAxis)
        {
            if (eleRow != null && string.IsNullOrEmpty(sParentDimensions))
            {
                return;
            }

            if (string.IsNullOrEmpty(sLeftPrefix))
            {
                sLeftPrefix = string.Format(ALL_TEMPLATE, _sDimensionName);
            }

            bool bNewRow = false;
            if (eleRow == null)
            {
                bNewRow = true;
                eleRow = eleDocument.OwnerDocument.CreateElement(_sDataRowElement);
                eleDocument.OwnerDocument.DocumentElement.AppendChild(eleRow);
            }

            // Nodes of the subclass with this type name get an empty row and no attributes.
            if (GetType().Name.Equals("EmptyLeftDimension"))
            {
                return;
            }

            // Removes this dimension's name prefix, so "[Time].[All Time].[2020]" becomes "[All
            // Time].[2020]" for the sort position.
            string sPosition = sLeftPrefix.Replace(string.Format("[{0}].", _sDimensionName), "");

            string sDimensionAlls = "";
            string sPrefixForDrill = "";
            StringBuilder sbPrefixForDrill = new StringBuilder();

            if (aParentMembers != null && aParentMembers.ContainsKey(iAxis))
            {
                // Walks parent members until the first one belonging to this dimension. Each
                // parent unique name must contain "].[" for the dimension name to be cut out.
                for (int i = 0; i < aParentMembers[iAxis].Count; i++)
                {
                    string sParentDimension = aParentMembers[iAxis][i].UniqueName.Substring(1, aParentMembers[iAxis][i].UniqueName.IndexOf("].[") - 1);
                    if (sParentDimension.Equals(_sDimensionName))
                    {
                        break;
                    }
                    sbPrefixForDrill.AppendFormat("{0}*", aParentMembers[iAxis][i].UniqueName);
                    sDimensionAlls = sDimensionAlls + aParentMembers[iAxis][i].UniqueName.Replace(string.Format("[{0}].", sParentDimension), "") + "*";
                    // Parent attributes are written only on rows created in this call, so existing
                    // rows keep their parent values.
                    if (bNewRow)
                    {
                        eleRow.SetAttribute("rdFilterPosition",
                                            aParentMembers[iAxis][i].UniqueName);
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdDrilledDown-[{0}]",
                                                                  sParentDimension)),
                                            aParentMembers[iAxis][i].DrilledDown.ToString());
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdDrilldownPosition-[{0}]",
                                                                  sParentDimension)),
                                            aParentMembers[iAxis][i].UniqueName);
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdChildCount-[{0}]",
                                                                  sParentDimension)),
                                            aParentMembers[iAxis][i].ChildCount.ToString());
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdDepth-[{0}]",
                                                                  sParentDimension)),
                                            Depth(aParentMembers[iAxis][i].UniqueName).ToString());
                        eleRow.SetAttribute("rdSortPosition",
                                            aParentMembers[iAxis][i].UniqueName.Replace(string.Format("[{0}].", sParentDimension), ""));
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdUniqueName-[{0}]",
                                                                  sParentDimension)),
                                            aParentMembers[iAxis][i].UniqueName);
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("[{0}]",
                                                                  sParentDimension)),
                                            aParentMembers[iAxis][i].Caption);
                    }
                }
            }
                        
            sPrefixForDrill = sbPrefixForDrill.ToString();

            // rdFilterPosition is written several times and the last write wins: parent member,
            // then this All member, then the prefix for filter lists.
            eleRow.SetAttribute("rdFilterPosition",
                                            string.Format(ALL_TEMPLATE, _sDimensionName));
            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdDrilledDown-[{0}]",
                                                      _sDimensionName)),
                                _bExpanded.ToString());
            // The drill position is the parent unique names, each followed by "*", then this
            // node's prefix.
            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdDrilldownPosition-[{0}]",
                                                      _sDimensionName)),
                                sPrefixForDrill + sLeftPrefix);
            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdChildCount-[{0}]",
                                                      _sDimensionName)),
                                ChildCount.ToString());
            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdDepth-[{0}]",
                                                      _sDimensionName)),
                                Depth(sLeftPrefix).ToString());
            // The sort position is the parent positions without their dimension prefixes followed
            // by this one, for example "[All Product].[Bikes]*[All Time].[2020]".
            eleRow.SetAttribute("rdSortPosition",
                                string.Format("{1}{0}",
                                                sPosition,
                                                sDimensionAlls));
                        
            if (!string.IsNullOrEmpty(sRowLabelFormat))
            {
                eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdFormat-[{0}]",
                                                          _sDimensionName)),
                                    sRowLabelFormat);
            }

            // Item dimensions add one name and one value attribute per member property, keyed by
            // the property's unique name.
            if (_bIsItemDimension && _aMemberProperties.Count > 0)
            {
                foreach (KeyValuePair<int, XolapCellSet.XolapMemberProperty> kvp in _aMemberProperties)
                {
                    if (kvp.Value != null)
                    {
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdPropName-{0}", kvp.Value.UniqueName)), kvp.Value.UniqueName);
                        eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdPropValue-{0}", kvp.Value.UniqueName)), kvp.Value.Value);
                    }
                }
            }

            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("rdUniqueName-[{0}]",
                                                      _sDimensionName)),
                                sLeftPrefix);

            string sCaption = sRowLabel;
            if (string.IsNullOrEmpty(sRowLabel))
            {
                sCaption = "All " + _sDimensionName;
            }

            eleRow.SetAttribute(Utility.XmlEncodeName(string.Format("[{0}]",
                                                      _sDimensionName)),
                                sCaption);

            // Filter lists record a depth one less than Depth, left empty at depth 0; "[Time].[All
            // Time].[2020]" gives "0".
            if (_bIsFilterList)
            {
                string sFilterDimensionDepth = "";
                int iDepth = Depth(sLeftPrefix);
                if (iDepth > 0)
                {
                    sFilterDimensionDepth = (iDepth - 1).ToString();
                }
                eleRow.SetAttribute("rdFilterDimension", _sDimensionName);
                eleRow.SetAttribute("rdFilterDepth", sFilterDimensionDepth);
                eleRow.SetAttribute("rdFilterPosition", sLeftPrefix);
            }
            // Rows outside the top member are removed from the document after being built; the
            // caller's eleRow still refers to the removed element.
            if (_bTopMember)
            {
                string sAttributeName = Utility.XmlEncodeName(string.Format("rdUniqueName-[{0}]", _sDimensionName));
                if (!eleRow.GetAttribute(sAttributeName).StartsWith(_sTopMember))
                {
                    eleDocument.OwnerDocument.DocumentElement.RemoveChild(eleRow);
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds this node's member for the parent-member chain with the current child count,
        /// expanded state and a copy of the member properties.
        /// </summary>
        protected XolapCellSet.XolapMember CreateXolapMember(string sCaption, int iAxis, string sUniqueName, string sLevelName)
        {
            XolapCellSet.XolapMember oMember = new XolapCellSet.XolapMember();
            oMember.Caption = sCaption;
            oMember.ChildCount = ChildCount;
            oMember.DrilledDown = _bExpanded;
            oMember.Format = _sFormat;
            if (iAxis == 1)
            {
                oMember.FullName = null;
            }
            else
            {
                oMember.FullName = sUniqueName;
            }
            oMember.LevelDepth = Depth(sUniqueName);
            oMember.LevelName = sLevelName;
            oMember.UniqueName = sUniqueName;
            oMember.MemberProperties = CopyMemberProperties(_aMemberProperties);
            return oMember;
        }

        /// <summary>
        /// Returns true when no hierarchy with this name exists yet on the axis; it only checks,
        /// and callers do the adding.
        /// </summary>
        protected bool AddHierarchy(string sHierarchyName, ref XolapCellSet xcs, int iAxis)
        {
            for (int i = 0; i < xcs.Axes[iAxis].Set.Hierarchies.Count; i++)
            {
                if (sHierarchyName.Equals(xcs.Axes[iAxis].Set.Hierarchies[i].UniqueName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Separator between unique-name parts, used by Depth.
        /// </summary>
        protected static string[] DEPTH_COUNT = new string[] { "].[" };

        /// <summary>
        /// Counts the levels below the All member. Splitting "[Time].[All Time].[2020].[Q1]" on
        /// "].[" gives 4 parts, so the depth is 2; two or fewer parts, or an empty string, give 0.
        /// </summary>
        protected int Depth(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }
            string[] aDepths = s.Split(DEPTH_COUNT, StringSplitOptions.RemoveEmptyEntries);
            int iDepth = 0;
            if (aDepths != null && aDepths.Length > 2)
            {
                iDepth = aDepths.Length - 2;
            }
            if (iDepth < 0)
            {
                iDepth = 0;
            }
            return iDepth;
        }


        /// <summary>
        /// Returns the argument itself when it is null or empty; otherwise returns a new list of
        /// new property objects with the same values.
        /// </summary>
        protected List<XolapCellSet.XolapMemberProperty> CopyMemberProperties(List<XolapCellSet.XolapMemberProperty> aMemberProperties)
        {
            List<XolapCellSet.XolapMemberProperty> aProperties = new List<XolapCellSet.XolapMemberProperty>();
            if (aMemberProperties == null || aMemberProperties.Count == 0)
            {
                return aMemberProperties;
            }

            foreach (XolapCellSet.XolapMemberProperty mp in aMemberProperties)
            {
                XolapCellSet.XolapMemberProperty oMemberProperty = new XolapCellSet.XolapMemberProperty();
                oMemberProperty.DataColumn = mp.DataColumn;
                oMemberProperty.Dimension = mp.Dimension;
                oMemberProperty.Format = mp.Format;
                oMemberProperty.Level = mp.Level;
                oMemberProperty.Name = mp.Name;
                oMemberProperty.UniqueName = mp.UniqueName;
                oMemberProperty.Value = mp.Value;
                aProperties.Add(oMemberProperty);
            }
            return aProperties;
        }

        /// <summary>
        /// Turns the indexed properties into a new list of copies, in dictionary enumeration order,
        /// so later value changes on this node do not reach emitted members; null or empty input
        /// gives an empty list.
        /// </summary>
        protected List<XolapCellSet.XolapMemberProperty> CopyMemberProperties(Dictionary<int, XolapCellSet.XolapMemberProperty> aMemberProperties)
        {
            List<XolapCellSet.XolapMemberProperty> aProperties = new List<XolapCellSet.XolapMemberProperty>();
            if (aMemberProperties == null || aMemberProperties.Count == 0)
            {
                return aProperties;
            }

            foreach (KeyValuePair<int, XolapCellSet.XolapMemberProperty> kvp in aMemberProperties)
            {
                XolapCellSet.XolapMemberProperty oMemberProperty = new XolapCellSet.XolapMemberProperty();
                oMemberProperty.DataColumn = kvp.Value.DataColumn;
                oMemberProperty.Dimension = kvp.Value.Dimension;
                oMemberProperty.Format = kvp.Value.Format;
                oMemberProperty.Level = kvp.Value.Level;
                oMemberProperty.Name = kvp.Value.Name;
                oMemberProperty.UniqueName = kvp.Value.UniqueName;
                oMemberProperty.Value = kvp.Value.Value;
                aProperties.Add(oMemberProperty);
            }
            return aProperties;
        }
        

        protected static char[] TRIM_START = new char[] { '[' };
        protected static char[] TRIM_END = new char[] { ']' };
    }
}
