/*
 * Abstract base for high-priority tasks that report a polled device's identity. Subclasses supply
 * the device name, serial number and both firmware versions. The base holds the detected
 * parameter-map version, the clock value read from the device, server id values and a UTC-clock
 * flag.
 */
using System;

namespace GALDELIX.DataIO
{
#region HPTask_DeviceReport
    internal abstract class HPTask_DeviceReport : HighPriorityTask
    {
        protected string m_ParamsMapVersionDetected;                // Текущая версия карты параметров опрашиваемого объекта. Попытка определить по CRC при опросе

        public string[,] ServerIdValues;
        public bool DeviceClockSetToUTC;
        public abstract string DeviceName                           { get; }
        public abstract string DeviceSerialNum                      { get; }
        public abstract string DeviceMtrFWVer                       { get; }
        public abstract string DeviceNonMtrFWVer                    { get; }

        public DateTime? DateTimeByDevice                           { get { return m_DateTimeByDevice; } }
        /// <summary>
        /// Stays null until a subclass stores the device's clock value; DateTimeByDevice only
        /// exposes it for reading.
        /// </summary>
        protected DateTime? m_DateTimeByDevice = null;              // Дата/время прибора


        /// <summary>
        /// Passes null in the slot where the archive-record task passes userWaitAnswerTime_MS, so
        /// report tasks use no custom answer wait time.
        /// </summary>
        public HPTask_DeviceReport(SlaveDevice_v3 src,
                                   TransactionBeginEventDLG trBeginCallback,
                                   TransactionDoneEventDLG trDoneCallback,
                                   object tag)
            : base(src, tag, trBeginCallback, trDoneCallback, null)
        {
        }

        /// <summary>
        /// Virtual so subclasses can change how the detected version is reported; by default it
        /// returns the stored field.
        /// </summary>
        public virtual string ParamsMapVersionDetected              { get { return m_ParamsMapVersionDetected; } }
    }
#endregion HPTask_DeviceReport
}
