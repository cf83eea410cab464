/*
 * Tests single values from a row column against a fixed filter value of one type: Boolean,
 * decimal, DateTime, Int32, Int64 or string. Each constructor stores the value and binds
 * _MatchValue to the private comparison for its operator text, and FilterMatch only invokes that
 * delegate. ColumnIndex and Include are carried for callers; FilterMatch returns the raw
 * comparison and never consults Include. Each comparison casts its argument straight to the
 * filter's type, so the caller must pass a boxed value of exactly that type, or null.
 */
using System;
using ZalviVel.DataFormat;

namespace ZalviVel.OlapUtilities
{
	internal class OlapFilter
	{
		/// <summary>
		/// Set only for recognised operator text. For any other text it stays null, and FilterMatch
		/// then throws NullReferenceException.
		/// </summary>
		private OlapFilter.MatchValue _MatchValue;
		/// <summary>
		/// True only when the string constructor receives a null value; every other constructor
		/// leaves it false. For those filters, a null argument to FilterMatch reaches the unboxing
		/// cast and throws NullReferenceException.
		/// </summary>
		private bool _bValueIsNull;
		private int _iColumnIndex;
		/// <summary>
		/// Defaults to true, but every constructor overwrites it from bInclude.
		/// </summary>
		private bool _bInclude = true;

		private bool _bValue;
		private decimal _dValue;
		private DateTime _dtValue;
		private Int32 _iValue;
		private Int64 _lValue;
		private string _sValue;
		
		// Used for Post Query filter evaluation
		private delegate int CompareValue(object o);
		private delegate bool MatchValue(object o);

		private enum eCompareType
		{
			Equal,
			LessThan,
			LessThanEqualTo,
			GreaterThan,
			GreaterThanEqualTo,
			NotEqual
		}

		public bool Include
		{
			get { return _bInclude; }
		}

		public int ColumnIndex
		{
			get { return _iColumnIndex; }
		}

		/// <summary>
		/// Booleans support only "=" and "!="; any ordering operator leaves no match function
		/// bound.
		/// </summary>
		public OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, bool bValue)
		{
			// This one is used for post query filter evaluation
			_iColumnIndex = iColumnIndex;
			_bInclude = bInclude;
			_bValueIsNull = false;
			_bValue = bValue;

			switch (sCompareType)
			{
				case ("="):
					_MatchValue = BooleanEqual;
					break;
				case ("!="):
					_MatchValue = BooleanNotEqual;
					break;
			}
		}

		public OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, decimal dValue) : this(iColumnIndex, bInclude, sCompareType, dValue, false)
		{
			
		}

		/// <summary>
		/// The public decimal overload always passes IsNull as false, so a decimal filter never
		/// takes the null branches.
		/// </summary>
		private OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, decimal dValue, bool IsNull)
		{
			// This one is used for post query filter evaluation

			_iColumnIndex = iColumnIndex;
			_bInclude = bInclude;
			_bValueIsNull = IsNull;
			_dValue = dValue;

			switch (sCompareType)
			{
				case ("="):
					_MatchValue = DecimalEqual;
					break;
				case ("!="):
					_MatchValue = DecimalNotEqual;
					break;
				case (">"):
					_MatchValue = DecimalGreaterThan;
					break;
				case (">="):
					_MatchValue = DecimalGreaterThanEqualTo;
					break;
				case ("<"):
					_MatchValue = DecimalLessThan;
					break;
				case ("<="):
					_MatchValue = DecimalLessThanEqualTo;
					break;
			}
		}
		

		/// <summary>
		/// Accepts the same six operator texts as the numeric overloads; the DateTime value is
		/// never treated as null.
		/// </summary>
		public OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, DateTime dtValue)
		{
			// This one is used for post query filter evaluation
			_iColumnIndex = iColumnIndex;
			_bInclude = bInclude;
			_bValueIsNull = false;
			_dtValue = dtValue;

			switch (sCompareType)
			{
				case ("="):
					_MatchValue = DateTimeEqual;
					break;
				case ("!="):
					_MatchValue = DateTimeNotEqual;
					break;
				case (">"):
					_MatchValue = DateTimeGreaterThan;
					break;
				case (">="):
					_MatchValue = DateTimeGreaterThanEqualTo;
					break;
				case ("<"):
					_MatchValue = DateTimeLessThan;
					break;
				case ("<="):
					_MatchValue = DateTimeLessThanEqualTo;
					break;
			}
		}

		public OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, Int32 iValue) : this(iColumnIndex, bInclude, sCompareType, iValue, false)
		{

		}

		private OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, Int32 iValue, bool IsNull)
		{
			// This one is used for post query filter evaluation

			_iColumnIndex = iColumnIndex;
			_bInclude = bInclude;
			_bValueIsNull = IsNull;
			_iValue = iValue;

			switch (sCompareType)
			{
				case ("="):
					_MatchValue = Int32Equal;
					break;
				case ("!="):
					_MatchValue = Int32NotEqual;
					break;
				case (">"):
					_MatchValue = Int32GreaterThan;
					break;
				case (">="):
					_MatchValue = Int32GreaterThanEqualTo;
					break;
				case ("<"):
					_MatchValue = Int32LessThan;
					break;
				case ("<="):
					_MatchValue = Int32LessThanEqualTo;
					break;
			}
		}

		public OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, Int64 lValue) : this(iColumnIndex, bInclude, sCompareType, lValue, false)
		{

		}

		private OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, Int64 lValue, bool IsNull)
		{
			// This one is used for post query filter evaluation

			_iColumnIndex = iColumnIndex;
			_bInclude = bInclude;
			_bValueIsNull = IsNull;
			_lValue = lValue;

			switch (sCompareType)
			{
				case ("="):
					_MatchValue = Int64Equal;
					break;
				case ("!="):
					_MatchValue = Int64NotEqual;
					break;
				case (">"):
					_MatchValue = Int64GreaterThan;
					break;
				case (">="):
					_MatchValue = Int64GreaterThanEqualTo;
					break;
				case ("<"):
					_MatchValue = Int64LessThan;
					break;
				case ("<="):
					_MatchValue = Int64LessThanEqualTo;
					break;
			}
		}

		/// <summary>
		/// A null sValue switches on the null branches below. With "=", a null row value matches
		/// and any non-null row value fails.
		/// </summary>
		public OlapFilter(int iColumnIndex, bool bInclude, string sCompareType, string sValue)
		{
			// This one is used for post query filter evaluation
			_iColumnIndex = iColumnIndex;
			_bInclude = bInclude;
			_bValueIsNull = (sValue == null);
			_sValue = sValue;

			switch (sCompareType)
			{
				case ("="):
					_MatchValue = StringEquals;
					break;
				case ("!="):
					_MatchValue = StringNotEquals;
					break;
				case (">"):
					_MatchValue = StringGreaterThan;
					break;
				case (">="):
					_MatchValue = StringGreaterThanEqualTo;
					break;
				case ("<"):
					_MatchValue = StringLessThan;
					break;
				case ("<="):
					_MatchValue = StringLessThanEqualTo;
					break;
			}
		}


		/// <summary>
		/// Returns the bound comparison's result for one value; it is not inverted for filters
		/// whose Include is false.
		/// </summary>
		public bool FilterMatch(object o)
		{
			return _MatchValue(o);
		}

		#region filter function Boolean

		private bool BooleanEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _bValue.Equals((bool)o);
		}

		private bool BooleanNotEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return !_bValue.Equals((bool)o);
		}


		#endregion


		#region filter functions DateTime

		private bool DateTimeEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dtValue.Equals((DateTime)o);
		}

		private bool DateTimeNotEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return !_dtValue.Equals((DateTime)o);
		}

		/// <summary>
		/// The filter value is the left operand, so _dtValue &gt; o matches row values earlier than
		/// the filter value.
		/// </summary>
		private bool DateTimeLessThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dtValue > (DateTime)o;
		}

		private bool DateTimeLessThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dtValue >= (DateTime)o;
		}

		/// <summary>
		/// Matches row values later than the filter value, because the filter value sits on the
		/// left.
		/// </summary>
		private bool DateTimeGreaterThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dtValue < (DateTime)o;
		}

		private bool DateTimeGreaterThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dtValue <= (DateTime)o;
		}

		#endregion

		#region filter functions Decimal

		private bool DecimalEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dValue.Equals((decimal)o);
		}

		private bool DecimalNotEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return !_dValue.Equals((decimal)o);
		}

		/// <summary>
		/// The operator is mirrored because the filter value is on the left. With filter "&lt;" 10,
		/// a row value of 7 gives 10 &gt; 7 and matches, while a row value of 10 does not.
		/// </summary>
		private bool DecimalLessThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dValue > (decimal)o;
		}

		/// <summary>
		/// Also mirrored: 10 &gt;= o accepts 10 and every row value below it.
		/// </summary>
		private bool DecimalLessThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dValue >= (decimal)o;
		}

		/// <summary>
		/// Matches row values above the filter value. For a filter value of 10, a row value of 12
		/// gives 10 &lt; 12.
		/// </summary>
		private bool DecimalGreaterThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dValue < (decimal)o;
		}

		/// <summary>
		/// Accepts the filter value itself and every row value above it.
		/// </summary>
		private bool DecimalGreaterThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _dValue <= (decimal)o;
		}

		#endregion

		#region filter function Int32

		private bool Int32Equal(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _iValue.Equals((Int32)o);
		}

		private bool Int32NotEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return !_iValue.Equals((Int32)o);
		}

		/// <summary>
		/// Uses the same mirrored form as the decimal comparisons. A boxed Int64 or decimal
		/// argument cannot be unboxed to Int32 and throws InvalidCastException.
		/// </summary>
		private bool Int32LessThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _iValue > (Int32)o;
		}

		private bool Int32LessThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _iValue >= (Int32)o;
		}

		private bool Int32GreaterThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _iValue < (Int32)o;
		}

		private bool Int32GreaterThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _iValue <= (Int32)o;
		}

		#endregion

		#region filter function Int64

		/// <summary>
		/// Unboxing needs a boxed Int64 exactly; a boxed Int32 row value throws
		/// InvalidCastException instead of widening.
		/// </summary>
		private bool Int64Equal(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _lValue.Equals((Int64)o);
		}

		private bool Int64NotEqual(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return !_lValue.Equals((Int64)o);
		}

		private bool Int64LessThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _lValue > (Int64)o;
		}

		private bool Int64LessThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _lValue >= (Int64)o;
		}

		private bool Int64GreaterThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _lValue < (Int64)o;
		}

		private bool Int64GreaterThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _lValue <= (Int64)o;
		}

		#endregion

		#region filter function String

		/// <summary>
		/// Uses case-sensitive ordinal equality. A null row value against a non-null filter value
		/// gives false.
		/// </summary>
		private bool StringEquals(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			return _sValue.Equals((string)o);
		}


		/// <summary>
		/// Unlike the other comparisons, the null branches are inverted here. With a null filter
		/// value, a null row value does not match and any non-null row value does.
		/// </summary>
		private bool StringNotEquals(object o)
		{
			if (_bValueIsNull && o == null)
				return false;
			if (_bValueIsNull && o != null)
				return true;

			return !_sValue.Equals((string)o);
		}

		/// <summary>
		/// String.CompareTo is culture-sensitive, so the order follows the current culture rather
		/// than character codes. The filter value is on the left: with filter "m", row "p" gives a
		/// negative result and matches.
		/// </summary>
		private bool StringGreaterThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			if (_sValue.CompareTo((string)o) < 0)
				return true;

			return false;
		}

		private bool StringGreaterThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			if (_sValue.CompareTo((string)o) <= 0)
				return true;

			return false;
		}

		/// <summary>
		/// Matches rows that sort before the filter value, for example row "c" against filter "m".
		/// </summary>
		private bool StringLessThan(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			if (_sValue.CompareTo((string)o) > 0)
				return true;

			return false;
		}

		/// <summary>
		/// Also accepts a row equal to the filter value, where CompareTo returns zero.
		/// </summary>
		private bool StringLessThanEqualTo(object o)
		{
			if (_bValueIsNull && o == null)
				return true;
			if (_bValueIsNull && o != null)
				return false;

			if (_sValue.CompareTo((string)o) >= 0)
				return true;

			return false;
		}


		#endregion
	}
}
