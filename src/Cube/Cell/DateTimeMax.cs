namespace ZalviVel.Cube.Cell
{
    /// <summary>
    /// Tracks the latest non-null DateTime in its field.
    /// </summary>
    internal class DateTimeMax : Measure
    {
        // Holds the running maximum.
        private System.DateTime _dtMax = System.DateTime.MinValue;

        public DateTimeMax(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Compare to the current value for max.
            if (_dtMax < (System.DateTime)oValues[_iFieldIndex])
                _dtMax = (System.DateTime)oValues[_iFieldIndex];

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return _dtMax.ToString("yyyy-MM-ddTHH:mm:sszzzzzz");
        }

        public override object GetValue()
        {
            return _dtMax;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DateTimeMax(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
