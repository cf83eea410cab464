/*
 * Computes the sample standard deviation of non-null int values at one field index, keeping a
 * running mean and squared-deviation sum in decimal with Welford's update instead of storing the
 * values.
 */
namespace ZalviVel.Cube.Cell
{
    internal class Int32Stdev : Measure
    {
        private double _dblStandardDev;
        private decimal _dTotal;
        private decimal _dDelta;
        private decimal _dMean;

        public Int32Stdev(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

        public override void Update(object[] oValues)
        {
            // Ignore null values.
            if (oValues[_iFieldIndex] == null) return;

            // Increase the item count.
            _iCount++;
            // Widening to decimal first keeps the delta and product from overflowing int; for 1
            // then 3 the mean becomes 2 and _dTotal 2, giving sqrt(2 / 1) ≈ 1.414.
            decimal dValue = (int)oValues[_iFieldIndex];

            _dDelta = dValue - _dMean;
            _dMean += _dDelta / _iCount;
            _dTotal += _dDelta * (dValue - _dMean);
        }

        public override string GetString()
        {
            // Check for zero items.
            if (_iCount == 0) return "";

            GetValue();

            return _dblStandardDev.ToString();
        }

        public override object GetValue()
        {
            if (_iCount == 1) return 0m;
            _dblStandardDev = System.Math.Sqrt(System.Convert.ToDouble(_dTotal / (_iCount - 1)));
            return _dblStandardDev;
        }

        public override Measure Clone()
        {
            Measure oReturn = new Int32Stdev(_sName, _iFieldIndex, _sFormat);
            oReturn.Emit = this._bEmitMeasure;
            return oReturn;
        }
    }
}
