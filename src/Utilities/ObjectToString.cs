using ZalviVel.DataFormat;

namespace ZalviVel.Utilities
{
    /// <summary>
    /// Provides the object to string conversion of each column of a data file.
    /// </summary>
    internal static class ObjectToString
    {
        /// <summary>
        /// Every column gets UnBoxValueToString whatever its DataType. The result has one entry per
        /// input type, in the same order.
        /// </summary>
        public static ObjectToStringMethod[] GetConversionMethods(DataType[] aDataTypes)
        {
            ObjectToStringMethod[] aMethods = new ObjectToStringMethod[aDataTypes.Length];
            for (int i = 0; i < aDataTypes.Length; i++)
                aMethods[i] = new ObjectToStringMethod(General.UnBoxValueToString);
            return aMethods;
        }
    }
}
