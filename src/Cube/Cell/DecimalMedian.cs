namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Keeps every non-null value so the median can be worked out on demand, so memory grows with
    /// the item count.
    /// </summary>
    internal class DecimalMedian : Measure
    {
        private decimal _dMedian;
        // Holds the running tally of data.
        private System.Collections.Generic.List<decimal> _aValues = new System.Collections.Generic.List<decimal>();

        public DecimalMedian(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore nulls.
            if (oValues[_iFieldIndex] == null) return;

            // Add value to the list.
            _aValues.Add((decimal)oValues[_iFieldIndex]);
            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // _dMedian is only set by GetValue, so that call has to come first.
            this.GetValue(); // Make sure the median is calculated!
            return _dMedian.ToString(); // Return the string now.
        }

        public override object GetValue()
        {
            if (_iCount == 0) return 0m;

            // The list is sorted in place. Later Adds append out of order, so the sort runs again
            // on each call.
            _aValues.Sort();
            // With 5 items the median is index 2. With 4 items i is 1, and items 1 and 2 are
            // averaged.
            if (_aValues.Count % 2 == 1) // Odd count, so take the median index.
                _dMedian = _aValues[(_aValues.Count - 1) / 2];
            else // Even number of items - Find the index before and after the middle.
            {
                int i = (_aValues.Count - 1) / 2;
                _dMedian = (_aValues[i] + _aValues[i + 1]) / 2m;
            }

            return _dMedian;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DecimalMedian(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
