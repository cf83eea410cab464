namespace ZalviVel.Cube.Cell
{
    internal class Int32Min : Measure
    {
        // Holds the running minimum.
        private int _iMin;

        public Int32Min(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
            // Seeded with int.MaxValue so any first value replaces it.
            _iMin = int.MaxValue;
        }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Compare to the current value for min.
            if (_iMin > (int)oValues[_iFieldIndex])
                _iMin = (int)oValues[_iFieldIndex];

            // Increase the item count.
            _iCount++;
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            // Return the string now.
            return _iMin.ToString();
        }

        public override object GetValue()
        {
            // Returns int.MaxValue when no values were seen; only GetString checks the count.
            return _iMin;
        }

        public override Measure Clone()
        {
            Measure oReturn = new Int32Min(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
