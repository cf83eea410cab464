namespace ZalviVel.Cube.Cell
{
    internal class Int32Mode : Measure
    {
        // Holds the running list of a data items being tracked for a mode calculation.
        private System.Collections.Generic.Dictionary<int, int> _aValues = new System.Collections.Generic.Dictionary<int, int>();
        // Hold the running mode result.
        private int _iMode = int.MinValue;
        // Holds the cell progress for the highest count found for a single item.
        // Used to check for ties/no mode.
        private int _iHighCount = 1; // Start at 1 to eliminated "unique" items when returning the cell data.

        /// <summary>
        /// The high count starts at 1, so a value must appear at least twice to become the mode.
        /// </summary>
        public Int32Mode(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore nulls.
            if (oValues[_iFieldIndex] == null) return;

            // Add the item if it does not exists, otherwise increment current count for this item.
            int iValue = (int)oValues[_iFieldIndex];
            // One tally per distinct value; repeats only raise the count.
            if (_aValues.ContainsKey(iValue))
                _aValues[iValue]++;
            else
                _aValues.Add(iValue, 1);

            // Increase the item count.
            _iCount++;
        }

        /// <summary>
        /// When every value is distinct this shows "???", while GetValue returns 0.
        /// </summary>
        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            this.GetValue(); // Make sure the mode is calculated!

            // Check for no mode or multiple items in the mode count tie.
            if (_iHighCount == 1) return "???";

            return _iMode.ToString();
        }

        /// <summary>
        /// Only a strictly higher tally replaces the current mode, so among tied values the first
        /// one enumerated wins. E.g. 4, 4, 9 gives 4, and 4, 9 gives 0.
        /// </summary>
        public override object GetValue()
        {
            if (_iCount == 0) return 0;

            // Get the mode by looping through all of the values.
            foreach (System.Collections.Generic.KeyValuePair<int, int> kvpValue in _aValues)
                // If the item's tally is greater than the current high count, set as mode.
                if (kvpValue.Value > _iHighCount) { _iMode = kvpValue.Key; _iHighCount = kvpValue.Value; }

            // Eliminate items that are unique - doesn't count toward mode.
            if (_iHighCount == 1) _iMode = 0;

            return _iMode;
        }

        public override Measure Clone()
        {
            Measure oReturn = new Int32Mode(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
