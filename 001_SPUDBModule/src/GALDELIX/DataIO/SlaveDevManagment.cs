using System;
using System.Collections.Generic;

namespace GALDELIX.DataIO
{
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
		public bool ValueIsLoaded;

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
		/// <summary>Упакованный 32 разрядный адрес (старшие 16 разрядов - адрес сегмента, младшие - начальная позиция переменной в сегменте (в байтах))</summary>
		public uint PackedByteAddress;
		/// <summary>Размер переменной в байтах</summary>
		public uint DataSize { get { return QuantityOfBits / 8 + (uint)(QuantityOfBits % 8 == 0 ? 0 : 1); } }
		/// <summary>Размер переменной в словах</summary>
		public uint SizeInWords { get { return QuantityOfBits / 16 + (uint)(QuantityOfBits % 16 == 0 ? 0 : 1); } }

		/// <summary>начальный адрес сегмента, в котором размещена переменная</summary>
		public ushort Segment { get { return (ushort)(PackedByteAddress >> 16); } set { PackedByteAddress = (((uint)PackedByteAddress) & 0xFFFF) | ((((uint)value) & 0xFFFF) << 16); } }
		/// <summary>Начальный адрес переменной в сегменте</summary>
		public ushort Address { get { return (ushort)(PackedByteAddress & 0xFFFF); } set { PackedByteAddress = (((uint)PackedByteAddress) & 0xFFFF0000) | (uint)value; } }
		/// <summary>Конечный адрес переменной</summary>
		public uint EndByteAddress { get { return DataSize + (PackedByteAddress & 0xFFFF); } }
		/// <summary>Конечный адрес переменной, выраженный в словах</summary>
		public uint EndWordAddress { get { return SizeInWords + (PackedByteAddress & 0xFFFF); } }

        public System.Nullable<int> GetDataOffsetInBuffer(uint _BufferPackedAddress, byte[] buf, int dataOffset, uint dataBlockSize)
        {
            System.Nullable<int> result;
            result = null;
            if (CanRead)
            {
                if ((PackedByteAddress & 0xFFFF0000) == (_BufferPackedAddress & 0xFFFF0000))
                {
                    uint bufferBeginAdd_uint = _BufferPackedAddress & 0xFFFF;
                    uint bufferEndAdd_uint = bufferBeginAdd_uint + dataBlockSize;

                    uint varBeginAdd_uint = PackedByteAddress & 0xFFFF;
                    uint varEndAdd_uint = varBeginAdd_uint + DataSize;
                    if ((varBeginAdd_uint >= bufferBeginAdd_uint) && (varEndAdd_uint <= bufferEndAdd_uint))
                    {
                        result = dataOffset + (int)(varBeginAdd_uint - bufferBeginAdd_uint);
                    }
                }
            }
            else
            {
                ValueIsLoaded = false;
            }
            return result;
        }

        public System.Nullable<int> GetWordDataOffsetInBuffer(uint _BufferPackedAddress, byte[] buf, int dataOffset, uint dataBlockSize)
        {
            System.Nullable<int> result;
            result = null;

            if (CanRead)
            {
                if ((PackedByteAddress & 0xFFFF0000) == (_BufferPackedAddress & 0xFFFF0000))
                {
                    uint bufferBeginAdd_uint = _BufferPackedAddress & 0xFFFF;
                    uint bufferEndAdd_uint = bufferBeginAdd_uint + dataBlockSize;

                    uint varBeginAdd_uint = PackedByteAddress & 0xFFFF;
                    varBeginAdd_uint = bufferBeginAdd_uint + 2 * (varBeginAdd_uint - bufferBeginAdd_uint);
                    uint varEndAdd_uint = varBeginAdd_uint + DataSize;
                    if ((varBeginAdd_uint >= bufferBeginAdd_uint) && (varEndAdd_uint <= bufferEndAdd_uint))
                    {
                        result = dataOffset + (int)(varBeginAdd_uint - bufferBeginAdd_uint);
                    }
                }
            }
            else
            {
                ValueIsLoaded = false;
            }
            return result;
        }

        public abstract object GetValueObj();

        public abstract string GetFormattedValue();

        /// <param name="valueObj_IfBufIsNull">Объект с записанным значением, если buf = null</param>
        public abstract bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull);

        public abstract bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset);

		public abstract void LoadValueFromBuf(byte[] buf, int dataOffset);

		/// <summary>Проверка попадания значения в диапазон между минимумом и максимумом</summary>
		public abstract bool CheckMinMaxDiap(string fValue);

		/// <summary>Строковое название типа данных переменной</summary>
		public abstract string DataTypeStr { get; }

        public bool CanRead = true;
        public bool CanWrite = true;

        protected ASlaveVariable(uint _PackedByteAddress, uint _QuantityOfBits, string _Name, string measUnitStr, string _FormatStr)
        {
            MeasUnitStr = measUnitStr;
            PackedByteAddress = _PackedByteAddress;
            QuantityOfBits = _QuantityOfBits;
            Name = _Name;
            FormatStr = _FormatStr;
        }

        /// <summary>
        /// Сброс "статуса" переменной
        /// </summary>
        public virtual void Reset()
        {
            ValueIsLoaded = false;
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
		public readonly ushort Segment;
		public string GroupPath;
		public string GroupName;
		public uint EndByteAddress;
		public uint EndWordAddress;
		public ASlaveVariable PasswordVariableForReadGroup;
		public ASlaveVariable PasswordVariableForWriteGroup;
		/// <summary>Все переменные группы загружены</summary>
		public bool HasLoaded;
		public ushort BeginAddress = 0xFFFF;
		public List<ASlaveVariable> VariablesList = new List<ASlaveVariable>();

		public GroupOfVariables(int _GroupID, int _UpdatePeriod_MS, ushort _Segment)
		{
			GroupID = _GroupID;
			UpdatePeriod_MS = _UpdatePeriod_MS;
			Segment = _Segment;
		}

		public GroupOfVariables(string _GroupPath, int _UpdatePeriod_MS, ushort _Segment)
		{
			GroupPath = _GroupPath;
			GroupID = _GroupPath.GetHashCode();
			UpdatePeriod_MS = _UpdatePeriod_MS;
			Segment = _Segment;
		}

		public GroupOfVariables(string _GroupPath, int _GroupID, int _UpdatePeriod_MS, ushort _Segment)
		{
			GroupPath = _GroupPath;
			GroupID = _GroupID;
			UpdatePeriod_MS = _UpdatePeriod_MS;
			Segment = _Segment;
		}

		/// <summary>Добавление переменной в группу (только из того же сегмента)</summary>
		public void AddVariable(ASlaveVariable newVar)
		{
			if (newVar.Segment == 0) newVar.Segment = Segment;
			newVar.UpdatePeriod_MS = UpdatePeriod_MS;
			if (newVar.Segment != Segment) return;

			VariablesList.Add(newVar);
			if (newVar.Address < BeginAddress) BeginAddress = newVar.Address;
			if (newVar.EndByteAddress > EndByteAddress) EndByteAddress = newVar.EndByteAddress;
			if (newVar.EndWordAddress > EndWordAddress) EndWordAddress = newVar.EndWordAddress;
		}

		/// <summary>Упакованный адрес начала группы</summary>
		public uint PackedByteAddress { get { return ((uint)Segment << 16) | BeginAddress; } }

		/// <summary>Загрузка значений переменных группы из буфера</summary>
		/// <returns>количество загруженных переменных</returns>
		public virtual int LoadDataFromBuffer(int _GroupID, byte[] buf, int dataOffset, int dataBlockSize)
		{
			int loadedCnt = 0;
			if (_GroupID == GroupID)
			{
				bool wordAddressing = (Segment == 3) || (Segment == 4);
				foreach (ASlaveVariable v in VariablesList)
				{
					int? varOffset = wordAddressing
						? v.GetWordDataOffsetInBuffer(PackedByteAddress, buf, dataOffset, (uint)dataBlockSize)
						: v.GetDataOffsetInBuffer(PackedByteAddress, buf, dataOffset, (uint)dataBlockSize);
					if (varOffset.HasValue)
					{
						v.LoadValueFromBuf(buf, varOffset.Value);
						loadedCnt++;
					}
				}
				HasLoaded = loadedCnt == VariablesList.Count;
			}
			return loadedCnt;
		}
	}
}
