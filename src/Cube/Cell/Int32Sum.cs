namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Sums the non-null int values into a long. For example, two values of int.MaxValue give
    /// 4294967294 without overflow.
    /// </summary>
    internal class Int32Sum : Measure
    {
        // Use a 64 bit int to ensure that the sum will not overflow.
        private long _iTotal; // Holds the running tally of all data being summed.

        public Int32Sum(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        /// <summary>
        /// Each non-null value must be a boxed int. A boxed long or short fails the unboxing cast.
        /// </summary>
        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Add the current value to the total. Increase the item count.
            _iTotal += (int)oValues[_iFieldIndex];
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return _iTotal.ToString();
        }
        public override object GetValue()
        {
            // An empty cell gives 0L here but "" from GetString.
            return _iTotal;
        }
        public override Measure Clone()
        {
            Measure oReturn = new Int32Sum(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
