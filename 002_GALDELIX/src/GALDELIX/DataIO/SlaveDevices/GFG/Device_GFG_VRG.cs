/*
 * Drives a GFG volume computer over the Modbus-style protocol of SlaveDevice_UniModbus. It maps
 * current values, settings, measurement ranges and gas composition onto word registers, and
 * exposes hour and day archives to the report system. It also supplies multi-step high-priority
 * tasks that read the identification block and device clock, and that fetch archive records. To
 * fetch a record, a task optionally writes a channel number, then writes the requested date/time
 * into a device register, and then reads the record block from segment 3 plus an archive-type
 * offset. BeginReadFirstArchiveRecord stores its task in m_PrevArchTaskRef, and
 * BeginReadNextArchiveRecord copies its settings from that task, so the first call must come
 * before the next one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using GALDELIX.DataIO;

namespace GALDELIX.DataIO.SlaveDevices.GFG {

	/// <summary>
	/// Реализация протокола GFG (не старый Баллурон)
	/// </summary>
	[I_Am_SlaveDeviceImpl(null, AvailableDevicesFamiliesEnum.Group_GFG, Device_GFG_VRG.C_DeviceName, new Type[] { typeof(FormLoadSaveDeviceValues), typeof(FormLoadSaveDeviceValues_v2) },
		FeaturesFlagsEnum.AutoIdentificateFWVer | FeaturesFlagsEnum.HasDeviceInfoReport)]
	internal class Device_GFG_VRG
	:
	SlaveDevice_UniModbus,
	IHasArchivesAndReports
	{

		#region Implemented Interface

		#region IHasArchivesAndReports implementation

		/// <summary>
		/// Все типы используемых архивов должны быть перечислены тут
		/// </summary>
		KeyValuePair<ArchiveTypeEnum, string>[] IHasArchivesAndReports.SupportedArchives { get { return S_SupportedArchives; } }

		/// <summary>
		/// Список каналов доступных для архивирования.
		/// Null - возможно только один канал, не конкретизированый, независимо от его установки в устройстве
		/// </summary>
		KeyValuePair<uint, string>[] IHasArchivesAndReports.AvailableChannels {
			get {
				// Returns the instance list, which by default holds only channel 0. Archive reads
				// therefore see a single channel and never switch channels.
				return mp_AvailableChannels;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="archiveType"></param>
		/// <param name="channelNum">Канал, с которого нужно получить данные.</param>
		/// <param name="trDoneCallback"></param>
		/// <param name="archRecDT"></param>
		/// <param name="trBeginCallback"></param>
		/// <returns></returns>
		UInt64 IHasArchivesAndReports.BeginReadFirstArchiveRecord(
				ArchiveTypeEnum archType,
				UInt32 channelNum,
				DateTime archRecDT,
				TransactionBeginEventDLG trBeginCallback,
				TransactionDoneEventDLG trDoneCallback,
				object tag) {
			// Casts to the interface because the AvailableChannels property is implemented
			// explicitly and cannot be reached through this directly.
			IHasArchivesAndReports ThisAsArchiveHolder = (IHasArchivesAndReports)this;
			// Null means the task skips its channel-switch transaction. A channel is only sent
			// when the device lists more than one, so with the default single-entry list the value
			// stays null.
			UInt32? channelToSet = null;
			if (ThisAsArchiveHolder.AvailableChannels != null && ThisAsArchiveHolder.AvailableChannels.Length > 1)
				channelToSet = (UInt16)channelNum;

			// Kept in m_PrevArchTaskRef so later BeginReadNextArchiveRecord calls can reuse its
			// archive type, channel and callbacks.
			m_PrevArchTaskRef = new MyHPTask_ReadSingleArchRecord_Impl(
				src: this,
				isFirstRecordRequested: true,
				recordType: archType,
				channelNum: channelToSet,
				RecordDT: archRecDT,
				trBeginCallback: trBeginCallback,
				trDoneCallback: trDoneCallback,
				tag: tag
			);

			// The standard begin/done reporting is turned on only where the caller gave no
			// callback of its own, so each event is reported once, either by the caller or by the
			// standard handler.
			m_PrevArchTaskRef.EnableStandartReport_TrBegin = trBeginCallback == null;
			m_PrevArchTaskRef.EnableStandartReport_TrDone = trDoneCallback == null;

			HighPriorityTask tMP = m_PrevArchTaskRef;

			return AddTransactionTask(tMP);
		}

		/// <summary>
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="archiveType"></param>
		/// <param name="trDoneCallback"></param>
		/// <param name="trBeginCallback"></param>
		/// <param name="recNumber">
		/// Запись может быть запрошена с передачей номера. В этом случае archRecDT может быть null (игнорируется). recordNumber не должно быть null.
		/// Если запись запрошена только по дате record number не должен быть заполнен и должна быть заполнена дата.
		/// </param>
		/// <param name="archRecDT">
		/// Время и дата той записи архива, которую нужно получить. Как минимум должна быть первая в архиве.
		/// </param>
		/// <returns>Уникальный номер транзакции обработки. Записи в массив HighPriorityTransactions</returns>
		UInt64 IHasArchivesAndReports.BeginReadNextArchiveRecord(
			DateTime archRecDT,
			UInt32? recNumber,
			object tag) {
			// Reads m_PrevArchTaskRef without a null check, so BeginReadFirstArchiveRecord must
			// have run first. Because isFirstRecordRequested is false, the constructor leaves
			// m_ChannelNumVar null, and the task only writes the date/time and reads the record,
			// keeping the channel set by the first read.
			HighPriorityTask tMP = new MyHPTask_ReadSingleArchRecord_Impl(src: this, isFirstRecordRequested: false,
				recordType: m_PrevArchTaskRef.ArchRecordType,
				channelNum: (UInt16)m_PrevArchTaskRef.ChannelNum,
				RecordDT: archRecDT,
				trBeginCallback: m_PrevArchTaskRef.Callback_TransactionBegin,
				trDoneCallback: m_PrevArchTaskRef.Callback_TransactionDone,
				tag: tag
			);
			// Copies the reporting flags so the follow-up reads report exactly as the first read
			// of the series did.
			tMP.EnableStandartReport_TrBegin = m_PrevArchTaskRef.EnableStandartReport_TrBegin;
			tMP.EnableStandartReport_TrDone = m_PrevArchTaskRef.EnableStandartReport_TrDone;

			return AddTransactionTask(tMP);
		}
		#endregion

		#region IHasReports
		// Reports are always available; the universal report form built below drives them through
		// this interface.
		bool IHasArchivesAndReports.HasReports { get { return true; } }
		Form IHasArchivesAndReports.CreateAndGetReportsMakerForm() {
			// The form receives the device itself and uses the interface methods of this class to
			// choose channels and read archive records.
			return new GALDELIX.Forms.Devices.Form_Report_Universal(this);
		}
		#endregion


		/// <summary>
		/// Получить первую запись интервального архива 
		/// </summary>
		/// <param name="channelNum"></param>
		/// <param name="recNumber"></param>
		/// <param name="trBeginCallback"></param>
		/// <param name="trDoneCallback"></param>
		/// <param name="tag"></param>
		/// <returns></returns>
		UInt64 IHasArchivesAndReports.BeginReadFirstIntervalArchiveRecord(
				UInt32 channelNum, UInt32 recNumber,
				TransactionBeginEventDLG trBeginCallback,
				TransactionDoneEventDLG trDoneCallback, object tag) {
			return 0;
		}

		/// <summary>
		/// Получить доступные каналы, на которых можно создать указанный отчёт.
		/// Примечание: список может быть разным, в зависимости от запрошенного отчета.
		/// Конечно, у одного и того же устройства мы можем получить одинаковый список для очень схожих отчетов, но принципиально может
		/// и отличаться.
		/// </summary>
		/// <param name="reportType"></param>
		/// <returns></returns>
		KeyValuePair<UInt32, string>[] IHasArchivesAndReports.GetAvailableChannelsForReport(ReportTypeEnum reportType) {
			// Ignores reportType and gives every report the same channel list as the archives.
			return mp_AvailableChannels;
		}

		// Builds the variables of one archive record, laid out word by word from the archive
		// segment base, and returns the same objects both as a flat list and through the typed
		// container in recordContainer. Worked example for the Hour archive: 0x030000 + 0x1000 =
		// 0x031000. Addr1..Addr3 are at 0x031000..0x031002 and the date/time at 0x031003. Vr is at
		// 0x03100A, and the last alarm time, timeNS[12], is at 0x03103A, so the record spans 59
		// words.
		IList<ASlaveVariable> IHasArchivesAndReports.GetVariablesForArchiveRecord(ArchiveTypeEnum archiveType, out object recordContainer) {
			MyArchiveDataVariables res = new MyArchiveDataVariables();
			recordContainer = res;

			// Only the unit label of the alarm-duration fields depends on the archive type:
			// seconds for Primary and minutes for every other type.
			String legacyArchIntervalMeasureStr = archiveType == ArchiveTypeEnum.Primary ? "сек" : "мин";

			uint hisDataSegmAddr = c_HisDtSegmAddr;
			// Types other than Hour and Day keep the bare segment base 0x030000.
			switch (archiveType) {
				case ArchiveTypeEnum.Hour: { hisDataSegmAddr += c_HisDtSegmOffsetHour; } break;
				case ArchiveTypeEnum.Day: { hisDataSegmAddr += c_HisDtSegmOffsetDay; } break;
			}
			// The three leading address words are read with the record but marked Hidden so they
			// are not displayed.
			res.Addr1 = new SlaveVar_Integer(
					hisDataSegmAddr, S_UInt16Type, this.m_MyInitOptions,
					"Address1"
				);
			res.Addr1.SpecialApplicable |= SpecialApplicableOfSlaveVar.Hidden;
			hisDataSegmAddr += 1; //16 bit, 1 word
			res.Addr2 = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Address2");
			res.Addr2.SpecialApplicable |= SpecialApplicableOfSlaveVar.Hidden;
			hisDataSegmAddr += 1;
			res.Addr3 = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Address3");
			res.Addr3.SpecialApplicable |= SpecialApplicableOfSlaveVar.Hidden;
			hisDataSegmAddr += 1;
			res.m_RecordDTVar = new SlaveVar_DateTime(hisDataSegmAddr, SlaveVar_DateTime.ValueTypes.DT_AKO, m_MyInitOptions, "Дата/время записи");
			// The HisData_RecordDateTime flag is how both task constructors later find this
			// variable among the record's variables, so it must stay set on exactly this date/time
			// field.
			res.m_RecordDTVar.SpecialApplicable |= SpecialApplicableOfSlaveVar.HisData_RecordDateTime;
			// The date/time occupies 7 words, so Vr starts 10 words after the record base (3
			// address words + 7).
			hisDataSegmAddr += 7; //7 words
			// Float64 values take 4 words each. The six volumes therefore run from offset 10 to
			// offset 33.
			res.Vr = new SlaveVar_Float(hisDataSegmAddr, S_Float64Type, m_MyInitOptions, "Vр", "м³", "N3");
			res.Vr.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum;
			res.Vr.ToolTip = "Объем рабочий";
			hisDataSegmAddr += 4; //2 floatsdbl
			res.Vс = new SlaveVar_Float(hisDataSegmAddr, S_Float64Type, m_MyInitOptions, "Vст", "м³", "N3");
			res.Vс.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum;
			res.Vс.ToolTip = "Объем стандартный";
			hisDataSegmAddr += 4; //2 floatsdbl
			res.Vvost_r = new SlaveVar_Float(hisDataSegmAddr, S_Float64Type, m_MyInitOptions, "Vр.в", "м³", "N3");
			res.Vvost_r.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum;
			res.Vvost_r.ToolTip = "Объем восстановленный рабочий";
			hisDataSegmAddr += 4; //2 floatsdbl
			res.Vvost_с = new SlaveVar_Float(hisDataSegmAddr, S_Float64Type, m_MyInitOptions, "Vст.в", "м³", "N3");
			res.Vvost_с.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum;
			res.Vvost_с.ToolTip = "Объем восстановленный стандартный";
			hisDataSegmAddr += 4; //2 floatsdbl
			// Unlike the four volumes before it, this value and the next one get no
			// UseInReport_HisData_Sum flag.
			res.Vsum_r = new SlaveVar_Float(hisDataSegmAddr, S_Float64Type, m_MyInitOptions, "Vр.сумм", "м³", "N3");
			res.Vsum_r.ToolTip = "Объем суммарный рабочий";
			hisDataSegmAddr += 4; //2 floatsdbl
			res.Vsum_с = new SlaveVar_Float(hisDataSegmAddr, S_Float64Type, m_MyInitOptions, "Vст.сумм", "м³", "N3");
			res.Vsum_с.ToolTip = "Объем суммарный стандартный";
			hisDataSegmAddr += 4; //2 floatsdbl
			// Temperature and pressure are Float32 values, 2 words each, and are flagged as means
			// rather than sums.
			res.T_C = new SlaveVar_Float(hisDataSegmAddr, S_Float32Type, m_MyInitOptions, "Tср", "°C", "N2");
			res.T_C.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Mean;
			res.T_C.ToolTip = "Средняя температура";
			hisDataSegmAddr += 2; //1 floatsdbl
			res.P_MPa = new SlaveVar_Float(hisDataSegmAddr, S_Float32Type, m_MyInitOptions, "Рср", "МПа", "N3");
			res.P_MPa.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Mean;
			res.P_MPa.ToolTip = "Среднее давление";
			hisDataSegmAddr += 2; //1 floatsdbl
			// The compressibility coefficient is Float64 (4 words), while the conversion
			// coefficient that follows is Float32 (2 words). Both carry no report flags.
			res.Ksg = new SlaveVar_Float(hisDataSegmAddr, S_Float64Type, m_MyInitOptions, "Коэффициент сжимаемости", null, "N6");
			hisDataSegmAddr += 4; //floatdbl
			res.Kper = new SlaveVar_Float(hisDataSegmAddr, S_Float32Type, m_MyInitOptions, "Коэффициент перевода", null, "N3");
			hisDataSegmAddr += 2; // floats
			// The alarm code is a single word shown as four hex digits. It carries both the
			// alarm-flags and the OR report markers.
			res.AlarmCode = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Код НС", null, "X4");
			res.AlarmCode.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_AlarmsFlags | SpecialApplicableOfSlaveVar.UseInReport_HisData_OR;
			hisDataSegmAddr += 1;
			res.cnt_has = new SlaveVar_Integer(
				hisDataSegmAddr, S_UInt16Type, m_MyInitOptions,
				"Количество измерений", null
			);
			++hisDataSegmAddr;
			// Thirteen entries: the first twelve are per-condition durations at consecutive words,
			// and the last is the total alarm time.
			res.timeNS = new SlaveVar_Integer[13];
			res.timeNS[0] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Отсутствие питания", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[1] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Нет связи с ПП", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[2] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Ненорма фильтра", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[3] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Ненорма САГ", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[4] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "НС датчика Тгаза", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[5] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "НС ДД", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[6] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "НС АЦП", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[7] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "НС АЦП фильтра", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[8] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "НС ПП", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[9] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Q>Qmax или Qотс<Qмгн<Qmin", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[10] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "Т>Тmax или T<Tmin", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			res.timeNS[11] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, m_MyInitOptions, "P>Pmax или P<Pmin", legacyArchIntervalMeasureStr);
			++hisDataSegmAddr;
			int ei;
			// Runs before timeNS[12] exists and touches only indices 0 to 11. Raising the bound to
			// 13 here would dereference a null element; the total entry gets the Sum flag instead.
			for (ei = 0; ei < 12; ei++) {
				res.timeNS[ei].SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_AlarmDuration;
			}
			res.timeNS[12] = new SlaveVar_Integer(hisDataSegmAddr, S_UInt16Type, this.m_MyInitOptions, "Тнс", legacyArchIntervalMeasureStr);
			res.timeNS[12].SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_HisData_Sum;
			res.timeNS[12].ToolTip = "Общее время НС расходомера";
			// The address after this increment is not used; the record ends at offset 59.
			++hisDataSegmAddr;
			// в таком списке порядок не имеет значения!
			List<ASlaveVariable> res_lst = new List<ASlaveVariable>();
			// Addr1..Addr3 and the date/time go in too, so a read of the list also loads the
			// hidden address words and the record timestamp.
			res_lst.Add(res.Addr1);
			res_lst.Add(res.Addr2);
			res_lst.Add(res.Addr3);
			res_lst.Add(res.m_RecordDTVar);

			res_lst.Add(res.Vr);
			res_lst.Add(res.Vс);
			res_lst.Add(res.Vvost_r);
			res_lst.Add(res.Vvost_с);
			res_lst.Add(res.Vsum_r);
			res_lst.Add(res.Vsum_с);
			res_lst.Add(res.T_C);
			res_lst.Add(res.P_MPa);
			res_lst.Add(res.Ksg);
			res_lst.Add(res.Kper);
			res_lst.Add(res.AlarmCode);
			res_lst.Add(res.cnt_has);
			// All 13 alarm-time entries go in, including the total.
			res_lst.AddRange(res.timeNS);

			// The list and the container share the same variable objects, so values loaded through
			// the list are visible through the container's fields.
			return res_lst;
		}

		SlaveVar_Integer IHasArchivesAndReports.GetContractHourVariable() {
			// The contract-hour variable belongs to the common settings group built in
			// LoadVersion_2015 (range 0 to 23, default 10). It is null until that method has run.
			return Var_ContractHour;
		}

		HPTask_ReadSingleArchRecord_UniReport IHasArchivesAndReports.GetTaskForReadSingleArchRecord(HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask, ArchiveTypeEnum _ArchRecordType, uint channelNum, DateTime _RequestedRecordDateTime, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag) {
			// The previous task is passed along so the new task can reuse its variable list and
			// container instead of building them again.
			return new MyHPTask_ReadSingleArchRecord_UniImpl(this, _PrevReadArchRecordTask, _ArchRecordType, channelNum, _RequestedRecordDateTime, trBeginCallback, trDoneCallback, tag);
		}

		#endregion

		#region Constructors
		// Protected constructor for derived devices that supply their own names. It sets the same
		// timeout, firmware list and version index as the public constructor, so the two must be
		// changed together.
		protected Device_GFG_VRG(string modDeviceName, string modDeviceFullName)
			: base(modDeviceName, modDeviceFullName, 150, 100, null, 0, 0) {
			// A 4000 ms answer timeout is the default for every transaction; the archive record
			// read raises its own to 10000 ms.
			IOTimings.MaxWaitAnswer_MS = 4000;

			m_MaxDummyCellsToRead = 0; //0 - это значит, что устройство при запросе на 65 слов ответит 65 словами.
			mp_SupportedFWVersions = new KeyValuePair<string, int>[] {
				new KeyValuePair<string, int>(C_DeviceVer_4364, 4364),  //GFG
				new KeyValuePair<string, int>(C_DeviceVer_584W, 5840)  //UGF
			};
			m_UsedFWverIndex = 0;
		}

		// Public parameterless constructor used for the GFG device itself, named with C_DeviceName
		// and the full name "РШ GFG".
		public Device_GFG_VRG()
			: base(C_DeviceName, "РШ GFG", 150, 100, null, 0, 0) {
			IOTimings.MaxWaitAnswer_MS = 4000;
			m_MaxDummyCellsToRead = 0; //0 - это значит, что устройство при запросе на 65 слов ответит 65 словами.
			mp_SupportedFWVersions = new KeyValuePair<string, int>[] {
				new KeyValuePair<string, int>(C_DeviceVer_4364, 4364),  //GFG
				new KeyValuePair<string, int>(C_DeviceVer_584W, 5840)  //UGF
			};
			m_UsedFWverIndex = 0;
		}
		#endregion

		// Suggests a single serial connection. The settings string gives port COM1 at 9600 baud,
		// no parity and one stop bit.
		public override KeyValuePair<IOChannelType, string>[] GetRemoteConnectionInfo() {
			return new KeyValuePair<IOChannelType, string>[] {
				new KeyValuePair<IOChannelType, string>(IOChannelType.SerialPort, "RS232;COM1;9600;N;1")
			};
		}

		// The report task runs two transactions: the identification (report slave id) request,
		// then a read of the device clock.
		internal override HPTask_DeviceReport GetDeviceReportTask(TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag) {
			GfgJalreliaReportDeviceInfo reportTask = new GfgJalreliaReportDeviceInfo(this, trBeginCallback, trDoneCallback, tag);
			return reportTask;
		}

		// Used both by the class attribute and by the public constructor, so the registered name
		// and the device name stay equal.
		internal const string C_DeviceName = "Вычислитель объёма GFG";
		internal const string C_DeviceVer_4364 = "4.3.6.4";
		internal const string C_DeviceVer_584W = "5.8.4.W";

		#region Device_GFG_VRG

		// Flag-name tables indexed by bit number for 32-bit registers. Unnamed bits stay null.
		String[] m_ControlRegFlags;
		String[] m_AlarmRegFlags;
		String[] m_WarningRegFlags;

		// Kept in fields so that, after the current-values group is built, the same objects can be
		// given their AutoUpdateOptions.
		private SlaveVar_Float m_Cv_Flow_Std;
		private SlaveVar_Float m_Cv_Flow_Work;
		private SlaveVar_Float m_Cv_T_C;
		private SlaveVar_Float m_Cv_F_Hz;
		private SlaveVar_Float m_Cv_Pabs_MPa;
		private SlaveVar_Float m_Cv_Pizb_MPa;

		private SlaveVar_Flags m_Cv_AlarmCode;

		// One password variable is shared by the settings, ranges and gas groups as the write
		// password of each group.
		protected SlaveVar_String_ACSII m_writeParamsPasswordVar;
		protected GroupOfVariables m_CommonSettings;

		// Public so the report task and the archive tasks can reach these registers: the device
		// clock, the archive channel number and the requested record date/time.
		public SlaveVar_Integer Var_ContractHour;
		public SlaveVar_Flags Var_CtrlReg;
		public SlaveVar_DateTime Var_DeviceDateTime;
		public SlaveVar_Integer Var_ArchNumber;
		public SlaveVar_Integer Var_ArchCount;
		public SlaveVar_DateTime Var_ArchRecordDateTime;

		// Builds every variable group and the settings list for the device. The flag-name tables
		// are filled first because the flags variables created later receive these arrays.
		// Visibility depends on the application: it mostly checks m_Applicable, but the
		// current-values frequency check uses the swApp argument.
		protected override void LoadVersion_2015(Int32 verID, SoftwareApplicationEnum swApp) {
			#region Инициализация некоторых общих для набора устройств переменных
			m_ControlRegFlags = new String[32];
			m_AlarmRegFlags = new String[32];
			m_WarningRegFlags = new String[32];

			m_ControlRegFlags[0] = "Датчик давления ВКЛ (Если ВЫКЛ - исп. Pдог)";
			m_ControlRegFlags[1] = "Тип ДД: ДИ(ВЫКЛ)/ДА(ВКЛ) ";
			m_ControlRegFlags[4] = "Вкл. расчёт Qc и Ksg";
			m_ControlRegFlags[5] = "ВЫКЛ – Ksg расчёт, ВКЛ – Ksg константа";
			m_ControlRegFlags[7] = "ВЫКЛ – расчёт Q по среднему , ВКЛ – расчёт Q по мгн.";
			m_ControlRegFlags[9] = "LCD ВКЛ";
			m_ControlRegFlags[10] = "LCD ВКЛ на 1 сек из 10";
			m_ControlRegFlags[13] = "ВКЛ цифровой фильтр";
			m_ControlRegFlags[21] = "ВКЛ прин. неавтономный режим";
			m_ControlRegFlags[22] = "ВКЛ прин. автономный режим";
			m_ControlRegFlags[24] = "ВКЛ токовый выход";
			// The two test bits get names only for applications other than CommercialUser and
			// FirstTune; otherwise they stay null like the unused bits.
			if (this.m_Applicable != SoftwareApplicationEnum.CommercialUser
				&& this.m_Applicable != SoftwareApplicationEnum.FirstTune
			) {
				m_ControlRegFlags[3] = "Вкл. тест математики по расходу";
				m_ControlRegFlags[25] = "ВКЛ тест токового выхода";
			}

			m_AlarmRegFlags[0] = "НС датчика температуры газа";
			m_AlarmRegFlags[4] = "НС датчика давления";
			m_AlarmRegFlags[5] = "НС АЦП 1";
			m_AlarmRegFlags[6] = "Ненорма - тестовый режим";
			m_AlarmRegFlags[7] = "Ненорма - стартовый режим";
			m_AlarmRegFlags[8] = "Несовпадение 3-х из 3-х копий  REG";
			m_AlarmRegFlags[9] = "Ненорма фильтра";
			m_AlarmRegFlags[11] = "НС АЦП фильтра";

			m_WarningRegFlags[0] = "Частота САГ ниже мин. порога (Fmin)";
			m_WarningRegFlags[1] = "Частота САГ выше макс. порога (Fmax)";
			m_WarningRegFlags[2] = "Сигнал ДД в пределах 10% за границами нормы";
			m_WarningRegFlags[3] = "Несовпадение 1-й копии REG из 3-х";
			m_WarningRegFlags[4] = "Включена индикация (уменьш. ресурс батареи)";
			m_WarningRegFlags[7] = "Принудительная работа в неавтономном режиме";
			m_WarningRegFlags[11] = "Токовый выход в тестовом режиме";
			m_WarningRegFlags[12] = "Расход вне диапазона токового выхода";
			#endregion

			// The high 16 bits give the segment: 0x045000 >> 16 = 4. The low part is the starting
			// register of the current values.
			UInt32 segmentOffset = 0x045000U;

			#region Переменные "Текущие значения"
			GroupOfVariables curValues = new GroupOfVariables(SegmentCellType.Word, (UInt16)(segmentOffset >> 16), "Текущие значения");
			// AddVariable's return value becomes the address of the next variable, so the
			// variables sit back to back. Float32 uses 2 words: 0x045000, 0x045002, 0x045004, and
			// so on.
			segmentOffset = curValues.AddVariable(m_Cv_Flow_Std = new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Расход стандартный", "м³/ч"));
			segmentOffset = curValues.AddVariable(m_Cv_T_C = new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Температура", "°C"));
			segmentOffset = curValues.AddVariable(m_Cv_Pabs_MPa = new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Давление абсолютное", "МПа"));
			// The frequency variable is added only when swApp is not CommercialUser; in that case
			// m_Cv_F_Hz stays null.
			if (swApp != SoftwareApplicationEnum.CommercialUser) {
				segmentOffset = curValues.AddVariable(m_Cv_F_Hz = new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Частота колебаний в САГ", "Гц"));
				m_Cv_F_Hz.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("F, Гц", AutoUpdateAppEnum.AU_WithoutUserView, "N1", 0); ;
			}
			else
				segmentOffset += 2U;
			segmentOffset = curValues.AddVariable(m_Cv_Flow_Work = new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Расход рабочий", "м³/ч"));
			segmentOffset = curValues.AddVariable(m_Cv_Pizb_MPa = new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Давление избыточное", "МПа"));
			segmentOffset = curValues.AddVariable(new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Коэффициент сжимаемости"));
			segmentOffset = curValues.AddVariable(new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Перепад давления на фильтре"));
			segmentOffset = curValues.AddVariable(new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Перепад давления на САГ"));
			segmentOffset = curValues.AddVariable(new SlaveVar_Float(segmentOffset, S_Float32Type, this.S_BytesOrder32, "Ошибка между расходом по F и по ∆Pd", "%"));
			// The alarm and warning registers are 32-bit flag sets whose bit names come from the
			// tables above.
			segmentOffset = curValues.AddVariable(m_Cv_AlarmCode = new SlaveVar_Flags(segmentOffset, SlaveVar_Flags.ValueTypes.F_UInt32, this.S_BytesOrder32, "Нештатные ситуации", m_AlarmRegFlags)); ;
			SlaveVar_Flags tFlags = new SlaveVar_Flags(segmentOffset, SlaveVar_Flags.ValueTypes.F_UInt32, this.S_BytesOrder32, "Предупреждения", m_WarningRegFlags);
			segmentOffset = curValues.AddVariable(tFlags);
			segmentOffset = curValues.AddVariable(new SlaveVar_Integer(segmentOffset, S_UInt32Type, this.S_BytesOrder32, "Время работы", "сек"));
			segmentOffset = curValues.AddVariable(new SlaveVar_Integer(segmentOffset, S_UInt32Type, this.S_BytesOrder32, "Время простоя", "сек"));
			//Это надо делать один только раз:
			curValues.SetReadWriteAccess(canRead: true, canWrite: false);
			this.GroupsOfVariables.Add(curValues);
			// Auto-update options are set only after the group is built. The frequency variable
			// got its options inside the branch, because it exists only there.
			m_Cv_Flow_Std.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Qст, м³/ч", AutoUpdateAppEnum.AU_WithoutUserView, "N2", 0);
			m_Cv_Flow_Work.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Qр, м³/ч", AutoUpdateAppEnum.AU_WithoutUserView, "N2", 0);
			m_Cv_Pabs_MPa.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pабс, МПа", AutoUpdateAppEnum.AU_WithoutUserView, "N3", 0);
			m_Cv_Pizb_MPa.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Pизб, МПа", AutoUpdateAppEnum.AU_WithoutUserView, "N3", 0);
			m_Cv_T_C.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Т, °C", AutoUpdateAppEnum.AU_WithoutUserView, "N2", 0);
			m_Cv_AlarmCode.AutoUpdateOptions = new SlaveVariable_AutoUpdateOptions("Код НС", AutoUpdateAppEnum.AU_WithoutUserView);
			#endregion

			#region Основные настройки

			// The write password for the settings groups is 20 characters at 0x03400A, byte
			// pairs swapped as in the other devices' passwords.
			m_writeParamsPasswordVar = new SlaveVar_String_ACSII(
				0x03400AU, 20, false, true, "Пароль"
			);
			// Stored as words and made writable, so it can be sent to the device before a group
			// write that requires the password.
			m_writeParamsPasswordVar.CellStoreType = SegmentCellType.Word;
			m_writeParamsPasswordVar.SetReadWriteAccess(canRead: true,canWrite:true);

			//Для архивов:
			Var_ArchRecordDateTime = new SlaveVar_DateTime(
				fullAddr: 0x03401CU, valueType: SlaveVar_DateTime.ValueTypes.DT_AKO,
				name: "DateTimeOfRecord"
			);
			// Transaction 1 of both archive tasks writes the requested record date/time into this
			// register at 0x03401C.
			Var_ArchRecordDateTime.CellStoreType = SegmentCellType.Word;
			Var_ArchRecordDateTime.SetReadWriteAccess(canRead: true, canWrite: true);
			

			// Limited to 1 to 2 with default 1. It is not added to any group in this method.
			Var_ArchCount = new SlaveVar_Integer(
				fullAddr: 0x034004U, valueType: SlaveVar_Integer.ValueTypes.UInt16,
				bytesOrder: S_BytesOrder16, name: "Количество каналов"
			);
			Var_ArchCount.CellStoreType = SegmentCellType.Word;
			Var_ArchCount.SetMaxMinAndDefault("2", "1", "1"); //Кол-во датчиков
			Var_ArchCount.SetReadWriteAccess(canRead: true, canWrite: true);

			// Zero-based channel register at 0x03401B, written by transaction 0 of an archive task
			// when that task has a channel variable.
			Var_ArchNumber = new SlaveVar_Integer(
				fullAddr: 0x03401BU, valueType: SlaveVar_Integer.ValueTypes.UInt16,
				bytesOrder: S_BytesOrder16, name: "Номер канала (нумерация от нуля)"
			);
			Var_ArchNumber.CellStoreType = SegmentCellType.Word;
			Var_ArchNumber.SetReadWriteAccess(canRead: true, canWrite: true);


			//Основные настройки
			UInt32 commonSettingsSegmentOffset = 0x034000U;
			// 0x034000 >> 16 = 3, so all settings live in segment 3. Writing is refused for
			// CommercialUser, and otherwise the shared password variable guards it.
			m_CommonSettings = new GroupOfVariables(SegmentCellType.Word, (UInt16)(commonSettingsSegmentOffset >> 16), "Настройки");
			m_CommonSettings.SetReadWriteAccess(true, this.m_Applicable != SoftwareApplicationEnum.CommercialUser);
			m_CommonSettings.PasswordVariableForWriteGroup = m_writeParamsPasswordVar;
			m_CommonSettings.AddVariable(Var_ContractHour = new SlaveVar_Integer(
					fullAddr: 0x034000U, valueType: S_UInt16Type,
					bytesOrder: S_BytesOrder16, name: "Начало суток (час)",
					unitsName: "ч."
			));
			// Values 0 to 23 are allowed; the default is 10.
			Var_ContractHour.SetMaxMinAndDefault("23", "0", "10");
			// The ISP address is shown only to applications that are neither CommercialUser nor
			// ResourceProvider.
			if (this.m_Applicable != SoftwareApplicationEnum.CommercialUser
				&& this.m_Applicable != SoftwareApplicationEnum.ResourceProvider
			) {
				m_CommonSettings.AddVariable(
					new SlaveVar_Integer(
						fullAddr: 0x034006U, valueType: S_UInt16Type,
						bytesOrder: S_BytesOrder16, name: "Адрес ИСП"
					)
				);
			}
			// Each variable has an explicit fullAddr, so the order in which variables are added
			// does not need to follow register order.
			m_CommonSettings.AddVariable(
				new SlaveVar_Integer(
					fullAddr: 0x034001U, valueType: S_UInt16Type,
					bytesOrder: S_BytesOrder16, name: "Расчётные сутки"
				)
			);
			m_CommonSettings.AddVariable(
				new SlaveVar_Integer(
					fullAddr: 0x034007U, valueType: S_UInt16Type,
					bytesOrder: S_BytesOrder16, name: "Время активности дисплея",
					unitsName: "сек"
				)
			);
			// A 32-bit control register at 0x034008, spanning two words, whose bits are named by
			// the table filled at the start.
			m_CommonSettings.AddVariable(Var_CtrlReg = new SlaveVar_Flags(
					fullAddr: 0x034008U, valueType: SlaveVar_Flags.ValueTypes.F_UInt32,
					bytesOrder: S_BytesOrder32, name: "Регистр управления",
					flagsNames: m_ControlRegFlags
			));
			// The device clock at 0x034014. The report task reads this same object in its second
			// transaction.
			m_CommonSettings.AddVariable(Var_DeviceDateTime = new SlaveVar_DateTime(
					fullAddr: 0x034014U, valueType: SlaveVar_DateTime.ValueTypes.DT_AKO,
					name: "Время по прибору"
			));
			GroupsOfVariables.Add(m_CommonSettings);

			#endregion

			#region Диапазоны измерений
			// Shares segment 3 with the common settings and is kept in a separate group only so it
			// can be shown and written on its own.
			UInt32 rangesSegmentOffset = 0x034000U;
			GroupOfVariables rangesSettings = new GroupOfVariables(SegmentCellType.Word, (UInt16)(rangesSegmentOffset >> 16), "Настройки диапазонов");
			//С группой переменных работа такая же, как и с переменными группы. 
			//Но есть ограничение - настраивать PasswordVariableForWriteGroup только после инициализации группы.
			rangesSettings.SetReadWriteAccess(canRead: true, canWrite: this.m_Applicable != SoftwareApplicationEnum.CommercialUser);
			rangesSettings.PasswordVariableForWriteGroup = m_writeParamsPasswordVar;
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034025U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Минимальное давление",
					unitsName: "МПа"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034027U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Максимальное давление",
					unitsName: "МПа"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x03402DU, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Договорное давление",
					unitsName: "МПа"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034029U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Барометрическое давление",
					unitsName: "МПа"
			));
			// The constant compressibility coefficient is offered to every application except
			// CommercialUser.
			if (this.m_Applicable != SoftwareApplicationEnum.CommercialUser) {
				rangesSettings.AddVariable(new SlaveVar_Float(
						fullAddr: 0x03402BU, valueType: S_Float32Type,
						bytesOrder: S_BytesOrder32, name: "Коэффициент сжимаемости"
				));
			}
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x03402FU, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Минимальный расход",
					unitsName: "м³/ч"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034031U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Максимальный расход",
					unitsName: "м³/ч"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034033U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Порог отсечки по расходу",
					unitsName: "м³/ч"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034035U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Договорной расход",
					unitsName: "м³/ч"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034037U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Договорной минимальный расход",
					unitsName: "м³/ч"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034039U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Договорной расход (фильтр)",
					unitsName: "м³/ч"
			));
			//Температура
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034045U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Минимальная температура",
					unitsName: "°C"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x034047U, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Максимальная температура",
					unitsName: "°C"
			));
			rangesSettings.AddVariable(new SlaveVar_Float(
					fullAddr: 0x03403BU, valueType: S_Float32Type,
					bytesOrder: S_BytesOrder32, name: "Договорная температура",
					unitsName: "°C"
			));
			GroupsOfVariables.Add(rangesSettings);
			#endregion

			#region Состав газа
			// Gas composition is also in segment 3, with four-decimal display formats.
			UInt32 gasSettingsSegmentOffset = 0x034000U;
			GroupOfVariables gasSettings = new GroupOfVariables(SegmentCellType.Word, (UInt16)(gasSettingsSegmentOffset >> 16), "Состав газа");
			gasSettings.SetReadWriteAccess(canRead: true, canWrite: this.m_Applicable != SoftwareApplicationEnum.CommercialUser);
			gasSettings.PasswordVariableForWriteGroup = m_writeParamsPasswordVar;
			gasSettings.AddVariable(new SlaveVar_Float(fullAddr: 0x03403DU, valueType: S_Float32Type, bytesOrder: S_BytesOrder32, name: "Азот", unitsName: "%", stringFormat: "N4"));
			gasSettings.AddVariable(new SlaveVar_Float(fullAddr: 0x03403FU, valueType: S_Float32Type, bytesOrder: S_BytesOrder32, name: "Диоксид углерода", unitsName: "%", stringFormat: "N4"));
			gasSettings.AddVariable(new SlaveVar_Float(fullAddr: 0x034041U, valueType: S_Float32Type, bytesOrder: S_BytesOrder32, name: "Плотность", unitsName: "кг/м³", stringFormat: "N4"));
			GroupsOfVariables.Add(gasSettings);
			#endregion

			// Cleared first so that loading again does not duplicate entries. The list then holds
			// settings, ranges and gas variables in that order.
			SettingsVarsList.Clear();
			SettingsVarsList.AddRange(m_CommonSettings.VariablesList);
			SettingsVarsList.AddRange(rangesSettings.VariablesList);
			SettingsVarsList.AddRange(gasSettings.VariablesList);

			///Те переменные, которые подлежат выборочной печати
			this.Var_ContractHour.SpecialApplicable |= SpecialApplicableOfSlaveVar.UseInReport_MetrologicSettings;
			// Gas and range variables get both the metrologic and general settings print marks;
			// the common settings below get only the general one.
			for (int i = 0; i < gasSettings.VariablesList.Count; i++) {
				gasSettings.VariablesList[i].SpecialApplicable |= (SpecialApplicableOfSlaveVar.UseInReport_MetrologicSettings | SpecialApplicableOfSlaveVar.UseInReport_Settings);
			}
			for (int i = 0; i < rangesSettings.VariablesList.Count; i++) {
				rangesSettings.VariablesList[i].SpecialApplicable |= (SpecialApplicableOfSlaveVar.UseInReport_MetrologicSettings | SpecialApplicableOfSlaveVar.UseInReport_Settings);
			}
			for (int i = 0; i < m_CommonSettings.VariablesList.Count; i++) {
				m_CommonSettings.VariablesList[i].SpecialApplicable |= (SpecialApplicableOfSlaveVar.UseInReport_Settings);
			}

		}
		#endregion


		// Big-endian byte orders for 64-, 32- and 16-bit values.
		protected static readonly BytesOrder S_BytesOrder64 = BytesOrder.BE8_87654321;
		protected readonly BytesOrder S_BytesOrder32 = BytesOrder.BE4_4321;
		protected static readonly BytesOrder S_BytesOrder16 = BytesOrder.BE2_21;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt16Type = SlaveVar_Integer.ValueTypes.UInt16;
		protected static readonly SlaveVar_Integer.ValueTypes S_UInt32Type = SlaveVar_Integer.ValueTypes.UInt32;
		protected static readonly SlaveVar_Float.ValueTypes S_Float32Type = SlaveVar_Float.ValueTypes.Float32;
		protected static readonly SlaveVar_Float.ValueTypes S_Float64Type = SlaveVar_Float.ValueTypes.Float64;

		// Segment 3 base of the archive data. GetVariablesForArchiveRecord adds the hour or day
		// offset, giving 0x031000 or 0x032000.
		protected const UInt32 c_HisDtSegmAddr = (UInt32)3 * 65536; //0x030000
		protected const UInt32 c_HisDtSegmOffsetHour = (UInt32)4096; //0x1000
		protected const UInt32 c_HisDtSegmOffsetDay = (UInt32)8192; //0x2000

		// A single channel 0 by default, so the channel register is never written by the archive
		// tasks.
		protected KeyValuePair<uint, string>[] mp_AvailableChannels = new KeyValuePair<uint, string>[] {
			new KeyValuePair<uint, string>(0, "Канал 1")};

		// Only hour and day archives are offered to callers, matching the two offsets handled when
		// building record variables.
		private static readonly KeyValuePair<ArchiveTypeEnum, string>[] S_SupportedArchives = new KeyValuePair<ArchiveTypeEnum, string>[] {
			new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Hour, "Данные за час"),
			new KeyValuePair<ArchiveTypeEnum, string>(ArchiveTypeEnum.Day, "Данные за сутки")};

		/// <summary>
		/// В старых версиях архива было так (в т.ч. и для 3430-х)
		/// </summary>
		protected SlaveVariableInitOptions m_MyInitOptions = new SlaveVariableInitOptions(SegmentCellType.Word,
				BytesOrder.BE2_21,
				BytesOrder.BE4_4321,
				BytesOrder.BE8_87654321);

		// Filled by LoadVersion_2015 with the variables of the three settings groups.
		public List<ASlaveVariable> SettingsVarsList = new List<ASlaveVariable>();

		// The most recent first-record task; BeginReadNextArchiveRecord copies its type, channel,
		// callbacks and reporting flags.
		private MyHPTask_ReadSingleArchRecord_Impl m_PrevArchTaskRef;

		// Identification report task. Transaction 0 sends report slave id and parses the reply
		// into ServerIdValues, a 4x2 table of label/value rows. Transaction 1 reads the device
		// clock into the fourth row.
		class GfgJalreliaReportDeviceInfo : HPTask_DeviceReport {
			/// <summary>
			/// The retry limit is 1, so the first failed answer ends the task.
			/// </summary>
			private readonly int m_MaxRetriesHPTr = 1;
			private String m_IdStr;
			public override string DeviceName {
				get {
					// Row 0 exists only after a successful parse. Until then, or if the text had
					// no version marker, null is returned.
					if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 0)
						return null;
					return this.ServerIdValues[0, 1];
				}
			}
			public override string DeviceSerialNum {
				get {
					// The serial number is in row 1 and is checked the same way as the device
					// name.
					if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 1)
						return null;
					return this.ServerIdValues[1, 1];
				}
			}
			public override string DeviceMtrFWVer {
				get {
					// Both firmware-version properties return row 2, the version text after the
					// marker in the identification string.
					if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 2)
						return null;
					return this.ServerIdValues[2, 1];
				}
			}
			public override string DeviceNonMtrFWVer {
				get {
					if (this.ServerIdValues == null || this.ServerIdValues.GetLength(0) <= 2)
						return null;
					return this.ServerIdValues[2, 1];
				}
			}
			/// <summary>
			/// Parses the identification block. It checks fixed bytes at offsets 0, 1 and 8, then
			/// takes Windows-1251 text from offset 9 up to the first zero byte. The text must be
			/// non-empty and terminated: if no zero byte is found, IndexOf gives -1 and the block
			/// counts as unknown. On success it returns null, and it fills ServerIdValues only when
			/// the text contains the version marker.
			/// </summary>
			public string LoadRawInfo(Byte[] buf, int dataOffset, int dataSize) {
				String retStr = null;
				//по коду функции он может угадать, что это первый по чёсности ответ 
				int retPos;
				if (buf[dataOffset] == 0x14 && buf[dataOffset + 1] == 0x20
						&& buf[dataOffset + 8] == 0xff
						&& (retPos = Array.IndexOf(buf, value: (byte)0x00, startIndex: dataOffset + 9)) > (dataOffset + 9)) {
					m_IdStr = Encoding.GetEncoding(1251).GetString(buf, (dataOffset + 9), (retPos - (dataOffset + 9)));
					Convert8BytesBlock cvt = new Convert8BytesBlock();
					// Bytes at offsets 7 down to 2 go into Byte0..Byte5 in reversed order; the
					// resulting QWord0 becomes the serial number.
					cvt.Byte0 = buf[dataOffset + 7];
					cvt.Byte1 = buf[dataOffset + 6];
					cvt.Byte2 = buf[dataOffset + 5];
					cvt.Byte3 = buf[dataOffset + 4];

					cvt.Byte4 = buf[dataOffset + 3];
					cvt.Byte5 = buf[dataOffset + 2];

					int versionNameStartPos = m_IdStr.IndexOf(" v."); //short name = GFG
					if (versionNameStartPos > 0) {
						ServerIdValues = new String[4, 2];
						ServerIdValues[0, 0] = "Прибор";
						ServerIdValues[0, 1] = m_IdStr.Substring(0, versionNameStartPos);
						ServerIdValues[1, 0] = "Заводской номер";
						ServerIdValues[1, 1] = cvt.QWord0.ToString();
						ServerIdValues[2, 0] = "Версия ПО";
						ServerIdValues[2, 1] = m_IdStr.Substring(versionNameStartPos + 3);

						// Records the detected version text on the task for later use.
						this.m_ParamsMapVersionDetected = ServerIdValues[2, 1];
					}
				}
				else {
					retStr = "Неизвестный блок";
				}

				return retStr;
			}

			public GfgJalreliaReportDeviceInfo(SlaveDevice_UniModbus src,
					TransactionBeginEventDLG trBeginCallback,
					TransactionDoneEventDLG trDoneCallback, object tag = null)
				: base(src, trBeginCallback, trDoneCallback, tag) {
				// This task never uses the standard begin/done reporting, even when no callbacks
				// are given.
				this.EnableStandartReport_TrBegin = false;
				this.EnableStandartReport_TrDone = false;
			}

			#region Overrides HPTask_DevReport
			/// <summary>
			/// Step 0 builds the report slave id request and step 1 builds a read of the device
			/// clock. For any other step number no packet is built and 0 bytes are returned. A
			/// negative step counts as 0.
			/// </summary>
			public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf,
					out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out String trDescr) {
				int res = 0;
				int trn = _trNumber;
				trDescr = null;
				_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
				int adduDataSize = 0;
				_FirstAnswerBlockSize = 0;
				if (trn < 0) trn = 0;
				SlaveDevice_UniModbus SlDev_Asc = (SlaveDevice_UniModbus)this.TaskSource;
				bool makeOk = false;
				if (trn == 0) {
					makeOk = SlDev_Asc.MakeADU_ReportSlaveId(globalTickMS, sndBuf, ref adduDataSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = "Запрос сведений об устройстве...";
				}
				if (trn == 1) {
					Device_GFG_VRG SlDev_LP = (Device_GFG_VRG)this.TaskSource;
					makeOk = SlDev_Asc.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref adduDataSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, SlDev_LP.Var_DeviceDateTime);
					trDescr = "Запрос даты/времени по устройству...";
				}
				if (makeOk)
					res = adduDataSize;
				return res;
			}
			public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf,
					int sendedBytes, byte[] rcvBuf, int receivedBytes) {
				SlaveDevice_UniModbus SlDev_Asc = (SlaveDevice_UniModbus)this.TaskSource;
				TransactionResult trRes = TransactionResult.Undefined;
				// NoAnswer is preset for an empty reply; the answer checks below then overwrite it
				// for steps 0 and 1.
				if (receivedBytes == 0) {
					trRes = TransactionResult.NoAnswer;
				}
				if (newTrNumber == 0) {
					trRes = SlDev_Asc.CheckAnswerPacket_SingleSlaveVar(sndBuf, sendedBytes, rcvBuf, receivedBytes,
																																		 null, this);
					if (trRes == TransactionResult.Done) {
						// The payload starts two bytes past the PDU offset, after the function
						// code and the byte count.
						LoadRawInfo(rcvBuf, SlDev_Asc.PDUOffset + 2, rcvBuf[SlDev_Asc.PDUOffset + 1]);
					}
				}
				if (newTrNumber == 1) {
					Device_GFG_VRG SlDev_Ve = (Device_GFG_VRG)this.TaskSource;
					trRes = SlDev_Ve.LoadDataFromBuf_TSAFE(SlDev_Ve.Var_DeviceDateTime, globalTickMS,
																														sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					// The clock is copied even if the load failed; the table row is added only if
					// the identification parse succeeded.
					this.m_DateTimeByDevice = SlDev_Ve.Var_DeviceDateTime.VariableValue;

					// ServerIdValues is set only when the identification text contained " v.", so
					// the date/time row is filled only if that parse succeeded.
					if (ServerIdValues != null) {
						ServerIdValues[3, 0] = "Дата/время по прибору";
						ServerIdValues[3, 1] = m_DateTimeByDevice.ToString();
					}
				}

				// On success the retry count resets and the step advances from 0 to 1, while 1
				// ends the task with -1. Any failure other than Undefined counts toward the limit
				// of 1, so it ends the task at once.
				if (trRes == TransactionResult.Done) {
					m_retryCnt = 0;

					if (newTrNumber == 1) newTrNumber = -1;
					else newTrNumber++;
				}
				else if (trRes != TransactionResult.Undefined) {
					m_retryCnt++;
					if (m_retryCnt >= m_MaxRetriesHPTr) {
						newTrNumber = -1;
					}
				}
				return trRes;
			}
			#endregion
		}

		/// <summary>
		/// Основное расширение класса
		/// </summary>
		internal class MyArchiveDataVariables {
			public SlaveVar_Integer Addr1;
			public SlaveVar_Integer Addr2;
			public SlaveVar_Integer Addr3;
			public SlaveVar_DateTime m_RecordDTVar;
			public SlaveVar_Float Vr;
			public SlaveVar_Float Vс;
			public SlaveVar_Float Vvost_r;
			public SlaveVar_Float Vvost_с;
			public SlaveVar_Float Vsum_r;
			public SlaveVar_Float Vsum_с;
			public SlaveVar_Float T_C;
			public SlaveVar_Float P_MPa;
			public SlaveVar_Float Ksg;
			public SlaveVar_Float Kper;
			public SlaveVar_Integer AlarmCode;
			public SlaveVar_Integer cnt_has;
			public SlaveVar_Integer[] timeNS;
		}

		// Archive record read used by BeginReadFirst/NextArchiveRecord. It has three steps: 0
		// writes the channel (skipped when m_ChannelNumVar is null), 1 writes the requested
		// date/time, and 2 reads the whole record group. Step numbers must match between
		// WriteCommandToSndBuf and ProcessAnswer.
		internal class MyHPTask_ReadSingleArchRecord_Impl : HPTask_ReadSingleArchRecord_Generic {
			internal override Int32? MaxTransactionsCount { get { return 3; } }

			#region Vars
			/// <summary>
			/// With a limit of 1, the first NoAnswer ends the task. A ProtocolException ends it
			/// only on the second occurrence.
			/// </summary>
			private readonly int m_MaxRetriesHPTr = 1;

			//Для всех устройств

			public SlaveVar_DateTime m_RequestDTVar;
			public SlaveVar_DateTime m_RecordDTVar;
			public SlaveVar_Integer m_ChannelNumVar;

			//объекты для локальных обработок
			public SlaveVar_Integer Addr1;
			public SlaveVar_Integer Addr2;
			public SlaveVar_Integer Addr3;
			public SlaveVar_Float Vr;
			public SlaveVar_Float Vс;
			public SlaveVar_Float Vvost_r;
			public SlaveVar_Float Vvost_с;
			public SlaveVar_Float Vsum_r;
			public SlaveVar_Float Vsum_с;
			public SlaveVar_Float T_C;
			public SlaveVar_Float P_MPa;
			public SlaveVar_Float Ksg;
			public SlaveVar_Float Kper;
			public SlaveVar_Integer AlarmCode;
			public SlaveVar_Integer cnt_has;
			public SlaveVar_Integer timeNS_0;
			public SlaveVar_Integer timeNS_1;
			public SlaveVar_Integer timeNS_2;
			public SlaveVar_Integer timeNS_3;
			public SlaveVar_Integer timeNS_4;
			public SlaveVar_Integer timeNS_5;
			public SlaveVar_Integer timeNS_6;
			public SlaveVar_Integer timeNS_7;
			public SlaveVar_Integer timeNS_8;
			public SlaveVar_Integer timeNS_9;
			public SlaveVar_Integer timeNS_10;
			public SlaveVar_Integer timeNS_11;
			public SlaveVar_Integer timeNS_12;

			//Если перешли на простое округление, то нельзя сейчас (и не могли никогда) узнать, округлено было N2 или N3 при вычислении информации.
			//Так как архив и расчеты по нему выполняет прибор, а не программа.
			//Такое вот приближённое решение
			public readonly int VolumePrecisionN;
			public readonly string VolumePrecisionStr;
			#endregion

			#region Overrides
			/// <summary>
			/// Marks the device busy for the whole task; ProcessAnswer clears the flag once the
			/// step number goes negative.
			/// </summary>
			public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, Byte[] sndBuf,
					out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out String trDescr) {

				int res = 0;
				int trn = _trNumber;
				TaskSource.m_DeviceBusy = true;
				trDescr = null;
				_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS; //Setup this value if changing for all transactions!!!
				int adduDataSize = 0;
				_FirstAnswerBlockSize = 0;
				if (trn < 0)
					trn = 0;

				bool writeOk = false;
				// Without a channel variable, step 0 becomes step 1, so the first packet is the
				// date/time write.
				if ((trn == 0) && (m_ChannelNumVar == null))
					trn = 1;
				if (trn == 0) {
					// The channel number is narrowed to UInt16 before it is written to the word
					// register.
					adduDataSize = TaskSource.MakeADU_WriteVariable(m_ChannelNumVar, (UInt16)(ChannelNum), sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = String.Format("Переключение канала архивирования на {0}...", ChannelNum);
					writeOk = (adduDataSize != 0);
				}
				if (trn == 1) {
					adduDataSize = TaskSource.MakeADU_WriteVariable(m_RequestDTVar, RequestedRecordDateTime, sndBuf,
																	ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = String.Format("Запись даты/времени запрашиваемой записи ({0})...", RequestedRecordDateTime);
					writeOk = (adduDataSize != 0);
				}
				if (trn == 2) {
					writeOk = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref adduDataSize,
																			 ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, this.SingleRecGroupOfVariables);
					trDescr = "Чтение данных архива...";
					// The record read gets 10 s instead of the 4 s default because it reads the
					// whole record in one request.
					_MaxWaitAnswer_MS = 10000;
				}
				if (writeOk)
					res = adduDataSize;
				return res;
			}

			/// <param name="newTrNumber">Получает номер транзакции в обработке. Выставляет новый номер.
			/// Для того, что бы использовать несколько транзакций на одну комплексную задачу.
			/// Если -1, то транзакция завершена.</param>
			/// <param name="sndBuf"></param>
			/// <param name="sendedBytes"></param>
			/// <param name="rcvBuf"></param>
			/// <param name="receivedBytes"></param>
			public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, Byte[] sndBuf,
					int sendedBytes, Byte[] rcvBuf, int receivedBytes) {

				TransactionResult trRes = TransactionResult.Undefined;
				if (receivedBytes == 0) {
					trRes = TransactionResult.NoAnswer;
				}
				// Repeats the step skip from WriteCommandToSndBuf so that the answer is matched to
				// the packet that was actually sent.
				if ((newTrNumber == 0) && (m_ChannelNumVar == null))
					newTrNumber = 1; //Пропустить первую(0) транзакцию, если канал не задавался.
				switch (newTrNumber) {
					case 0: {
							trRes = TaskSource.LoadDataFromBuf_TSAFE(m_ChannelNumVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
						}
						break;
					case 1: {
							trRes = TaskSource.LoadDataFromBuf_TSAFE(m_RequestDTVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
						}
						break;
					case 2: {
							trRes = TaskSource.LoadDataFromBuf_TSAFE(this.SingleRecGroupOfVariables, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
							if (trRes == TransactionResult.Done) {
								// The read date/time is taken from the record only when the record
								// was requested by date, that is when no record number was given.
								if (RequestedRecordNumber == null) {
									this.ReadedRecordDateTime = m_RecordDTVar.VariableValue;
								}
							}
						}
						break;
				}
				// After a successful read in step 2 the step number becomes -1, which ends the
				// task; after steps 0 and 1 it advances by one.
				if (trRes == TransactionResult.Done) {
					m_retryCnt = 0;

					//Переходим к следующей транзакции
					if (newTrNumber == 2)
						newTrNumber = -1;
					else
						newTrNumber++;
				}
				else if (trRes != TransactionResult.Undefined) {
					m_retryCnt++;
					// NoAnswer ends the task once the count reaches 1, and ProtocolException once
					// it exceeds 1. Other results retry the same step.
					if (((trRes == TransactionResult.NoAnswer) && (m_retryCnt >= m_MaxRetriesHPTr))
							|| ((trRes == TransactionResult.ProtocolException) && (m_retryCnt > 1))) {
						newTrNumber = -1;
					}
				}

				// Clears the busy flag set in WriteCommandToSndBuf when the task finishes, whether
				// it succeeded or gave up.
				if (newTrNumber < 0) {
					TaskSource.m_DeviceBusy = false;
				}
				return trRes;
			}
			#endregion

			/// <summary>
			/// Первоначальный конструктор. Создаёт объект передачи данных
			/// </summary>
			/// <param name="src"></param>
			/// <param name="recordType"></param>
			/// <param name="RecordDT"></param>
			public MyHPTask_ReadSingleArchRecord_Impl(SlaveDevice_v3
					src, bool isFirstRecordRequested,
					ArchiveTypeEnum recordType, UInt32? channelNum, DateTime RecordDT,
					TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
				: base(src, recordType, channelNum, RecordDT, trBeginCallback, trDoneCallback,
					isFirstRecordRequested ? (Int32?)3 : null, tag) {
				// The base gets 3 only for a first-record request and null otherwise. The source
				// is cast to this device to reach its archive registers.
				Device_GFG_VRG asSrc = src as Device_GFG_VRG;

				// Only a first-record request with an explicit channel writes the channel
				// register; follow-up reads keep the channel already selected.
				if (isFirstRecordRequested && channelNum != null)
				{ m_ChannelNumVar = asSrc.Var_ArchNumber; }

				// The task may live for 15 seconds.
				TaskMaxTimeToLife_Sec = 15;
				m_RequestDTVar = asSrc.Var_ArchRecordDateTime;
				// Finds the record's own date/time variable by its HisData_RecordDateTime flag and
				// stops at the first match.
				for (int i = 0; i < this.SingleRecVariables.Count; i++) {
					if (this.SingleRecVariables[i] is SlaveVar_DateTime
							&& ((this.SingleRecVariables[i].SpecialApplicable & SpecialApplicableOfSlaveVar.HisData_RecordDateTime) == SpecialApplicableOfSlaveVar.HisData_RecordDateTime)) {
						this.m_RecordDTVar = (SlaveVar_DateTime)this.SingleRecVariables[i];
						break;
					}
				}
			}
		}

		// Archive record read for the universal report. Steps 0 and 1 write the channel and the
		// date/time as in the other task. Each later step reads one subgroup of the record
		// variables, so the step count grows with the number of subgroups.
		internal class MyHPTask_ReadSingleArchRecord_UniImpl : HPTask_ReadSingleArchRecord_UniReport {

			//Для всех устройств

			public SlaveVar_DateTime m_RequestDTVar;
			public SlaveVar_DateTime m_RecordDTVar;
			public SlaveVar_Integer m_ChannelNumVar;

			/// <summary>
			/// This task allows two NoAnswer results before giving up.
			/// </summary>
			private readonly int m_MaxRetriesHPTr = 2;

			//объекты для локальных обработок
			public Device_GFG_VRG.MyArchiveDataVariables MyArchiveDataRecord;

			/// <summary>
			/// For example, with 3 subgroups the steps run from 0 to 4, and 5 transactions are
			/// counted.
			/// </summary>
			internal override Int32? MaxTransactionsCount { get { return 2 + SubGroupReadTaskList.Count; } }

			#region Overrides HP_UniReportTask-specific stuff

			public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, Byte[] sndBuf,
					out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out String trDescr) {

				int res = 0;
				int trn = _trNumber;
				TaskSource.m_DeviceBusy = true;
				trDescr = null;
				_MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS; //Setup this value if changing for all transactions!!!
				int adduDataSize = 0;
				_FirstAnswerBlockSize = 0;
				if (trn < 0)
					trn = 0;

				bool writeOk = false;
				if ((trn == 0) && (m_ChannelNumVar == null))
					trn = 1;
				if (trn == 0) {
					adduDataSize = TaskSource.MakeADU_WriteVariable(m_ChannelNumVar, (UInt16)(ChannelNum), sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = String.Format("Переключение канала архивирования на {0}...", ChannelNum);
					writeOk = (adduDataSize != 0);
				}
				if (trn == 1) {
					adduDataSize = TaskSource.MakeADU_WriteVariable(m_RequestDTVar, RequestedRecordDateTime, sndBuf,
																	ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
					trDescr = String.Format("Запись даты/времени запрашиваемой записи ({0})...", RequestedRecordDateTime);
					writeOk = (adduDataSize != 0);
				}
				// Step n reads subgroup n - 2, so step 2 reads the first subgroup.
				if (trn >= 2) {
					writeOk = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref adduDataSize,
						ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, SubGroupReadTaskList[trn - 2]);
					trDescr = "Чтение данных архива...";
					_MaxWaitAnswer_MS = 10000;
				}
				if (writeOk)
					res = adduDataSize;
				return res;
			}

			/// <param name="newTrNumber">Получает номер транзакции в обработке. Выставляет новый номер.
			/// Для того, что бы использовать несколько транзакций на одну комплексную задачу.
			/// Если -1, то транзакция завершена.</param>
			/// <param name="sndBuf"></param>
			/// <param name="sendedBytes"></param>
			/// <param name="rcvBuf"></param>
			/// <param name="receivedBytes"></param>
			public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, Byte[] sndBuf,
					int sendedBytes, Byte[] rcvBuf, int receivedBytes) {

				TransactionResult trRes = TransactionResult.Undefined;
				if (receivedBytes == 0) {
					trRes = TransactionResult.NoAnswer;
				}
				if ((newTrNumber == 0) && (m_ChannelNumVar == null))
					newTrNumber = 1; //Пропустить первую(0) транзакцию, если канал не задавался.
				if (newTrNumber == 0) {
					trRes = TaskSource.LoadDataFromBuf_TSAFE(m_ChannelNumVar, globalTickMS,
						sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
				}
				if (newTrNumber == 1) {
					trRes = TaskSource.LoadDataFromBuf_TSAFE(m_RequestDTVar, globalTickMS,
						sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
				}
				if (newTrNumber >= 2) {
					trRes = TaskSource.LoadDataFromBuf_TSAFE(this.SubGroupReadTaskList[newTrNumber - 2], globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
					if (trRes == TransactionResult.Done) {
						// Updated after every subgroup read; the final value is set again when the
						// last subgroup finishes.
						this.ReadedRecordDateTime = m_RecordDTVar.VariableValue;
					}
				}
				if (trRes == TransactionResult.Done) {
					m_retryCnt = 0;

					//Переходим к следующей транзакции
					if (newTrNumber == (2 + SubGroupReadTaskList.Count - 1)) {
						// DateTime.MinValue stands for a record whose date/time variable was not
						// found or did not load.
						if (m_RecordDTVar != null && m_RecordDTVar.IsLoaded) {
							this.ReadedRecordDateTime = m_RecordDTVar.VariableValue;
						}
						else {
							this.ReadedRecordDateTime = DateTime.MinValue;
						}
						newTrNumber = -1;
					}
					else
						newTrNumber++;
				}
				else if (trRes != TransactionResult.Undefined) {
					m_retryCnt++;
					// NoAnswer ends the task when the count reaches 2, and ProtocolException when
					// it exceeds 1.
					if (((trRes == TransactionResult.NoAnswer) && (m_retryCnt >= m_MaxRetriesHPTr))
							|| ((trRes == TransactionResult.ProtocolException) && (m_retryCnt > 1))) {
						newTrNumber = -1;
					}
				}

				if (newTrNumber < 0) {
					TaskSource.m_DeviceBusy = false;
				}
				return trRes;
			}

			#endregion

			/// <summary>
			/// Volumes in this task are always formatted with two decimals.
			/// </summary>
			public readonly int VolumePrecisionN = 2;
			public readonly string VolumePrecisionStr = "N2";

			public MyHPTask_ReadSingleArchRecord_UniImpl(
				SlaveDevice_v3 src, HPTask_ReadSingleArchRecord_UniReport _PrevReadArchRecordTask,
				ArchiveTypeEnum _ArchRecordType, UInt32 channelNum, DateTime _RequestedRecordDateTime,
				TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
				: base(src, _PrevReadArchRecordTask, _ArchRecordType, channelNum, _RequestedRecordDateTime, trBeginCallback, trDoneCallback, tag: tag) {
				Device_GFG_VRG asSrc = src as Device_GFG_VRG;

				// Only the first task of a series, the one with no previous task, writes the
				// channel register.
				if (_PrevReadArchRecordTask == null)
				{ m_ChannelNumVar = asSrc.Var_ArchNumber; }

				// Reuses the previous task's variable list and container, so the series shares one
				// set of record variables instead of building it again.
				if (_PrevReadArchRecordTask is MyHPTask_ReadSingleArchRecord_UniImpl) {
					//Оптимизирующий вариант, для исключения коллекционной копии
					SingleRecVariables = (_PrevReadArchRecordTask as MyHPTask_ReadSingleArchRecord_UniImpl).SingleRecVariables;
					MyArchiveDataRecord = (_PrevReadArchRecordTask as MyHPTask_ReadSingleArchRecord_UniImpl).MyArchiveDataRecord;
				}
				else {
					object o;
					// The out value is the MyArchiveDataVariables container built together with
					// the list.
					SingleRecVariables = ((IHasArchivesAndReports)src).GetVariablesForArchiveRecord(_ArchRecordType, out o);
					MyArchiveDataRecord = (Device_GFG_VRG.MyArchiveDataVariables)o;
				}
				TaskMaxTimeToLife_Sec = 15;
				m_RequestDTVar = asSrc.Var_ArchRecordDateTime;
				for (int i = 0; i < this.SingleRecVariables.Count; i++)
				{
					if (this.SingleRecVariables[i] is SlaveVar_DateTime
							&& ((this.SingleRecVariables[i].SpecialApplicable & SpecialApplicableOfSlaveVar.HisData_RecordDateTime) == SpecialApplicableOfSlaveVar.HisData_RecordDateTime)) {
						this.m_RecordDTVar = (SlaveVar_DateTime)this.SingleRecVariables[i];
						break;
					}
				}
				// Split into subgroups of at most 10 only after SingleRecVariables is set, since
				// the split is taken from that list. The result also sets MaxTransactionsCount.
				this.SubGroupReadTaskList = SubGroupReadTask.GetSubgroupsFromListOfVariables(src: src, maxGroupSize: 10, listOfVariables: this.SingleRecVariables);
			}

		}
	}
}
