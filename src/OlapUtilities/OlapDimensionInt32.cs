/*
 * Sums decimal measures over the rows it receives. When expanded, it also routes each row to a
 * child node keyed by the Int32 value in column _iField, so each distinct value gets its own
 * totals. Children are built non-expanded, so the tree stays at most two levels deep.
 */
using System;
using System.Collections.Generic;
using ZalviVel.DataFormat;

namespace ZalviVel.OlapUtilities
{
	internal class OlapDimensionInt32
	{

		protected bool _bExpanded;
		protected bool _bSubDimension;
		protected OlapSumDecimal[] _aMeasures;
		protected OlapDimensionInt32 _SubDimension;
		protected int _iField = -1;
		protected bool _bIncludeAllCell = true;

		protected Dictionary<Int32, OlapDimensionInt32> _aColumns = new Dictionary<Int32, OlapDimensionInt32>();
		#region Constructor
		public OlapDimensionInt32(int iField, bool bExpanded, OlapSumDecimal[] aMeasures)
		{
			_iField = iField;
			_bExpanded = bExpanded;
			_bIncludeAllCell = true;

			// Only each measure's field index is copied, so this node's totals start at zero and
			// stay separate from the template array.
			_aMeasures = new OlapSumDecimal[aMeasures.Length];

			for (int i = 0; i < _aMeasures.Length; i++)
			{
				_aMeasures[i] = new OlapSumDecimal(aMeasures[i].FieldIndex);
			}
		}


		#endregion

		public void UpdateMeasures(object[] aRowValues)
		{
			if (_bIncludeAllCell)
			{
				for (int i = 0; i < _aMeasures.Length; i++)
				{
					_aMeasures[i].UpdateMeasure(aRowValues);
				}
			}

			if (_bExpanded)
			{
				// A null key is counted only here. For example, keys 5, 5 and null give this node
				// three rows and child 5 two rows.
				if (aRowValues[_iField] == null)
					return;

				Int32 iNewKey = (Int32) aRowValues[_iField];
				// Create new child if needed and update measures

				if (!_aColumns.ContainsKey(iNewKey))
				{
					_aColumns.Add(iNewKey, new OlapDimensionInt32(_iField, false, _aMeasures));
				}

				_aColumns[iNewKey].UpdateMeasures(aRowValues);
			}

		}

	}
}
