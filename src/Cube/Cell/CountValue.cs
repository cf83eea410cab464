/*
 * Counts the non-null values at one field index across the rows passed to Update, and reports the
 * tally, giving an empty string when nothing was counted.
 */
namespace ZalviVel.Cube.Cell
{
    internal class CountValue : Measure
    {
        public CountValue(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the count in string form.
            return _iCount.ToString();
        }

        public override object GetValue()
        {
            return _iCount;
        }

        public override Measure Clone()
        {
            // The copy starts with a zero count; only the name, field index, format and Emit flag
            // carry over.
            Measure oReturn = new CountValue(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
