namespace ZalviVel.Cube.Cell
{
    internal class DateTimeAverage : Measure
    {
        /// <summary>
        /// Decimal is used because tick counts can go beyond the range of long. Each value can be
        /// about 3.2e18 ticks, so only three additions would pass long.MaxValue.
        /// </summary>
        private decimal _dTotalTicks; // Holds the running tally of all data being averaged.

        public DateTimeAverage(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Add the current value to the total. Increase the item count.
            _dTotalTicks += ((System.DateTime)oValues[_iFieldIndex]).Ticks;
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            System.DateTime dtMean = new System.DateTime((long)(_dTotalTicks / _iCount));
            return dtMean.ToString("yyyy-MM-ddTHH:mm:sszzzzzz");
        }

        public override object GetValue()
        {
            // An empty cell gives MinValue here but an empty string from GetString.
            if (_iCount == 0) return System.DateTime.MinValue;
            return new System.DateTime((long)(_dTotalTicks / _iCount));
        }

        public override Measure Clone()
        {
            Measure oReturn = new DateTimeAverage(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
