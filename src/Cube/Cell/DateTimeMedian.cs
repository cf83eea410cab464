namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Median of non-null DateTime values. Every value is kept, so memory grows with the number of
    /// rows.
    /// </summary>
    internal class DateTimeMedian : Measure
    {
        // Holds the running tally of data.
        private System.Collections.Generic.List<System.DateTime> _aValues = new System.Collections.Generic.List<System.DateTime>();
        // Hold the running median result.
        private System.DateTime _dMedian = System.DateTime.MinValue;

        public DateTimeMedian(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore nulls.
            if (oValues[_iFieldIndex] == null) return;

            // Add value to the list.
            _aValues.Add((System.DateTime)oValues[_iFieldIndex]);
            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";
            if (_iCount == 1) return _aValues[0].ToString("yyyy-MM-ddTHH:mm:sszzzzzz"); // single item, quick good return

            this.GetValue(); // Make sure the median is calculated.
            return _dMedian.ToString("yyyy-MM-ddTHH:mm:sszzzzzz");
        }

        public override object GetValue()
        {
            // With no items this returns DateTime.MinValue, while GetString returns "".
            if (_iCount == 0) return System.DateTime.MinValue;
            if (_iCount == 1) return _aValues[0];

            // Sorts in place on every call, and the median is recomputed from scratch each time.
            _aValues.Sort();
            if (_aValues.Count % 2 == 1) // Odd count, so take the median index.
                _dMedian = _aValues[(_aValues.Count - 1) / 2];
            else // Even number of items - Find the index before and after the middle.
            {
                // Lower middle index; e.g. 4 values give i = 1, so items 1 and 2 are averaged.
                int i = (_aValues.Count - 1) / 2;
                // Since we can't add the dates together, convert to ticks first.
                decimal dt1 = _aValues[i].Ticks;
                // Ticks are summed as decimal so two large tick counts cannot overflow long; the
                // cast back truncates any half tick.
                decimal dt2 = _aValues[i + 1].Ticks;
                _dMedian = new System.DateTime((long)((dt1 + dt2) / 2));
            }

            return _dMedian;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DateTimeMedian(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
