/*
 * Snapshot copy of one device current-values record, so stored readings keep their values when the
 * source object changes.
 */
using GALDELIX.DataIO.SlaveDevices;

namespace SPUDBModule
{
    internal class SPU3_CurrentValues
    {
        /// <summary>
        /// Copies every field. AddCVData then edits Qw, Qc and the tick of one copy to build the
        /// start point.
        /// </summary>
        public void UpdateFrom(GFG_A_SPU3_CurValues src)
        {
            DataTick_MS = src.DataTick_MS;
            Qc = src.Qc;
            T = src.T;
            Pabs = src.Pabs;
            Freq = src.Freq;
            Qw = src.Qw;
            Pizb = src.Pizb;
            Ks = src.Ks;
            PerPerc = src.PerPerc;
            AlarmCode = src.AlarmCode;
            WarningCode = src.WarningCode;
        }//UpdateFrom

        /// <summary>
        /// Defaults of -1, NaN and uint.MaxValue mark unset fields; the constructor overwrites all
        /// of them from the source.
        /// </summary>
        public long DataTick_MS = -1;
        public float Qc = float.NaN;
        public float T = float.NaN;
        public float Pabs = float.NaN;

        public float Freq = float.NaN;
        public float Qw = float.NaN;
        public float Pizb = float.NaN;
        public float Ks = float.NaN;
        public float PerPerc = float.NaN;
        public uint AlarmCode = uint.MaxValue;
        public uint WarningCode = uint.MaxValue;

        public SPU3_CurrentValues(GFG_A_SPU3_CurValues src)
        {
            UpdateFrom(src);
        }

    }
}
