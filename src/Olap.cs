/*
 * Builds an aggregated cube from a binary data file, following an XML OLAP definition, and returns
 * an XML document with an rdData root that the cube fills. GetData first reads the file's column
 * names and types, because filter setup, axis parsing and measure preparation all resolve
 * DataColumn names and types against them. Filters come from the query's TopMember attributes and
 * filter values. The Top axis and then the Left axis are parsed into a dimension tree that carries
 * the measures, and each row that passes the filters updates that tree. Preparing measures can
 * append XolapQueryMeasure elements to the definition's own document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ZalviVel.Cube;
using ZalviVel.Cube.Cell;
using ZalviVel.DataFormat;
using ZalviVel.OlapUtilities;
using ZalviVel.Utilities;
using Cell = ZalviVel.Cube.Cell;
using Hierarchy = ZalviVel.Cube.XolapCellSet.XolapHierarchy;
using Member = ZalviVel.Cube.XolapCellSet.XolapMember;
using MemberProperty = ZalviVel.Cube.XolapCellSet.XolapMemberProperty;

namespace ZalviVel
{
    /// <summary>
    /// Class calls the other classes to create and update the Cube described in the 'eleOlapDefinition'
    /// XmlElement. Class uses the 'sBinaryFilename' to populate the cube.
    /// </summary>
    public class Olap
    {
        /// <summary>
        /// Matches a query measure by name, written either bare or in brackets, because definitions
        /// use both forms. SetupCalculatedMeasures uses it to see whether a formula token is
        /// already requested.
        /// </summary>
        protected const string XPATH_QUERYMEASURE = "DataLayer[@Type='XolapQuery']/XolapQueryMeasure[@MeasureName='{0}'] | DataLayer[@Type='XolapQuery']/XolapQueryMeasure[@MeasureName='[{0}]']";
        /// <summary>
        /// Finds a plain measure anywhere below the definition, by bare or bracketed name; the
        /// caller passes the name with its brackets already stripped.
        /// </summary>
        protected const string XPATH_MEASURE = ".//XolapCube/XolapMeasures/XolapMeasure[@MeasureName='{0}'] | .//XolapCube/XolapMeasures/XolapMeasure[@MeasureName='[{0}]']";
        /// <summary>
        /// Same lookup as above, but for calculated measures, which carry an XolapFormula attribute
        /// instead of a DataColumn.
        /// </summary>
        protected const string XPATH_CALCULATEDMEASURE = ".//XolapCube/XolapMeasures/XolapCalculatedMeasure[@MeasureName='{0}'] | .//XolapCube/XolapMeasures/XolapCalculatedMeasure[@MeasureName='[{0}]']";
        /// <summary>
        /// Used with TrimStart and TrimEnd, which strip every leading '[' and trailing ']', so
        /// "[[Region]]" becomes "Region".
        /// </summary>
        protected static char[] TRIM_START = new char[] {'['};
        protected static char[] TRIM_END = new char[] {']'};

        private decimal _dTotal;
        /// <summary>
        /// Counts every row read from the file, including rows the filters reject; GetData resets
        /// it on each call.
        /// </summary>
        private int _iRowCount;
        private string _sBinaryFilename = "";
        private bool _bHasInclude;
        /// <summary>
        /// Set from the reader in GetData before any other setup runs; ColumnIndex, AddFilter and
        /// the measure builders all index into these two arrays, so they must be filled first.
        /// </summary>
        private string[] _aColumnNames;
        private DataFormat.DataType[] _aColumnTypes;
        /// <summary>
        /// Keyed by trimmed dimension name, then by level DataColumn; rebuilt from scratch for each
        /// axis by PopulateDimensionsInformation.
        /// </summary>
        private Dictionary<string, Dictionary<string, DimensionDetail>> _aDimensionInfo;
        /// <summary>
        /// For each dimension name, the level DataColumns in the order built by
        /// PopulateDimensionsInformation, with the first and last level repeated.
        /// </summary>
        private Dictionary<string, List<string>> _aDimensionOrder = new Dictionary<string, List<string>>();
        /// <summary>
        /// Each of these must match a row for the row to be kept; the array is empty, never null,
        /// once SetupTopMemberFilters has run.
        /// </summary>
        private OlapFilter[] _aTopMemberFilters;
        /// <summary>
        /// Null when the query has no filter values; otherwise the first filter that matches a row
        /// decides whether the row is kept.
        /// </summary>
        private OlapFilter[] _aFilters;
        public decimal TotalCost
        {
            get { return _dTotal; }
        }
        public int RowCount
        {
            get { return _iRowCount; }
        }

        public Olap(string sBinaryFilename)
        {
            _sBinaryFilename = sBinaryFilename;
        }

        /// <summary>
        /// Builds the cube in a fixed order and returns it as XML. Columns and types are read
        /// first, then the filters, then the dimension tree, and then every row is streamed through
        /// the filters. The xcs argument is passed by reference to the emitting call so that it can
        /// be filled alongside the XML. Exceptions from missing dimensions, columns, measures or
        /// unparsable filter values reach the caller, and the using block still disposes the
        /// reader.
        /// </summary>
        public XmlDocument GetData(XmlElement eleOlapDefinition, ref XolapCellSet xcs)
        {
            XmlDocument xml = new XmlDocument();
            object[] aRowValues = null;
            Dimension cubeDimension = null;
            // Reset so a second GetData on the same instance does not add to the previous count.
            _iRowCount = 0;

            using (BinaryDataReader bdr = new BinaryDataReader(_sBinaryFilename))
            {
                // Must come before the setup calls below, since they look up columns and types in
                // these arrays.
                _aColumnNames = bdr.ColumnNames;
                _aColumnTypes = bdr.DataTypes;
                SetupTopMemberFilters(eleOlapDefinition);
                SetupFilters(eleOlapDefinition);
                // _aFilters is null when there are no filter values, so this flag keeps
                // FailsFilterTest from running against a null array.
                bool topMemberFilter = (_aTopMemberFilters != null && _aTopMemberFilters.Length > 0);
                bool filter = (_aFilters != null && _aFilters.Length > 0);

                // Built after the filters but before any row is read, because UpdateMeasures needs
                // the finished tree with its measures.
                cubeDimension = ParseExpandedDimensions(eleOlapDefinition);

                while (!bdr.EOF)
                {
                    aRowValues = bdr.GetRowValues();
                    // Incremented before filtering, so RowCount reports rows read, not rows
                    // aggregated.
                    _iRowCount++;
                    // Top member filters are checked first; a row reaches the ordinary filters
                    // only if every top member filter matches.
                    if (!topMemberFilter || !FailsTopMemberFilterTest(aRowValues))
                    {
                        if (!filter || !FailsFilterTest(aRowValues))
                            cubeDimension.UpdateMeasures(aRowValues);
                    }
                }

                // Both lookups start with empty entries for keys 0 and 1 and are passed by
                // reference to GetDataInfoVersion, which writes the output.
                Dictionary<int, Dictionary<int, string>> aParentDimensionNames = new Dictionary<int, Dictionary<int, string>>();
                aParentDimensionNames.Add(0, new Dictionary<int, string>());
                aParentDimensionNames.Add(1, new Dictionary<int, string>());
                Dictionary<int, List<Member>> aParentMembers = new Dictionary<int, List<Member>>();
                aParentMembers.Add(0, new List<Member>());
                aParentMembers.Add(1, new List<Member>());

                // The cube writes its output beneath this empty root element.
                xml.LoadXml("<rdData />");
                // Marks the root of the tree before emitting, so the tree starts its output from
                // the top-left corner.
                cubeDimension.CubeTopLeftCorner = true;
                cubeDimension.GetDataInfoVersion(xml.DocumentElement, "", "", null, true, false, "", "", ref xcs, ref aParentDimensionNames, "", ref aParentMembers, null);

                bdr.Close();
            }

            return xml;
        }

        /// <summary>
        /// Turns each axis dimension's TopMember into an include filter on that dimension's level
        /// column. A TopMember such as "[Region].[All].[West]" splits at the first period into
        /// dimension "[Region]" and value "[All].[West]". A value without a further period is the
        /// all member and adds no filter. Missing dimensions or levels throw.
        /// </summary>
        private void SetupTopMemberFilters(XmlElement eleOlapDefinition)
        {
            List<OlapFilter> oFilters = new List<OlapFilter>();
            XmlNodeList topNodes = eleOlapDefinition.SelectNodes("DataLayer[@Type='XolapQuery']/XolapQueryAxisDimension");
            if (topNodes.Count > 0)
            {
                string sTopMember;
                string sDimensionName;
                string sDimensionValue;
                XmlNode nodDimension;
                XmlNode nodLevel;
                XmlElement eleLevel;
                string sDataColumn;
                string sName;
                foreach (XmlElement eleDimension in topNodes)
                {
                    sTopMember = eleDimension.GetAttribute("TopMember");
                    if (!string.IsNullOrEmpty(sTopMember))
                    {
                        // TopMember must contain a period; without one IndexOf returns -1 and
                        // Substring throws.
                        sDimensionName = sTopMember.Substring(0, sTopMember.IndexOf("."));
                        sDimensionValue = sTopMember.Substring(sTopMember.IndexOf(".") + 1);
                        //Include the filter when the member isn't the all member.
                        if (sDimensionValue.IndexOf('.') != -1)
                        {
                            // The dimension is looked up with brackets first and then without, so
                            // either spelling in the cube definition matches.
                            nodDimension = eleOlapDefinition.SelectSingleNode("XolapCube/XolapDimensions/XolapDimension[@DimensionName='" + AddBrackets(sDimensionName) + "']");
                            if (nodDimension == null) { nodDimension = eleOlapDefinition.SelectSingleNode("XolapCube/XolapDimensions/XolapDimension[@DimensionName='" + RemoveBrackets(sDimensionName) + "']"); }
                            if (nodDimension == null) { throw new Exception("XolapDimension with DimensionName \"" + sDimensionName + "\" was not found."); }

                            // The count that SplitBrackets.Length returns, less one, becomes the
                            // 1-based XPath position; the error below is raised when the dimension
                            // has fewer levels than that position.
                            nodLevel = nodDimension.SelectSingleNode("XolapLevel[" + (SplitBrackets.Length(sDimensionValue) - 1).ToString() + "]");
                            if (nodLevel == null) { throw new Exception("Invalid XolapQueryFilterValue: " + sDimensionValue + " There are more period-seperated values than levels for the dimension."); }

                            eleLevel = (XmlElement)nodLevel;
                            sDataColumn = eleLevel.GetAttribute("DataColumn");
                            // Only the last part of the member path is compared, against the
                            // column of the chosen level.
                            sName = SplitBrackets.Last(sDimensionValue);
                            // Top member filters are always include filters.
                            oFilters.Add(AddFilter(ColumnIndex(sDataColumn), true, sName));
                        }
                    }
                }
            }
            // Assigned even when nothing was found, so FailsTopMemberFilterTest can loop over an
            // empty array.
            _aTopMemberFilters = oFilters.ToArray();
        }

        /// <summary>
        /// Builds one filter per XolapQueryFilterValue. Include or exclude comes from the parent
        /// XolapQueryFilterDimension, and the level is chosen by how many parts the value has, as
        /// for top members. _bHasInclude records whether any include filter exists, which
        /// FailsFilterTest uses as its default result.
        /// </summary>
        private void SetupFilters(XmlElement eleOlapDefinition)
        {
            XmlNodeList Nodes = eleOlapDefinition.SelectNodes("DataLayer[@Type='XolapQuery']/XolapQueryFilterDimension/XolapQueryFilterValue");
            // Cleared first so that a definition without filter values leaves no filters behind
            // from an earlier call.
            _aFilters = null;
            _bHasInclude = false;
            if (Nodes.Count == 0)
                return;
             else
            {
                XmlNode nodDimension;
                XmlNode nodLevel;
                int iFilter = 0;
                // Sized to the node count; each filled slot advances iFilter.
                _aFilters = new OlapFilter[Nodes.Count];
                foreach (XmlElement eleFilter in Nodes)
                {
                    //Ignore the top member filters. These are handled prior to updating the cube.
                    if (!eleFilter.Name.Equals("XolapQueryAxisDimension"))
                    {
                        // Only the exact text "Include" makes an include filter; any other
                        // FilterType, or none, makes an exclude filter.
                        bool bInclude =     ((XmlElement)eleFilter.ParentNode).GetAttribute("FilterType").Equals("Include");
                        string dimensionName = ((XmlElement)eleFilter.ParentNode).GetAttribute("DimensionName");
                        nodDimension = eleOlapDefinition.SelectSingleNode("XolapCube/XolapDimensions/XolapDimension[@DimensionName='" + AddBrackets(dimensionName) + "']");
                        if (nodDimension == null)
                            nodDimension = eleOlapDefinition.SelectSingleNode("XolapCube/XolapDimensions/XolapDimension[@DimensionName='" + RemoveBrackets(dimensionName) + "']");
                        if (nodDimension == null)
                            throw new Exception("XolapDimension with DimensionName \"" + dimensionName + "\" was not found.");
                        string sValue = eleFilter.GetAttribute("Value");
                        // For example a value with three bracketed parts selects XolapLevel[2],
                        // the second level of the dimension.
                        nodLevel = nodDimension.SelectSingleNode("XolapLevel[" + (SplitBrackets.Length(sValue) - 1).ToString() + "]");
                        if (nodLevel == null)
                            throw new Exception("Invalid XolapQueryFilterValue: " + sValue + " There are more period-seperated values than levels for the dimension.");
                        XmlElement eleLevel = (XmlElement)nodLevel;
                        string sDataColumn = eleLevel.GetAttribute("DataColumn");
                        string sName = SplitBrackets.Last(sValue);
                        _aFilters[iFilter] = AddFilter(ColumnIndex(sDataColumn), bInclude, sName);
                        // One include filter is enough to switch the default for unmatched rows
                        // from keep to reject.
                        if (bInclude)
                            _bHasInclude = true;
                        iFilter++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one top member filter does not match the row's value in its
        /// column, so all of them must match for the row to pass. An empty array passes every row.
        /// </summary>
        private bool FailsTopMemberFilterTest(object[] aRowValues)
        {
            bool bFilter = false;
            for (int iFilter = 0; iFilter < _aTopMemberFilters.Length; iFilter++)
            {
                if (!_aTopMemberFilters[iFilter].FilterMatch(aRowValues[_aTopMemberFilters[iFilter].ColumnIndex]))
                {
                    bFilter = true;
                    break;
                }
            }
            return bFilter;
        }

        /// <summary>
        /// The first filter, in definition order, that matches the row decides: an include filter
        /// keeps it, an exclude filter rejects it. A row that no filter matches is rejected only
        /// when some include filter exists. For example, with Exclude Region=West then Include
        /// Year=2023, a West row from 2023 is rejected, an East row from 2023 is kept, and an East
        /// row from 2022 is rejected.
        /// </summary>
        private bool FailsFilterTest(object[] aRowValues)
        {
            // Start from the unmatched-row outcome: reject when an include filter exists, keep
            // otherwise.
            bool bFilter = _bHasInclude;
            for (int iFilter = 0; iFilter < _aFilters.Length; iFilter++)
            {
                if (_aFilters[iFilter].FilterMatch(aRowValues[_aFilters[iFilter].ColumnIndex]))
                {
                    if (_aFilters[iFilter].Include)
                    {
                        bFilter = false;
                        break;
                    }
                    else
                    {
                        bFilter = true;
                        break;
                    }
                }
            }
            return bFilter;
        }

        /// <summary>
        /// Rebuilds the dimension metadata for one axis. Each query dimension on the axis is looked
        /// up in the cube, and each of its levels becomes a DimensionDetail with its column index,
        /// type, format and member properties. The level columns are also recorded in order. Both
        /// fields are replaced for each call, so after the Left pass they describe only the Left
        /// axis.
        /// </summary>
        private void PopulateDimensionsInformation(XmlElement eleOlapDefinition, string sAxis)
        {
            // New dictionaries are assigned rather than cleared, so objects handed out while
            // parsing the Top axis are not emptied by the Left pass.
            _aDimensionOrder = new Dictionary<string, List<string>>();
            _aDimensionInfo = new Dictionary<string, Dictionary<string, DimensionDetail>>();
            XmlNodeList QueryAxes = eleOlapDefinition.SelectNodes(string.Format("DataLayer[@Type='XolapQuery']/XolapQueryAxisDimension[@Axis='{0}']", sAxis));
            foreach (XmlElement eleQueryDimension in QueryAxes)
            {
                string sDimensionName = eleQueryDimension.GetAttribute("DimensionName");

				// Names of two characters or fewer keep their brackets.
				if ( sDimensionName.Length > 2 )
				{
					sDimensionName = sDimensionName.TrimStart(TRIM_START);
					sDimensionName = sDimensionName.TrimEnd(TRIM_END);
				}

                // Tried without brackets first and then with them, because the name was trimmed
                // above.
                XmlNode nodDimension = eleOlapDefinition.SelectSingleNode(string.Format("XolapCube/XolapDimensions/XolapDimension[@DimensionName='{0}']", sDimensionName));
                if (nodDimension == null)
                    nodDimension = eleOlapDefinition.SelectSingleNode(string.Format("XolapCube/XolapDimensions/XolapDimension[@DimensionName='[{0}]']", sDimensionName));
                if (nodDimension == null || nodDimension.ChildNodes.Count == 0)
                    throw new Exception(string.Format("Cube Dimension '{0}' not defined.", sDimensionName));
                XmlNodeList Levels = nodDimension.SelectNodes("XolapLevel");
                if (nodDimension.ChildNodes.Count == 0)
                    throw new Exception(string.Format("Cube Dimension '{0}' not defined.", sDimensionName));
                // iCount and iLevelIndex both count levels from 1, while iLevelCount counts from 0
                // and is only advanced after the level is stored.
                int iCount = 0;
                int iLevelCount = 0;
                int iLevelIndex = 0;
                List<string> aDimensionOrder = new List<string>();
                Dictionary<string, DimensionDetail> oDimensionInfo = new Dictionary<string, DimensionDetail>();
                foreach (XmlElement eleLevel in Levels)
                {
                    iCount++;
                    iLevelIndex++;
                    string sDataColumn = eleLevel.GetAttribute("DataColumn");
                    string sLevelName = eleLevel.GetAttribute("LevelName");
                    string sCaptionDataColumn = eleLevel.GetAttribute("CaptionDataColumn");
                    string sFormat = Utility.OutputFormat(eleLevel.GetAttribute("Format"));
                    int iDataColumn = ColumnIndex(sDataColumn);
                    DataFormat.DataType dType = DataFormat.DataType.StringData;
                    if (iDataColumn != -1)
                        dType = _aColumnTypes[iDataColumn];
                    // The first level is added twice and the last level twice more, so levels
                    // Year, Month, Day give Year, Year, Month, Day, Day, and a single level Region
                    // gives Region three times.
                    if (aDimensionOrder.Count == 0)
                        aDimensionOrder.Add(sDataColumn);
                    if (Levels.Count == iCount)
                        aDimensionOrder.Add(sDataColumn);
                    aDimensionOrder.Add(sDataColumn);
                    // When two levels share a DataColumn, only the first gets a DimensionDetail,
                    // though both still appear in the order list and both advance the level
                    // counters.
                    if (!oDimensionInfo.ContainsKey(sDataColumn))
                    {
                        // iLevelCount passes the zero-based level position; the member properties
                        // below get the one-based iLevelIndex.
                        DimensionDetail oDimensionDetail = new DimensionDetail(sDataColumn, sLevelName, sCaptionDataColumn, sFormat, iDataColumn, dType, iLevelCount);
                        foreach (XmlElement eleMemberProperty in eleLevel.SelectNodes("XolapMemberProperty"))
                        {
                            string sMemberPropertyDataColumn = eleMemberProperty.GetAttribute("DataColumn");
                            string sMemberPropertyCaption = eleMemberProperty.GetAttribute("MemberPropertyCaption");
                            string sMemberPropertyName = eleMemberProperty.GetAttribute("MemberPropertyName");
                            string sMemberPropertyFormat = eleMemberProperty.GetAttribute("Format");
                            int iMemberPropertyIndex = ColumnIndex(sMemberPropertyDataColumn);
                            // A member property with no caption is shown under its data column
                            // name.
                            if (String.IsNullOrEmpty(sMemberPropertyCaption))
                                sMemberPropertyCaption = sMemberPropertyDataColumn;
                            oDimensionDetail.AddMemberProperty(sDimensionName, iMemberPropertyIndex, sMemberPropertyDataColumn, sMemberPropertyCaption, sMemberPropertyName, sMemberPropertyFormat, iLevelIndex);
                        }
                        oDimensionInfo.Add(sDataColumn, oDimensionDetail);
                    }
                    iLevelCount++;
                }
                // Dictionary.Add throws if the same dimension appears twice on one axis.
                _aDimensionOrder.Add(sDimensionName, aDimensionOrder);
                _aDimensionInfo.Add(sDimensionName, oDimensionInfo);
            }
        }

        /// <summary>
        /// Wraps a name in brackets only when it has neither bracket, so "Region" becomes
        /// "[Region]", while "[Region" and null or empty names come back unchanged.
        /// </summary>
        private string AddBrackets(string sName)
        {
            if (string.IsNullOrEmpty(sName))
                return sName;
            if (!sName.StartsWith("[") && !sName.EndsWith("]"))
                return "[" + sName + "]";
            return sName;
        }

        /// <summary>
        /// Removes every bracket wherever it appears, so "[Date].[Year]" becomes "Date.Year".
        /// </summary>
        private string RemoveBrackets(string sName)
        {
            if (string.IsNullOrEmpty(sName))
                return sName;
            return sName.Replace("[","").Replace("]","");
        }

        /// <summary>
        /// Exact, case-sensitive search returning the first matching column position. It never
        /// returns -1, because an unknown name throws.
        /// </summary>
        private int ColumnIndex(string sName)
        {
            for (int iLoop = 0; iLoop < _aColumnNames.Length; iLoop++)
            {
                if (_aColumnNames[iLoop].Equals(sName))
                    return iLoop;
            }
            throw new Exception(string.Format("{0} is not a field in the data file.", sName));
        }

        /// <summary>
        /// Parses the filter text according to the column's type, so the filter compares typed
        /// values with "=". Parsing follows the current culture, and text that does not fit the
        /// type throws from the Parse call. Column types outside the six handled cases throw.
        /// </summary>
        private OlapFilter AddFilter(int iIndex, bool bInclude, string sValue)
        {
            switch (_aColumnTypes[iIndex])
            {
                case DataFormat.DataType.BooleanData:
                    return new OlapFilter(iIndex, bInclude, "=", bool.Parse(sValue));
                case DataFormat.DataType.Int32Data:
                    return new OlapFilter(iIndex, bInclude, "=", Int32.Parse(sValue));
                case DataFormat.DataType.Int64Data:
                    return new OlapFilter(iIndex, bInclude, "=", Int64.Parse(sValue));
                case DataFormat.DataType.DateTimeData:
                    return new OlapFilter(iIndex, bInclude, "=", DateTime.Parse(sValue));
                case DataFormat.DataType.DecimalData:
                    return new OlapFilter(iIndex, bInclude, "=", Decimal.Parse(sValue));
                case DataFormat.DataType.StringData:
                    return new OlapFilter(iIndex, bInclude, "=", sValue);
                default:
                    throw new Exception(string.Format("{0} is not a currently supported data type.", _aColumnTypes[iIndex]));
            }
        }

        /// <summary>
        /// The Top axis is parsed first and handed to the Left axis as its columns; the returned
        /// Left dimension is the root that GetData feeds rows to.
        /// </summary>
        private Cube.Dimension ParseExpandedDimensions(XmlElement eleOlapDefinition)
        {
            Cube.Dimension topDimension = ParseExpandedAxis(eleOlapDefinition, "Top", null);

            return ParseExpandedAxis(eleOlapDefinition, "Left", topDimension);
        }

        /// <summary>
        /// Builds the dimension tree for one axis. Measures are prepared for the Top axis, or for
        /// Left when no Top dimension was built. The dimension metadata is rebuilt, and requested
        /// member properties are flagged for output. The first query dimension then becomes the
        /// axis root, and every drilldown on the axis expands that root. Returns null when the Top
        /// axis has no dimensions.
        /// </summary>
        private Cube.Dimension ParseExpandedAxis(XmlElement eleOlapDefinition, string sAxis, Cube.Dimension oColumns)
        {
            Cube.Dimension oCube = null;
            Cube.Cell.Measure[] aMeasures = null;

            bool isTopDimension = sAxis.Equals("Top");

            // Only the axis that becomes the measure holder prepares measures; a Left pass that
            // receives Top columns gets none.
            if (sAxis.Equals("Top"))
            {
                aMeasures = PrepareMeasures(eleOlapDefinition);
            }
            else if (oColumns == null && sAxis.EndsWith("Left"))
            {
                aMeasures = PrepareMeasures(eleOlapDefinition);
            }
            // Must precede the member property loop and CreateDimensionInstance, which both read
            // the fresh metadata.
            PopulateDimensionsInformation(eleOlapDefinition, sAxis);

            bool isFilter = false;
            // A definition whose ID is "otFilterTable" marks the built dimension as a filter list.
            if (eleOlapDefinition.GetAttribute("ID").Equals("otFilterTable"))
                isFilter = true;

            // select dimensions for current axis
            XmlNodeList QueryAxes = eleOlapDefinition.SelectNodes(string.Format("DataLayer[@Type='XolapQuery']/XolapQueryAxisDimension[@Axis='{0}']", sAxis));
            // With no Left dimensions the root is an empty placeholder that still carries the Top
            // columns and their row element name.
            if (sAxis.Equals("Left")&&QueryAxes.Count==0) 
            {
                oCube = new EmptyLeftDimension();
                if (oColumns != null)
                {
                    oCube.DataRowElement = oColumns.DataRowElement;
                    oCube.Columns = oColumns;
                }
                return oCube;
            }

            // Each requested member property is matched by UniqueName against the levels of this
            // axis only, because the metadata was just rebuilt for it; unknown names are ignored.
            foreach (XmlElement eleQueryDimension in QueryAxes)
            {
                foreach (XmlElement eleQueryMemberProperty in eleQueryDimension.SelectNodes("XolapQueryMemberProperty"))
                {
                    bool bFoundMemberProperty = false;
                    string sMemberPropertyName = eleQueryMemberProperty.GetAttribute("MemberPropertyName");
                    foreach (KeyValuePair<string, Dictionary<string, DimensionDetail>> oKvpDimension in _aDimensionInfo)
                    {
                        foreach (KeyValuePair<string,DimensionDetail> oKvpLevel in _aDimensionInfo[oKvpDimension.Key])
                        {
                            foreach (KeyValuePair<int, MemberProperty> oKvpProperty in oKvpLevel.Value.MemberProperties)
                            {
                                // The first match sets its emit flag and the three breaks leave
                                // all the loops, so a name shared by several properties flags only
                                // the first found.
                                if (oKvpProperty.Value.UniqueName.Equals(sMemberPropertyName))
                                {
                                    _aDimensionInfo[oKvpDimension.Key][oKvpLevel.Key].aEmitMemberProperty[oKvpProperty.Key] = true;
                                    bFoundMemberProperty = true;
                                    break;
                                }
                            }
                            if (bFoundMemberProperty)
                                break;
                        }
                        if (bFoundMemberProperty)
                            break;
                    }

                }
            }

            // Trimmed names of every dimension on the axis, passed to AddSubdimensions when there
            // is more than one.
            string[] aDimensionNames = new string[QueryAxes.Count];
            bool bExpanded = false;

            if (QueryAxes.Count > 0)
            {
                // More than one dimension on an axis makes the root nest the others as
                // subdimensions.
                if (QueryAxes.Count > 1)
                    bExpanded = true;

                for (int i = 0; i < QueryAxes.Count; i++)
                    aDimensionNames[i] = ((XmlElement)QueryAxes[i]).GetAttribute("DimensionName").TrimStart(TRIM_START).TrimEnd(TRIM_END);
            }

            List<string> aDimensionOrder = new List<string>();
            bool bFirstPass = true;
            foreach (XmlElement eleQueryDimension in QueryAxes)
            {
                string sDimensionName = eleQueryDimension.GetAttribute("DimensionName").TrimStart(TRIM_START).TrimEnd(TRIM_END);
                aDimensionOrder.Add(sDimensionName);
                if (bFirstPass)
                {
                    // Only the first query dimension creates the root, at level 0; later
                    // dimensions only add drilldowns to it.
                    oCube = Utility.CreateDimensionInstance(sDimensionName, 0, _aDimensionInfo, _aDimensionOrder, aMeasures);
                    oCube.DataRowElement = eleOlapDefinition.GetAttribute("ID");
                    oCube.TopMember = eleQueryDimension.GetAttribute("TopMember");
                    oCube.IsFilterList = isFilter;
                    oCube.IsColumn = isTopDimension;

                    if (oColumns != null)
                    {
                        oCube.Columns = oColumns;
                    }

                    if (bExpanded)
                        oCube.AddSubdimensions(sDimensionName, aDimensionNames, isTopDimension);

                    bFirstPass = false;
                    // A TopMember with no drilldowns expands its parent path: for
                    // "[Region].[All].[West]" the text up to the last "].[" plus one character
                    // gives "[Region].[All]". Without "].[", LastIndexOf gives -1 and the part
                    // becomes empty.
                    if (!string.IsNullOrEmpty(oCube.TopMember) && eleQueryDimension.ChildNodes.Count == 0)
                    {
                        string[] aTopMemberParts = { oCube.TopMember.Substring(0, oCube.TopMember.LastIndexOf("].[") + 1) };
                        oCube.AddExpandedDimension(sDimensionName, aTopMemberParts, 0, isTopDimension);
                    }
                }

                // Every child is cast to XmlElement; only XolapQueryDrilldown children are used.
                foreach (XmlElement eleQueryDrilldown in eleQueryDimension.ChildNodes)
                {
                    if (eleQueryDrilldown.Name.Equals("XolapQueryDrilldown"))
                    {
                        string sDrilldown = eleQueryDrilldown.GetAttribute("Value");
                        // A drilldown value holds member paths joined by '*', so
                        // "[Region].[West]*[Product].[Bikes]" gives two tokens; empty pieces from
                        // doubled or trailing '*' are dropped.
                        string[] aTokens = sDrilldown.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);

                        // Drilldowns on every dimension of the axis are added to the root built
                        // from the first dimension, under their own dimension name.
                        oCube.AddExpandedDimension(sDimensionName, aTokens, 0 , isTopDimension);

                        aDimensionOrder.Add(eleQueryDrilldown.GetAttribute("Value"));
                    }
                }
            }
            // Null when the axis has no query dimensions; ParseExpandedDimensions then lets the
            // Left pass prepare measures itself.
            return oCube;
        }

        /// <summary>
        /// Returns the measures in the order the cube stores them. SetupCalculatedMeasures runs
        /// first so that hidden query measures for formula inputs exist before the list is read.
        /// With no query measures the cube's first plain measure is used alone. Otherwise plain
        /// measures are placed first and calculated ones after.
        /// </summary>
        private Cell.Measure[] PrepareMeasures(XmlElement eleOlapDefinition)
        {
            // May add XolapQueryMeasure elements to the document, which the selection below then
            // includes.
            SetupCalculatedMeasures(eleOlapDefinition);

            XmlNodeList QueryMeasures = eleOlapDefinition.SelectNodes("DataLayer[@Type='XolapQuery']/XolapQueryMeasure");

            // Reached only when the cube's first measure element is a plain XolapMeasure, because
            // a calculated one was added as a query measure above.
            if(QueryMeasures.Count == 0)
            {
                // The ".." path searches from the definition's parent, so a cube outside the
                // definition element can still supply the measure.
                XmlNode nodMeasure = eleOlapDefinition.SelectSingleNode("..//XolapCube/XolapMeasures/XolapMeasure");
                if (nodMeasure == null)
                    throw new Exception("All cube definitions must include at least one measure.");

                XmlElement eleMeasure = (XmlElement)nodMeasure;

                string sMeasureName = eleMeasure.GetAttribute("MeasureName").Replace("[", "").Replace("]", "");

                int iFieldIndex = ColumnIndex(eleMeasure.GetAttribute("DataColumn"));
                string sFunction = eleMeasure.GetAttribute("Function").ToLower();
                string sFormat = Utility.OutputFormat(eleMeasure.GetAttribute("Format"));
                DataFormat.DataType eFieldType = _aColumnTypes[iFieldIndex];

                return new Cell.Measure[] { GetMeasureFunction(sMeasureName, iFieldIndex, eFieldType, sFunction, sFormat) };
            }
            else
            {
                int i = 0;
                Cell.Measure[] aMeasures = new Cell.Measure[QueryMeasures.Count];

                // Pass 0 takes plain measures and pass 1 calculated ones, so query order Profit
                // (calculated), Sales, Cost gives the array Sales, Cost, Profit.
                for (int j = 0; j < 2; j++)
                {
                    foreach (XmlElement eleQueryMeasure in QueryMeasures)
                    {
                        string sMeasureName = eleQueryMeasure.GetAttribute("MeasureName").Replace("[", "").Replace("]", "");
                        // Only the exact text "False" hides a measure; a missing Emit attribute
                        // means it is output.
                        bool bEmit = (!eleQueryMeasure.GetAttribute("Emit").Equals("False"));

                        // A name is checked as a plain measure first, so a plain and a calculated
                        // measure with the same name resolve to the plain one.
                        XmlNode nodMeasure = eleOlapDefinition.SelectSingleNode(string.Format(XPATH_MEASURE, sMeasureName)); // XolapCube, has XolapDimensions and XolapMesaures
                        if (nodMeasure == null)
                            nodMeasure = eleOlapDefinition.SelectSingleNode(string.Format(XPATH_CALCULATEDMEASURE, sMeasureName));
                        if (nodMeasure == null)
                            throw new Exception(string.Format("{0} measure not found.", sMeasureName));
                        XmlElement eleMeasure = (XmlElement)nodMeasure;

                        if (eleMeasure.Name.Equals("XolapCalculatedMeasure") && j == 0)
                            continue;
                        if (eleMeasure.Name.Equals("XolapMeasure") && j > 0)
                            continue;


                        int iFieldIndex = -1;
                        string sFormat = Utility.OutputFormat(eleMeasure.GetAttribute("Format"));
                        string sFunction = eleMeasure.GetAttribute("Function").ToLower();
                        string sFormula = eleMeasure.GetAttribute("XolapFormula");
                        DataFormat.DataType eFieldType = DataFormat.DataType.StringData;

                        if (eleMeasure.Name.Equals("XolapCalculatedMeasure"))
                        {
                            // Calculated measures get the array itself, in which every plain
                            // measure already sits in a lower slot.
                            aMeasures[i] = new StringCalculated(sMeasureName, sFormula, sFormat, aMeasures);
                        }
                        else
                        {
                            iFieldIndex = ColumnIndex(eleMeasure.GetAttribute("DataColumn"));
                            eFieldType = _aColumnTypes[iFieldIndex];
                            aMeasures[i] = GetMeasureFunction(sMeasureName, iFieldIndex, eFieldType, sFunction, sFormat);
                        }
                        aMeasures[i].Emit = bEmit;
                        i++;
                    }
                }
                return aMeasures;
            }
        }

        /// <summary>
        /// Chooses the measure family by the column's data type and the function inside it; the
        /// caller has already lower-cased the function name.
        /// </summary>
        private Cell.Measure GetMeasureFunction(string sName, int iFieldIndex, DataFormat.DataType eFieldType, string sFunction, string sFormat)
        {
            switch (eFieldType)
            {
                case DataFormat.DataType.DecimalData:
                    return DecimalMeasure(sName, iFieldIndex, sFunction, sFormat);
                case DataFormat.DataType.Int32Data:
                    return Int32Measure(sName, iFieldIndex, sFunction, sFormat);
                case DataFormat.DataType.Int64Data:
                    return Int64Measure(sName, iFieldIndex, sFunction, sFormat);
                case DataFormat.DataType.DateTimeData:
                    return DateTimeMeasure(sName, iFieldIndex, sFunction, sFormat);
                case DataFormat.DataType.StringData:
                    return StringMeasure(sName, iFieldIndex, sFunction, sFormat);
                // Boolean columns, and any type not listed, always count values, whatever function
                // was asked for.
                case DataFormat.DataType.BooleanData:
                default:
                    return new CountValue(sName, iFieldIndex, sFormat);
            }
        }

        /// <summary>
        /// Maps a lower-cased function name to a decimal aggregator; "average" and "avg", and
        /// "count" and "cnt", are aliases. Count uses the same CountValue class in every type
        /// family. An empty name and an unknown name each throw with their own message.
        /// </summary>
        private Cell.Measure DecimalMeasure(string sName, int iFieldIndex, string sFunction, string sFormat)
        {
            switch (sFunction)
            {
                case "sum":
                    return new DecimalSum(sName, iFieldIndex, sFormat);
                case "average":
                case "avg":
                    return new DecimalAverage(sName, iFieldIndex, sFormat);
                case "count":
                case "cnt":
                    return new CountValue(sName, iFieldIndex, sFormat);
                case "min":
                    return new DecimalMin(sName, iFieldIndex, sFormat);
                case "max":
                    return new DecimalMax(sName, iFieldIndex, sFormat);
                case "mode":
                    return new DecimalMode(sName, iFieldIndex, sFormat);
                case "median":
                    return new DecimalMedian(sName, iFieldIndex, sFormat);
                case "stdev":
                    return new DecimalStdev(sName, iFieldIndex, sFormat);
                case "percentoftotal":
                    return new DecimalPercentOfTotal(sName, iFieldIndex, sFormat);
                case "":
                    throw new Exception("All measures must include a supported function.");
                default:
                    throw new Exception(string.Format("{0} function is not currently supported.", sFunction));
            }
        }

        /// <summary>
        /// Same function names and aliases as the decimal family, producing the Int32 aggregators.
        /// </summary>
        private Cell.Measure Int32Measure(string sName, int iFieldIndex, string sFunction, string sFormat)
        {
            switch (sFunction)
            {
                case "sum":
                    return new Int32Sum(sName, iFieldIndex, sFormat);
                case "average":
                case "avg":
                    return new Int32Average(sName, iFieldIndex, sFormat);
                case "count":
                case "cnt":
                    return new CountValue(sName, iFieldIndex, sFormat);
                case "min":
                    return new Int32Min(sName, iFieldIndex, sFormat);
                case "max":
                    return new Int32Max(sName, iFieldIndex, sFormat);
                case "mode":
                    return new Int32Mode(sName, iFieldIndex, sFormat);
                case "median":
                    return new Int32Median(sName, iFieldIndex, sFormat);
                case "stdev":
                    return new Int32Stdev(sName, iFieldIndex, sFormat);
                case "percentoftotal":
                    return new Int32PercentOfTotal(sName, iFieldIndex, sFormat);
                case "":
                    throw new Exception("All measures must include a supported function.");
                default:
                    throw new Exception(string.Format("{0} function is not currently supported.", sFunction));
            }
        }

        /// <summary>
        /// Same function names and aliases as the decimal family, producing the Int64 aggregators.
        /// </summary>
        private Cell.Measure Int64Measure(string sName, int iFieldIndex, string sFunction, string sFormat)
        {
            switch (sFunction)
            {
                case "sum":
                    return new Int64Sum(sName, iFieldIndex, sFormat);
                case "average":
                case "avg":
                    return new Int64Average(sName, iFieldIndex, sFormat);
                case "count":
                case "cnt":
                    return new CountValue(sName, iFieldIndex, sFormat);
                case "min":
                    return new Int64Min(sName, iFieldIndex, sFormat);
                case "max":
                    return new Int64Max(sName, iFieldIndex, sFormat);
                case "mode":
                    return new Int64Mode(sName, iFieldIndex, sFormat);
                case "median":
                    return new Int64Median(sName, iFieldIndex, sFormat);
                case "stdev":
                    return new Int64Stdev(sName, iFieldIndex, sFormat);
                case "percentoftotal":
                    return new Int64PercentOfTotal(sName, iFieldIndex, sFormat);
                case "":
                    throw new Exception("All measures must include a supported function.");
                default:
                    throw new Exception(string.Format("{0} function is not currently supported.", sFunction));
            }
        }

        /// <summary>
        /// Same function names and aliases, producing the DateTime aggregators, including sum,
        /// average and stdev.
        /// </summary>
        private Cell.Measure DateTimeMeasure(string sName, int iFieldIndex, string sFunction, string sFormat)
        {
            switch (sFunction)
            {
                case "sum":
                    return new DateTimeSum(sName, iFieldIndex, sFormat);
                case "average":
                case "avg":
                    return new DateTimeAverage(sName, iFieldIndex, sFormat);
                case "count":
                case "cnt":
                    return new CountValue(sName, iFieldIndex, sFormat);
                case "min":
                    return new DateTimeMin(sName, iFieldIndex, sFormat);
                case "max":
                    return new DateTimeMax(sName, iFieldIndex, sFormat);
                case "mode":
                    return new DateTimeMode(sName, iFieldIndex, sFormat);
                case "median":
                    return new DateTimeMedian(sName, iFieldIndex, sFormat);
                case "stdev":
                    return new DateTimeStdev(sName, iFieldIndex, sFormat);
                case "percentoftotal":
                    return new DateTimePercentOfTotal(sName, iFieldIndex, sFormat);
                case "":
                    throw new Exception("All measures must include a supported function.");
                default:
                    throw new Exception(string.Format("{0} function is not currently supported.", sFunction));
            }
        }

        /// <summary>
        /// Same function names and aliases, producing the String aggregators; what each does with
        /// text is left to those classes.
        /// </summary>
        private Cell.Measure StringMeasure(string sName, int iFieldIndex, string sFunction, string sFormat)
        {
            switch (sFunction)
            {
                case "sum":
                    return new StringSum(sName, iFieldIndex, sFormat);
                case "average":
                case "avg":
                    return new StringAverage(sName, iFieldIndex, sFormat);
                case "count":
                case "cnt":
                    return new CountValue(sName, iFieldIndex, sFormat);
                case "min":
                    return new StringMin(sName, iFieldIndex, sFormat);
                case "max":
                    return new StringMax(sName, iFieldIndex, sFormat);
                case "mode":
                    return new StringMode(sName, iFieldIndex, sFormat);
                case "median":
                    return new StringMedian(sName, iFieldIndex, sFormat);
                case "stdev":
                    return new StringStdev(sName, iFieldIndex, sFormat);
                case "percentoftotal":
                    return new StringPercentOfTotal(sName, iFieldIndex, sFormat);
                case "":
                    throw new Exception("All measures must include a supported function.");
                default:
                    throw new Exception(string.Format("{0} function is not currently supported.", sFunction));
            }
        }

        /// <summary>
        /// Makes sure every input a calculated measure needs is requested. With no query measures,
        /// a cube whose first measure is calculated gets a query measure added for it. Then, for
        /// each calculated query measure, every formula token that is not already a query measure
        /// must be a plain measure and is added as a hidden query measure. The additions change the
        /// definition's document.
        /// </summary>
        private void SetupCalculatedMeasures(XmlElement eleOlapDefinition)
        {
            XmlNodeList QueryMeasures = eleOlapDefinition.SelectNodes("DataLayer[@Type='XolapQuery']/XolapQueryMeasure");

            if (QueryMeasures.Count == 0)
            {
                // Searches from the definition's parent, as the fallback in PrepareMeasures does.
                XmlNode nodMeasures = eleOlapDefinition.SelectSingleNode("..//XolapCube/XolapMeasures");
                if (nodMeasures == null)
                    throw new Exception("All cube definitions must include at least one measure.");
                XmlElement eleCalculatedMeasure = null;
                // Every child node is cast to XmlElement; the first plain or calculated measure
                // element is taken.
                foreach (XmlElement ele in nodMeasures.ChildNodes)
                {
                    if (ele.Name.Equals("XolapMeasure") || ele.Name.Equals("XolapCalculatedMeasure"))
                    {
                        eleCalculatedMeasure = ele;
                        break;
                    }
                }
                if (eleCalculatedMeasure == null)
                    throw new Exception("All cube definitions must include at least one measure.");
                // A plain first measure needs no setup; PrepareMeasures uses it through its own
                // fallback.
                if (!eleCalculatedMeasure.Name.Equals("XolapCalculatedMeasure"))
                    return;
                XmlNode nodQueryAxis = eleOlapDefinition.SelectSingleNode("DataLayer[@Type='XolapQuery']");
                // The new element is appended to the definition's own document and stays there
                // after the call.
                XmlElement eleQueryMeasure = nodQueryAxis.OwnerDocument.CreateElement("XolapQueryMeasure");
                eleQueryMeasure.SetAttribute("MeasureName", eleCalculatedMeasure.GetAttribute("MeasureName"));
                nodQueryAxis.AppendChild(eleQueryMeasure);
            }
            {
                // Runs in both cases, so the query measure just added above has its formula inputs
                // added as well.
                Dictionary<string, XmlElement> Elements = new Dictionary<string, XmlElement>();
                QueryMeasures = eleOlapDefinition.SelectNodes("DataLayer[@Type='XolapQuery']/XolapQueryMeasure");
                foreach (XmlElement eleQueryMeasure in QueryMeasures)
                {
                    string sMeasureName = eleQueryMeasure.GetAttribute("MeasureName").Replace("[", "").Replace("]", "");
                    XmlNode nodMeasure = eleOlapDefinition.SelectSingleNode(string.Format(XPATH_CALCULATEDMEASURE, sMeasureName));
                    if (nodMeasure != null)
                    {
                        XmlElement eleMeasure = (XmlElement)nodMeasure;
                        // Formula tokens name the measures the formula reads; no tokens means
                        // nothing to add.
                        string[] aMeasureTokens = General.GetMeasureTokens(eleMeasure.GetAttribute("XolapFormula"));
                        if (aMeasureTokens != null && aMeasureTokens.Length > 0)
                        {
                            for (int i = 0; i < aMeasureTokens.Length; i++)
                            {
                                if (!Elements.ContainsKey(aMeasureTokens[i]))
                                {
                                    // A token that is already a query measure, bracketed or not,
                                    // is left alone.
                                    XmlNode nodMeasureToken = eleOlapDefinition.SelectSingleNode(string.Format(XPATH_QUERYMEASURE, aMeasureTokens[i]));
                                    if (nodMeasureToken == null)
                                    {
                                        // A token must name a plain measure; a calculated measure
                                        // or unknown name used as an input throws.
                                        XmlNode nodEMeasureToken = eleOlapDefinition.SelectSingleNode(string.Format(XPATH_MEASURE, aMeasureTokens[i]));
                                        if (nodEMeasureToken == null)
                                            throw new Exception(string.Format("No information found for the {0} measure.", aMeasureTokens[i]));
                                        XmlNode nodQueryAxis = eleOlapDefinition.SelectSingleNode("DataLayer[@Type='XolapQuery']");
                                        XmlElement eleNewQueryMeasure = nodQueryAxis.OwnerDocument.CreateElement("XolapQueryMeasure");
                                        eleNewQueryMeasure.SetAttribute("MeasureName", aMeasureTokens[i]);
                                        // Hidden inputs are aggregated so the formula can read
                                        // them, but are not output.
                                        eleNewQueryMeasure.SetAttribute("Emit", "False");
                                        nodQueryAxis.AppendChild(eleNewQueryMeasure);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
