namespace ZalviVel.Cube.Cell
{
    internal class Int32Max : Measure
    {
        // Holds the running maximum.
        private int _iMax;

        public Int32Max(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
            // Seeded with int.MinValue so any first value replaces it.
            _iMax = int.MinValue;
        }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Compare to the current value for max.
            if (_iMax < (int)oValues[_iFieldIndex])
                _iMax = (int)oValues[_iFieldIndex];

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return _iMax.ToString();
        }

        public override object GetValue()
        {
            // Returns int.MinValue when no values were seen; only GetString checks the count.
            return _iMax;
        }

        public override Measure Clone()
        {
            Measure oReturn = new Int32Max(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
