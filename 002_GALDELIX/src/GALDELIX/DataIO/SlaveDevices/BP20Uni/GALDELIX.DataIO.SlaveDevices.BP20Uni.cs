/*
 * Defines an abstract Modbus slave device whose settings are laid out as groups of typed variables
 * at consecutive packed addresses. One shared password variable guards writes to every group. A
 * subclass calls AddCommonSettingsGroups with a running address; each AddVariable returns the next
 * free address, so the order of the calls fixes the register map. The frequency-output and
 * current-output groups are built from entries already placed in the common and interface groups.
 * Identity replies are parsed from a fixed byte layout, a nested variable type formats a 32-bit
 * connection schedule, and a nested task sends one firmware block with a CRC-32 appended.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace GALDELIX.DataIO.SlaveDevices.BP20Uni
{

	/// <summary>
	/// m_MyIdentityDeviceCode stays 0 and the group fields stay null until a derived device sets
	/// the code and calls AddCommonSettingsGroups; identity parsing returns null until then.
	/// </summary>
	internal abstract class Device_BP20Uni : SlaveDevice_UniModbus
	{
		/// <summary>
		/// Set as PasswordVariableForWriteGroup on every group built in AddCommonSettingsGroups and
		/// on Var_EnableTransport.
		/// </summary>
		public ASlaveVariable writeParamsPasswordVar;

		// Группы настроек
		public GroupOfVariables m_CommonSettings;
		/// <summary>
		/// Built from index ranges of m_CommonSettings.VariablesList rather than from new
		/// variables.
		/// </summary>
		public GroupOfVariables m_FreqOut1_Settings;
		public GroupOfVariables m_FreqOut2_Settings;
		public GroupOfVariables m_CurrentOut_Settings;
		/// <summary>
		/// Compared by reference in MakeADU_ForUpdateObject to give this group a shorter answer
		/// wait.
		/// </summary>
		public GroupOfVariables m_bthSettingsGrp;
		public GroupOfVariables m_DiapSettings;
		/// <summary>
		/// The Bluetooth name string; like m_bthSettingsGrp, it gets the 2000 ms answer wait.
		/// </summary>
		public ASlaveVariable m_BthNameVarRef;

		public SlaveVar_Integer Var_ContractHour;
		public SlaveVar_DateTime Var_DeviceDateTime;
		public SlaveVar_Enums Var_EnableTransport;
		/// <summary>
		/// Both are filled in AddCommonSettingsGroups; Var_CtrlReg is a hex view of the control
		/// register address and is not added to any group there.
		/// </summary>
		internal SlaveVar_Integer Var_IspAddress;
		internal SlaveVar_Integer Var_CtrlReg;


		/// <summary>
		/// Big-endian byte orders and value types shared by every variable defined here, so 16-,
		/// 32- and 64-bit values all use one byte order.
		/// </summary>
		protected static readonly BytesOrder S_BytesOrder64 = BytesOrder.BE8_87654321;
		protected static readonly BytesOrder S_BytesOrder32 = BytesOrder.BE4_4321;
		protected static readonly BytesOrder S_BytesOrder16 = BytesOrder.BE2_21;
		protected static readonly SlaveVar_Float.ValueTypes S_Float32Type = SlaveVar_Float.ValueTypes.Float32;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt64Type = SlaveVar_Integer.ValueTypes.UInt64;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt32Type = SlaveVar_Integer.ValueTypes.UInt32;
		protected static readonly SlaveVar_Integer.ValueTypes S_Int32Type = SlaveVar_Integer.ValueTypes.Int32;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt16Type = SlaveVar_Integer.ValueTypes.UInt16;

		/// <summary>
		/// Archive types offered with their display names: hourly, daily and monthly.
		/// </summary>
		protected static KeyValuePair<ArchiveTypeEnum, string>[] S_SupportedArchives =
 {new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Hour, "Данные за час"),
			new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Day, "Данные за сутки"),
			new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Month, "Данные за месяц")
 };

		/// <summary>
		/// A single channel, index 0.
		/// </summary>
		protected static KeyValuePair<UInt32, string>[] S_AvailableChannels =
 {
   new KeyValuePair<UInt32, string>(0, "Канал 1")
 };

		/// <summary>
		/// Zero makes TryParseDeviceIdentityInfo return null at once, before any byte is read.
		/// </summary>
		protected int m_MyIdentityDeviceCode = 0;

		public Device_BP20Uni(string childDeviceName, string childDeviceShortName) :
		base(childDeviceName, childDeviceShortName,
		20, 5, null, 0, 0
		)
		{
			// Must be set before AddCommonSettingsGroups runs, which turns these speeds into the
			// baud-rate enum options.
			m_MySerialPortSpeeds = new int[] { 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
			IOTimings.MaxWaitAnswer_MS = 2500;

			UseModbus_TCP = false;
			UnitID = 1;
			// Both lists start empty here and are filled by AddCommonSettingsGroups.
			GroupsOfVariables = new List<GroupOfVariables>();
			NonGrpVariables = new List<ASlaveVariable>();

			// A 20-character ASCII string at packed address 200704 (0x31000), stored in word cells
			// and both readable and writable.
			writeParamsPasswordVar = new SlaveVar_String_ACSII(200704, 20, false, true, "Пароль");
			writeParamsPasswordVar.CellStoreType = SegmentCellType.Word;
			(writeParamsPasswordVar).SetReadWriteAccess(true, true);

		}//Device_BP20Uni()

		public override uint AddressesDiap
		{
			get
			{
				return 0x00FF0000;
			}
		}//AddressesDiap

		#region ПЕРЕПИСАННЫЕ ВИРТУАЛЬНЫЕ МЕТОДЫ
		/// <summary>
		/// Offers an RS-232 serial channel and a USB ACM channel, each paired with a null string.
		/// </summary>
		public override KeyValuePair<IOChannelType, string>[] GetRemoteConnectionInfo()
		{
			return new KeyValuePair<IOChannelType, string>[] { new KeyValuePair<IOChannelType, string>(IOChannelType.SerialPort_RS232, null), new KeyValuePair<IOChannelType, string>(IOChannelType.USB_ACM, null) };
		}

		/// <summary>
		/// Builds the request with the base implementation and only adjusts the answer wait; the
		/// base result and ADU are returned unchanged. Because the check uses reference equality,
		/// only these exact group and variable instances get 2000 ms, and every other object keeps
		/// the base timeout.
		/// </summary>
		internal override bool MakeADU_ForUpdateObject(long globalTick_MS, byte[] adubuf, ref int aduSize, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize, object needUpdateObj)
		{
			bool res = base.MakeADU_ForUpdateObject(globalTick_MS, adubuf, ref aduSize, ref maxWaitAnswer_MS, ref firstAnswerBlockSize, needUpdateObj);

			if (object.ReferenceEquals(needUpdateObj, m_bthSettingsGrp) || object.ReferenceEquals(needUpdateObj, m_BthNameVarRef))
			{
				maxWaitAnswer_MS = 2000;//Выставляем таймаут перед считыванием данных для этой группы или этой переменной: модем не должен думать, что связь пропала. И должен ответить быстрее после сброса соединения
			}

			return res;
		}

		internal override HPTask_DeviceReport GetDeviceReportTask(TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
		{
			// Callbacks and tag are passed through unchanged to the report task.
			return new ReportDeviceInfo_VK_ReportServerId(this, trBeginCallback, trDoneCallback, tag);
		}
		#endregion

		#region ВИРТУАЛЬНЫЕ МЕТОДЫ
		/// <summary>
		/// Advances a running checksum by one byte, bit by bit. The low byte of the old value XOR
		/// the new byte is shifted right eight times, XORing in the reflected CRC-32 polynomial
		/// whenever the dropped bit is 1. The result is then combined with the old value's upper 24
		/// bits and a fixed XOR constant, which is applied at every byte rather than once at the
		/// end. Example: old 0 and byte 0 keep shiftedByte at 0 through all rounds, so the result
		/// is 0xD202EF8D.
		/// </summary>
		public static uint AddByteToCRC32(uint OldCRC32,
byte Byte
	 )
		{
			UInt32 POLYNOMIAL_32 = 0xEDB88320;

			UInt32 __FinalXORValue = 0xD202EF8D;


			UInt32 shiftedByte = (OldCRC32 ^ Byte) & 0xFF;
			// Runs exactly eight rounds, i going from 7 down to 0, one per bit.
			for (int i = 8; --i >= 0; )
			{
				if ((shiftedByte & 0x00000001) != 0)
					shiftedByte = (shiftedByte >> 1) ^ POLYNOMIAL_32;
				else
					shiftedByte = shiftedByte >> 1;
			}
			return shiftedByte ^ (OldCRC32 >> 8) ^ __FinalXORValue;
		}

		/// <summary>
		/// Builds the register map from packed address 200714 onward. The caller's curAddress is
		/// overwritten on entry; on return it holds the next free address after the last added
		/// variable. _ControlRegisterCodesImpl names the control register bits. _activeAlarmsFlags
		/// chooses between a flag view and a hex integer for the alarm mask. The groups end up in
		/// GroupsOfVariables in this order: common, Bluetooth, interface, connection.
		/// </summary>
		internal virtual void AddCommonSettingsGroups(ref uint curAddress, int ver, string[] _ControlRegisterCodesImpl, string[] _activeAlarmsFlags)
		{
			// 200714 is 0x3100A, so the segment (ushort)(curAddress >> 16) handed to the groups
			// built from here is 3.
			curAddress = 200714;
			#region ПОЧТИ ОБЩИЕ НАСТРОЙКИ
			m_CommonSettings = new GroupOfVariables(SegmentCellType.Word
				, (ushort)(curAddress >> 16), "Общие настройки");
			m_CommonSettings.SetReadWriteAccess(true, true);
			m_CommonSettings.PasswordVariableForWriteGroup = writeParamsPasswordVar;


			#region Общие установки

			#region Дата/время
			// Each AddVariable places the variable at curAddress and returns the next free
			// address, so reordering these calls shifts every later register.
			curAddress = m_CommonSettings.AddVariable(
				   new SlaveVar_DateTime(curAddress, SlaveVar_DateTime.ValueTypes.DT_SpiGr, "Дата/время прибора"));
			#endregion


			#region Расчетный час
			curAddress = m_CommonSettings.AddVariable(
				Var_ContractHour = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Расчетный час" ));
			#endregion

			#region Расчетные сутки
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Расчетные сутки" ));
			#endregion

			#region Сетевой адрес блока вычисления расхода ВИ20
			curAddress = m_CommonSettings.AddVariable(
				m_DeviceAddressConfigVarRef = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Сетевой адрес вычислителя"));
			#endregion

			#region Интервал опроса ВИ20
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Период опроса ПП", "мс"));
			#endregion

			#region Сетевой адрес ВИ20
			curAddress = m_CommonSettings.AddVariable(
				Var_IspAddress = new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Сетевой адрес ПП"));
			#endregion

			#region Регистр Управления
			// Built at the same address as the flags variable added next but kept out of the
			// group. Only the flags variable advances curAddress, so both describe the same 32-bit
			// register.
			Var_CtrlReg = new SlaveVar_Integer(curAddress,
				SlaveVar_Integer.ValueTypes.UInt32, S_BytesOrder32, "Регистр управления (HEX)", null, "X8");
			Var_CtrlReg.CellStoreType = SegmentCellType.Word;
			((SlaveVar_Integer)Var_CtrlReg).SetReadWriteAccess(true, true);

			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, S_BytesOrder32, "Регистр управления",
					_ControlRegisterCodesImpl)
			);


			#endregion

			#region Время активности подсветки
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Время активности подсветки", "с"));

			#endregion

			#region Время активности дисплея
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Время активности дисплея", "с"));

			#endregion

			#region Время активности заставки
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Время активности заставки", "с"));

			#endregion




			#endregion

			#region Установки частотного выхода
			// m1 is the index of the first frequency-output-1 variable. Example: with ten
			// variables already in the group, m1 = 10, m2 = m3 = 18 and m4 = 26, giving eight
			// variables per output.
			int m1 = m_CommonSettings.VariablesCount, m2 = 0, m3 = 0, m4; curAddress =
			m_CommonSettings.AddVariable(
					new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Минимальная Частота частотного выхода 1", "Гц"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальная Частота частотного выхода 1", "Гц"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальное значение переменной частотного выхода 1"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Фактор частотного выхода 1"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Частоты частотного выхода 1"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Частоты частотного выхода 1"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Переменной частотного выхода 1"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Переменной частотного выхода 1"));
			// Output 1 ends and output 2 starts at the same index because the blocks are adjacent;
			// m4 gets its real end after the second block.
			m2 = m_CommonSettings.VariablesCount; m3 = m_CommonSettings.VariablesCount; m4 = m_CommonSettings.VariablesCount;
			curAddress =
				m_CommonSettings.AddVariable(
					new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Минимальная Частота частотного выхода 2", "Гц"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальная Частота частотного выхода 2", "Гц"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальное значение переменной частотного выхода 2"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Фактор частотного выхода 2"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Частоты частотного выхода 2"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Частоты частотного выхода 2"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение Переменной частотного выхода 2"));
			curAddress = m_CommonSettings.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление Переменной частотного выхода 2"));
			m4 = m_CommonSettings.VariablesCount;

			m_FreqOut1_Settings = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Настройки частотного выхода 1");
			// Copies the ranges [m1, m2) and [m3, m4) out of m_CommonSettings; neither frequency
			// group is added to GroupsOfVariables here.
			for (int iii = m1; iii < m2; iii++) m_FreqOut1_Settings.AddVariable(m_CommonSettings.VariablesList[iii]);
			m_FreqOut1_Settings.SetReadWriteAccess(true, true);
			m_FreqOut1_Settings.PasswordVariableForWriteGroup = writeParamsPasswordVar;

			m_FreqOut2_Settings = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Настройки частотного выхода 2");
			for (int iii = m3; iii < m4; iii++) m_FreqOut2_Settings.AddVariable(m_CommonSettings.VariablesList[iii]);
			m_FreqOut2_Settings.SetReadWriteAccess(true, true);
			m_FreqOut2_Settings.PasswordVariableForWriteGroup = writeParamsPasswordVar;

			#endregion

			// The common group is listed only after all its variables, including both frequency
			// blocks, are in place.
			GroupsOfVariables.Add(m_CommonSettings);
			#endregion

			#region Группа Bluetooth
			// Holds only the name variable, a 20-character string, and both are compared by
			// reference in MakeADU_ForUpdateObject.
			m_bthSettingsGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Настройки Bluetooth");
			m_bthSettingsGrp.SetReadWriteAccess(true, true);
			m_bthSettingsGrp.PasswordVariableForWriteGroup = writeParamsPasswordVar;
			curAddress = m_bthSettingsGrp.AddVariable(
				m_BthNameVarRef = (new SlaveVar_String_ACSII(curAddress, 20, false, true, "Имя bluetooth (не считывать при подключении по bluetooth!)")));
			GroupsOfVariables.Add(m_bthSettingsGrp);
			#endregion
			//-----------------------------------------

			#region Группа Выход на связь
			GroupOfVariables _ConnectionVyhodNaSvyazGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Выход на связь");
			// Filled here but added to GroupsOfVariables only at the end of the method, after the
			// interface group.
			_ConnectionVyhodNaSvyazGrp.SetReadWriteAccess(true, true);
			_ConnectionVyhodNaSvyazGrp.PasswordVariableForWriteGroup = writeParamsPasswordVar;
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(new SlaveVar_IPAddress(curAddress, SlaveVar_IPAddress.ValueTypes.IpV4, "IP адрес основной"));
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "IP порт основной"));
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(new SlaveVar_IPAddress(curAddress, SlaveVar_IPAddress.ValueTypes.IpV4, "IP адрес резервный"));
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "IP порт резервный"));
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Таймаут соединения с сервером", "мин"));
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Таймаут после первой попытки подключения", "мин"));
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(new SlaveVar_Integer(curAddress, S_UInt16Type, S_BytesOrder16, "Таймаут между попытками подключения (последующие)", "мин"));
			// The schedule is one 32-bit value in the SlaveVar_Shedule_BP20 format.
			curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(
				new SlaveVar_Shedule_BP20(curAddress, SlaveVar_Shedule_BP20.ValueTypes.BP20UDT1, "Повтор выхода на связь"));
			// A non-null array gives each bit its name; null gives a plain UInt32 shown as eight
			// hex digits. Both are 32-bit types, so later addresses don't depend on the choice.
			if (_activeAlarmsFlags != null)
			{
				curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(
					new SlaveVar_Flags(curAddress, SlaveVar_Flags.ValueTypes.F_UInt32, S_BytesOrder32, "Маска активных тревог", _activeAlarmsFlags)
					);
			}
			else
			{
				curAddress = _ConnectionVyhodNaSvyazGrp.AddVariable(
					new SlaveVar_Integer(curAddress, SlaveVar_Integer.ValueTypes.UInt32, S_BytesOrder32, "Маска активных тревог", null, "X8"));
			}
			#endregion
			//-----------------------------------------


			#region Группа Настройки интерфейса
			GroupOfVariables _InterfaceSettingsGrp = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Настройки интерфейса и токового выхода");
			_InterfaceSettingsGrp.PasswordVariableForWriteGroup = writeParamsPasswordVar;
			_InterfaceSettingsGrp.SetReadWriteAccess(true, true);

			#region Скорость обмена
			// The keys are the rates themselves, each labelled, for example 9600 to "9600 Бит/с".
			SortedList<long, string> availableSpeeds = new SortedList<long, string>();
			// SortedList.Add throws on a duplicate key, so m_MySerialPortSpeeds must not repeat a
			// speed.
			for (int i = 0; i < m_MySerialPortSpeeds.Length; i++) availableSpeeds.Add(m_MySerialPortSpeeds[i], m_MySerialPortSpeeds[i] + " Бит/с");
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Enums(curAddress, SlaveVar_Enums.ValueTypes.E_UInt32, S_BytesOrder32, "Скорость обмена по внешнему интерфейсу", availableSpeeds));
			#endregion

			// ii and ii2 bracket the six current-output floats that m_CurrentOut_Settings takes
			// later.
			int ii = _InterfaceSettingsGrp.VariablesCount;

			#region Токовый выход
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Минимальное значение переменной токового выхода"));
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Максимальное значение переменной токового выхода"));
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение тока токового выхода, мА"));
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление тока токового выхода, мА"));
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Смещение переменной токового выхода"));
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Float(curAddress, S_Float32Type, S_BytesOrder32, "Усиление переменной токового выхода"));
			#endregion
			int ii2 = _InterfaceSettingsGrp.VariablesCount;
			//Ретранслирование данных для ИСП
			SortedList<long, string> availableOptions = new SortedList<long, string>();
			// Only the values 0 and 101 are listed as options.
			availableOptions.Add(0, "ВЫКЛ");
			availableOptions.Add(101, "ВКЛ на 30 минут");
			Var_EnableTransport = new SlaveVar_Enums(curAddress, SlaveVar_Enums.ValueTypes.E_UInt16, S_BytesOrder16, "Ретранслирование данных для ИСП", availableOptions);
			Var_EnableTransport.PasswordVariableForWriteGroup = writeParamsPasswordVar;
			// Only the Developer application puts the variable into the group. Otherwise its slot
			// is skipped by advancing curAddress by one, so the serial number and answer delay
			// after it are placed after that slot in both cases. m_Applicable must be set before
			// this method runs.
			if (m_Applicable == SoftwareApplicationEnum.Developer) curAddress = _InterfaceSettingsGrp.AddVariable(Var_EnableTransport);
			else curAddress += 1; //для обратной совместимости, для БП Пром этой переменной нет

			#region ЗаводскойНомер
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Integer(curAddress, S_UInt32Type, S_BytesOrder32, "Заводской номер"));

			#endregion

			#region Delay Answer
			// The options offered are "Отключена" and "Включена".
			curAddress = _InterfaceSettingsGrp.AddVariable(
				new SlaveVar_Enums(curAddress, SlaveVar_Enums.ValueTypes.E_UInt16, S_BytesOrder16,
					"Задержка отправки ответа на 50 мс", 0, "Отключена", "Включена")
			);


			#endregion


			GroupsOfVariables.Add(_InterfaceSettingsGrp);
			// Access is set whether or not the variable was added to the group above.
			Var_EnableTransport.SetReadWriteAccess(true, true);

			// Takes indices [ii, ii2) of the interface group, the six current-output floats, and
			// is not added to GroupsOfVariables.
			m_CurrentOut_Settings = new GroupOfVariables(SegmentCellType.Word, (ushort)(curAddress >> 16), "Настройки токового выхода");
			m_CurrentOut_Settings.PasswordVariableForWriteGroup = writeParamsPasswordVar;
			m_CurrentOut_Settings.SetReadWriteAccess(true, true);
			for (int iii = ii; iii < ii2; iii++) m_CurrentOut_Settings.AddVariable(_InterfaceSettingsGrp.VariablesList[iii]);
			#endregion

			// Repeats the access and password set when the group was created, just before it joins
			// the list as the last group.
			_ConnectionVyhodNaSvyazGrp.SetReadWriteAccess(true, true);
			_ConnectionVyhodNaSvyazGrp.PasswordVariableForWriteGroup = writeParamsPasswordVar;
			GroupsOfVariables.Add(_ConnectionVyhodNaSvyazGrp);

		}//AddCommonSettingsGroups()


		/// <summary>
		/// Parses an identity reply starting two bytes past the PDU offset and returns null unless
		/// the four marker bytes match. A matched reply whose next byte isn't 1 yields an empty
		/// DeviceIdentityInfo. DeviceID and DeviceName survive only when the device-code byte
		/// equals m_MyIdentityDeviceCode and the hardware string contains "BP20-CPU". Text fields
		/// are decoded as code page 1251.
		/// </summary>
		internal override DeviceIdentityInfo TryParseDeviceIdentityInfo(byte[] data, int dataSize)
		{
			if (m_MyIdentityDeviceCode == 0) return null;
			DeviceIdentityInfo res = null;
			int curOfs = m_PDUOffset + 2;
			if (data[curOfs] == (byte)0x57 && data[curOfs + 1] == (byte)0xF2 && data[curOfs + 2] == (byte)0x4F && data[curOfs + 3] == (byte)0x1E)
			{
				res = new DeviceIdentityInfo();
				if (data[curOfs + 4] == (byte)1)
				{
					curOfs += 5;
					// The device-count byte is read only to step past it.
					int idx = data[curOfs++];//читаем количество устройств в буфере(в блоке)
					if (data[curOfs] == m_MyIdentityDeviceCode)
					{
						res.DeviceID = GetSlaveDeviceID();
						res.DeviceName = DeviceName;
					}
					curOfs++;

					// Four bytes are skipped before the two firmware version pairs.
					curOfs += 4;
					res.DeviceNonMtrFWVer = string.Format("{0}.{1}", data[curOfs], data[curOfs + 1]); curOfs += 2;
					res.DeviceMtrFWVer = string.Format("{0}.{1}", data[curOfs], data[curOfs + 1]); curOfs += 2;
					res.DeviceFWVer = res.DeviceNonMtrFWVer + '.' + res.DeviceMtrFWVer; curOfs += 4;
					// Text fields occupy 20-byte slots and end at a zero byte. With no zero after
					// curOfs, 20 bytes are taken; a zero right at curOfs gives an empty string.
					int nextCurOfs = Array.IndexOf<byte>(data, 0x00, curOfs);
					if (nextCurOfs < 0) nextCurOfs = curOfs + 20;
					res.HardwareVersion = (nextCurOfs <= curOfs) ? string.Empty : Encoding.GetEncoding(1251).GetString(data, curOfs, nextCurOfs - curOfs);
					// This check overrides a matching device code: without "BP20-CPU" the ID is
					// reset to 0 and the name to null.
					if (string.IsNullOrEmpty(res.HardwareVersion)||!res.HardwareVersion.Contains("BP20-CPU"))
					{
						res.DeviceID = 0;
						res.DeviceName = null;
					}
					curOfs += 20;
					nextCurOfs = Array.IndexOf<byte>(data, 0x00, curOfs);
					if (nextCurOfs < 0) nextCurOfs = curOfs + 20;
					res.DeviceSerialNum = (nextCurOfs <= curOfs) ? string.Empty : Encoding.GetEncoding(1251).GetString(data, curOfs, nextCurOfs - curOfs);
					curOfs += 20;

					// Date block: year as two big-endian bytes, then month, day, hour, minute,
					// second and a zone byte. A zero year leaves the date unset.
					if ((data[curOfs] << 8 | data[curOfs + 1]) != 0/*YYYY != 0 */)
					{
						try
						{
							// An out-of-range field makes the DateTime constructor throw; the
							// catch below leaves both date and zone null.
							res.DeviceDateTime = new DateTime((int)((data[curOfs] << 8) | data[curOfs + 1]), data[curOfs + 2], data[curOfs + 3],
							  data[curOfs + 4], data[curOfs + 5], data[curOfs + 6]);
							DateTime d = DateTime.UtcNow;
							// Bit 6 of the zone byte means no zone, and the delta is then taken
							// against UTC.
							if ((data[curOfs + 7] & 0x40) != 0)
							{
								res.TimeZone = null;
								res.DateTimeDelta = (d - res.DeviceDateTime.Value);
							}
							else
							{
								// The low six bits give the zone and bit 7 its sign, so 0x83 gives
								// -3 and 0x03 gives 3; the delta is then taken against local time.
								res.TimeZone = (data[curOfs + 7] & 0x3F) * ((data[curOfs + 7] & 0x80) == 0 ? 1 : -1);
								res.DateTimeDelta = (System.DateTime.Now - res.DeviceDateTime.Value);
							}
						}
						catch
						{ res.DeviceDateTime = null; res.TimeZone = null; }
					}
					// Skips the eight date bytes, then consumes one more byte.
					curOfs += 8;
					byte test = data[curOfs++];
				}
			}
			return res;
		}
		#endregion ВИРТУАЛЬНЫЕ МЕТОДЫ

		/// <summary>
		/// Holds a connection schedule in one 32-bit word: Byte3 is the mode, Byte2 the weekday
		/// mask or day of month, Byte1 the hour and Byte0 the minute. Bus reads and writes use
		/// big-endian order, while RAW export uses little-endian. Text input is refused, and
		/// editing goes through a dedicated form.
		/// </summary>
		[IsSlaveVariableType(VarTypeGroupsEnum.Other, "Расписание BP-20")]
		internal class SlaveVar_Shedule_BP20 : ASlaveVariable
		{
			/// <summary>
			/// The enum value also serves as the bit count: the base receives 32 &amp; 0xFF = 32.
			/// </summary>
			public enum ValueTypes : uint { BP20UDT1 = 32 };
			public ValueTypes ValueType = ValueTypes.BP20UDT1;
			public Convert8BytesBlock VariableValue = new Convert8BytesBlock();

			public SlaveVar_Shedule_BP20(uint _PackedByteAddress, ValueTypes valueType, string _Name)
				: base(SegmentCellType.Word, _PackedByteAddress, ((uint)valueType) & 0xFF, _Name)
			{
				ValueType = valueType;
			}

			/// <summary>
			/// Copies name, unit, format, value type, auto-update options and limits; VariableValue
			/// of src is not assigned here.
			/// </summary>
			public SlaveVar_Shedule_BP20(SlaveVar_Shedule_BP20 src)
				: base(src.CellStoreType, src.LinearBeginAddress, src.QuantityOfBits, string.IsNullOrEmpty(src.Name) ? null : string.Copy(src.Name), string.IsNullOrEmpty(src.MeasUnitStr) ? null : string.Copy(src.MeasUnitStr), string.IsNullOrEmpty(src.FormatStr) ? null : string.Copy(src.FormatStr))
			{
				ValueType = src.ValueType;
				AutoUpdateOptions = src.AutoUpdateOptions;
				SetMaxMinAndDefault(src.MaximumValueStr, src.MinimumValueStr, src.DefaultValueStr);
			}

			#region ASlaveVariable MEMBERS

			public override ASlaveVariable GetVariableCopy()
			{
				return new SlaveVar_Shedule_BP20(this);
			}

			/// <summary>
			/// Returns null until a value has been loaded.
			/// </summary>
			public override object GetValueObj()
			{
				object res = null;
				if (IsLoaded)
				{
					res = VariableValue;
				}

				return res;
			}

			/// <summary>
			/// Example: the word 0x0305081E has mode 3 and mask 0x05, meaning days 1 and 3, and
			/// yields "по дням недели 1,3 в 08 ч. 30 мин." Mode 0 means off. Unknown modes show
			/// their code and still get the time.
			/// </summary>
			public override string GetFormattedValue()
			{
				string res=null;
				if (IsLoaded)
				{
					if (VariableValue.Byte3 == 0) res ="Выход на связь отключен";
					else
					{
						res = "Выход на связь: ";
						switch (VariableValue.Byte3)
						{
							default: 
								res += string.Format("(код {0})", VariableValue.Byte3);
								break;
							case 1:  res += "ежечасно";break;
							case 2:  res += "ежедневно";break;
							case 3:
								// This writes the masked value back into VariableValue, so bit 7
								// of the stored Byte2 is cleared too.
								VariableValue.Byte2 = (byte)(VariableValue.Byte2 & 0x7F);//берем младшие 7 бит
								string days = string.Empty;
								// Bit x set means weekday x + 1, so bit 0 is day 1 and bit 6 is
								// day 7.
								for (int x = 0; x < 7; x++)
								{//проверяем задан ли день недели
									if ((VariableValue.Byte2>>x&1)!=0)
									{
										if (days.Length != 0) days += ','; days += (x + 1).ToString();
									}
								}
								if (days.Length != 0) res += string.Format("по дням недели {0} в {1:D2} ч. {2:D2} мин.", days, VariableValue.Byte1, VariableValue.Byte0);
								else res += "Не задан ни один день недели";break;
							case 4:res += string.Format("ежемес., {0}-го числа", VariableValue.Byte2);break;
						}
						// Mode 3 has already appended its own time, so every other nonzero mode
						// gets it here.
						if (VariableValue.Byte3 != 3) res += string.Format(" в {0:D2} ч. {1:D2} мин.", VariableValue.Byte1, VariableValue.Byte0);
					}
				}

				return res;
			}

			/// <summary>
			/// Always refuses text input and sets the out object to null.
			/// </summary>
			public override bool TryLoadFormattedValueAndWriteToBuf(string fValue, byte[] buf, int dataOffset, out object valueObj_IfBufIsNull)
			{
				valueObj_IfBufIsNull = null;
				return false;
			}

			/// <summary>
			/// Accepts another schedule variable or a Convert8BytesBlock and writes its four bytes
			/// big-endian. It returns true for either type even when buf is null or too short, in
			/// which case nothing is written; any other type returns false.
			/// </summary>
			public override bool TryLoadValueAndWriteToBuf(object _Value, byte[] buf, int dataOffset)
			{
				bool res = false;
				if (_Value is SlaveVar_Shedule_BP20)
				{
					res = true;
					SlaveVar_Shedule_BP20 tmpVariableValue = (SlaveVar_Shedule_BP20)_Value;
					if (buf != null && (dataOffset + DataSize) <= buf.Length)
						tmpVariableValue.VariableValue.WriteBytes_4(buf, dataOffset, BytesOrder.BE4_4321);
				}
				if (_Value is Convert8BytesBlock)
				{
					res = true;
					Convert8BytesBlock tmpVariableValue = (Convert8BytesBlock)_Value;
					if (buf != null && (dataOffset + DataSize) <= buf.Length)
						tmpVariableValue.WriteBytes_4(buf, dataOffset, BytesOrder.BE4_4321);
				}
				return res;
			}

			/// <summary>
			/// Reads four big-endian bytes only when they fit. It returns 1 whenever the variable
			/// counts as loaded, including from an earlier load, and 0 otherwise.
			/// </summary>
			public override int LoadDataFromBuffer(byte[] buf, int dataOffset, int dataBlockSize)
			{
				if ((dataOffset + DataSize) <= buf.Length)
				{
					VariableValue.LoadBytes_4(buf, dataOffset, BytesOrder.BE4_4321);
					m_IsLoaded = true;
				}
				return !IsLoaded ? 0 : 1;
			}

			public override bool CheckMinMaxDiap(string fValue)
			{
				return true;
			}

			public override string DataTypeStr
			{
				get
				{
					return ValueType.ToString();
				}
			}

			/// <summary>
			/// Before a load nothing is written and 0 is returned; outData_If_BufTooSmall stays
			/// null in every case.
			/// </summary>
			public override int ExportAsRAW(byte[] buf, int offset,
			out byte[] outData_If_BufTooSmall)
			{
				int res = 0;
				outData_If_BufTooSmall = null;
				if (IsLoaded)
				{
					res = (int)DataSize;
					VariableValue.WriteBytes_4(buf, offset, BytesOrder.LE4_1234);
				}
				return res;

			}

			/// <summary>
			/// Only a block of exactly DataSize bytes is accepted; any other size returns null.
			/// </summary>
			public override object LoadFromRAW(byte[] buf, int offset, int dataSize)
			{
				object res = null;
				if (dataSize == DataSize)
				{
					Convert8BytesBlock tmpUniValue = new Convert8BytesBlock();
					tmpUniValue.LoadBytes(buf, offset, dataSize);
					res = tmpUniValue;
				}
				return res;
			}

			public override string GetFormattedValue(object valueObj)
			{
				// Restoring DWord0 also undoes the bit-7 clearing that mode 3 applies to Byte2.
				// Any other object gives DataFormatErrorStr when one is set, otherwise null.
				string res = null;
				if (valueObj is Convert8BytesBlock)
				{
					// The stored value is replaced with the one being formatted and restored
					// afterwards, together with the loaded flag.
					var _oldDWord0 = VariableValue.DWord0;
					VariableValue.DWord0 = ((Convert8BytesBlock)valueObj).DWord0;
					bool _oldIsLoaded = IsLoaded;
					m_IsLoaded = true;
					res = GetFormattedValue();
					m_IsLoaded = _oldIsLoaded;
					VariableValue.DWord0 = _oldDWord0;
				}
				else if (!string.IsNullOrEmpty(DataFormatErrorStr)) res = DataFormatErrorStr;
				return res;
			}

			#endregion ASlaveVariable MEMBERS
			#region Спец View or Edit
			public override bool? UseSpecialEditingControlForView
			{
				get
				{
					return true;
				}
			}//UseSpecialEditingControlForView

			/// <summary>
			/// Passes viewOnly on to the form, which handles both viewing and editing.
			/// </summary>
			public override Form GetSpecialViewAndEditingControl(bool viewOnly)
			{
				return new Form_ViewOrEditSlaveVarValue_DayShedulerV2(this, viewOnly);
			}//GetSpecialViewAndEditingControl()

			#endregion Спец View or Edit


		}//class SlaveVar_Shedule_BP20
		/// <summary>
		/// Sends one firmware block in up to two steps: step 0 writes the password and step 1 sends
		/// the block with function code 0x30. When either password field is null,
		/// WriteCommandToSndBuf and ProcessAnswer both move step 0 to step 1, so the exchange
		/// starts with the block.
		/// </summary>
		public class HPTask_FirmwareBlock : HighPriorityTask
		{
			public readonly UInt16 BlockNum;
			byte[] BlockData;
			int m_RegsQuantity;
			readonly bool needAppendZeroByte;
			Device_BP20Uni m_BP20DeviceRef;
			readonly string m_PasswordStr;
			ASlaveVariable m_PasswordVar;

			public HPTask_FirmwareBlock(Device_BP20Uni slaveRef, UInt16 _BlockNum, byte[] _BlockData,
				TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
				: base(slaveRef, tag, trBeginCallback, trDoneCallback, null)
			{
				BlockNum = _BlockNum;
				BlockData = _BlockData;
				// Odd-length blocks get one zero pad byte. m_RegsQuantity counts the data words
				// plus two, the size of the four CRC bytes. Example: 255 bytes give 2 + 127 + 1 =
				// 130, and 256 bytes give 2 + 128 = 130.
				needAppendZeroByte = !((BlockData.Length % 2) == 0);
				m_RegsQuantity = 2 + (BlockData.Length / 2) + (needAppendZeroByte ? 1 : 0);
				m_BP20DeviceRef = slaveRef;
				if (slaveRef.UseModbus_TCP)
				{
					// The 1000 ms interval applies only when Modbus-TCP framing runs over an
					// RS-232 or RS-422 channel. It changes the device's shared IOTimings, not just
					// this task.
					if (slaveRef.m_iOChannelType == IOChannelType.SerialPort_RS232 || slaveRef.m_iOChannelType == IOChannelType.SerialPort_RS422)
					{
						slaveRef.IOTimings.PacketToPacketInterval_MS = 1000;//таймаут для последовательного порта, чтобы реже выходить на прием в режиме ACM по причине невозможности определить количество получаемых байтов
					}
				}
			}//HPTask_FirmwareBlock()

			internal override int? MaxTransactionsCount
			{
				get
				{
					return 2;
				}
			}//MaxTransactionsCount

			/// <summary>
			/// _trNumber selects the step, and a negative value is treated as 0. Returns the byte
			/// count placed in sndBuf; a step other than 0 or 1 sends nothing.
			/// </summary>
			override public int WriteCommandToSndBuf(long globalTickMS,
				ref int _trNumber,
				byte[] sndBuf,
				out int _MaxWaitAnswer_MS,
				out int _FirstAnswerBlockSize,
				out string trDescr)
			{
				int res = _trNumber; trDescr = null;
				_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
				int toSndCount = 0;
				_FirstAnswerBlockSize = 0;
				if (res < 0) res = 0;
				if (m_PasswordStr == null || m_PasswordVar == null)
				{
					if (res == 0) res++;
				}
				switch (res)
				{
					case 0:
						toSndCount = TaskSource.MakeADU_WriteVariable(m_PasswordVar, m_PasswordStr, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize); trDescr = "Запись пароля..."; break;
					case 1:
						{
							//Дожидаемся ответа с ожиданием 5 сек.
							_MaxWaitAnswer_MS = 5000;
							toSndCount = 0;
							// With TCP framing, a six-byte header comes first: the transaction ID
							// big-endian, a protocol ID of 0, and a length filled in once the body
							// is known. The device's shared transaction counter is incremented for
							// each block.
							if (m_BP20DeviceRef.UseModbus_TCP)
							{
								m_BP20DeviceRef.m_TransactionID++;
								sndBuf[toSndCount++] = (byte)(m_BP20DeviceRef.m_TransactionID >> 8);
								sndBuf[toSndCount++] = (byte)(m_BP20DeviceRef.m_TransactionID);
								sndBuf[toSndCount++] = 0;
								sndBuf[toSndCount++] = 0;
								//оставляем длину на завершающем этапе
								sndBuf[toSndCount++] = 0;
								sndBuf[toSndCount++] = 0;
							}
							
							sndBuf[toSndCount++] = (byte)m_BP20DeviceRef.Address;
							sndBuf[toSndCount++] = 0x30;//48 dec

							sndBuf[toSndCount++] = (byte)(BlockNum >> 8);
							sndBuf[toSndCount++] = (byte)(BlockNum);

							sndBuf[toSndCount++] = (byte)(m_RegsQuantity >> 8);
							sndBuf[toSndCount++] = (byte)(m_RegsQuantity);

							Buffer.BlockCopy(BlockData, 0, sndBuf, toSndCount, BlockData.Length); toSndCount += BlockData.Length;
							if (needAppendZeroByte) sndBuf[toSndCount++] = 0;
							// The CRC-32 covers only BlockData, not the pad byte or header,
							// starting from 0. It is sent least significant byte first.
							UInt32 crc = 0;
							for (int i = 0; i < BlockData.Length; i++)
							{
								crc = AddByteToCRC32(crc, BlockData[i]);
							}
							sndBuf[toSndCount++] = (byte)(crc);
							sndBuf[toSndCount++] = (byte)(crc >> 8);
							sndBuf[toSndCount++] = (byte)(crc >> 16);
							sndBuf[toSndCount++] = (byte)(crc >> 24);

							if (m_BP20DeviceRef.UseModbus_TCP)
							{//записываем длину присланного пакета только для Modbus-TCP
								// The length counts the bytes after the six-byte header. Example:
								// a 256-byte block gives 6 + 6 + 256 + 4 = 272 bytes and a length
								// of 266.
								sndBuf[4] = (byte)(toSndCount - 6 >> 8);
								sndBuf[5] = (byte)(toSndCount - 6);
								_FirstAnswerBlockSize=9;//Проверка на ошибку нового фрейма
							}
							else
							{
								// For RTU framing, S_GetCRC runs over the whole frame including
								// address and function code, and is appended low byte first.
								int _crc16 = S_GetCRC(sndBuf, 0, toSndCount);
								sndBuf[toSndCount++] = (byte)_crc16; sndBuf[toSndCount++] = (byte)(_crc16 >> 8);
								_FirstAnswerBlockSize=3;//Проверка на ошибку 
							}
						
							// The block number is shown one-based.
							trDescr = string.Format("Запись блока {0}...", BlockNum + 1);
							break;
						}
				}//switch(res)

				return toSndCount;
			}//WriteCommandToSndBuf()

			/// <summary>
			/// A ProtocolException ends the task at once with -1. Done at step 0 moves to step 1,
			/// and Done at step 1 ends the task. Any other defined result keeps the step for a
			/// retry until m_retryCnt reaches 4. Undefined changes nothing. Every Done resets
			/// m_retryCnt, so the four attempts are counted per step.
			/// </summary>
			public override TransactionResult ProcessAnswer(long globalTickMS,
				ref int newTrNumber,
				byte[] sndBuf, int sendedBytes,
				byte[] rcvBuf, int receivedBytes)
			{
				TransactionResult res = TransactionResult.Undefined;
				// In steps 0 and 1, NoAnswer is replaced by that step's check result; it survives
				// only for other step numbers.
				if (receivedBytes == 0 && sendedBytes != 0) res = TransactionResult.NoAnswer;
				if (m_PasswordStr == null || m_PasswordVar == null)
				{
					if (newTrNumber == 0)
						newTrNumber++;
				}
				switch (newTrNumber)
				{
					case 0: res = m_BP20DeviceRef.LoadDataFromBuf_TSAFE(m_PasswordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
						if (res == TransactionResult.ProtocolException) newTrNumber = -1;
						break;

					case 1:
						res = m_BP20DeviceRef.CheckAnswerPacket_SingleSlaveVar(sndBuf, sendedBytes, rcvBuf, receivedBytes, null, this);
						if (res == TransactionResult.ProtocolException) newTrNumber = -1;
						break;

					default: newTrNumber = -1; break;
				}

				if (res == TransactionResult.Done)
				{
					m_retryCnt = 0;
					if (newTrNumber == 1) newTrNumber = -1; else newTrNumber++;
				}
				else
					if (res != TransactionResult.Undefined)//т.е. мы должны повторить попытку
					{
						m_retryCnt++;
						if (m_retryCnt >= 4)
						{
							newTrNumber = -1;
						}
					}

				return res;
			}//ProcessAnswer()
		}//class HPTask_FirmwareBlock
	}//class Device_BP20Uni : SlaveDevice_UniModbus
}
