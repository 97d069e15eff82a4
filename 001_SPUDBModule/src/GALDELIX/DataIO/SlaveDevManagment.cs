using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GALDELIX.DataIO
{
#if SPU_V1_EVENTARGS // repeats of Tags.cs (TransactionCompletedEventArgs, IsSlaveVariableType): the 002 copy is built
	/// <summary>
	///  Информация для передачи событию о завершении транзакции
	/// </summary>
	class TransactionCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// устройство, с которым завершена транзакция
		/// </summary>
		public readonly SlaveDevice_v3 Target;

		/// <summary> Tick в момент запуска транзакции </summary>
		public readonly long BeginTrTick;

		/// <summary> Tick в момент завершения транзакции </summary>
		public readonly long DoneTrTick;

		/// <summary>
		/// Результат завершения транзакции
		/// </summary>
		public readonly TransactionResult TrResult;

		/// <summary>
		///  Объект, связанный с данной транзакцией (для дифференциации событий в общем обработчике)
		/// </summary>
		public readonly object TrObject;

		/// <summary>
		/// конструктор события о завершении транзакции
		/// </summary>
		/// <param name="_Target">устройство, с которым завершена транзакция</param>
		/// <param name="_BeginTrTick">Tick в момент запуска транзакции</param>
		/// <param name="_DoneTrTick">Tick в момент завершения транзакции</param>
		/// <param name="_TrResult">Результат завершения транзакции</param>
		/// <param name="_TrObject"> Объект, связанный с данной транзакцией</param>
		public TransactionCompletedEventArgs(SlaveDevice_v3 _Target, long _BeginTrTick, long _DoneTrTick, TransactionResult _TrResult, object _TrObject)
		{
			Target = _Target;
			BeginTrTick = _BeginTrTick;
			DoneTrTick = _DoneTrTick;
			TrResult = _TrResult;
			TrObject = _TrObject;
		}
	}

	/// <summary>
	/// Атрибут для перечисления с набором тегов простых типов (bool, int, float, pcf8583, датамастер и т.д.),
	/// которые могут содержать переменные одного класса, например RU7EM(?)
	/// </summary>
	class IsSlaveVariableType : Attribute
	{
		public readonly VarTypeGroupsEnum VarTypeGroup;
		public readonly string Description;

		public IsSlaveVariableType(VarTypeGroupsEnum _VarTypeGroup, string descr)
		{
			VarTypeGroup = _VarTypeGroup;
			Description = descr;
		}
	}

#endif
	class WorkWithSheduler
	{
		// период обновления
		public int UpdatePeriod_MS = 1000;

		public long LastBeginUpdateTick_MS;
		public long LastUpdatedTick_MS;

		public long TickToNextUpdate_MS;

		public TransactionResult LastTransactionResult;
	}

	/// <summary>Абстрактный класс переменной слейва Modbus</summary>
	abstract class ASlaveVariable : WorkWithSheduler
	{
		/// <summary>Имя переменной</summary>
		public string Name;
		/// <summary>Подсказка по переменной</summary>
		public string ToolTip;
		/// <summary>Единица измерения переменной</summary>
		public string MeasUnitStr;
		/// <summary>Значение переменной по умолчанию (строка)</summary>
		public string DefaultValueStr;
		/// <summary>Минимальное значение переменной в строковом виде</summary>
		public string MinimumValueStr;
		/// <summary>Максимальное значение переменной в строковом виде</summary>
		public string MaximumValueStr;

		/// <summary>Признак того, что значение переменной загружено</summary>
		protected bool m_IsLoaded;
		public bool IsLoaded { get { return m_IsLoaded; } }
		/// <summary>Признак того, что значение переменной записано в прибор</summary>
		public bool IsWrited;

		/// <summary>Cell type, byte orders and access of the variable (a copy of the options given to the constructor)</summary>
		protected internal SlaveVariableInitOptions m_InitOptions;
		public SlaveVariable_AutoUpdateOptions AutoUpdateOptions;
		public string LastTrResultTxt_IfProtoException;
		public GroupOfVariables OwnerGroup;
		protected string DataFormatErrorStr;

		/// <summary>Задание максимального, минимального и значения переменной по умолчанию</summary>
		/// <param name="maxValueStr">Максимальное значение переменной</param>
		/// <param name="minValueStr">Минимальное значение переменной</param>
		/// <param name="defValueStr">Значение переменной по умолчанию</param>
		public void SetMaxMinAndDefault(string maxValueStr, string minValueStr, string defValueStr)
		{
			MaximumValueStr = maxValueStr;
			MinimumValueStr = minValueStr;
			DefaultValueStr = defValueStr;
		}

		/// <summary>Формат выделения переменной</summary>
		public string FormatStr;

		/// <summary>Размер переменной в битах</summary>
		public uint QuantityOfBits;
		/// <summary>Упакованный 32 разрядный адрес (старшие 16 разрядов - адрес сегмента, младшие - номер ячейки в сегменте)</summary>
		public uint LinearBeginAddress;
		/// <summary>Размер переменной в байтах</summary>
		public int DataSize { get { return (int)(QuantityOfBits / 8 + (uint)(QuantityOfBits % 8 == 0 ? 0 : 1)); } }
		/// <summary>Размер ячейки сегмента в байтах (старший байт типа ячейки)</summary>
		public uint CellSizeBytes { get { return (uint)CellStoreType >> 8; } }
		/// <summary>Количество ячеек, занятых переменной</summary>
		public uint GetQuantityOfCells() { return (uint)DataSize / CellSizeBytes + (uint)(DataSize % CellSizeBytes == 0 ? 0 : 1); }
		/// <summary>Линейный адрес последней ячейки переменной</summary>
		public uint LinearLastAddress { get { return LinearBeginAddress + GetQuantityOfCells() - 1; } }

		/// <summary>начальный адрес сегмента, в котором размещена переменная</summary>
		public ushort Segment { get { return (ushort)(LinearBeginAddress >> 16); } set { LinearBeginAddress = (((uint)LinearBeginAddress) & 0xFFFF) | ((((uint)value) & 0xFFFF) << 16); } }
		/// <summary>Начальный адрес переменной в сегменте</summary>
		public ushort BeginAddress { get { return (ushort)(LinearBeginAddress & 0xFFFF); } }

		public SegmentCellType CellStoreType { get { return m_InitOptions.CellStoreType; } set { m_InitOptions.CellStoreType = value; } }
		public SpecialApplicableOfSlaveVar SpecialApplicable { get { return m_InitOptions.SpecialApplicableOfSlaveVar; } set { m_InitOptions.SpecialApplicableOfSlaveVar = value; } }
		public bool CanRead { get { return m_InitOptions.CanRead; } set { m_InitOptions.CanRead = value; } }
		public bool CanWrite { get { return m_InitOptions.CanWrite; } set { m_InitOptions.CanWrite = value; } }
		/// <summary>Variable whose write must precede a write of this one (password); null when none</summary>
		public ASlaveVariable PasswordVariableForWriteGroup { get { return m_InitOptions.VarToWritePassword; } set { m_InitOptions.VarToWritePassword = value; } }

		public void SetReadWriteAccess(bool canRead, bool canWrite)
		{
			CanRead = canRead;
			CanWrite = canWrite;
		}

        /// <summary>
        /// Byte offset of this variable's data in a buffer that holds the cells from
        /// _BufferLinearAddress on, starting at dataOffset and dataBlockSize bytes long; null when
        /// the variable lies outside it.
        /// </summary>
        public System.Nullable<int> GetDataOffsetInBuffer(uint _BufferLinearAddress, byte[] buf, int dataOffset, uint dataBlockSize)
        {
            System.Nullable<int> result;
            result = null;
            if ((LinearBeginAddress & 0xFFFF0000) == (_BufferLinearAddress & 0xFFFF0000) && LinearBeginAddress >= _BufferLinearAddress)
            {
                uint varBeginByte = (LinearBeginAddress - _BufferLinearAddress) * CellSizeBytes;
                if (varBeginByte + (uint)DataSize <= dataBlockSize)
                {
                    result = dataOffset + (int)varBeginByte;
                }
            }
            return result;
        }

        public abstract ASlaveVariable GetVariableCopy();

        public abstract object GetValueObj();

        public abstract string GetFormattedValue();

        /// <summary>Text of a value of this variable's type (e.g. read from a file), formatted as the variable shows its own</summary>
        public virtual string GetFormattedValue(object valueObj)
        {
            if (valueObj == null) return null;
            return (!String.IsNullOrEmpty(FormatStr) && valueObj is IFormattable) ? ((IFormattable)valueObj).ToString(FormatStr, null) : valueObj.ToString();
        }

        /// <param name="valueObj_IfBufIsNull">Объект с записанным значением, если buf = null</param>
        public abstract bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull);

        public abstract bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset);

		/// <returns>количество загруженных переменных (0 или 1)</returns>
		public abstract int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize);

		/// <summary>Проверка попадания значения в диапазон между минимумом и максимумом</summary>
		public abstract bool CheckMinMaxDiap(string fValue);

		/// <summary>Строковое название типа данных переменной</summary>
		public abstract string DataTypeStr { get; }

		/// <summary>Writes the loaded value in a fixed (device independent) byte order; returns the byte count</summary>
		public abstract int ExportAsRAW(byte[] buf, int offset, out byte[] outData_If_BufTooSmall);

		/// <summary>For ExportAsRAW: when buf has no room for size bytes from offset, buf and offset are turned to a new outData_If_BufTooSmall</summary>
		protected static void UseOutDataIfBufTooSmall(ref byte[] buf, ref int offset, int size, out byte[] outData_If_BufTooSmall)
		{
			outData_If_BufTooSmall = null;
			if ((buf == null) || (offset + size > buf.Length))
			{
				buf = outData_If_BufTooSmall = new byte[size];
				offset = 0;
			}
		}

		/// <summary>Value object from data written by ExportAsRAW; null when it does not fit this variable</summary>
		public abstract object LoadFromRAW(byte[] buf, int offset, int dataSize);

		/// <summary>null: the variable has no special control; true: it is used for viewing too</summary>
		public virtual bool? UseSpecialEditingControlForView { get { return null; } }

		/// <summary>Dialog that shows and edits the value (ISlaveVariableEditingControl); null when the table cell is edited in place</summary>
		public virtual Form GetSpecialViewAndEditingControl(bool viewOnly)
		{
			return null;
		}

        protected ASlaveVariable(SegmentCellType cellStoreType, uint _LinearAddress, long _QuantityOfBits, string _Name, string measUnitStr = null, string _FormatStr = null)
            : this(new SlaveVariableInitOptions(cellStoreType, BytesOrder.BE2_21, BytesOrder.BE4_4321, BytesOrder.BE8_87654321), _LinearAddress, _QuantityOfBits, _Name, measUnitStr, _FormatStr)
        {
        }

        protected ASlaveVariable(SlaveVariableInitOptions initOptions, uint _LinearAddress, long _QuantityOfBits, string _Name, string measUnitStr = null, string _FormatStr = null)
        {
            m_InitOptions = initOptions.GetCopy();
            MeasUnitStr = measUnitStr;
            LinearBeginAddress = _LinearAddress;
            QuantityOfBits = (uint)_QuantityOfBits;
            Name = _Name;
            FormatStr = _FormatStr;
        }

        /// <summary>
        /// Сброс "статуса" переменной
        /// </summary>
        public virtual void Reset()
        {
            m_IsLoaded = false;
            IsWrited = false;
        }

        /// <summary>
        /// Строковое представление экземпляра
        /// </summary>
        /// <returns>Тип класса + значение переменной</returns>
        public override string ToString()
        {
            string v = GetFormattedValue();
            return base.ToString() + '=' + (v == null ? String.Empty : v);
        }
    }

	/// <summary>Группа переменных слейва, размещенных в одном сегменте</summary>
	class GroupOfVariables : WorkWithSheduler
	{
		public readonly int GroupID;
		public ushort Segment;
		public SegmentCellType CellStoreType;
		public string GroupPath;
		public string GroupName;
		public ASlaveVariable PasswordVariableForReadGroup;
		public ASlaveVariable PasswordVariableForWriteGroup;
		public string LastTrResultTxt_IfProtoException;
		public List<ASlaveVariable> VariablesList = new List<ASlaveVariable>();

		public GroupOfVariables(SegmentCellType cellStoreType, ushort _Segment, string _GroupName, int _UpdatePeriod_MS = 1000)
		{
			CellStoreType = cellStoreType;
			Segment = _Segment;
			GroupName = _GroupName;
			GroupPath = _GroupName;
			GroupID = String.IsNullOrEmpty(_GroupName) ? 0 : _GroupName.GetHashCode();
			UpdatePeriod_MS = _UpdatePeriod_MS;
		}

		public GroupOfVariables(SegmentCellType cellStoreType, ushort _Segment, int _GroupID)
		{
			CellStoreType = cellStoreType;
			Segment = _Segment;
			GroupID = _GroupID;
		}

		public GroupOfVariables(int _GroupID, int _UpdatePeriod_MS, ushort _Segment)
			: this(SegmentCellType.Word, _Segment, _GroupID)
		{
			UpdatePeriod_MS = _UpdatePeriod_MS;
		}

		/// <summary>Группа регистров хранения (сегмент 3) для старых приборов</summary>
		public GroupOfVariables(string _GroupName) : this(SegmentCellType.Word, 3, _GroupName)
		{
		}

		/// <summary>Добавление переменной в группу (только из того же сегмента)</summary>
		/// <returns>линейный адрес ячейки, следующей за переменной</returns>
		public uint AddVariable(ASlaveVariable newVar)
		{
			if (newVar.Segment == 0) newVar.Segment = Segment;
			newVar.UpdatePeriod_MS = UpdatePeriod_MS;
			newVar.CellStoreType = CellStoreType;
			newVar.OwnerGroup = this;
			if (newVar.Segment == Segment) VariablesList.Add(newVar);
			return newVar.LinearLastAddress + 1;
		}

		public void AddVariables(params ASlaveVariable[] newVars)
		{
			foreach (ASlaveVariable v in newVars) AddVariable(v);
		}

		public int VariablesCount { get { return VariablesList.Count; } }

		public void SetReadWriteAccess(bool canRead, bool canWrite)
		{
			foreach (ASlaveVariable v in VariablesList) v.SetReadWriteAccess(canRead, canWrite);
		}

		public bool CanRead { get { return VariablesList.Exists(v => v.CanRead); } }
		public bool CanWrite { get { return VariablesList.Exists(v => v.CanWrite); } }
		/// <summary>Все переменные группы загружены</summary>
		public bool IsLoaded { get { return VariablesList.Count != 0 && VariablesList.TrueForAll(v => v.IsLoaded || !v.CanRead); } }

		/// <summary>Линейный адрес первой ячейки группы</summary>
		public uint BeginAddress { get { return VariablesList.Count == 0 ? ((uint)Segment << 16) : VariablesList.Min(v => v.LinearBeginAddress); } }
		/// <summary>Линейный адрес ячейки, следующей за последней ячейкой группы</summary>
		public uint EndAddress { get { return VariablesList.Count == 0 ? ((uint)Segment << 16) : VariablesList.Max(v => v.LinearLastAddress) + 1; } }
	}
}
