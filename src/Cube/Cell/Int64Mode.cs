/*
 * Counts how often each non-null long occurs in one field and reports the most frequent one.
 * GetString runs GetValue first and shows "???" when no value occurred more than once.
 */
using System.Collections.Generic;

namespace ZalviVel.Cube.Cell {
  internal class Int64Mode : Measure {
    private Dictionary<long, int> _aValues;
    private decimal _iMode;
    private int _iHighCount;

    public Int64Mode(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
      _aValues = new Dictionary<long, int>();
      _iMode = decimal.MinValue;
      // A start of 1 means a value seen only once can never become the mode.
      _iHighCount = 1;
    }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      long iKey = (long) oValues[_iFieldIndex];

      if (_aValues.ContainsKey(iKey))
        _aValues[iKey] = _aValues[iKey] + 1;
      else
        _aValues.Add(iKey, 1);

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";

      GetValue();

      if (_iHighCount == 1)
        return "???";
      return _iMode.ToString();
    }

    public override object GetValue() {
      if (_iCount == 0)
        return 0m;

      // The high count carries over from earlier calls, and only a strictly higher count replaces
      // the mode, so on a tie the first entry met wins. For example, values 5, 5, 7 give mode 5
      // with count 2.
      foreach (KeyValuePair<long, int> oKvp in _aValues) {
        if (oKvp.Value > _iHighCount) {
          _iMode = oKvp.Key;
          _iHighCount = oKvp.Value;
        }
      }

      if (_iHighCount == 1)
        _iMode = 0;
      return _iMode;
    }

    public override Measure Clone() {
      Measure oMeasure = new Int64Mode(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
