/*
 * Runs cube queries over the SALES rows and checks the rdData output and the XolapCellSet axes:
 * sums by row and column, exclude and include filters, top members, nested axis dimensions, member
 * properties, filter-table rows and refused definitions. Most tests go through CubeData.Query and
 * InfoCube; some read data.dat directly with Olap.
 */
using System;
using System.Xml;
using Xunit;
using ZalviVel.Cube;
using static ZalviVel.Tests.CubeData;

namespace ZalviVel.Tests
{
    public class CubeQueryTests
    {
        /// <summary>
        /// Puts Time on the top axis, so each measure column is named by its Time member, e.g.
        /// [Time].[All Time].[2023]-[Measures].[Amount].
        /// </summary>
        private const string TIME_COLUMNS =
            @"<XolapQueryAxisDimension Axis=""Top"" DimensionName=""[Time]"">
                <XolapQueryDrilldown Value=""[Time].[All Time]""/>
              </XolapQueryAxisDimension>";

        [Fact]
        public void Job3_RowsAndColumnsGiveTheSums()
        {
            using (CubeData oData = new CubeData(SALES))
            {
                XolapCellSet xcs;
                XmlDocument xmlCube = oData.Query(Definition(GEO_ROWS + TIME_COLUMNS), out xcs);

                // Three rows: All Geo, East and West.
                Assert.Equal(3, xmlCube.DocumentElement.ChildNodes.Count);
                XmlElement eleEast = Row(xmlCube, "[Geo].[All Geo].[East]");
                Assert.Equal("dtSales", eleEast.Name);
                Assert.Equal("East", Value(eleEast, "[Geo]"));
                // All years for East: 120.50 + 80.25 + 200.00; 2023 drops the 80.25 row.
                Assert.Equal("400.75", Value(eleEast, "[Time].[All Time]-[Measures].[Amount]"));
                Assert.Equal("320.50", Value(eleEast, "[Time].[All Time].[2023]-[Measures].[Amount]"));
                // 2024 over both regions: 80.25 + 60.40.
                Assert.Equal("140.65", Value(Row(xmlCube, "[Geo].[All Geo]"), "[Time].[All Time].[2024]-[Measures].[Amount]"));

                // Axis 0 holds the columns, Time crossed with Measures; axis 1 holds the rows.
                Assert.Equal("Time", xcs.Axes[0].Set.Hierarchies[0].UniqueName);
                Assert.Equal("Measures", xcs.Axes[0].Set.Hierarchies[1].UniqueName);
                Assert.Equal("Geo", xcs.Axes[1].Set.Hierarchies[0].UniqueName);
                Assert.Equal(3, xcs.Axes[0].Positions.Count);
                // Row positions run All Geo, East, West, so index 2 is West.
                Assert.Equal("[Geo].[All Geo].[West]", ((XolapCellSet.XolapPosition)xcs.Axes[1].Positions[2]).Members[0].UniqueName);

                // With no axis dimension the document has no rows, only the formatted flag.
                xmlCube = oData.Query(Definition(@"<XolapQueryMeasure MeasureName=""Amount""/>"));
                Assert.Equal(@"<rdData rdDataLayerFormatted=""True"" />", xmlCube.OuterXml);
                xcs = new XolapCellSet();
                // Olap reads the data.dat left by the earlier queries and, unlike InfoCube, its
                // result carries no rdDataLayerFormatted flag.
                Assert.Equal("<rdData />", new Olap(oData.DatFilename).GetData(Definition(@"<XolapQueryMeasure MeasureName=""Amount""/>"), ref xcs).OuterXml);
            }
        }

        [Fact]
        public void Job5_ExcludeFilterAndTopMemberKeepOnlyTheirRows()
        {
            // TopMember starts the Geo axis at East, and the exclude value omits the dimension
            // prefix.
            string sQuery = GEO_ROWS.Replace(@"DimensionName=""[Geo]""", @"DimensionName=""[Geo]"" TopMember=""[Geo].[All Geo].[East]""")
                + @"<XolapQueryFilterDimension DimensionName=""[Time]"" FilterType=""Exclude"">
                      <XolapQueryFilterValue Value=""[All Time].[2024]""/>
                    </XolapQueryFilterDimension>";
            using (CubeData oData = new CubeData(SALES))
            {
                // The cube names Time without brackets while the filter uses [Time]; the test
                // expects the filter to find it either way.
                XmlDocument xmlCube = oData.Query(Definition(sQuery, sDimensions: DIMENSIONS.Replace(@"DimensionName=""[Time]""", @"DimensionName=""Time""")));

                XmlElement eleEast = (XmlElement)xmlCube.DocumentElement.SelectSingleNode("*");
                Assert.Equal(1, xmlCube.DocumentElement.ChildNodes.Count);
                Assert.Equal("[Geo].[All Geo].[East]", Value(eleEast, "rdUniqueName-[Geo]"));
                // East without 2024: 120.50 + 200.00; with no top axis the column is just the
                // measure name.
                Assert.Equal("320.50", Value(eleEast, "[Measures].[Amount]"));
            }
        }

        [Fact]
        public void IncludeFilterKeepsOnlyMatchingRowsOfItsOwnQuery()
        {
            string sQuery = GEO_ROWS
                + @"<XolapQueryFilterDimension DimensionName=""[Time]"" FilterType=""Include"">
                      <XolapQueryFilterValue Value=""[All Time].[2024]""/>
                    </XolapQueryFilterDimension>";
            using (CubeData oData = new CubeData(SALES))
            {
                // Reading the XML stream writes data.dat, which Olap then reads by filename.
                new DataReader(oData.OpenXml()).Close();
                Olap olap = new Olap(oData.DatFilename);
                XolapCellSet xcs = new XolapCellSet();
                XmlDocument xmlCube = olap.GetData(Definition(sQuery), ref xcs);

                // Only 2024 rows count: 80.25 + 60.40 overall, 80.25 for East.
                Assert.Equal("140.65", Value(Row(xmlCube, "[Geo].[All Geo]"), "[Measures].[Amount]"));
                Assert.Equal("80.25", Value(Row(xmlCube, "[Geo].[All Geo].[East]"), "[Measures].[Amount]"));

                xcs = new XolapCellSet();
                xmlCube = olap.GetData(Definition(GEO_ROWS), ref xcs);
                // The same Olap object without the filter sums all five rows, so the include
                // filter does not carry over to the next query.
                Assert.Equal("551.15", Value(Row(xmlCube, "[Geo].[All Geo]"), "[Measures].[Amount]"));
            }
        }

        [Fact]
        public void NestedDimensionsOnOneAxisCrossTheirMembers()
        {
            // The second Left dimension's drilldown names the Geo member it crosses with, joined
            // by '*'.
            string sQuery = @"<XolapQueryAxisDimension Axis=""Left"" DimensionName=""[Geo]"">
                                <XolapQueryDrilldown Value=""[Geo].[All Geo]""/>
                              </XolapQueryAxisDimension>
                              <XolapQueryAxisDimension Axis=""Left"" DimensionName=""[Time]"">
                                <XolapQueryDrilldown Value=""[Geo].[All Geo]*[Time].[All Time]""/>
                              </XolapQueryAxisDimension>
                              <XolapQueryMeasure MeasureName=""Amount""/>";
            using (CubeData oData = new CubeData(SALES))
            {
                XolapCellSet xcs;
                XmlDocument xmlCube = oData.Query(Definition(sQuery), out xcs);

                // Each row is keyed by one Geo and one Time member; All Geo with 2024 is 80.25 +
                // 60.40, West over all time 90.00 + 60.40.
                Assert.Equal("140.65", Value(Row(xmlCube, "[Geo].[All Geo]", "[Time].[All Time].[2024]"), "[Measures].[Amount]"));
                Assert.Equal("150.40", Value(Row(xmlCube, "[Geo].[All Geo].[West]", "[Time].[All Time]"), "[Measures].[Amount]"));
                Assert.Equal("Time", xcs.Axes[1].Set.Hierarchies[1].UniqueName);
            }
        }

        [Fact]
        public void Job7_MemberPropertiesAreAddedToItemRowsAndMembers()
        {
            // Inserts the query member property just before the closing tag of the Geo axis
            // dimension.
            string sQuery = GEO_ROWS.Replace("</XolapQueryAxisDimension>",
                @"<XolapQueryMemberProperty MemberPropertyName=""[Geo].[Region].[Manager]""/></XolapQueryAxisDimension>");
            using (CubeData oData = new CubeData(SALES))
            {
                XolapCellSet xcs;
                XmlDocument xmlCube = oData.Query(Definition(sQuery), out xcs);

                XmlElement eleWest = Row(xmlCube, "[Geo].[All Geo].[West]");
                // Rows carry the property's full name and value in rdPropName and rdPropValue
                // attributes named after it.
                Assert.Equal("[Geo].[Region].[Manager]", Value(eleWest, "rdPropName-[Geo].[Region].[Manager]"));
                Assert.Equal("Bob", Value(eleWest, "rdPropValue-[Geo].[Region].[Manager]"));
                Assert.Equal("Ann", Value(Row(xmlCube, "[Geo].[All Geo].[East]"), "rdPropValue-[Geo].[Region].[Manager]"));

                XolapCellSet.XolapMember oWest = ((XolapCellSet.XolapPosition)xcs.Axes[1].Positions[2]).Members[0];
                // On the cell-set member the property is named by its caption, not its full name.
                Assert.Equal("Manager", Assert.Single(oWest.MemberProperties).Name);
                Assert.Equal("Bob", oWest.MemberProperties[0].Value);
            }
        }

        [Fact]
        public void Job8_FilterTableRowsCarryTheirFilterPosition()
        {
            using (CubeData oData = new CubeData(SALES))
            {
                XmlDocument xmlCube = oData.Query(Definition(GEO_ROWS, sId: "otFilterTable"));

                XmlElement eleAll = Row(xmlCube, "[Geo].[All Geo]");
                XmlElement eleEast = Row(xmlCube, "[Geo].[All Geo].[East]");
                Assert.Equal("otFilterTable", eleEast.Name);
                Assert.Equal("Geo", eleEast.GetAttribute("rdFilterDimension"));
                // East is at depth 0 while the All row has no depth attribute, for which
                // GetAttribute returns an empty string.
                Assert.Equal("0", eleEast.GetAttribute("rdFilterDepth"));
                Assert.Equal("[Geo].[All Geo].[East]", eleEast.GetAttribute("rdFilterPosition"));
                Assert.Equal("", eleAll.GetAttribute("rdFilterDepth"));
                Assert.Equal("[Geo].[All Geo]", eleAll.GetAttribute("rdFilterPosition"));
            }
        }

        [Theory]
        [InlineData("[Place]", "City", "Cube Dimension 'Place' not defined.")]
        [InlineData("[Geo]", "Country", "Country is not a field in the data file.")]
        public void UnknownDimensionOrColumnIsRefused(string sDimension, string sCityColumn, string sMessage)
        {
            // Each case breaks one side: [Place] is not a cube dimension, or City's column becomes
            // Country, which SALES lacks.
            string sQuery = GEO_ROWS.Replace(@"DimensionName=""[Geo]""", @"DimensionName=""" + sDimension + @"""");
            string sDimensions = DIMENSIONS.Replace(@"DataColumn=""City""", @"DataColumn=""" + sCityColumn + @"""");
            using (CubeData oData = new CubeData(SALES))
            {
                Exception ex = Assert.Throws<Exception>(() => oData.Query(Definition(sQuery, sDimensions: sDimensions)));
                // The dimension message shows the name without its brackets.
                Assert.Equal(sMessage, ex.Message);
            }
        }
    }
}
