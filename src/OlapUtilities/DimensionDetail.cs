/*
 * Describes one level of a dimension: its source column, level name, caption, format, column
 * position and data type, plus the member properties attached to that level. AddMemberProperty
 * fills two dictionaries keyed by the same column index. One holds the property descriptor. The
 * other holds a flag that starts false for each added column.
 */
using System.Collections.Generic;
using ZalviVel.DataFormat;
using XolapMemberProperty = ZalviVel.Cube.XolapCellSet.XolapMemberProperty;

namespace ZalviVel.OlapUtilities
{
	/// <summary>
	/// Holds a level descriptor for a given dimension. 
	/// </summary>
	internal class DimensionDetail
	{
		public int Level = 0;
		public Dictionary<int,XolapMemberProperty> MemberProperties = new Dictionary<int,XolapMemberProperty>();
		public Dictionary<int,bool> aEmitMemberProperty = new Dictionary<int,bool>();
		public string DataColumn = "";
		public string LevelName = "";
		public string Caption = "";
		public string Format = "";
		public int ColumnIndex = -1;
		public DataType ColumnDataType = DataType.StringData;

		public DimensionDetail(string sDataColumn, string sLevelName, string sCaption, string sFormat, int iColumnIndex, DataType eColumnDataType, int iLevel)
		{
			DataColumn = sDataColumn;
			LevelName = sLevelName;
			Caption = sCaption;
			Format = sFormat;
			ColumnIndex = iColumnIndex;
			ColumnDataType = eColumnDataType;
			Level = iLevel;
		}

		/// <summary>
		/// Registers a member property for column iColumn only once. A second call with the same
		/// column returns early and keeps the first descriptor, so both dictionaries always hold
		/// the same keys. The caption argument becomes Name and the member property name becomes
		/// UniqueName.
		/// </summary>
		public void AddMemberProperty(string sDimensionName, int iColumn, string sDataColumn, string sMemberPropertyCaption, string sMemberPropertyName, string sFormat, int iDepth)
		{
			if (MemberProperties.ContainsKey(iColumn))
				return;
			XolapMemberProperty oXolapMemberProperty = new XolapMemberProperty();
			oXolapMemberProperty.Dimension = sDimensionName;
			oXolapMemberProperty.DataColumn = sDataColumn;
			oXolapMemberProperty.Name = sMemberPropertyCaption;
			oXolapMemberProperty.UniqueName = sMemberPropertyName;
			oXolapMemberProperty.Format = sFormat;
			oXolapMemberProperty.Level = iDepth;

			MemberProperties.Add(iColumn, oXolapMemberProperty);
			aEmitMemberProperty.Add(iColumn, false);

		}
	}
}
