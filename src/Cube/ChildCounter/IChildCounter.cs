using System;

namespace ZalviVel.Cube.ChildCounter
{
    /// <summary>
    /// Cube level parent child relationship
    /// </summary>
    internal interface IChildCounter
    {
        /// <summary>
        /// Number of Child objects into 'lower' level cube
        /// </summary>
        int ChildCount { get; }
        /// <summary>
        /// Update totals for Child count at the object's level on a new key being added or removed.
        /// Call from the lower level to increment or decrement any total children reference counts. 
        ///  Called from the 'lower' level child data structure when a 'higher' level key is added or removed
        /// </summary>
        /// <param name="oKey">key of the 'lower' level making the call</param>
        void UpdateChildCount(Object oKey);
    }
}
