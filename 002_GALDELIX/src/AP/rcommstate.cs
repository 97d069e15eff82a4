/*
 * Holds integer, boolean and real arrays plus a stage number.
 */
namespace AP
{
    internal struct rcommstate
    {
        #region Public Fields

        public int[] ia;
        public bool[] ba;
        public double[] ra;
        public int stage;

        #endregion Public Fields
    }
}
