/*
 * Counts distinct non-null int keys by storing each new one in a dictionary used as a set;
 * ChildCount is the number stored.
 */
using System.Collections.Generic;

namespace ZalviVel.Cube.ChildCounter {
  internal class ChildCounterInt32 : IChildCounter {
    protected Dictionary<int, bool> _aUnique = new Dictionary<int, bool>();

    public void UpdateChildCount(object oKey) {
      if (oKey == null)
        return;

      int iKey = (int) oKey;

      if (!_aUnique.ContainsKey(iKey))
        _aUnique.Add(iKey, true);
    }

    public int ChildCount {
      get { return _aUnique.Count; }
    }
  }
}
