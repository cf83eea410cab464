/*
 * Counts distinct string keys, ignoring null and empty strings, with a dictionary used as a set;
 * ChildCount is the number stored.
 */
using System.Collections.Generic;

namespace ZalviVel.Cube.ChildCounter {
  internal class ChildCounterString : IChildCounter {
    protected Dictionary<string, bool> _aUnique = new Dictionary<string, bool>();

    public void UpdateChildCount(object oKey) {
      if (oKey == null)
        return;

      var key = (string) oKey;

      if (!string.IsNullOrEmpty(key) && !_aUnique.ContainsKey(key))
        _aUnique.Add(key, true);
    }

    public int ChildCount {
      get { return _aUnique.Count; }
    }
  }
}
