namespace AsyncATModem
{
    /// <summary>Базовый класс для порталов реализаций моделей.</summary>
    internal abstract class GsmCellInfo
    {
        protected readonly string m_CellInfoFromModem;

        public GsmCellInfo(string cellInfoFromModem)
        {
            // The raw text is kept as received, before subclasses cut it.
            m_CellInfoFromModem = cellInfoFromModem;
        }

        /// <summary>Уровень сигнала.</summary>
        protected string m_RxLevel;

        /// <summary>Качество приема данных.</summary>
        protected string m_RxQuality;

        /// <summary>Канал (частота).</summary>
        protected string m_Channel;

        /// <summary>Имя сети.</summary>
        protected string m_Operator;

        /// <summary>Код местоположения (пространственная группировка).</summary>
        protected string m_LAC;

        /// <summary>Номер базового сота.</summary>
        protected string m_Cell_Id;

        /// <summary>Темп передачи данных до сота (от него)</summary>
        public string TimingAdvance;

        /// <summary>Идентификатор базовой станции.</summary>
        public string m_BaseStationId;

        /// <summary>Уровень сигнала.</summary>
        public string RxLevel { get { return m_RxLevel; } }

        /// <summary>Канал (частота).</summary>
        public string Channel { get { return m_Channel; } }

        /// <summary>Имя сети.</summary>
        public string Operator { get { return m_Operator; } }

        /// <summary>Код местоположения (пространственная группировка).</summary>
        public string LAC { get { return m_LAC; } }

        /// <summary>Номер базового сота.</summary>
        public string Cell_Id { get { return m_Cell_Id; } }

        /// <summary>Диапазон частот.</summary>
        public string Band
        {
            get
            {
                string locRes = null;
                int channel;
                // Ranges are checked in turn without else; they do not overlap, so at most one
                // applies. A channel outside all of them gives null, e.g. 1023 gives "EGSM900" and
                // 0 gives null.
                if (!string.IsNullOrEmpty(m_Channel) && int.TryParse(m_Channel, out channel))
                {
                    if (1 <= channel && channel <= 124) 
                    {
                        locRes = "GSM900";
                    }
                    if (975 <= channel && channel <= 1024)
                    { 
                        locRes = "EGSM900";
                    }
                    if (512 <= channel && channel <= 886) 
                    {
                        locRes = "GSM1800"; ; 
                    }
                }
                return locRes;
            }
        }
    }
}
