/*
 * Adds up the non-null long values of one field. GetString reports an empty string until a value
 * arrives, while GetValue gives 0. Clone creates an empty sum with the same settings.
 */
namespace ZalviVel.Cube.Cell {
  internal class Int64Sum : Measure {
    private long _iTotal;

    public Int64Sum(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      _iTotal += (long) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";
      return _iTotal.ToString();
    }

    public override object GetValue() {
      return this._iTotal;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64Sum(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
