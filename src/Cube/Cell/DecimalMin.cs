namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Tracks the smallest non-null decimal; the field starts at decimal.MaxValue so any first
    /// value replaces it.
    /// </summary>
    internal class DecimalMin : Measure
    {
        // Holds the running minimum.
        private decimal _dMin = decimal.MaxValue;

        public DecimalMin(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Compare to the current value for min.
            if (_dMin > (decimal)oValues[_iFieldIndex])
                _dMin = (decimal)oValues[_iFieldIndex];

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return _dMin.ToString();
        }

        public override object GetValue()
        {
            // Returns decimal.MaxValue when no values were seen; only GetString checks the count.
            return _dMin;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DecimalMin(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
