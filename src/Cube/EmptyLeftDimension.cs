/*
 * A dimension that never has children. It is built unexpandable and unexpanded, reports no
 * children and a count of zero, and ignores assignments to Children. AddExpanded answers with null
 * and bAdded false, and cloning and measure gathering over expanded items do nothing.
 */
using System.Collections.Generic;
using System.Xml;

using ZalviVel.Cube.Cell;
using ZalviVel.OlapUtilities;

using xmlEnumerator = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, ZalviVel.OlapUtilities.DimensionDetail>>;

namespace ZalviVel.Cube {
  internal class EmptyLeftDimension : Dimension {
    public override object Children {
      get { return null; }
      set {}
    }

    public override int ChildCount {
      get { return 0; }
    }

    public EmptyLeftDimension() {
      _bExpandable = false;
      _bExpanded = false;
    }

    /// <summary>
    /// Returning null with bAdded false tells the caller that no child was created for the key.
    /// </summary>
    protected override Dimension AddExpanded(object oKey, out bool bAdded) {
      bAdded = false;
      return null;
    }

    protected override void CloneExpanded(Dimension oDimension) {}

    protected override void GetExpandedItemsMeasures(XmlElement eleDataRow, string sLeftPrefix, string sPrefix,
                                                     XmlElement eleRow, bool bNewRow, bool bInColumns, ref XolapCellSet xcs,
                                                     ref Dictionary<int, Dictionary<int, string>> aParentDimension,
                                                     string sParentSortPosition,
                                                     ref Dictionary<int, List<XolapCellSet.XolapMember>> aParentMembers,
                                                     Dimension oParentColumns) {}
  }
}
