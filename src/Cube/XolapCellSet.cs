/*
 * XolapCellSet is a serializable result container that mimics an OLAP cell set. It starts with two
 * axes, "Axis0" and "Axis1", and holds a flat list of cells. Each axis carries a set of
 * hierarchies and a list of positions, and each position holds the members that identify it.
 * XolapPositionComparer orders positions by their members' unique names without regard to case.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;

namespace ZalviVel.Cube
{
    [Serializable()]
	public class XolapCellSet
	{
        [Serializable()]
        [System.Diagnostics.DebuggerDisplay("{Name}")]
        public class XolapAxis
		{
			public XolapSet Set;

            private String _Name;
            /// <summary>
            /// An untyped list. The comparer below expects XolapPosition entries and throws
            /// InvalidCastException on anything else.
            /// </summary>
            public ArrayList Positions = new ArrayList();

            public XolapAxis(String strName)
            {
                this._Name = strName;
                Set = new XolapSet();
            }

            public String Name
            {
                get
                {
                    return _Name;
                }
            }
		}
        [Serializable()]
        [System.Diagnostics.DebuggerDisplay("{Value}")]
        public class XolapCell
        {
		    public string FormattedValue;
		    public string Value; 
            /// <summary>
            /// Cell properties are keyed freely. The field starts out null.
            /// </summary>
            public Hashtable CellProperties;
        }

        [Serializable()]
        public class XolapPosition
        {
            public List<XolapMember> Members = new List<XolapMember>();
        }

        /// <summary>
        /// Builds one string per position by joining member unique names, each followed by a space,
        /// and compares the two strings case-insensitively under the current culture. Positions [A,
        /// B] and [a, C] become "A B " and "a C ", so the first sorts before the second.
        /// </summary>
        public class XolapPositionComparer : IComparer
        {
            CaseInsensitiveComparer _comparer = new CaseInsensitiveComparer();

            public int Compare(object x, object y)
            {
                XolapPosition xolapPositionX = (XolapPosition)x;
                XolapPosition xolapPositionY = (XolapPosition)y;

                String memberUniqueNameXolapPositionX = "";
                String memberUniqueNameXolapPositionY = "";

                foreach (XolapMember xolapMember in xolapPositionX.Members)
                {
                    memberUniqueNameXolapPositionX = memberUniqueNameXolapPositionX + xolapMember.UniqueName + " ";
                }

                foreach (XolapMember xolapMember in xolapPositionY.Members)
                {
                    memberUniqueNameXolapPositionY = memberUniqueNameXolapPositionY + xolapMember.UniqueName + " ";
                }

                // A position with no members yields "", which sorts before any position that has
                // members.
                return _comparer.Compare(memberUniqueNameXolapPositionX, memberUniqueNameXolapPositionY);
            }
        }

        [Serializable()]
        [System.Diagnostics.DebuggerDisplay("{UniqueName}")]
        public class XolapMember
        {
			public int LevelDepth;

			public string UniqueName;
			public string Caption;	
			public bool DrilledDown;
	public string Format; 
	public string LevelName; 
	public string FullName;
	public int ChildCount;
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<XolapMemberProperty> MemberProperties = new List<XolapMemberProperty>();

        /// <summary>
        /// Returns UniqueName, so Name is null until UniqueName is set.
        /// </summary>
        public String Name
        {
            get
            {
                return UniqueName;
            }
        }

        public XolapMember()
        {
	        // Format starts as an empty string rather than null.
	        DrilledDown = false;
	        Format = "";
        }
        }

        [Serializable()]
        public class XolapMemberProperty
        {
	    public string UniqueName;
	    public string Dimension;
	    public string Name;
	    public int Level;
	    public string DataColumn;
	    public string Value;
	    public string Format;
        }

        [Serializable()]
        public class XolapSet
        {
            public List<XolapHierarchy> Hierarchies = new List<XolapHierarchy>();
        }

        [Serializable()]
        [System.Diagnostics.DebuggerDisplay("{UniqueName}")]
        public class XolapHierarchy
        {
            public string UniqueName;
        }

		/// <summary>
		/// The constructor fills this with the two axes in order, so index 0 is "Axis0" and index 1
		/// is "Axis1".
		/// </summary>
		public List<XolapAxis> Axes = new List<XolapAxis>();
		public List<XolapCell> Cells = new List<XolapCell>();

        public XolapCellSet()
        {
            Axes.Add(new XolapAxis("Axis0"));
            Axes.Add(new XolapAxis("Axis1"));
        }
	}
}
