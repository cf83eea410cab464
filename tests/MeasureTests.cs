using System;
using System.Xml;
using Xunit;
using static ZalviVel.Tests.CubeData;

namespace ZalviVel.Tests
{
    public class MeasureTests
    {
        [Fact]
        public void Job6_CalculatedMeasureEvaluatesItsFormula()
        {
            string sQuery = GEO_ROWS.Replace("Amount", "Double");
            using (CubeData oData = new CubeData(SALES))
            {
                XmlDocument xmlCube = oData.Query(Definition(sQuery,
                    AMOUNT + @"<XolapCalculatedMeasure MeasureName=""Double"" XolapFormula=""@Measure.[Amount]~ + @Measure.Amount~""/>"));
                Assert.Equal("801.5", Value(Row(xmlCube, "[Geo].[All Geo].[East]"), "[Measures].[Double]"));
                Assert.Equal("", Value(Row(xmlCube, "[Geo].[All Geo].[East]"), "[Measures].[Amount]"));

                Exception ex = Assert.Throws<Exception>(() => oData.Query(Definition(sQuery,
                    AMOUNT + @"<XolapCalculatedMeasure MeasureName=""Double"" XolapFormula=""@Measure.[Cost]~ * 2""/>")));
                Assert.Equal("No information found for the Cost measure.", ex.Message);
            }
        }
    }
}
