/*
 * Counts distinct non-null DateTime keys by storing each unseen one in a dictionary used as a set;
 * duplicates leave the count unchanged.
 */
using System;
using System.Collections.Generic;

namespace ZalviVel.Cube.ChildCounter {
  internal class ChildCounterDateTime : IChildCounter {
    protected Dictionary<DateTime, bool> _aUnique = new Dictionary<DateTime, bool>();

    public void UpdateChildCount(object oKey) {
      if (oKey == null)
        return;

      DateTime dtKey = (DateTime) oKey;

      if (!_aUnique.ContainsKey(dtKey))
        _aUnique.Add(dtKey, true);
    }

    public int ChildCount {
      get { return _aUnique.Count; }
    }
  }
}
