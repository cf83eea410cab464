/*
 * Collects every non-null long of one field and works out the median on demand by sorting the
 * list. GetString calls GetValue first to refresh the cached median, then formats it.
 */
using System.Collections.Generic;

namespace ZalviVel.Cube.Cell {
  internal class Int64Median : Measure {
    private long _iMedian;
    private List<long> _aValues = new List<long>();

    public Int64Median(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      _aValues.Add((long) oValues[_iFieldIndex]);

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";

      GetValue();

      return _iMedian.ToString();
    }

    public override object GetValue() {
      if (_iCount == 0)
        return 0L;

      _aValues.Sort();

      if (_aValues.Count%2 == 1) {
        _iMedian = _aValues[(_aValues.Count - 1)/2];
      } else {
        var iIndex = (_aValues.Count - 1)/2;
        _iMedian = (_aValues[iIndex] + _aValues[iIndex + 1])/2;
      }

      return this._iMedian;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64Median(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
