/*
 * Sums a decimal field over the rows fed to Update and skips nulls. It reports the total as text,
 * or as a boxed decimal from GetValue. Clone returns a new, empty sum with the same settings and
 * emit flag.
 */
namespace ZalviVel.Cube.Cell {
  internal class DecimalSum : Measure {
    private decimal _dTotal;

    public DecimalSum(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      _dTotal += (decimal) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString() {
      // With no values counted, the text is empty, but GetValue still returns 0.
      if (_iCount == 0)
        return "";
      return _dTotal.ToString();
    }

    public override object GetValue() {
      return this._dTotal;
    }

    public override Measure Clone() {
      Measure oMeasure = new DecimalSum(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
