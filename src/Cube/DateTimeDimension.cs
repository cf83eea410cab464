/*
 * A dimension whose members are keyed by DateTime. AddExpanded creates one child dimension per
 * distinct date and configures it from this dimension's settings. CloneExpanded deep-copies those
 * children into another dimension through the Children setter. GetExpandedItemsMeasures walks the
 * children in date order and asks each to write its data, extending the row or column prefix with
 * the formatted key.
 */
using System.Collections.Generic;
using System.Xml;

using ZalviVel.Cube.Cell;
using ZalviVel.OlapUtilities;

using xmlEnumerator = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, ZalviVel.OlapUtilities.DimensionDetail>>;

namespace ZalviVel.Cube {
  internal class DateTimeDimension : Dimension {
    protected Dictionary<System.DateTime, Dimension> _aExpandedItems = new Dictionary<System.DateTime, Dimension>();
    protected List<System.DateTime> _aItemKeys = new List<System.DateTime>();
    protected Dictionary<System.DateTime, bool> _aUnique = new Dictionary<System.DateTime, bool>();

    public DateTimeDimension() {}

    public DateTimeDimension(string sDimensionName, int iLevel, xmlEnumerator aDimensionDetails,
                             Dictionary<string, List<string>> aDimensionFields, Measure[] aMeasures)
      : base(sDimensionName, iLevel, aDimensionDetails, aDimensionFields, aMeasures) {}

    public override object Children {
      get { return _aExpandedItems; }
      // The setter casts, so only a DateTime-keyed dictionary of dimensions can be assigned.
      set { _aExpandedItems = (Dictionary<System.DateTime, Dimension>) value; }
    }

    public override int ChildCount {
      get {
        if (!_bExpandable)
          return 0;

        // Once expanded, the count is the number of child dimensions actually created; before
        // that, it comes from the child counter.
        return _bExpanded ? _aExpandedItems.Count : _oChildCounter.ChildCount;
      }
    }

    protected override Dimension AddExpanded(object oKey, out bool bAdded) {
      bAdded = false;

      System.DateTime dtKey = new System.DateTime();
      // A string key is parsed with DateTime.Parse in the current culture. Any other key must
      // already be a DateTime, or the cast throws.
      if (oKey.GetType().Name.Equals("String"))
        dtKey = System.DateTime.Parse((string) oKey);
      else dtKey = (System.DateTime) oKey;

      // A key that is already present returns its existing child, with bAdded left false.
      if (!_aExpandedItems.ContainsKey(dtKey)) {
        bAdded = true;

        int iLevel = _iLevel;
        // Level 0 is treated as 1, so children of a level 0 or level 1 dimension both get level 2.
        if (iLevel == 0)
          iLevel = 1;
        _aExpandedItems.Add(dtKey,
                            Utility.
                              CreateDimensionInstance(_sDimensionName, iLevel + 1, _aDimensionDetails, _aDimensionFields,
                                                      _aMeasures));

        // The child is given the baseline columns only when this dimension has columns set.
        if (_oColumns != null)
          _aExpandedItems[dtKey].Columns = _oBaseLineColumns;

        _aExpandedItems[dtKey].AddSubdimensions(_sDimensionName, _aDimensionNames, _bIsColumn);
        _aExpandedItems[dtKey].DataRowElement = _sDataRowElement;
        _aExpandedItems[dtKey].IsFilterList = _bIsFilterList;
        _aExpandedItems[dtKey].IsItemDimension = true;

        // Each child gets its own clone of the subdimension instead of sharing one instance.
        if (_oSubDimension != null) {
          _aExpandedItems[dtKey].SubDimension = _oSubDimension.Clone();
          _aExpandedItems[dtKey].SubDimensionName = _sSubDimensionName;
          _aExpandedItems[dtKey].HasSubDimension = true;
        }
      }
      return _aExpandedItems[dtKey];
    }

    protected override void CloneExpanded(Dimension oDimension) {
      Dictionary<System.DateTime, Dimension> aExpandedItems = new Dictionary<System.DateTime, Dimension>();

      // Each child is cloned, so the copy shares no child dimension with this one.
      foreach (KeyValuePair<System.DateTime, Dimension> oKvp in _aExpandedItems)
        aExpandedItems.Add(oKvp.Key, oKvp.Value.Clone());

      oDimension.Children = aExpandedItems;
    }

    protected override void GetExpandedItemsMeasures(XmlElement eleDataRow, string sLeftPrefix, string sPrefix,
                                                     XmlElement eleRow, bool bNewRow, bool bInColumns, ref XolapCellSet xcs,
                                                     ref Dictionary<int, Dictionary<int, string>> aParentDimension,
                                                     string sParentSortPosition,
                                                     ref Dictionary<int, List<XolapCellSet.XolapMember>> aParentMembers,
                                                     Dimension oParentColumns) {
      string sPreFix = sPrefix;
      string sLeftPreFix = sLeftPrefix;

      // The cached key list is rebuilt whenever its size no longer matches the children, which
      // picks up keys added since the last pass.
      if (_aExpandedItems.Count >= 1 && _aItemKeys.Count != _aExpandedItems.Count) {
        _aItemKeys = new List<System.DateTime>();
        foreach (KeyValuePair<System.DateTime, Dimension> oKvp in _aExpandedItems)
          _aItemKeys.Add(oKvp.Key);
      }
      if (_aItemKeys.Count > 1)
        _aItemKeys.Sort();

      Dimension oParentCol = oParentColumns;
      Dictionary<System.DateTime, Dimension> aParentColumns = null;

      // The parent's children are read, cast to a DateTime-keyed map, only when measures are
      // calculated and this dimension lies in the columns.
      if (_bCalculateMeasures && oParentColumns != null)
        if (bInColumns)
          aParentColumns = (Dictionary<System.DateTime, Dimension>) oParentColumns.Children;

      foreach (var dtKey in _aItemKeys) {
        // Each prefix is rebuilt from the value passed in, not from the previous iteration, so
        // keys do not pile up; only the column or the row prefix changes.
        if (bInColumns)
            sPreFix = string.Format("{0}.[{1}]", sPrefix, dtKey.ToString("yyyy-MM-ddTHH:mm:sszzzzzz"));
        else
            sLeftPreFix = string.Format("{0}.[{1}]", sLeftPrefix, dtKey.ToString("yyyy-MM-ddTHH:mm:sszzzzzz"));

        // A parent column with the same date is used when one exists; otherwise the whole parent
        // is used.
        if (_bCalculateMeasures && aParentColumns != null)
          oParentCol = aParentColumns.ContainsKey(dtKey) ? aParentColumns[dtKey] : oParentColumns;

        _aExpandedItems[dtKey].GetDataInfoVersion(eleDataRow, sLeftPreFix, sPreFix, eleRow, bNewRow, bInColumns,
                                                dtKey.ToString("yyyy-MM-ddTHH:mm:sszzzzzz"), _sFormat, 
                                                ref xcs, ref aParentDimension, sParentSortPosition, 
                                                ref aParentMembers, oParentCol);
      }
    }
  }
}
