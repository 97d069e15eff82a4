using System;
using System.Threading;

namespace GALDELIX.DataIO
{
    #region DeviceConnectionProps
    /// <summary>
    /// Класс для хранения настроек ведущей точки подключения ведомого устройства
    /// </summary>
    internal class DeviceConnectionProps
    {
        public IOChannelType IOChannelType;
        public string LocalEndPointStr;   //может быть как "" так и имен com-порта
        public string RemoteEndPointStr;  //может быть как "" так и IP,port
        public object SlaveDeviceObjRef = null;

        /// <summary>
        /// The slave address defaults to 1 when none is set.
        /// </summary>
        public uint AddressOnBus = 1;
    }
    #endregion
}

namespace GALDELIX.DataIO.SlaveDevices
{
    #region GFGA443_SPU3_CurValues

    /// <summary>
    /// Текущие значения параметров расcходомера
    /// </summary>
    internal class GFG_A_SPU3_CurValues
    {
        /// <summary>
        /// Every field must be copied here. A field added to the class but not to this method would
        /// keep its old value after an update.
        /// </summary>
        public void UpdateFrom(GFG_A_SPU3_CurValues src)
        {
            DataTick_MS = src.DataTick_MS;

            Qc = src.Qc;
            T = src.T;
            Pabs = src.Pabs;
            Freq = src.Freq;
            Udd = src.Udd;
            Qw = src.Qw;
            Pizb = src.Pizb;
            Ks = src.Ks;
            dPf = src.dPf;
            Diap = src.Diap;
            PerPerc = src.PerPerc;
            AlarmCode = src.AlarmCode;
            WarningCode = src.WarningCode;
        }

        public GFG_A_SPU3_CurValues MakeClone()
        {
            // A shallow copy is enough because all fields are value types, so the clone shares no
            // state with the source.
            return (GFG_A_SPU3_CurValues)this.MemberwiseClone();
        }

        /// <summary>
        /// -1 means no reading has been received yet.
        /// </summary>
        public long DataTick_MS = -1;

        /// <summary>
        /// NaN marks a value that the device has not reported yet, so it can be told apart from a
        /// real zero.
        /// </summary>
        public float Qc = float.NaN;
        public float T = float.NaN;
        public float Pabs = float.NaN;
        public float Freq = float.NaN;
        public float Udd = float.NaN;
        public float Qw = float.NaN;
        public float Pizb = float.NaN;
        public float Ks = float.NaN;
        public float dPf = float.NaN;
        public float Diap = float.NaN;
        public float PerPerc = float.NaN;
        /// <summary>
        /// uint.MaxValue marks an unknown alarm or warning state rather than "no alarms", which
        /// would be 0.
        /// </summary>
        public UInt32 AlarmCode = uint.MaxValue;
        public UInt32 WarningCode = uint.MaxValue;

    } //class GFG_A_SPU3_CurValues

    #endregion

    #region GFG_A_SPU3_SingleDiapCalibrData
    internal class GFG_A_SPU3_SingleDiapCalibrData
    {
        public readonly GroupOfVariables[] GrpsArray;

        public readonly GroupOfVariables Group_F01_32;
        public readonly GroupOfVariables Group_F33_64;

        public readonly GroupOfVariables Group_A01_32;
        public readonly GroupOfVariables Group_A33_64;

        public readonly GroupOfVariables Group_B01_32;
        public readonly GroupOfVariables Group_B33_64;
        
        public GFG_A_SPU3_SingleDiapCalibrData(int diapNum, UInt16 firstShortAddress)
        {
            Group_F01_32 = new GroupOfVariables("Diap" + diapNum + "_Freq1P_");
            Group_F33_64 = new GroupOfVariables("Diap" + diapNum + "_Freq2P_");

            Group_A01_32 = new GroupOfVariables("Diap" + diapNum + "_A1P_");
            Group_A33_64 = new GroupOfVariables("Diap" + diapNum + "_A2P_");

            Group_B01_32 = new GroupOfVariables("Diap" + diapNum + "_B1P_");
            Group_B33_64 = new GroupOfVariables("Diap" + diapNum + "_B2P_");

            GrpsArray = new GroupOfVariables[] { Group_F01_32, Group_F33_64, Group_A01_32, Group_A33_64, Group_B01_32, Group_B33_64 };

            // The order of GrpsArray sets the register layout: each group takes 32 floats of 2
            // registers each, one after another. From a start of 100, F01_32 uses 100..163, F33_64
            // starts at 164, and the last B33_64 value sits at 482. One range therefore spans 384
            // registers.
            for (int g = 0; g < GrpsArray.Length; ++g)
            {
                for (int i = 0; i < 32; ++i)
                {
                    SlaveVar_Float varTmp = new SlaveVar_Float(firstShortAddress, 
                                                              Device_GFGA_443_SPU3.S_FloatType, 
                                                              Device_GFGA_443_SPU3.S_BytesOrder32, 
                                                              GrpsArray[g].GroupName + (i + 1));

                    varTmp.CanRead = true;
                    varTmp.CanWrite = true;

                    GrpsArray[g].AddVariable(varTmp);

                    // UInt16 addition is unchecked here, so a start above 65151 wraps past 65535
                    // without any error.
                    firstShortAddress += 2;

                } //for i
            } //for g
        } //ctor
    }
    #endregion

} //namespace DataIO.SlaveDevices

// 001 repeat of VK_IOchannel, out of the build: the 002 copy is built (README).
#if VK_IOCHANNEL_001
namespace GALDELIX.DataIO
{
    #region VK_IO_channel
    /// <summary>
    /// Обобщенный класс каналов ввода-вывода 
    /// </summary>
    internal abstract class VK_IOchannel
    {
        #region RW properties
        /// <summary>
        /// true - инициирующая сторона, false - ответная сторона
        /// </summary>
        public bool IsOutConnection { get { return m_IsOutConnection; } }
        #endregion

        #region RO properties
        public string RemoteEndPoint { get { return m_RemoteEndPoint; } }

        public string LocalEndPoint { get { return m_LocalEndPoint; } }

        public ConnectionStateEnum ConnectionState { get { return m_ConnectionState; } }

        /// <summary>
        /// Only the Connected state counts. NotInit and every other state report false.
        /// </summary>
        public bool IsConnected { get { return ConnectionStateEnum.Connected == m_ConnectionState; } }

        public bool InWork { get { return mv_InWork; } }

        public readonly IOChannelType ChannelType;

        public readonly int MaxDataTransferDelay_MS;

        public readonly bool CanTryReconnect;

        /// <summary>
        /// Сколько байт можно считать, при вызове метода ReadAvailable
        /// </summary>
        public abstract int AvailableBytesCount { get; }
        #endregion

        #region MEV
        /// <summary>
        /// It is volatile because BeginCloseChannel may clear it from another thread while a worker
        /// is sleeping in MakeSleep_FineWSHT_ms.
        /// </summary>
        protected volatile bool mv_InWork = true;

        protected ConnectionStateEnum m_ConnectionState = ConnectionStateEnum.NotInit;

        protected bool m_IsOutConnection = true; //true - инициирующая сторона, false - ответная сторона
        #endregion

        #region protected
        protected string m_RemoteEndPoint;
        protected string m_LocalEndPoint;
        #endregion

        #region ctor
        protected VK_IOchannel(IOChannelType _ChannelType, int _MaxDataTransferDelay_MS, bool _CanTryReconnect, bool _IsOutConnection)
        {
            ChannelType = _ChannelType;
            MaxDataTransferDelay_MS = _MaxDataTransferDelay_MS;
            CanTryReconnect = _CanTryReconnect;

            m_IsOutConnection = _IsOutConnection;
        } //VK_IOchannel
        #endregion

        #region VIRTUAL methods

        public abstract void ClearRxBuffer();

        public virtual void BeginCloseChannel()
        {
            // This volatile flag is polled by MakeSleep_FineWSHT_ms, so clearing it wakes pending
            // waits early. Derived classes that override this should still call the base so the
            // flag gets cleared.
            mv_InWork = false;
        }

        public abstract string CloseChannelAndDispose();

        public abstract string TryRestoreIOChannel(int delayBeforeConnect_MS);
        #endregion

        #region Service methods

        protected bool MakeSleep_FineWSHT_ms(int time_ms)
        {
            // The wait is cut into 200 ms slices so that BeginCloseChannel from another thread
            // ends it within about 200 ms instead of after the full time. For example, 650 ms
            // gives three 200 ms sleeps and a 50 ms remainder.
            int cyclesCount = time_ms / 200;

            int addTime_ms = time_ms % 200;

            while (cyclesCount-- > 0 && mv_InWork) Thread.Sleep(200);

            // A remainder that is not a multiple of 10 is lengthened by 10 ms, so 455 ms sleeps 2
            // x 200 then 65 ms. A time_ms of zero returns at once. The result is false once the
            // channel has been told to stop, and callers should then abandon the exchange.
            if (mv_InWork && addTime_ms != 0)
                Thread.Sleep(addTime_ms + ((addTime_ms % 10 != 0) ? 10 : 0));

            return mv_InWork;
        } //MakeSleep_FineWSHT_ms

        #endregion

        #region MUST methods

        /// <summary>
        /// Посылка донных в интерфейс
        /// </summary>
        /// <param name="dataBuf">Посылаемый массив</param>
        /// <param name="offset">Начало посылаемых данных</param>
        /// <param name="bytesToWrite">Количество посылаемых данных</param>
        /// <param name="additionalTimeoutMS">На столько времени в дополнение к вычисленному таймауту ожидания посылки увеличить его.
        /// Это нужно в случае, когда после послыки несколько пакетов одному ведомому устройству, есть задержка
        /// между посылкой последнего пакета запроса и получением первого байта ответа, превышающая вычисленный по посланой длине
        /// пакета запроса таймаут</param>
        /// <param name="errorStr"></param>
        /// <returns>Посланное количество байт или -1, если произошла ошибка.</returns>
        public abstract int Send(byte[] dataBuf, int offset, int bytesToWrite, int additionalTimeoutMS, out string errorStr);

        /// <summary>
        /// Записать данные, игнорируя процесс передачи данных
        /// </summary>
        /// <param name="dataBuf"></param>
        /// <param name="offset"></param>
        /// <param name="bytesToWrite"></param>
        /// <param name="errorStr"></param>
        /// <returns></returns>
        public int Send(byte[] dataBuf, int offset, int bytesToWrite, out string errorStr) { return Send(dataBuf, offset, bytesToWrite, 0, out errorStr); }  

        /// <summary>
        /// Ожидание ответа на поланные данные. Вызывается после вызова метода Send
        /// </summary>
        /// <param name="waitAnswerTimeoutMS">Таймаут ожидания ответа. Отсчет не с момента вызова Send, а с момента закрытия передатчика в конце передачи данных</param>
        /// <param name="errorStr"></param>
        /// <returns>Количество принятых байт или -1, если произошла ошибка</returns>
        public abstract int WaitAnswer(int waitAnswerTimeoutMS, out string errorStr);

        /// <summary>
        /// Прием оставшегося в буфере количества байт, но не больше, указанного в параметра bytesToRead
        /// </summary>
        /// <param name="dataBuf"></param>
        /// <param name="offset"></param>
        /// <param name="bytesToRead"></param>
        /// <param name="additionalTimeoutMS">Таймаут которыйй планируетя увеличить в случае чтения в цикле из регистров данных</param>
        /// <param name="errorStr"></param>
        /// <returns></returns>
        public abstract int ReceiveNext(byte[] dataBuf, int offset, int bytesToRead, int additionalTimeoutMS, out string errorStr);
        #endregion
    } //VK_IOchannel
    #endregion   
} //namespace DataIO
#endif
