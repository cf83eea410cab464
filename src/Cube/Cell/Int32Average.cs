namespace ZalviVel.Cube.Cell
{
    internal class Int32Average : Measure
    {
        // Use a 64 bit int to ensure that the sum will not overflow.
        private long _iTotal; // Holds the running tally of all data being averaged.

        public Int32Average(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Add the current value to the total. Increase the item count.
            _iTotal += (int)oValues[_iFieldIndex];
            _iCount++;
        }

        /// <summary>
        /// Long division truncates toward zero, so a total of 7 over 2 items gives "3" and -7 gives
        /// "-3".
        /// </summary>
        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return (_iTotal / _iCount).ToString();
        }
        public override object GetValue()
        {
            // An empty cell gives a boxed int 0, otherwise the result is a boxed long, so the
            // unboxed type depends on the count.
            if (_iCount == 0) return 0;
            return _iTotal / _iCount;
        }
        public override Measure Clone()
        {
            Measure oReturn = new Int32Average(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
