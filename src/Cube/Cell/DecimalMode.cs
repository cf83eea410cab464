namespace ZalviVel.Cube.Cell
{
    internal class DecimalMode : Measure
    {
        // Holds the running list of a data items being tracked for a mode calculationg.
        private System.Collections.Generic.Dictionary<decimal, int> _aValues;
        // Hold the running mode result.
        private decimal _dMode;
        // Holds the cell progress for the highest count found for a single item.
        // Used to check for ties/no mode.
        private int _iHighCount; // Start at 1 to eliminated "unique" items when returning the cell data.

        public DecimalMode(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
            _aValues = new System.Collections.Generic.Dictionary<decimal, int>();
            _dMode = decimal.MinValue;
            // The high count starts at 1, so a value must appear at least twice to become the
            // mode.
            _iHighCount = 1;
        }

        public override void Update(object[] oValues)
        {
            // Ignore nulls.
            if (oValues[_iFieldIndex] == null) return;

            // Add the item if it does not exists, otherwise increment current count for this item.
            decimal dValue = (decimal)oValues[_iFieldIndex];
            // One tally per distinct value; repeats only raise the count.
            if (_aValues.ContainsKey(dValue))
                _aValues[dValue]++;
            else
                _aValues.Add(dValue, 1);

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

            return _dMode.ToString();
        }

        /// <summary>
        /// Only a strictly higher tally replaces the current mode, so among tied values the first
        /// one enumerated wins. E.g. 5, 5, 7 gives 5 with a high count of 2, and 5, 7 gives 0.
        /// </summary>
        public override object GetValue()
        {
            if (_iCount == 0) return 0m;

            // Get the mode by looping through all of the values.
            foreach (System.Collections.Generic.KeyValuePair<decimal, int> kvpValue in _aValues)
                // If the item's tally is greater than the current high count, set as mode.
                if (kvpValue.Value > _iHighCount) { _dMode = kvpValue.Key; _iHighCount = kvpValue.Value; }

            // Eliminate items that are unique - doesn't count toward mode.
            if (_iHighCount == 1) _dMode = 0m;

            return _dMode;
        }

        public override Measure Clone()
        {
            Measure oReturn = new DecimalMode(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
