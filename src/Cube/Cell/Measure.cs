/*
 * Forms the base for per-cell aggregates: a caller feeds each data row to Update, which reads the
 * value at the stored field index, then reads the result through GetValue or GetString. The
 * overloads taking a parent value or a measure array fall back to the plain getters unless a
 * subclass overrides them, as percent-of-total measures do to divide by a total.
 */
namespace ZalviVel.Cube.Cell
{
    internal abstract class Measure
    {
        protected int _iFieldIndex;
        /// <summary>
        /// Counts accepted non-null values; the concrete measures return an empty string while it
        /// is zero.
        /// </summary>
        protected int _iCount;
        protected bool _bIsPercentOfTotal = false;
        protected bool _bIsCalculated = false;
        
        protected string _sName = "";
        protected string _sFormat = "";
        protected bool _bEmitMeasure = true;

        public abstract void Update(object[] oValues);
        public abstract string GetString();
        public abstract object GetValue();
        public abstract Measure Clone();

        public string Name
        {
            get { return _sName; }
        }
        public string Format
        {
            get { return _sFormat; }
        }
        public bool IsPercentOfTotal
        {
            get { return _bIsPercentOfTotal; }
        }
        public bool IsCalculated
        {
            get { return _bIsCalculated; }
        }
        /// <summary>
        /// Clone copies this flag onto the fresh instance alongside the constructor arguments.
        /// </summary>
        public bool Emit
        {
            get { return _bEmitMeasure; }
            set { _bEmitMeasure = value; }
        }

        public Measure(string sName, int iFieldIndex, string sFormat)
        {
            _sName = sName;
            _iFieldIndex = iFieldIndex;
            _sFormat = sFormat;
        }

        public virtual string GetString(object oParentValue)
        {
            return GetString();
        }
        public virtual object GetValue(object oParentValue)
        {
            return GetValue();
        }

        public virtual string GetString(Measure[] aMeasures)
        {
            return GetString();
        }
        public virtual object GetValue(Measure[] aMeasures)
        {
            return GetValue();
        }
    }
}
