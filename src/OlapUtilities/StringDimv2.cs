/*
 * Binds one level of a named dimension to its source column by looking up the shared detail tables
 * at construction. The field name comes from the dimension's ordered field list at position
 * iLevel. The DimensionDetail stored under that field then supplies the caption, format, column
 * index and data type.
 */
using System.Collections.Generic;
using ZalviVel.DataFormat;

namespace ZalviVel.OlapUtilities
{
	internal class StringDimv2
	{
		protected const string ALL_TEMPLATE = "[{0}].[All {0}]";
		protected static char[] TRIM_START = new char[]{'['};
		protected static char[] TRIM_END = new char[]{']'};

		protected string _sDimensionName;
		protected string _sFieldName;
		protected string _sCaption;
		protected string _sFormat;
		protected int _iLevel;

		protected Dictionary<string, Dictionary<string, DimensionDetail>> _aDimensionDetails;
		protected Dictionary<string, List<string>> _aDimensionFields;

		protected int _iFieldIndex;
		protected DataType _eFieldType;

		protected bool _bExpanded;
		protected bool _bHasSubDimension;

		protected bool _bCalculateMeasures = true;

		public StringDimv2(
			string sDimensionName, 
			int iLevel,
			Dictionary<string, Dictionary<string, DimensionDetail>> aDimensionDetails,
			Dictionary<string, List<string>> aDimensionFields
			)
		{
			_sDimensionName = sDimensionName;
			_iLevel = iLevel;
			_aDimensionDetails = aDimensionDetails;
			_aDimensionFields = aDimensionFields;

			// An unknown dimension or field name throws KeyNotFoundException, and an iLevel past
			// the end of the list throws ArgumentOutOfRangeException.
			_sFieldName = aDimensionFields[sDimensionName][iLevel];
			_sCaption = aDimensionDetails[sDimensionName][_sFieldName].Caption;
			_sFormat = aDimensionDetails[sDimensionName][_sFieldName].Format;
			_iFieldIndex = aDimensionDetails[sDimensionName][_sFieldName].ColumnIndex;
			_eFieldType = aDimensionDetails[sDimensionName][_sFieldName].ColumnDataType;
		}
	}
}
