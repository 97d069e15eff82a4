using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GALDELIX.DataIO
{
  /// <summary>
  /// Содержит всю информацию о slave-устройстве, необходимую для подключения устройства к комплексу и дальнейшего обмена с ним
  /// </summary>
  [Serializable]
  internal class SlaveDeviceConnectionInfo
  {
    private static readonly Guid MyGuid = new Guid("36259C2F-F89B-4323-9D96-420647F71573");
    /// <summary>
    /// The pattern is fixed rather than culture dependent, so the displayed date looks the same on
    /// every machine.
    /// </summary>
    const string C_DateTimeFormat = "yyyy.MM.dd HH:mm:ss";

    /// <summary>
    /// Инициализация классов для последующей сериализации объекта
    /// </summary>
    public SlaveDeviceConnectionInfo()
    {
    }

    #region Поля
    /// <summary>
    /// Уникальный идентификатор устройства
    /// </summary>
    public ulong DeviceID;
    /// <summary>
    /// Название типа устройства
    /// </summary>
    public string DeviceName;
    /// <summary>
    /// Серийный номер устройства
    /// </summary>
    public string DeviceSerialNumber;
    /// <summary>
    /// Версия ПО устройства
    /// </summary>
    public string DeviceFWVersion;
    /// <summary>
    /// Произвольное текстовый комментарий
    /// </summary>
    public string Description;
    /// <summary>
    /// Строка подключения
    /// </summary>
    public string ConnectionStr;
    /// <summary>
    /// Тип канала обмена
    /// </summary>
    public IOChannelType ChannelType;
    /// <summary>
    /// Специфичные настройки устройства
    /// </summary>
    public byte[] DeviceSpecificSettings;
    /// <summary>
    /// Признак входящего подключения
    /// </summary>
    public bool IncomingConnection;
    /// <summary>
    /// Специфичные настройки базы
    /// </summary>
    public byte[] BaseSpecificSettings;
    /// <summary>
    /// Время обработки устройств шлюза, мс
    /// </summary>
    public ushort GatewayDevicesProcessTime_MS;
    /// <summary>
    /// Адрес устройства
    /// </summary>
    public UInt16? DeviceAddress = null;
    /// <summary>
    /// Изображение устройства
    /// </summary>
    public byte[] DeviceImage64;
    /// <summary>
    /// Дата последнего подключения
    /// </summary>
    public DateTime? LastConnectedDateTime = null;
    #endregion

    #region Методы
    /// <summary>
    /// Последняя дата подключения в переведенная в строку или пустая строка для отсутствующего значения даты
    /// </summary>
    public string GetLastConnectedDateTimeStr()
    {
      // An empty string stands for "never connected", so callers cannot tell a missing date from a
      // blank one.
      if (!LastConnectedDateTime.HasValue)
        return String.Empty;
      // The format uses a 24-hour clock and dots, for example 2020.03.05 14:07:09, so text sorts
      // in time order.
      return LastConnectedDateTime.Value.ToString(C_DateTimeFormat);
    }

    /// <summary>
    /// Null and empty strings are both written as a length of zero with no body after it, so the
    /// two cases cannot be told apart once written.
    /// </summary>
    private static void WriteString(string str, BinaryWriter bw, Encoding myEncoding)
    {
      // The length counts the bytes of the string in the given encoding, not its characters, so
      // multibyte text gives a larger value than str.Length.
      int strLeng = String.IsNullOrEmpty(str) ? 0 : myEncoding.GetByteCount(str);
      bw.Write(strLeng);
      if (strLeng > 0)
        bw.Write(str);

    }

    private static string ReadString(BinaryReader bw, Encoding myEncoding)
    {
      string res = null;
      // The stream must be positioned at a four-byte length prefix; a truncated stream throws
      // EndOfStreamException here.
      int sLen = bw.ReadInt32();
      // A length of zero or less yields null rather than an empty string, so an empty string that
      // was written reads back as null.
      if (sLen > 0)
        res = myEncoding.GetString(bw.ReadBytes(sLen));
      return res;
    }

    private static byte[] ReadBytes(BinaryReader bw)
    {
      byte[] res = null;
      // The same rule as for strings applies: a non-positive length gives null, never an empty
      // array.
      int bLen = bw.ReadInt32();
      if (bLen > 0)
        res = bw.ReadBytes(bLen);
      return res;
    }
    /// <summary>
    /// Упаковать информацию об устройсте
    /// </summary>
    /// <returns>Массив байт или null</returns>
    public byte[] PackToBytes()
    {
      // The whole object graph is serialized, which is why the class is marked Serializable. Every
      // field type it holds must stay serializable for this call to work.
      return ObjectSerializator.SerializeToBytes(this);
    }
    /// <summary>
    /// распаковывает соединение находящееся в блобе базы данных
    /// </summary>
    /// <param name="packedInfo">Распаковываемый блоб из базы данных</param>
    /// <returns>Соединение</returns>
    public static SlaveDeviceConnectionInfo UnpackConnectionInfo(byte[] packedInfo)
    {
      // A null blob gives null instead of an exception. A blob holding some other type also gives
      // null, because of the "as" cast.
      SlaveDeviceConnectionInfo connectionInfo = null;
      if (packedInfo != null)
        connectionInfo = ObjectSerializator.DeserializeFromBytes(packedInfo) as SlaveDeviceConnectionInfo;

      return connectionInfo;
    }
    #endregion
  }
  //----------------------------------------------------------------------------------------------------------------------
  /// <summary>
  /// Класс, содержащий информацию о таймаутах и паузах между запросами/ответами
  /// </summary>
  class SlaveIOTimings
  {
    /// <summary>
    /// Время ожидания байта ответа
    /// </summary>
    public int MaxWaitAnswer_MS = 2000;
    /// <summary>
    /// Пауза между обменными кадрами (state machine wait)
    /// </summary>
    public int PacketToPacketInterval_MS = 50;
    /// <summary>
    /// Минимальное время до ответа устройства
    /// </summary>
    public int MinimumTimeToProcessRequest_MS = 10;
    /// <summary>
    /// Ожидание ответа после выполнения записи
    /// </summary>
    public int MaxWaitAnswerWrite_MS = 2000;
    /// <summary>
    /// Пауза между попытками работы с устройстом после фейла
    /// </summary>
    public int DelayTime_MS_IfNoAnswer = 5000;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="_MaxWaitAnswer_MS">Время ожидания байта ответа</param>
    /// <param name="_PacketToPacketInterval_MS">Пауза между обменными кадрами</param>
    /// <param name="_MinimumTimeToProcessRequest_MS">Минимальное время до ответа устройства</param>
    public SlaveIOTimings(int _MaxWaitAnswer_MS, int _PacketToPacketInterval_MS, int _MinimumTimeToProcessRequest_MS)
    {
      // Only three timings come from the caller. MaxWaitAnswerWrite_MS and DelayTime_MS_IfNoAnswer
      // keep their defaults of 2000 and 5000 ms.
      MaxWaitAnswer_MS = _MaxWaitAnswer_MS;
      PacketToPacketInterval_MS = _PacketToPacketInterval_MS;
      MinimumTimeToProcessRequest_MS = _MinimumTimeToProcessRequest_MS;
    }
  }
  //----------------------------------------------------------------------------------------------------------------------
  /// <summary>
  /// Класс, содержащий информацию о количестве попыток выполнить обменную операцию
  /// </summary>
  class SlaveIORetries
  {
    /// <summary>
    /// Сколько раз повторять запрос при отказе устройства
    /// </summary>
    public int MaxRetries_IfDeviceFailure = 1;
    /// <summary>
    /// Сколько раз повторять запрос, если устройство занято
    /// </summary>
    public int MaxRetries_IfDeviceBusy = 1;
    /// <summary>
    /// Сколько раз повторять запрос, если источник ответа передал на наш порт сигнал ошибки четности
    /// </summary>
    public int MaxRetries_IfParityError = 1;
    /// <summary>
    /// Сколько раз повторять запрос, если ответ не пришел
    /// </summary>
    public int MaxRetries_IfNoAnswer = 1;
    /// <summary>
    /// Сколько раз переспрашивать пакет, если ответ от устройства не корректен
    /// </summary>
    public int MaxRetries_IfAnswerDamage = 1;

    /// <param name="_MaxRetries_IfDeviceFailure">MaxRetries_IfDeviceFailure</param>
    /// <param name="_MaxRetries_IfDeviceBusy">MaxRetries_IfDeviceBusy</param>
    /// <param name="_MaxRetries_IfParityError">MaxRetries_IfParityError</param>
    /// <param name="_MaxRetries_IfNoAnswer">MaxRetries_IfNoAnswer</param>
    public SlaveIORetries(int _MaxRetries_IfDeviceFailure, int _MaxRetries_IfDeviceBusy, int _MaxRetries_IfParityError, int _MaxRetries_IfNoAnswer)
    {
      // MaxRetries_IfAnswerDamage is not a constructor parameter and keeps its default of 1 unless
      // it is set afterwards.
      MaxRetries_IfDeviceFailure = _MaxRetries_IfDeviceFailure;
      MaxRetries_IfDeviceBusy = _MaxRetries_IfDeviceBusy;
      MaxRetries_IfParityError = _MaxRetries_IfParityError;
      MaxRetries_IfNoAnswer = _MaxRetries_IfNoAnswer;
    }

  }

  //----------------------------------------------------------------------------------------------------------------------
  /// <summary>
  /// Класс с информационными счетчиками для каждого устройства
  /// </summary>
  class SlaveIOCounters
  {
    /// <summary>
    /// Все транзакции
    /// </summary>
    public int AllTransactionCnt;
    /// <summary>
    /// Всего ошибок тишинных
    /// </summary>
    public int NoAnswerCnt_All;
    /// <summary>
    /// Последних кадров, когда не было ответа
    /// </summary>
    public int NoAnswerCnt_Last;
    /// <summary>
    /// Всего неправильных ответов принято
    /// </summary>
    public int BadAnswerCnt_All;
    /// <summary>
    /// Неправильных ответов подряд
    /// </summary>
    public int BadAnswerCnt_Last;
    /// <summary>
    /// Всего ошибок исключениями
    /// </summary>
    public int AnswerWithProtoExceptionCnt_All;
    /// <summary>
    /// Последних кадров где ответ с исключением
    /// </summary>
    public int AnswerWithProtoExceptionCnt_Last;
    /// <summary>
    /// Всего ошибок ответами с кодом ошибки в пакете
    /// </summary>
    public int AnswerWithProtoErrorCnt_All;

    /// <summary>
    /// Reset Last counters.
    /// </summary>
    public void Reset_LastCounters()
    {
      // Only the "_Last" streak counters are cleared. The "_All" totals and AllTransactionCnt keep
      // growing for the life of the object.
      NoAnswerCnt_Last = 0;
      BadAnswerCnt_Last = 0;
      AnswerWithProtoExceptionCnt_Last = 0;
    }
  }
  //----------------------------------------------------------------------------------------------------------------------
  /// <summary>
  /// Контейнер сохраненных значений переменных устройства
  /// </summary>
  internal class SavedValuesFileContainer
  {
    public SavedValuesFileContainer()
    { }

    /// <summary>
    /// These Stored* fields record which device and firmware the values were saved from, so they
    /// can be checked before the values are applied.
    /// </summary>
    public DateTime CreatedDateTime;
    public string StoredDeviceName;
    public string StoredFWVer;
    public string StoredSerial;
    public string StoredVarsMapVer;
    public UInt32 StoredApplicableId;
    /// <summary>
    /// The list is created here so that a fresh container never has a null list. Keys may repeat,
    /// because a list does not enforce uniqueness.
    /// </summary>
    public List<KeyValuePair<ASlaveVariable, Object>> ValuesList = new List<KeyValuePair<ASlaveVariable, Object>>();
  }
}
