/*
 * Counts distinct non-null boolean keys, using the dictionary as a set, so ChildCount is at most
 * 2.
 */
using System.Collections.Generic;

namespace ZalviVel.Cube.ChildCounter {
  internal class ChildCounterBoolean : IChildCounter {
    protected Dictionary<bool, bool> _aUnique = new Dictionary<bool, bool>();

    public void UpdateChildCount(object oKey) {
      if (oKey == null)
        return;

      bool bKey = (bool) oKey;

      if (!_aUnique.ContainsKey(bKey))
        _aUnique.Add(bKey, true);
    }

    public int ChildCount {
      get { return _aUnique.Count; }
    }
  }
}
