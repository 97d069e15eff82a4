/*
 * Defines a hidden serial-only Modbus slave device profile. The constructor sets serial speeds,
 * unit ID 0x10, a 500 ms answer timeout, 100-cell transaction limits and one firmware entry.
 * LoadVersion_2015 builds the writable variables: an added-pressure setting, plus a UInt16 debug
 * switch and a Float32 debug value for each of flow, temperature and pressure, all read from word
 * cells in big-endian order.
 */
using System;
using System.Collections.Generic;



namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>
    /// Устройство УЗПР UFG спецверсия Small
    /// </summary>
	internal class Device_UFG_Seva_Small : SlaveDevice_UniModbus
	{
		internal const string C_DeviceName = "УЗПР UFG спецверсия";
		private static readonly SlaveVar_Float.ValueTypes S_Float32Type = SlaveVar_Float.ValueTypes.Float32;
		private static readonly BytesOrder S_BytesOrder64 = BytesOrder.BE8_87654321;
		private static readonly BytesOrder S_BytesOrder32 = BytesOrder.BE4_4321;
		private static readonly BytesOrder S_BytesOrder16 = BytesOrder.BE2_21;
        internal SlaveVar_Float Settings_Pbar_MPa;
		internal SlaveVar_Integer Debug_Qwr_On, Debug_T_On, Debug_Pabs_On;
		internal SlaveVar_Float DebugValues_Qwr, DebugValues_T, DebugValues_Pabs;

        public Device_UFG_Seva_Small()
            : base(C_DeviceName, "ИСП UFG Small", 5, 5, null, 0, 0)
		{
			// Baud rates offered for the serial link, from 9600 to 115200.
			this.m_MySerialPortSpeeds = new int[] { 9600, 19200, 38400, 57600, 115200 };
			this.UseModbus_TCP = false;
			this.UnitID = 0x10;
			this.IOTimings.MaxWaitAnswer_MS = 500;

			this.m_MaxCellsToRead_OneTransaction = 100;
			this.m_MaxCellsToWrite_OneTransaction = 100;

			// The only supported firmware is "Small 1.0" with ID 1000, so index 0 below must point
			// at it.
			this.mp_SupportedFWVersions = new KeyValuePair<string, int>[] { 
						new KeyValuePair<string, int>("Small 1.0", 1000) };
			this.m_UsedFWverIndex = 0;
			base.IsHidden = true;
		}

		public override uint AddressesDiap
		{
			get
			{
				// Evaluates to 0xFF0000 (16711680), with only bits 16–23 set.
				return 0xFF << 16;
			}
		}
		/// <summary>
		/// Offers a physical COM port or a full clone channel, neither with an extra parameter
		/// string.
		/// </summary>
		public override KeyValuePair<IOChannelType, string>[] GetRemoteConnectionInfo()
		{
			return new KeyValuePair<IOChannelType, string>[] { 
				new KeyValuePair<IOChannelType, string>(IOChannelType.COM_ToSlave_PhysicalPort, null), 
				new KeyValuePair<IOChannelType, string>(IOChannelType.COM_ToSlave_FullClone, null) };
		}

		protected override void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp)
		{
			// Shared options for every variable: word cells, with 16-, 32- and 64-bit values all
			// in big-endian order.
			SlaveVariableInitOptions opt = new SlaveVariableInitOptions(SegmentCellType.Word, S_BytesOrder16, S_BytesOrder32, S_BytesOrder64);

			this.Settings_Pbar_MPa = new SlaveVar_Float(0x032198, S_Float32Type, opt, "Добавочное давление", "МПа", "N6");
			this.Settings_Pbar_MPa.SetReadWriteAccess(true, true);
			// Arguments are passed as strings in the order max, min, default, giving a range of
			// 0.080–0.110 MPa with a default of 0.101325.
			this.Settings_Pbar_MPa.SetMaxMinAndDefault("0.110", "0.080", "0.101325");

			this.Debug_Qwr_On = new SlaveVar_Integer(0x031003, SlaveVar_Integer.ValueTypes.UInt16, opt, "Режим отладки рабочего расхода");
			this.Debug_Qwr_On.SetReadWriteAccess(true, true);

			this.Debug_T_On = new SlaveVar_Integer(0x031007, SlaveVar_Integer.ValueTypes.UInt16, opt, "Режим отладки температуры");
			this.Debug_T_On.SetReadWriteAccess(true, true);

			this.Debug_Pabs_On = new SlaveVar_Integer(0x031008, SlaveVar_Integer.ValueTypes.UInt16, opt, "Режим отладки давления");
			this.Debug_Pabs_On.SetReadWriteAccess(true, true);

			this.DebugValues_Qwr = new SlaveVar_Float(0x03100A, SlaveVar_Float.ValueTypes.Float32, opt, "Отладочное значение рабочего расхода", "м³/ч", "G5");
			this.DebugValues_Qwr.SetReadWriteAccess(true, true);

			// A Float32 spans two words, so this value and the pressure value at 0x031014 sit next
			// to each other.
			this.DebugValues_T = new SlaveVar_Float(0x031012, SlaveVar_Float.ValueTypes.Float32, opt, "Отладочное значение температуры", "°C", "N2");
			this.DebugValues_T.SetReadWriteAccess(true, true);

			this.DebugValues_Pabs = new SlaveVar_Float(0x031014, SlaveVar_Float.ValueTypes.Float32, opt, "Отладочное значение давления", "МПа", "N6");
			this.DebugValues_Pabs.SetReadWriteAccess(true, true);
		} 
	}
}
