/*
 * Averages a long field over its non-null values by keeping a running total and the base class
 * count. Clone starts a new, empty average with the same settings.
 */
namespace ZalviVel.Cube.Cell {
  internal class Int64Average : Measure {
    private long _iTotal;

    public Int64Average(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      _iTotal += (long) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";
      // Integer division truncates, so a total of 7 over 2 values gives 3.
      return (this._iTotal/this._iCount).ToString();
    }

    public override object GetValue() {
      if (_iCount == 0)
        return 0;
      return this._iTotal/this._iCount;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64Average(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
