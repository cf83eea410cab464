namespace ZalviVel.Cube.Cell
{
    internal class Int32Median : Measure
    {
        private int _iMedian;
        // Holds the running tallye of data.
        private System.Collections.Generic.List<int> _aValues = new System.Collections.Generic.List<int>();

        public Int32Median(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore nulls.
            if (oValues[_iFieldIndex] == null) return;

            // Add value to the list.
            _aValues.Add((int)oValues[_iFieldIndex]);
            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            this.GetValue(); // Make sure the median is calculated!
            return _iMedian.ToString(); // Return the string now.
        }

        public override object GetValue()
        {
            // With no items this returns an int 0.
            if (_iCount == 0) return 0;

            // Sorts in place on every call.
            _aValues.Sort();
            if (_aValues.Count % 2 == 1) // Odd count, so take the median index.
                _iMedian = _aValues[(_aValues.Count - 1) / 2];
            else // Even number of items - Find the index before and after the middle.
            {
                // Lower middle index; e.g. 4 values give i = 1. Integer division truncates, so 3
                // and 4 give a median of 3.
                int i = (_aValues.Count - 1) / 2;
                _iMedian = (_aValues[i] + _aValues[i + 1]) / 2;
            }

            return _iMedian;
        }

        public override Measure Clone()
        {
            Measure oReturn = new Int32Median(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
