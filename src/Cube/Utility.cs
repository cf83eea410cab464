/*
 * Provides shared helpers for the cube code: factories that pick the dimension class or child
 * counter matching a column's DataType, XML name encoding, null-to-empty formatting, and deep
 * copies of parent member lists and their properties. The name-based dimension factory reads the
 * field for the requested level from the dimension field list and its type from the dimension
 * details.
 */
using System;
using System.Collections.Generic;
using ZalviVel.DataFormat;
using ZalviVel.OlapUtilities;
using ZalviVel.Cube.Cell;
using ZalviVel.Cube.ChildCounter;
using System.Xml;

namespace ZalviVel.Cube
{
    internal static class Utility
    {
        /// <summary>
        /// An unsupported type returns null from this overload, whereas the other factories throw.
        /// </summary>
        public static Dimension CreateDimensionInstance(DataType eFieldType)
        {
            switch (eFieldType)
            {
                case DataType.Int32Data:
                    return new Int32Dimension();
                case DataType.StringData:
                    return new StringDimension();
                case DataType.DateTimeData:
                    return new DateTimeDimension();
                case DataType.BooleanData:
                    return new BooleanDimension();
                default:
                    return null;
            }
        }

        public static Dimension CreateDimensionInstance(string sDimensionName, int iLevel, Dictionary<string, Dictionary<string, DimensionDetail>> aDimensionDetails, Dictionary<string, List<string>> aDimensionFields, Measure[] aMeasures)
        {
            // Levels past the last field are clamped to it. With 3 fields, level 4 becomes level
            // 2. Unknown dimension or field names throw KeyNotFoundException.
            if (iLevel >= aDimensionFields[sDimensionName].Count)
            {
                iLevel = aDimensionFields[sDimensionName].Count - 1;
            }
            string sFieldName = aDimensionFields[sDimensionName][iLevel];
            DataType eFieldType = aDimensionDetails[sDimensionName][sFieldName].ColumnDataType;
            switch (eFieldType)
            {
                case DataType.Int32Data:
                    return new Int32Dimension(sDimensionName, iLevel, aDimensionDetails, aDimensionFields, aMeasures);
                case DataType.StringData:
                    return new StringDimension(sDimensionName, iLevel, aDimensionDetails, aDimensionFields, aMeasures);
                case DataType.DateTimeData:
                    return new DateTimeDimension(sDimensionName, iLevel, aDimensionDetails, aDimensionFields, aMeasures);
                case DataType.BooleanData:
                    return new BooleanDimension(sDimensionName, iLevel, aDimensionDetails, aDimensionFields, aMeasures);
                default:
                    // The message drops "Data" from the enum name, so an unsupported type called
                    // XData is reported as "X".
                    throw new Exception(string.Format("{0} field type is not currently supported by dimensions.", eFieldType.ToString().Replace("Data", "")));
            }
        }

        /// <summary>
        /// Maps each supported column type to its counter class and throws for any other type.
        /// </summary>
        public static IChildCounter CreateChildCounter(DataType eFieldType)
        {
            switch (eFieldType)
            {
                case DataType.Int32Data:
                    return new ChildCounterInt32();
                case DataType.StringData:
                    return new ChildCounterString();
                case DataType.DateTimeData:
                    return new ChildCounterDateTime();
                case DataType.BooleanData:
                    return new ChildCounterBoolean();
                default:
                    throw new Exception(string.Format("{0} field type is not currently supported by counters.", eFieldType.ToString().Replace("Data", "")));
            }
        }

        public static string XmlEncodeName(string sName)
        {
            if (string.IsNullOrEmpty(sName)) { return sName; }
            // A name that contains "_x0" with an underscore six characters later is treated as
            // already encoded and returned unchanged. In "a_x0020_b", "_x0" starts at index 1 and
            // index 7 holds "_". Only the first "_x0" is checked.
            if (sName.Length > 6 && sName.Contains("_x0") && sName.IndexOf("_x0") + 6 < sName.Length && sName.Substring(sName.IndexOf("_x0") + 6, 1) == "_") { return sName; }
            sName = XmlConvert.EncodeName(sName);
                // XmlConvert.EncodeName leaves colons in place, so they are escaped separately as
                // _x003A_.
                if (sName.IndexOf(":") > -1)
                {
                    sName = sName.Replace(":", "_x003A_");
                }
            return sName;
        }

        public static string OutputFormat(string sOutput)
        {
            // Converts null to an empty string. Any other value, including an empty one, comes
            // back as an empty or unchanged string.
            if (string.IsNullOrEmpty(sOutput)) { return ""; }
            return sOutput;
        }

        /// <summary>
        /// Deep-copies the map so callers can change members without touching the original. A null
        /// map returns null, and null members stay null.
        /// </summary>
        public static Dictionary<int, List<XolapCellSet.XolapMember>> CloneParentMembers(Dictionary<int, List<XolapCellSet.XolapMember>> aParentMembers)
        {
            if (aParentMembers == null) { return null; }
            Dictionary<int, List<XolapCellSet.XolapMember>> aResult = new Dictionary<int, List<XolapCellSet.XolapMember>>();
            foreach (KeyValuePair<int, List<XolapCellSet.XolapMember>> kp in aParentMembers)
            {
                List<XolapCellSet.XolapMember> aMembers = new List<XolapCellSet.XolapMember>();
                for (int i = 0; i < kp.Value.Count; i++)
                {
                    aMembers.Add(CloneXolapMember(kp.Value[i]));
                }
                aResult.Add(kp.Key, aMembers);
            }
            return aResult;
        }

        public static XolapCellSet.XolapMember CloneXolapMember(XolapCellSet.XolapMember olapMember)
        {
            if (olapMember == null) { return null; }
            XolapCellSet.XolapMember oClone = new XolapCellSet.XolapMember();
            oClone.Caption = olapMember.Caption;
            oClone.ChildCount = olapMember.ChildCount;
            oClone.DrilledDown = olapMember.DrilledDown;
            oClone.Format = olapMember.Format;
            oClone.FullName = olapMember.FullName;
            oClone.LevelDepth = olapMember.LevelDepth;
            oClone.LevelName = olapMember.LevelName;
            oClone.UniqueName = olapMember.UniqueName;
            // When the source has no property list, the clone keeps the empty list created by its
            // field initializer instead of null.
            if (olapMember.MemberProperties != null)
            {
                List<XolapCellSet.XolapMemberProperty> aMemberProperties = new List<XolapCellSet.XolapMemberProperty>();
                for (int i = 0; i < olapMember.MemberProperties.Count; i++)
                {
                    aMemberProperties.Add(CloneXolapMemberProperty(olapMember.MemberProperties[i]));
                }
                oClone.MemberProperties = aMemberProperties;
            }
            return oClone;
        }

        /// <summary>
        /// Copies all seven fields into a new instance. A null input returns null.
        /// </summary>
        public static XolapCellSet.XolapMemberProperty CloneXolapMemberProperty(XolapCellSet.XolapMemberProperty olapProperty)
        {
            if (olapProperty == null) { return null; }
            XolapCellSet.XolapMemberProperty oClone = new XolapCellSet.XolapMemberProperty();
            oClone.DataColumn = olapProperty.DataColumn;
            oClone.Dimension = olapProperty.Dimension;
            oClone.Format = olapProperty.Format;
            oClone.Level = olapProperty.Level;
            oClone.Name = olapProperty.Name;
            oClone.UniqueName = olapProperty.UniqueName;
            oClone.Value = olapProperty.Value;
            return oClone;
        }
    }
}
