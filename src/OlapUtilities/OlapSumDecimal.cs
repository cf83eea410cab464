/*
 * Keeps a running decimal total of one column across the rows passed to UpdateMeasure. Null cells
 * are skipped, and any other cell must be a boxed decimal.
 */
using ZalviVel.DataFormat;
namespace ZalviVel.OlapUtilities
{
	internal class OlapSumDecimal
	{
		private int _iColumnIndex;
		private decimal _dTotal;

		public int FieldIndex
		{
			get { return _iColumnIndex; }
		}

		public decimal Sum
		{
			get { return _dTotal;}
		}

		public OlapSumDecimal(int iColumnIndex)
		{
			_iColumnIndex = iColumnIndex;
		}


		public void UpdateMeasure(object[] oValues)
		{
			if (oValues[_iColumnIndex] == null)
				return;

			_dTotal += (decimal) oValues[_iColumnIndex];
			
		}

		
	}
}
