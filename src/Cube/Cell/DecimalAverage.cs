namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Running mean of the non-null decimal values in its field.
    /// </summary>
    internal class DecimalAverage : Measure
    {
        private decimal _dTotal; // Holds the running tally of all data being averaged.
        
        public DecimalAverage(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        /// <summary>
        /// Each non-null field value must be a boxed decimal. A boxed int or double throws
        /// InvalidCastException when unboxed.
        /// </summary>
        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;
            
            // Add the current value to the total. Increase the item count.
            _dTotal += (decimal)oValues[_iFieldIndex];
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return (_dTotal / _iCount).ToString();
        }

        public override object GetValue()
        {
            // This returns 0m for an empty cell, which also avoids a division by zero, while
            // GetString returns "".
            if (_iCount == 0) return 0m;
            return _dTotal / _iCount;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DecimalAverage(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
