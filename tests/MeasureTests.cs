/*
 * Checks each aggregate function on each column type over the POINTS rows, the refusals for
 * functions a type cannot take, mode without a repeated value, and calculated measures whose
 * formulas combine other measures. QueryMeasures turns "column function" strings into measure
 * definitions queried on the Geo rows.
 */
using System;
using System.Text;
using System.Xml;
using Xunit;
using ZalviVel.Cube;
using static ZalviVel.Tests.CubeData;

namespace ZalviVel.Tests
{
    public class MeasureTests
    {
        private const string POINTS =
            @"<P Region=""East"" I=""2"" L=""3000000000"" D=""1.50"" S=""pear"" T=""2024-03-01""/>
              <P Region=""East"" I=""4"" L=""3000000000"" D=""2.50"" S=""apple"" T=""2024-01-15""/>
              <P Region=""East"" I=""4"" L=""6000000000"" D=""2.50"" S=""apple"" T=""2024-01-15""/>
              <P Region=""West"" I=""6"" L=""4000000000"" D=""3.50"" S=""fig"" T=""2024-02-01""/>";

        private const string REGION = @"<XolapDimension DimensionName=""[Geo]""><XolapLevel DataColumn=""Region"" LevelName=""Region""/></XolapDimension>";

        private static XmlDocument QueryMeasures(string[] aColumnFunctions)
        {
            StringBuilder sbMeasures = new StringBuilder();
            // Drops Amount so only the measures built below are queried.
            StringBuilder sbQuery = new StringBuilder(GEO_ROWS.Replace(@"<XolapQueryMeasure MeasureName=""Amount""/>", ""));
            foreach (string sColumnFunction in aColumnFunctions)
            {
                // The text before the space is the data column and the rest the function; the
                // whole string is the measure name, so "I " yields an empty function.
                string[] aParts = sColumnFunction.Split(' ');
                sbMeasures.AppendFormat(@"<XolapMeasure MeasureName=""{0}"" DataColumn=""{1}"" Function=""{2}""/>", sColumnFunction, aParts[0], aParts[1]);
                sbQuery.AppendFormat(@"<XolapQueryMeasure MeasureName=""{0}""/>", sColumnFunction);
            }
            // The document is complete before the folder is deleted on leaving the using block.
            using (CubeData oData = new CubeData(POINTS))
                return oData.Query(Definition(sbQuery.ToString(), sbMeasures.ToString(), REGION));
        }

        [Fact]
        public void Job4_EachFunctionOverEachColumnType()
        {
            // The int average of 2, 4, 4 is expected as 3 while decimal keeps full precision;
            // stdev divides by n - 1, so I's is sqrt(2.667 / 2) = 1.1547. Both avg and average,
            // and count and cnt, are accepted.
            string[,] aExpected = {
                { "I sum", "10" }, { "I avg", "3" }, { "I count", "3" }, { "I min", "2" }, { "I max", "4" },
                { "I mode", "4" }, { "I median", "4" }, { "I stdev", "1.1547005383792517" }, { "I percentoftotal", "0.625" },
                { "L sum", "12000000000" }, { "L average", "4000000000" }, { "L cnt", "3" }, { "L min", "3000000000" }, { "L max", "6000000000" },
                { "L mode", "3000000000" }, { "L median", "3000000000" }, { "L stdev", "1732050807.5688772" }, { "L percentoftotal", "0.75" },
                { "D sum", "6.50" }, { "D avg", "2.1666666666666666666666666667" }, { "D count", "3" }, { "D min", "1.50" }, { "D max", "2.50" },
                { "D mode", "2.50" }, { "D median", "2.50" }, { "D stdev", "0.5773502691896258" }, { "D percentoftotal", "0.65" },
                { "S min", "apple" }, { "S max", "pear" }, { "S mode", "apple" }, { "S median", "apple" }, { "S count", "3" },
                { "T min", Iso(new DateTime(2024, 1, 15)) }, { "T max", Iso(new DateTime(2024, 3, 1)) },
                { "T mode", Iso(new DateTime(2024, 1, 15)) }, { "T median", Iso(new DateTime(2024, 1, 15)) }, { "T count", "3" } };
            string[] aMeasures = new string[aExpected.GetLength(0)];
            for (int i = 0; i < aMeasures.Length; i++)
                aMeasures[i] = aExpected[i, 0];

            XmlElement eleEast = Row(QueryMeasures(aMeasures), "[Geo].[All Geo].[East]");

            for (int i = 0; i < aMeasures.Length; i++)
                Assert.Equal(aExpected[i, 0] + "=" + aExpected[i, 1], aExpected[i, 0] + "=" + Value(eleEast, "[Measures].[" + aMeasures[i] + "]"));
        }

        [Fact]
        public void ModeWithoutARepeatedValueIsUnknown()
        {
            XmlElement eleWest = Row(QueryMeasures(new string[] { "I mode", "S mode" }), "[Geo].[All Geo].[West]");

            // West has one row, so nothing repeats and mode gives ???.
            Assert.Equal("???", Value(eleWest, "[Measures].[I mode]"));
            Assert.Equal("???", Value(eleWest, "[Measures].[S mode]"));
        }

        [Theory]
        [InlineData("S sum", "Sum is not a valid operation for string data points.")]
        [InlineData("T stdev", "Standard deviation is not a valid operation for discrete DateTime data points.")]
        [InlineData("I ", "All measures must include a supported function.")]
        [InlineData("D total", "total function is not currently supported.")]
        public void RefusedFunctionThrowsItsMessage(string sColumnFunction, string sMessage)
        {
            // Sum on strings and stdev on dates are refused by type, while an empty or unknown
            // function name has its own message.
            Exception ex = Assert.Throws<Exception>(() => QueryMeasures(new string[] { sColumnFunction }));
            Assert.Equal(sMessage, ex.Message);
        }

        [Fact]
        public void Job6_CalculatedMeasureEvaluatesItsFormula()
        {
            // Renames the queried measure, so only Double is asked for.
            string sQuery = GEO_ROWS.Replace("Amount", "Double");
            using (CubeData oData = new CubeData(SALES))
            {
                XolapCellSet xcs;
                // The formula refers to Amount both with and without brackets; East's 400.75
                // doubled is 801.5 as a JavaScript number.
                XmlDocument xmlCube = oData.Query(Definition(sQuery,
                    AMOUNT + @"<XolapCalculatedMeasure MeasureName=""Double"" XolapFormula=""@Measure.[Amount]~ + @Measure.Amount~""/>"), out xcs);
                Assert.Equal("801.5", Value(Row(xmlCube, "[Geo].[All Geo].[East]"), "[Measures].[Double]"));
                // Amount is used by the formula but not queried, so its attribute is absent.
                Assert.Equal("", Value(Row(xmlCube, "[Geo].[All Geo].[East]"), "[Measures].[Amount]"));
                XolapCellSet.XolapPosition oPosition = (XolapCellSet.XolapPosition)Assert.Single(xcs.Axes[0].Positions);
                Assert.Equal("Double", oPosition.Members[0].Caption);

                xmlCube = oData.Query(Definition(sQuery, AMOUNT + @"<XolapMeasure MeasureName=""Mgr"" DataColumn=""Manager"" Function=""min""/>
                    <XolapCalculatedMeasure MeasureName=""Double"" XolapFormula=""@Measure.[Mgr]~ + @Measure.[Amount]~""/>"));
                // Mgr evaluates to the string Ann, so JavaScript + concatenates it with the
                // amount.
                Assert.Equal("Ann400.75", Value(Row(xmlCube, "[Geo].[All Geo].[East]"), "[Measures].[Double]"));

                Exception ex = Assert.Throws<Exception>(() => oData.Query(Definition(sQuery,
                    AMOUNT + @"<XolapCalculatedMeasure MeasureName=""Double"" XolapFormula=""@Measure.[Cost]~ * 2""/>")));
                Assert.Equal("No information found for the Cost measure.", ex.Message);
            }
        }

        private static string Iso(DateTime dt)
        {
            // T results are compared as this text, so each date appears with zero time and a zone
            // offset.
            return dt.ToString("yyyy-MM-ddTHH:mm:sszzzzzz");
        }
    }
}
