namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Percent of total has no meaning for DateTime points, so this measure cannot be built.
    /// </summary>
    internal class DateTimePercentOfTotal : Measure
    {
        // Hold a tally of the item that match this cell.
        public DateTimePercentOfTotal(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
            // Set the caluclation type.
            _bIsPercentOfTotal = true;
            // The constructor always throws after setting the flag, so no instance ever exists.
            // The members below are never reached, and Clone would throw too.
            throw new System.Exception("\"Percent of Total\" is not a valid operation for discrete DateTime data points.");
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
            Measure oReturn = new DateTimePercentOfTotal(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
