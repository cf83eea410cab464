namespace ZalviVel.Cube
{
    /// <summary>
    /// Dimension level whose members are the two boolean values; its children are keyed by true and
    /// false.
    /// </summary>
    internal class BooleanDimension : Dimension
    {
        protected System.Collections.Generic.Dictionary<bool, Dimension> _aExpandedItems = new System.Collections.Generic.Dictionary<bool, Dimension>();
        protected System.Collections.Generic.Dictionary<bool, bool> _aUnique = new System.Collections.Generic.Dictionary<bool, bool>();

        public BooleanDimension() { }
        public BooleanDimension(string sDimensionName, int iLevel, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, ZalviVel.OlapUtilities.DimensionDetail>> aDimensionDetails, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> aDimensionFields, ZalviVel.Cube.Cell.Measure[] aMeasures) : base(sDimensionName, iLevel, aDimensionDetails, aDimensionFields, aMeasures) { }

        public override object Children
        {
            get { return this._aExpandedItems; }
            // The setter expects a Dictionary<bool, Dimension>; any other type throws
            // InvalidCastException.
            set { this._aExpandedItems = (System.Collections.Generic.Dictionary<bool, Dimension>)value; }
        }

        public override int ChildCount
        {
            // Only called when dimension does not have any expanded child elements (ItemDimension, PlusItemDimension).
            get
            {
                // If the dimension is not expandable, return 0 record count.
                if (!_bExpandable) return 0;

                // if we haven't grabbed this yet, return the estimate
                if (!_bExpanded) return _oChildCounter.ChildCount;

                // if we have, return our new record count
                return _aExpandedItems.Count;
            }
        }

        /// <summary>
        /// Returns the child for oKey, creating it first if it is absent; bAdded is true only when
        /// a new child was made. A string key goes through bool.Parse, so it must read "true" or
        /// "false" in any case, or FormatException is thrown.
        /// </summary>
        protected override Dimension AddExpanded(object oKey, out bool bAdded)
        {
            bAdded = false;
            bool key = true;
            if (oKey.GetType().Name.Equals("String")) key = bool.Parse((string)oKey);
            else key = (bool)oKey;

            // If the passed in key is not already in our child list, add it.
            if (!_aExpandedItems.ContainsKey(key))
            {
                bAdded = true; // Flag that an element was added to support recursion index.

                // Create a Dimension instance for the next level dimension.
                int iLevel = _iLevel;
                // Level 0 is treated as 1, so children of a level 0 and a level 1 dimension both
                // land at level 2.
                if (iLevel == 0) iLevel = 1;
                _aExpandedItems.Add(key, Utility.CreateDimensionInstance(_sDimensionName, iLevel + 1, _aDimensionDetails, _aDimensionFields, _aMeasures));
                // Children get the baseline columns only when this dimension has columns set.
                if (this._oColumns != null)
                    _aExpandedItems[key].Columns = this._oBaseLineColumns;
                _aExpandedItems[key].DataRowElement = _sDataRowElement;

                // Put the child in this filterdimension mode - enables IsFilterList.
                _aExpandedItems[key].IsFilterList = _bIsFilterList;
                _aExpandedItems[key].IsItemDimension = true;

                // if we've got a sub-dimension, add this sub-dimension value
                if (_oSubDimension != null)
                {
                    // Cloned so each child owns its own sub-dimension instead of sharing one
                    // instance.
                    _aExpandedItems[key].SubDimension = _oSubDimension.Clone();
                    _aExpandedItems[key].SubDimensionName = this._sSubDimensionName;
                    _aExpandedItems[key].HasSubDimension = true;
                }
            }

            return _aExpandedItems[key];
        }

        /// <summary>
        /// Deep copy: each child is cloned, so the copy and the source never share child
        /// dimensions.
        /// </summary>
        protected override void CloneExpanded(Dimension oDimension)
        {
            // clone expanded items
            System.Collections.Generic.Dictionary<bool, Dimension> oExpandedItems = new System.Collections.Generic.Dictionary<bool, Dimension>();
            foreach (System.Collections.Generic.KeyValuePair<bool, Dimension> kvp in _aExpandedItems)
                oExpandedItems.Add(kvp.Key, kvp.Value.Clone());
            oDimension.Children = oExpandedItems;
        }

        protected override void GetExpandedItemsMeasures(System.Xml.XmlElement eleDataRow, string sLeftPrefix, string sPrefix, System.Xml.XmlElement eleRow, bool bNewRow, bool bInColumns, ref XolapCellSet xcs, ref System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, string>> aParentDimension, string sParentSortPosition, ref System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<XolapCellSet.XolapMember>> aParentMembers, Dimension oParentColumns)
        {
            // Create copies of the sParentPrefix since it is passed by reference.
            string sParentPrefix = sPrefix;
            // Only one of the two prefixes is rebuilt per key, depending on bInColumns; e.g.
            // prefix "[D]" and key true give "[D].[True]", since bool.ToString yields "True".
            string sParentLeftPrefix = sLeftPrefix;

            // Get a list of the ordered child dimension keys.
            System.Collections.Generic.List<bool> aKeys = new System.Collections.Generic.List<bool>();
            foreach (System.Collections.Generic.KeyValuePair<bool, Dimension> kvp in _aExpandedItems)
                aKeys.Add(kvp.Key);
            // Booleans sort false before true, so the false member is always emitted first.
            if (aKeys.Count > 1) aKeys.Sort();

            Dimension oTempParentColumns = oParentColumns;
            System.Collections.Generic.Dictionary<bool, Dimension> oParentExpandedItems = null;
            // The parent's children are read as a bool-keyed dictionary, so in columns mode the
            // parent columns must also be boolean.
            if (_bCalculateMeasures && oParentColumns != null)
                if (bInColumns)
                    oParentExpandedItems = (System.Collections.Generic.Dictionary<bool, Dimension>)oParentColumns.Children;

            // Process Each Cell
            foreach (bool oKey in aKeys)
            {
                // Generate the member sParentPrefix based on specifications.
                if (bInColumns)
                    sParentPrefix = string.Format("{0}.[{1}]", sPrefix, oKey);
                else
                    sParentLeftPrefix = string.Format("{0}.[{1}]", sLeftPrefix, oKey);

                // Uses the parent's child with the same key, and falls back to the parent itself
                // when that key is absent.
                if (_bCalculateMeasures && oParentExpandedItems != null)
                    oTempParentColumns = oParentExpandedItems.ContainsKey(oKey) ? oParentExpandedItems[oKey] : oParentColumns;

                // Get the data using a new nest level.
                _aExpandedItems[oKey].GetDataInfoVersion(eleDataRow, sParentLeftPrefix, sParentPrefix, eleRow, bNewRow, bInColumns, oKey.ToString(), this._sFormat, ref xcs, ref aParentDimension, sParentSortPosition, ref aParentMembers, oTempParentColumns);
            }
        }
    }
}
