/*
 * Reads battery charge and status through WMI on a background thread at a fixed period, and
 * switches an optional external power source on or off with hysteresis, judged by the first
 * battery found. Start creates the poll thread once. Each pass stores the readings in a list
 * shared under a lock, applies the power rule, and raises BatteryStateInfoChanged on the poll
 * thread on the first pass or when the readings differ from the last pass. UpdateTargetInfo copies
 * the stored readings out under the same lock for other threads.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;

namespace GALDELIX.WMI.Battery
{
    /// <summary> Внешнее питание (зарядка) компьютера, которым может управлять BatteryControl </summary>
    interface IExternalPowerOnOff
    {
        /// <summary> Управление сейчас возможно </summary>
        bool Available { get; }

        /// <summary> Включить/выключить внешнее питание; false - команда не принята </summary>
        bool SetExternalPower(bool onOrOff);
    }

    /// <summary> Состояние батареи по Win32_Battery.BatteryStatus </summary>
    enum Win32_BatteryStatus : ushort
    {
        Other = 0,
        Discharging = 1,
        AC = 2,
        FullyCharged = 3,
        Low = 4,
        Critical = 5,
        Charging = 6,
        ChargingAndHigh = 7,
        ChargingAndLow = 8,
        ChargingAndCritical = 9,
        Undefined = 10,
        PartiallyCharged = 11,
    }

    /// <summary> Нужная часть Win32_Battery одной батареи </summary>
    class Win32_Battery_SmallInfo
    {
        public int EstimatedChargeRemaining;
        public Win32_BatteryStatus BatteryStatus;

        /// <summary> Есть внешнее питание (батарея не разряжается) </summary>
        public bool IsPowerOn
        {
            get
            {
                // Any status other than discharging, low or critical counts as powered, including
                // Other, Undefined and values outside the enum.
                return BatteryStatus != Win32_BatteryStatus.Discharging && BatteryStatus != Win32_BatteryStatus.Low
                    && BatteryStatus != Win32_BatteryStatus.Critical;
            }
        }

        public bool IsCharging
        {
            // Relies on Charging, ChargingAndHigh, ChargingAndLow and ChargingAndCritical being
            // the consecutive values 6 to 9.
            get { return BatteryStatus >= Win32_BatteryStatus.Charging && BatteryStatus <= Win32_BatteryStatus.ChargingAndCritical; }
        }
    }

    /// <summary> Батареи: всего, заряжаются, разряжаются </summary>
    delegate void BatteryStateInfoChanged_DLG(object sender, int chargingBattsCnt, int dischargingBattsCnt, int allBattsCnt);

    /// <summary>
    /// Опрос батарей (WMI Win32_Battery) с заданным периодом и включение внешнего питания, когда
    /// заряд первой батареи опустился до ChargeLevelForExternalPowerOn, выключение - когда он
    /// поднялся до ChargeLevelForExternalPowerOff. Где WMI нет (Mono), батарей не находится.
    /// </summary>
    class BatteryControl
    {
        public event BatteryStateInfoChanged_DLG BatteryStateInfoChanged;

        /// <summary> Заряд (%), при котором включается внешнее питание </summary>
        public int ChargeLevelForExternalPowerOn = 20;
        /// <summary> Заряд (%), при котором внешнее питание выключается </summary>
        public int ChargeLevelForExternalPowerOff = 95;

        private readonly int m_PeriodSec;
        private IExternalPowerOnOff m_ExternalPower;
        private Thread m_Thread;
        private readonly List<Win32_Battery_SmallInfo> m_Batteries = new List<Win32_Battery_SmallInfo>();

        public BatteryControl(int periodSec)
        {
            m_PeriodSec = periodSec;
        }

        public void Set_IExternalPowerOnOff(IExternalPowerOnOff externalPower)
        {
            m_ExternalPower = externalPower;
        }

        public void Start()
        {
            // A second call while a thread exists does nothing; the loop never returns, and as a
            // background thread it does not keep the process alive.
            if (m_Thread == null)
            {
                m_Thread = new Thread(PollLoop) { IsBackground = true, Name = "BatteryControl" };
                m_Thread.Start();
            }
        }

        /// <summary> Копирует последнее известное состояние батарей в target </summary>
        public void UpdateTargetInfo(List<Win32_Battery_SmallInfo> target)
        {
            lock (m_Batteries)
            {
                target.Clear();
                // Copies each entry, so the caller's list holds no objects that the poll thread
                // still uses.
                foreach (var b in m_Batteries)
                    target.Add(new Win32_Battery_SmallInfo { EstimatedChargeRemaining = b.EstimatedChargeRemaining, BatteryStatus = b.BatteryStatus });
            }
        }

        private void PollLoop()
        {
            bool first = true;
            while (true)
            {
                List<Win32_Battery_SmallInfo> batts = ReadBatteries();
                bool changed;
                lock (m_Batteries)
                {
                    // The comparison is by position, so the same readings in a different order
                    // count as a change; the first pass always reports, even with no batteries.
                    changed = first || batts.Count != m_Batteries.Count;
                    for (int i = 0; !changed && i < batts.Count; i++)
                        changed = batts[i].BatteryStatus != m_Batteries[i].BatteryStatus
                            || batts[i].EstimatedChargeRemaining != m_Batteries[i].EstimatedChargeRemaining;
                    m_Batteries.Clear();
                    m_Batteries.AddRange(batts);
                }
                first = false;

                // Hysteresis with the defaults: power goes on once the first battery is not
                // powered at 20% or less, and off once it is powered at 95% or more; between those
                // levels no command is sent, and while a condition still holds the command repeats
                // each pass.
                if (batts.Count > 0 && m_ExternalPower != null && m_ExternalPower.Available)
                {
                    Win32_Battery_SmallInfo main = batts[0];
                    if (!main.IsPowerOn && main.EstimatedChargeRemaining <= ChargeLevelForExternalPowerOn)
                        m_ExternalPower.SetExternalPower(true);
                    else if (main.IsPowerOn && main.EstimatedChargeRemaining >= ChargeLevelForExternalPowerOff)
                        m_ExternalPower.SetExternalPower(false);
                }

                if (changed)
                {
                    int charging = 0, discharging = 0;
                    // Charging statuses are powered, so no battery counts in both totals; AC,
                    // FullyCharged and similar statuses count in neither.
                    foreach (var b in batts)
                    {
                        if (b.IsCharging) charging++;
                        if (!b.IsPowerOn) discharging++;
                    }
                    // Copying the delegate to a local means a handler removed on another thread
                    // between the null check and the call cannot cause a null invocation.
                    BatteryStateInfoChanged_DLG h = BatteryStateInfoChanged;
                    if (h != null)
                        h(this, charging, discharging, batts.Count);
                }
                // The period is in seconds; a period of 0 polls again without waiting.
                Thread.Sleep(m_PeriodSec * 1000);
            }
        }

        /// <summary> Батареи по WMI; пустой список, если WMI недоступен </summary>
        private static List<Win32_Battery_SmallInfo> ReadBatteries()
        {
            var res = new List<Win32_Battery_SmallInfo>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT EstimatedChargeRemaining, BatteryStatus FROM Win32_Battery"))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        // A property that WMI returns as null reads as 0, so a missing status
                        // becomes Other, which IsPowerOn treats as powered.
                        res.Add(new Win32_Battery_SmallInfo
                        {
                            EstimatedChargeRemaining = Convert.ToInt32(mo["EstimatedChargeRemaining"] ?? 0),
                            BatteryStatus = (Win32_BatteryStatus)Convert.ToUInt16(mo["BatteryStatus"] ?? 0),
                        });
                    }
                }
            }
            catch (Exception ex) when (ex is NotImplementedException || ex is ManagementException || ex is PlatformNotSupportedException
                || ex is System.Runtime.InteropServices.COMException)
            {
                // Batteries read before the failure are dropped, so a failed query yields an empty
                // list rather than a partial one.
                res.Clear();
            }
            return res;
        }
    }
}
