namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Sum is refused for DateTime points.
    /// </summary>
    internal class DateTimeSum : Measure
    {
        // Hold a tally of the item that match this cell.
        public DateTimeSum(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
            // The constructor always throws, so no instance exists. Update, GetString, GetValue
            // and Clone are present only because Measure requires them.
            throw new System.Exception("Sum is not a valid operation for discrete DateTime data points.");
        }

        public override void Update(object[] oValues)
        {
            // Ignore nulls.
            if (oValues[_iFieldIndex] == null) return;

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            return _iCount.ToString();
        }
        public override object GetValue()
        {
            return _iCount;
        }
        public override Measure Clone()
        {
            Measure oReturn = new DateTimeSum(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
