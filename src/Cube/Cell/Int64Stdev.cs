/*
 * Computes the sample standard deviation of a long field from a running mean and a running sum of
 * squared deviations, so no values are stored.
 */
using System;

namespace ZalviVel.Cube.Cell {
  internal class Int64Stdev : Measure {
    private double _dblStandardDev;
    private decimal _dTotal;
    private decimal _dDelta;
    private decimal _dMean;

    public Int64Stdev(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      _iCount++;

      decimal dValue = (long) oValues[_iFieldIndex];
      _dDelta = dValue - _dMean;
      _dMean += _dDelta/_iCount;
      // For values 2 then 4, the mean goes 2 then 3 and the sum goes 0 then 2*(4-3)=2, so GetValue
      // gives sqrt(2/1) ≈ 1.414.
      _dTotal += _dDelta*(dValue - _dMean);
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";

      GetValue();

      return _dblStandardDev.ToString();
    }

    public override object GetValue() {
      // A single value returns decimal 0; in other cases the result is a double.
      if (_iCount == 1)
        return 0m;
      _dblStandardDev = Math.Sqrt(Convert.ToDouble(_dTotal/(_iCount - 1)));
      return _dblStandardDev;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64Stdev(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
