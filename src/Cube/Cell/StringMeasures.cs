/*
 * Measures over string fields, plus one formula-based measure. Max, min, median and mode keep
 * state that Update fills with non-null values. The average, percent of total, standard deviation
 * and sum constructors always throw, so those operations are refused for string data when the
 * measure is built. StringCalculated ignores rows and instead reads other measures from the array
 * passed at read time. It substitutes their values into a JavaScript formula and evaluates it
 * through ScriptEvaluator. Each Clone builds a new instance with the same name, format and emit
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using ZalviVel.Utilities;

namespace ZalviVel.Cube.Cell {
  internal class StringAverage : Measure {
    public StringAverage(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
      // The throw follows the base constructor, so no StringAverage instance is ever returned;
      // StringPercentOfTotal, StringStdev and StringSum behave the same way.
      throw new Exception("Average is not a valid operation for string data points.");
    }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] != null)
        _iCount++;
    }

    public override string GetString() {
      return _iCount == 0 ? "" : _iCount.ToString();
    }

    public override object GetValue() {
      return _iCount;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringAverage(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }

  internal class StringCalculated : Measure {
    protected string _sFormula;
    /// <summary>
    /// Maps each referenced measure name to its index in the measure array.
    /// </summary>
    protected Dictionary<string, int> _aMeasureTokens = new Dictionary<string, int>();

    /// <summary>
    /// Field index 0 is passed because the value never comes from a row field. Here the references
    /// are resolved against aMeasures once, at construction.
    /// </summary>
    public StringCalculated(string sName, string sFormula, string sFormat, Measure[] aMeasures)
      : base(sName, 0, sFormat) {
      _sFormula = sFormula;
      _bIsCalculated = true;
      SetupMeasureTokens(aMeasures);
    }

    /// <summary>
    /// Takes an already resolved token map and copies its entries, so a clone and its source hold
    /// separate dictionaries.
    /// </summary>
    public StringCalculated(string sName, string sFormula, string sFormat, Dictionary<string, int> aMeasureTokens)
      : base(sName, 0, sFormat) {
      _sFormula = sFormula;
      _bIsCalculated = true;
      foreach (KeyValuePair<string, int> oKvp in aMeasureTokens)
        _aMeasureTokens.Add(oKvp.Key, oKvp.Value);
    }

    /// <summary>
    /// Rows are ignored, since the value depends only on other measures at read time.
    /// </summary>
    public override void Update(object[] oValues) {}

    public override string GetString() {
      throw new Exception("Call to get calculated masure as a string must include the measure array.");
    }

    public override string GetString(Measure[] aMeasures) {
      return (string) GetValue(aMeasures);
    }

    public override object GetValue() {
      throw new Exception("Call to get the calculated masure value must include the measure array.");
    }

    public override object GetValue(Measure[] aMeasures) {
      // With no references, the formula is evaluated exactly as written.
      if (_aMeasureTokens.Count == 0)
        return ScriptEvaluator.EvaluateToString("javascript", _sFormula);

      string sFormula = _sFormula;
      Dictionary<string, object> aValues = new Dictionary<string, object>();
      foreach (KeyValuePair<string, int> oKvp in _aMeasureTokens) {
        // Passing the array lets a referenced measure that needs it, such as another
        // StringCalculated, resolve its own value.
        string sValue = aMeasures[oKvp.Value].GetString(aMeasures);
        string sVariable = "__measure" + oKvp.Value;
        double dValue;
        // Text that parses as a number in the current culture is bound as a double so the script
        // can do arithmetic; anything else is bound as a string.
        aValues[sVariable] = double.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out dValue) ? (object) dValue : sValue;
        // The trailing ~ ends each reference, so @Measure.Sales~ does not match inside
        // @Measure.SalesTax~. With Sales at index 2, both spellings become __measure2.
        sFormula = sFormula
                   .Replace(string.Format("@Measure.{0}~", oKvp.Key), sVariable)
                   .Replace(string.Format("@Measure.[{0}]~", oKvp.Key), sVariable);
      }
      return ScriptEvaluator.EvaluateToString("javascript", sFormula, aValues);
    }

    public override Measure Clone() {
      Measure oMeasure = new StringCalculated(_sName, _sFormula, _sFormat, _aMeasureTokens);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }

    /// <summary>
    /// Each name found in the formula is matched to the first non-null measure with an equal Name.
    /// An unmatched name throws, and a name returned twice would make Add throw.
    /// </summary>
    protected virtual void SetupMeasureTokens(Measure[] aMeasures) {
      string[] aMeasureTokens = General.GetMeasureTokens(_sFormula);
      if (aMeasureTokens == null || aMeasureTokens.Length == 0)
        return;

      for (int i = 0; i < aMeasureTokens.Length; i++) {
        int j = -1;
        for (int k = 0; k < aMeasures.Length; k++)
          if (aMeasures[k] != null && aMeasures[k].Name.Equals(aMeasureTokens[i])) {
            j = k;
            break;
          }

        if (j == -1)
          throw new Exception(string.Format("No matching XOLAP measure named {0} found.", aMeasureTokens[i]));

        _aMeasureTokens.Add(aMeasureTokens[i], j);
      }
    }
  }

  internal class StringMax : Measure {
    private string _sMax = "";

    public StringMax(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      // Starting from "", any non-empty string compares greater and replaces it, so an empty value
      // never becomes the maximum. string.Compare follows the current culture.
      if (string.Compare(_sMax, (string) oValues[_iFieldIndex]) < 0)
        _sMax = (string) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";
      return _sMax;
    }

    public override object GetValue() {
      return _sMax;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringMax(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }

  internal class StringMedian : Measure {
    private List<string> _aValues = new List<string>();
    private string _sMedian = "";

    public StringMedian(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      _aValues.Add((string) oValues[_iFieldIndex]);

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";

      GetValue();

      return _sMedian;
    }

    public override object GetValue() {
      if (_iCount == 0)
        return 0m;

      _aValues.Sort();

      // For even counts the lower middle element is taken with no averaging: four sorted values
      // give index 1, the second smallest.
      _sMedian = _aValues[(_aValues.Count - 1)/2];

      return this._sMedian;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringMedian(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }

  internal class StringMin : Measure {
    private string _sMin = "";

    public StringMin(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      // The first value is taken unconditionally. Without this, the initial "" would compare lower
      // than every non-empty value and stay the minimum.
      if (_iCount == 0 || string.Compare(_sMin, (string) oValues[_iFieldIndex]) > 0)
        _sMin = (string) oValues[_iFieldIndex];

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";
      return _sMin;
    }

    public override object GetValue() {
      return _sMin;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringMin(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }

  internal class StringMode : Measure {
    private Dictionary<string, int> _aValues = new Dictionary<string, int>();
    private string _sMode = "";
    private int _iHighCount = 1;

    public StringMode(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) { }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] == null)
        return;

      string sKey = (string) oValues[_iFieldIndex];

      if (_aValues.ContainsKey(sKey))
        _aValues[sKey] = _aValues[sKey] + 1;
      else
        _aValues.Add(sKey, 1);

      _iCount++;
    }

    public override string GetString() {
      if (_iCount == 0)
        return "";

      GetValue();

      if (_iHighCount == 1)
        return "???";
      return _sMode;
    }

    public override object GetValue() {
      if (_iCount == 0)
        return DateTime.MinValue;

      // As in the long mode, the high count starts at 1 and carries over between calls. Only a
      // strictly higher count replaces the mode, and ties go to the first key enumerated; "???"
      // from GetString means no value repeated.
      foreach (KeyValuePair<string, int> oKvp in _aValues) {
        if (oKvp.Value > _iHighCount) {
          _sMode = oKvp.Key;
          _iHighCount = oKvp.Value;
        }
      }

      if (_iHighCount == 1)
        _sMode = "";
      return _sMode;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringMode(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }

  internal class StringPercentOfTotal : Measure {
    public StringPercentOfTotal(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
      _bIsPercentOfTotal = true;
      throw new Exception("\"Percent of Total\" is not a valid operation for string data points.");
    }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] != null)
        _iCount++;
    }

    public override string GetString() {
      return _iCount == 0 ? "" : _iCount.ToString();
    }

    public override object GetValue() {
      return _iCount;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringPercentOfTotal(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }

  internal class StringStdev : Measure {
    public StringStdev(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
      throw new Exception("Standard deviation is not a valid operation for string data points.");
    }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] != null)
        _iCount++;
    }

    public override string GetString() {
      return _iCount == 0 ? "" : _iCount.ToString();
    }

    public override object GetValue() {
      return _iCount;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringStdev(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }

  internal class StringSum : Measure {
    public StringSum(string sName, int iFieldIndex, string sFormat) : base(sName, iFieldIndex, sFormat) {
      throw new Exception("Sum is not a valid operation for string data points.");
    }

    public override void Update(object[] oValues) {
      if (oValues[_iFieldIndex] != null)
        _iCount++;
    }

    public override string GetString() {
      return _iCount == 0 ? "" : _iCount.ToString();
    }

    public override object GetValue() {
      return _iCount;
    }

    public override Measure Clone() {
      Measure oMeasure = new StringSum(_sName, _iFieldIndex, _sFormat);
      oMeasure.Emit = _bEmitMeasure;
      return oMeasure;
    }
  }
}
