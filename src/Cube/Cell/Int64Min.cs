/*
 * Tracks the smallest non-null long in one field. It starts at long.MaxValue so that the first
 * value always replaces it. Clone gives a new, empty minimum.
 */
namespace ZalviVel.Cube.Cell {
  internal class Int64Min : Measure {
    private long _iMin = long.MaxValue;

    public Int64Min(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      if (_iMin > (long) oValues[_iFieldIndex])
        _iMin = (long) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";
      return _iMin.ToString();
    }

    /// <summary>
    /// With no values counted this returns long.MaxValue, while GetString returns an empty string.
    /// </summary>
    public override object GetValue() {
      return _iMin;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64Min(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
