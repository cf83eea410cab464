namespace ZalviVel.Cube.Cell
{
    internal class DecimalMax : Measure
    {
        // Holds the running maximum.
        private decimal _dMax;

        public DecimalMax(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
            // Seeded with decimal.MinValue so any first value replaces it.
            _dMax = decimal.MinValue;
        }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Compare to the current value for max.
            if (_dMax < (decimal)oValues[_iFieldIndex])
                _dMax = (decimal)oValues[_iFieldIndex];

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return _dMax.ToString();
        }

        public override object GetValue()
        {
            // Returns decimal.MinValue when no values were seen; only GetString checks the count.
            return _dMax;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DecimalMax(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
