/*
 * Gives each test its own temporary data.xml built from row fragments, builds a cube definition
 * XML from dimension, measure and query fragments, and runs it through InfoCube.GetXolapData to
 * get the rdData document. Tests combine the shared constants by string replacement and
 * concatenation, then read results back by unique name with Row and Value. Dispose removes the
 * folder, so each instance is used inside a using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ZalviVel;
using ZalviVel.Cube;

namespace ZalviVel.Tests
{
    /// <summary>
    /// A temporary folder holding one XML data file, and the cube definitions the tests query it with.
    /// </summary>
    internal sealed class CubeData : IDisposable
    {
        /// <summary>
        /// Five rows: East sums to 400.75 (120.50 + 80.25 + 200.00), West to 150.40 and all to
        /// 551.15; 2023 gives 410.50 and 2024 gives 140.65.
        /// </summary>
        public const string SALES =
            @"<Sale Region=""East"" City=""Boston"" Manager=""Ann"" Year=""2023"" Amount=""120.50"" Units=""3""/>
              <Sale Region=""East"" City=""Boston"" Manager=""Ann"" Year=""2024"" Amount=""80.25"" Units=""2""/>
              <Sale Region=""East"" City=""Salem"" Manager=""Ann"" Year=""2023"" Amount=""200.00"" Units=""5""/>
              <Sale Region=""West"" City=""Denver"" Manager=""Bob"" Year=""2023"" Amount=""90.00"" Units=""1""/>
              <Sale Region=""West"" City=""Denver"" Manager=""Bob"" Year=""2024"" Amount=""60.40"" Units=""4""/>";

        /// <summary>
        /// Geo has Region then City levels, with Manager as a member property of Region; Time has a
        /// single Year level.
        /// </summary>
        public const string DIMENSIONS =
            @"<XolapDimension DimensionName=""[Geo]"">
                <XolapLevel DataColumn=""Region"" LevelName=""Region"">
                  <XolapMemberProperty DataColumn=""Manager"" MemberPropertyName=""[Geo].[Region].[Manager]"" MemberPropertyCaption=""Manager""/>
                </XolapLevel>
                <XolapLevel DataColumn=""City"" LevelName=""City""/>
              </XolapDimension>
              <XolapDimension DimensionName=""[Time]"">
                <XolapLevel DataColumn=""Year"" LevelName=""Year""/>
              </XolapDimension>";

        public const string AMOUNT = @"<XolapMeasure MeasureName=""Amount"" DataColumn=""Amount"" Function=""sum""/>";

        /// <summary>
        /// Tests alter this with Replace on its exact attribute text, so edits here must keep that
        /// text.
        /// </summary>
        public const string GEO_ROWS =
            @"<XolapQueryAxisDimension Axis=""Left"" DimensionName=""[Geo]"">
                <XolapQueryDrilldown Value=""[Geo].[All Geo]""/>
              </XolapQueryAxisDimension>
              <XolapQueryMeasure MeasureName=""Amount""/>";

        private readonly string _sFolder;
        public readonly string XmlFilename;

        public CubeData(string sRows)
        {
            // A new GUID folder per instance keeps tests from sharing data.xml or data.dat.
            _sFolder = Path.Combine(Path.GetTempPath(), "zalvivel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_sFolder);
            XmlFilename = Path.Combine(_sFolder, "data.xml");
            File.WriteAllText(XmlFilename, "<Rows>" + sRows + "</Rows>");
        }

        public string DatFilename
        {
            // Lies beside data.xml; Job1 expects reading the XML stream to create it.
            get { return Path.Combine(_sFolder, "data.dat"); }
        }

        public FileStream OpenXml()
        {
            return new FileStream(XmlFilename, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// sId becomes the element name of the rdData rows, which the filter-table test relies on.
        /// </summary>
        public static XmlElement Definition(string sQuery, string sMeasures = AMOUNT, string sDimensions = DIMENSIONS, string sId = "dtSales")
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(string.Format(@"<Definition ID=""{0}""><XolapCube><XolapDimensions>{1}</XolapDimensions><XolapMeasures>{2}</XolapMeasures></XolapCube><DataLayer Type=""XolapQuery"">{3}</DataLayer></Definition>",
                                      sId, sDimensions, sMeasures, sQuery));
            return xml.DocumentElement;
        }

        public XmlDocument Query(XmlElement eleDefinition, out XolapCellSet xcs)
        {
            xcs = new XolapCellSet();
            XmlDocument xmlCube = null;
            new InfoCube().GetXolapData(eleDefinition, ref xcs, OpenXml(), ref xmlCube, null);
            return xmlCube;
        }

        public XmlDocument Query(XmlElement eleDefinition)
        {
            XolapCellSet xcs;
            return Query(eleDefinition, out xcs);
        }

        /// <summary>The rdData row whose rdUniqueName attributes hold the given members, e.g. "[Geo].[All Geo].[East]".</summary>
        public static XmlElement Row(XmlDocument xmlCube, params string[] aUniqueNames)
        {
            // The attribute is chosen by the text up to the first ']', so "[Geo].[All Geo].[East]"
            // is looked up in rdUniqueName-[Geo]; Single throws unless exactly one row matches all
            // names.
            return xmlCube.DocumentElement.ChildNodes.Cast<XmlElement>().Single(ele =>
                aUniqueNames.All(sName => Value(ele, "rdUniqueName-" + sName.Substring(0, sName.IndexOf(']') + 1)).Equals(sName)));
        }

        public static string Value(XmlElement eleRow, string sAttribute)
        {
            // Names such as "[Geo]" are not valid XML names, so they are encoded to match the
            // rows' attribute names.
            return eleRow.GetAttribute(XmlConvert.EncodeName(sAttribute));
        }

        public void Dispose()
        {
            Directory.Delete(_sFolder, true);
        }
    }
}
