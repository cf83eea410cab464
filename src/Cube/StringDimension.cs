/*
 * StringDimension is a dimension level whose members are strings, and it keeps one child dimension
 * per member. New children are created on demand by AddExpanded, which builds the next level
 * through Utility and copies over this level's column, row-element, filter and sub-dimension
 * settings. CloneExpanded deep-copies the children. GetExpandedItemsMeasures walks the children in
 * sorted key order, appends "[key]" to whichever prefix belongs to the current axis and calls each
 * child's GetDataInfoVersion.
 */
using System;
using System.Collections.Generic;
using ZalviVel.Cube.Cell;
using ZalviVel.DataFormat;
using ZalviVel.OlapUtilities;
using System.Xml;

namespace ZalviVel.Cube
{
    internal class StringDimension : Dimension
    {
        /// <summary>
        /// Child dimensions keyed by member text, compared case-sensitively by the default
        /// dictionary comparer, so "a" and "A" are separate members.
        /// </summary>
        protected Dictionary<string, Dimension> _aExpandedItems = new Dictionary<string, Dimension>();
        /// <summary>
        /// Sorted key cache. It is rebuilt only when its count differs from the dictionary's count.
        /// </summary>
        protected List<string> _aItemKeys = new List<string>();

        protected Dictionary<string, bool> _aUnique = new Dictionary<string, bool>();

        public StringDimension()
        {
        }

        public StringDimension(string sDimensionName, int iLevel, Dictionary<string, Dictionary<string, DimensionDetail>> aDimensionDetails, Dictionary<string, List<string>> aDimensionFields, Measure[] aMeasures)
            : base(sDimensionName, iLevel, aDimensionDetails, aDimensionFields, aMeasures)
        {
        }

        public override object Children
        {
            get { return this._aExpandedItems; }
            // Assigning anything other than a Dictionary<string, Dimension> throws
            // InvalidCastException.
            set { this._aExpandedItems = (Dictionary<string, Dimension>)value; }
        }

        public override int ChildCount
        {
            get
            {
                // Returns 0 for a level that cannot expand. Otherwise it returns the real child
                // count after expansion, or the counter's figure before it.
                if (!this._bExpandable)
                    return 0;

                return (this._bExpanded) ? this._aExpandedItems.Count : this._oChildCounter.ChildCount;
            }
        }

        protected override Dimension AddExpanded(object oKey, out bool bAdded)
        {
            bAdded = false;
            // A non-string key throws InvalidCastException here. A null key makes the dictionary
            // lookup throw ArgumentNullException.
            string sKey = (string)oKey;
            if (!this._aExpandedItems.ContainsKey(sKey))
            {
                bAdded = true;
                int iLevel = this._iLevel;
                // Child levels start at 2. Level 0 is treated like level 1, so both produce
                // level-2 children.
                if (iLevel == 0)
                {
                    iLevel = 1;
                }
                this._aExpandedItems.Add(sKey, Utility.CreateDimensionInstance(this._sDimensionName, iLevel + 1, this._aDimensionDetails, this._aDimensionFields, this._aMeasures));
                if (this._oColumns != null)
                {
                    // The child takes the baseline column set whenever this level has columns
                    // assigned.
                    this._aExpandedItems[sKey].Columns = this._oBaseLineColumns;
                }
                this._aExpandedItems[sKey].DataRowElement = this._sDataRowElement;
                this._aExpandedItems[sKey].IsFilterList = this._bIsFilterList;
                this._aExpandedItems[sKey].IsItemDimension = true;
                if (this._oSubDimension != null)
                {
                    // The sub-dimension is cloned per child so that members do not share one
                    // sub-dimension instance.
                    this._aExpandedItems[sKey].SubDimension = this._oSubDimension.Clone();
                    this._aExpandedItems[sKey].SubDimensionName = this._sSubDimensionName;
                    this._aExpandedItems[sKey].HasSubDimension = true;
                }
            }
            return this._aExpandedItems[sKey];
        }

        /// <summary>
        /// Deep copy: every child is cloned, and the new dictionary reaches the target through its
        /// Children setter, which requires a string-keyed target.
        /// </summary>
        protected override void CloneExpanded(Dimension oDimension)
        {
            Dictionary<string, Dimension> oExpanded = new Dictionary<string, Dimension>();
            foreach (KeyValuePair<string, Dimension> keyValuePair in this._aExpandedItems)
            {
                oExpanded.Add(keyValuePair.Key, keyValuePair.Value.Clone());
            }
            oDimension.Children = oExpanded;
        }

        protected override void GetExpandedItemsMeasures(XmlElement eleDataRow, string sLeftPrefix, string sPrefix, XmlElement eleRow, bool bNewRow, bool bInColumns, ref XolapCellSet xcs, ref Dictionary<int, Dictionary<int, string>> aParentDimension, string sParentSortPosition, ref Dictionary<int, List<XolapCellSet.XolapMember>> aParentMembers, Dimension oParentColumns)
        {
            string prefix = sPrefix;
            string leftPrefix = sLeftPrefix;
            // Refreshes the cached keys when the child count has changed since the last walk.
            if (this._aExpandedItems.Count >= 1 && this._aItemKeys.Count != this._aExpandedItems.Count)
            {
                this._aItemKeys = new List<string>();
                foreach (KeyValuePair<string, Dimension> keyValuePair in this._aExpandedItems)
                {
                    this._aItemKeys.Add(keyValuePair.Key);
                }
            }
            if (this._aItemKeys.Count > 1)
            {
                // List<string>.Sort uses the default culture-aware string comparison, so the order
                // depends on the current culture.
                this._aItemKeys.Sort();
            }
            Dimension oColumns = oParentColumns;
            Dictionary<string, Dimension> aExpandedColumns = null;
            // Per-member columns are used only when measures are calculated on the column axis.
            // Otherwise every child receives oParentColumns.
            if (this._bCalculateMeasures && oParentColumns != null)
            {
                if (bInColumns)
                {
                    aExpandedColumns = (Dictionary<string, Dimension>)oParentColumns.Children;
                }
            }
            foreach (string keyValue in this._aItemKeys)
            {
                if (bInColumns)
                {
                    // Row walks extend leftPrefix and column walks extend prefix. For example,
                    // "[D]" with key "x" becomes "[D].[x]".
                    prefix = string.Format("{0}.[{1}]", sPrefix, keyValue);
                }
                else
                {
                    leftPrefix = string.Format("{0}.[{1}]", sLeftPrefix, keyValue);
                }
                if (this._bCalculateMeasures && aExpandedColumns != null)
                {
                    // Falls back to the parent's columns when the column side has no child for
                    // this key.
                    oColumns = aExpandedColumns.ContainsKey(keyValue) ? aExpandedColumns[keyValue] : oParentColumns;
                }
                this._aExpandedItems[keyValue].GetDataInfoVersion(eleDataRow, leftPrefix, prefix, eleRow, bNewRow, bInColumns, keyValue, this._sFormat, ref xcs, ref aParentDimension, sParentSortPosition, ref aParentMembers, oColumns);
            }
        }
    }
}
