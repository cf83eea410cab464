/*
 * Sums a long field into a decimal cell total. Given an outside total, it reports the cell's share
 * of that total as a fraction.
 */
namespace ZalviVel.Cube.Cell {
  internal class Int64PercentOfTotal : Measure {
    private decimal _dCellTotal;
    public Int64PercentOfTotal(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
      _bIsPercentOfTotal = true;
    }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      _dCellTotal += (long) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString(object oTotal) {
      if (_iCount == 0)
        return "";

      if (oTotal == null)
        return "";
      // The total must be a boxed decimal. A null or zero total gives an empty string, and 25 over
      // 200 gives 0.125.
      decimal dTotal = (decimal) oTotal;
      if (dTotal == 0)
        return "";
      return (this._dCellTotal/dTotal).ToString();
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";
      // Without a total, the cell is reported as its own whole.
      return "1.0";
    }

    public override object GetValue() {
      return this._dCellTotal;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64PercentOfTotal(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
