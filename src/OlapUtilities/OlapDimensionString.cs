/*
 * Holds one level of a string-keyed dimension: its name, caption and format, and the column index
 * taken from the level list. AddMeasures adds a set of zeroed measure accumulators, and
 * AddExpandedChild reacts only to the dimension's all-member text.
 */
using System;
using System.Collections.Generic;

namespace ZalviVel.OlapUtilities
{
	internal class OlapDimensionString
	{
		protected string _sName;
		protected int _iLevel;
		protected string _sCaption;
		protected int _iChildCount;

		protected bool _bExpanded;
		protected bool _bSubDimension;
		protected int[] _aColumnIndexes;

		protected OlapSumDecimal[] _aMeasures;
		protected OlapDimensionString _SubDimension;
		protected int _iColumnIndex = -1;
		protected string _sFormat = "";

		protected bool _bCalculateAll = true;
		protected Dictionary <string,OlapDimensionString> _aColumns = new Dictionary <string,OlapDimensionString>();

		#region Constructor
		public OlapDimensionString(string sName, int iLevel, int[] aColumnIndexes, string sCaption, string sFormat)
		{
			_sName = sName;
			_iLevel = iLevel;
			_aColumnIndexes = aColumnIndexes;
			_sCaption = sCaption;
			_sFormat = sFormat;

			// iLevel must be a valid index into aColumnIndexes, or the constructor throws.
			_iColumnIndex = aColumnIndexes[iLevel];

		}

		public OlapDimensionString()
		{

		}
		#endregion

		public void AddMeasures(OlapSumDecimal[] aMeasures)
		{
			_aMeasures = new OlapSumDecimal[aMeasures.Length];

			for (int i = 0; i < _aMeasures.Length; i++)
			{
				_aMeasures[i] = new OlapSumDecimal(aMeasures[i].FieldIndex);
			}
		}

		public void AddExpandedChild(string sDetail)
		{
			// For a dimension named Region the all-member text is "[Region].[All Region]". Only an
			// exact, case-sensitive match sets _bCalculateAll; any other detail leaves the state
			// unchanged.
			string sAllValue = string.Format("[{0}].[All {0}]", _sName);

			if (sDetail.Equals(sAllValue))
			{
				_bCalculateAll = true;
				return;
			}

		}

		public void AddSubDimension(string sDetail)
		{

		}

		public void UpdateMeasures(object[] aValues)
		{

		}
	}
	
}
