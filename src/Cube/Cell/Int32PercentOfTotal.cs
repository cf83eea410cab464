namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Reports this cell's sum as a share of a total supplied by the caller; the sum is kept as
    /// decimal.
    /// </summary>
    internal class Int32PercentOfTotal : Measure
    {
        // Holds the running tally of all data in this cell.
        private decimal _dCellTotal;

        public Int32PercentOfTotal(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
            _bIsPercentOfTotal = true;
        }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Add the current value to the total. Increase the item count. NOTE: _iCount is needed to ensure zero items will not return total infinity!
            _dCellTotal += (int)oValues[_iFieldIndex];
            _iCount++;
        }

        public override string GetString(object oTotal)
        {
            // Check for zero items and null total.
            if (_iCount == 0 || oTotal == null) return "";

            // oTotal must be a boxed decimal, since any other boxed type throws
            // InvalidCastException. A zero total returns "" rather than dividing by zero.
            decimal dTotal = (decimal)oTotal;
            if (dTotal == 0m) return "";
            // E.g. a cell sum of 25 against a total of 100 gives "0.25".
            return (_dCellTotal / dTotal).ToString();
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // With no total given, the cell is its own total, so its share is reported as "1.0".
            return "1.0";
        }

        public override object GetValue()
        {
            return _dCellTotal;
        }

        public override Measure Clone()
        {
            Measure oReturn = new Int32PercentOfTotal(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
