/*
 * Tracks the largest non-null long in one field. It starts at long.MinValue so that the first
 * value always replaces it. Clone gives a new, empty maximum.
 */
namespace ZalviVel.Cube.Cell {
  internal class Int64Max : Measure {
    private long _iMax = long.MinValue;

    public Int64Max(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      if (_iMax < (long) oValues[_iFieldIndex])
        _iMax = (long) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";
      return _iMax.ToString();
    }

    /// <summary>
    /// With no values counted this returns long.MinValue, while GetString returns an empty string.
    /// </summary>
    public override object GetValue() {
      return _iMax;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64Max(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
