using System;

namespace ZalviVel.Utilities
{
    /// <summary>
    /// Generic type for object.ToString() variations
    /// </summary>
    /// <returns>string version</returns>
    internal delegate string ObjectToStringMethod(Object o);
}
