/*
 * Checks DataReader: opening it on an XML stream writes data.dat beside the file, that file can
 * then be read row by row, and each column gets a type inferred from all of its values. Empty
 * values read as null except in a bool column, which gives false.
 */
using System;
using System.IO;
using Xunit;
using ZalviVel;

namespace ZalviVel.Tests
{
    public class DataFileTests
    {
        [Fact]
        public void Job1_XmlFileStreamIsWrittenToADataFileBesideIt()
        {
            using (CubeData oData = new CubeData(CubeData.SALES))
            {
                // The .dat file exists only after the reader is constructed.
                Assert.False(File.Exists(oData.DatFilename));
                using (DataReader rdr = new DataReader(oData.OpenXml()))
                {
                    Assert.True(File.Exists(oData.DatFilename));
                    object[] aValues = rdr.RowValues();
                    // Types are inferred per column: Year and Units as int, Amount as decimal.
                    Assert.Equal(new object[] { "East", "Boston", "Ann", 2023, 120.50m, 3 }, aValues);
                }
            }
        }

        [Fact]
        public void Job2_DataFileIsReadRowByRow()
        {
            using (CubeData oData = new CubeData(CubeData.SALES))
            {
                new DataReader(oData.OpenXml(), true).Close();
                using (DataReader rdr = new DataReader(oData.DatFilename))
                {
                    Assert.False(rdr.EOF());
                    rdr.Read();
                    // GetAttribute gives the text as written, while GetDecimal(4) reads Amount by
                    // index: Region 0, City 1, Manager 2, Year 3, Amount 4.
                    Assert.Equal("Boston", rdr.GetAttribute("City"));
                    Assert.Equal("120.50", rdr.GetAttribute("Amount"));
                    Assert.Equal(120.50m, rdr.GetDecimal(4));
                    int iRows = 1;
                    object[] aLast = null;
                    // Each RowValues call moves to the next row, so the loop counts the four rows
                    // after the one read above.
                    while (!rdr.EOF())
                    {
                        aLast = rdr.RowValues();
                        iRows++;
                    }
                    Assert.Equal(5, iRows);
                    Assert.Equal(60.40m, aLast[4]);
                }
            }
        }

        [Fact]
        public void EachInferredTypeRoundTripsWithNulls()
        {
            string sRows = @"<R B=""true"" I=""7"" L=""5000000000"" D=""2.50"" S=""text"" T=""2024-05-06T07:08:09""/>
                             <R B="""" I="""" L="""" D="""" S="""" T=""""/>";
            using (CubeData oData = new CubeData(sRows))
            using (DataReader rdr = new DataReader(oData.OpenXml()))
            {
                Assert.Equal(new object[] { true, 7, 5000000000L, 2.50m, "text", new DateTime(2024, 5, 6, 7, 8, 9) }, rdr.RowValues());
                Assert.Equal(new object[] { false, null, null, null, null, null }, rdr.RowValues());
                Assert.True(rdr.EOF());
            }
        }

        [Fact]
        public void SchemaScanWidensAColumnToFitEveryValue()
        {
            string sRows = @"<R A=""1"" B=""1"" C=""1"" E=""true"" F=""2024-05-06""/>
                             <R A=""5000000000"" B=""5000000000"" C=""5000000000"" E=""7"" F=""7""/>
                             <R A="""" B=""2.50"" C=""x"" E="""" F=""""/>";
            using (CubeData oData = new CubeData(sRows))
            using (DataReader rdr = new DataReader(oData.OpenXml()))
            {
                // A mixes 1 and 5000000000, so long; B adds 2.50, so decimal; C adds x, so string;
                // E mixes true and 7 and F a date and 7, so both become strings.
                Assert.Equal(new object[] { 1L, 1m, "1", "true", "2024-05-06" }, rdr.RowValues());
                Assert.Equal(new object[] { 5000000000L, 5000000000m, "5000000000", "7", "7" }, rdr.RowValues());
                // Empty values are null even in the string columns E and F.
                Assert.Equal(new object[] { null, 2.50m, "x", null, null }, rdr.RowValues());
            }
        }
    }
}
