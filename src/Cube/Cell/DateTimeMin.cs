/*
 * Tracks the earliest non-null DateTime seen at one field index across rows passed to Update, and
 * formats it as a timestamp with its UTC offset.
 */
namespace ZalviVel.Cube.Cell
{
    internal class DateTimeMin : Measure
    {
        /// <summary>
        /// Starts at DateTime.MaxValue so the first value seen becomes the minimum; if no value
        /// arrives, GetValue still returns MaxValue while GetString returns an empty string.
        /// </summary>
        private System.DateTime _dtMin = System.DateTime.MaxValue;

        public DateTimeMin(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Compare to the current value for min.
            if (_dtMin > (System.DateTime)oValues[_iFieldIndex])
                _dtMin = (System.DateTime)oValues[_iFieldIndex];

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return _dtMin.ToString("yyyy-MM-ddTHH:mm:sszzzzzz");
        }

        public override object GetValue()
        {
            return _dtMin;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DateTimeMin(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
