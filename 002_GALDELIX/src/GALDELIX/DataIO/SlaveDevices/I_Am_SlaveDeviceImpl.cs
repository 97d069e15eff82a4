using System;
using GALDELIX.DataIO;
using GALDELIX.DataIO.Communications;

namespace GALDELIX.DataIO.SlaveDevices {

	/// <summary>
	/// Основной аттрибут, который отмечает класс, как определение слейв-устройства.
	/// И описывает конструктор.
	/// </summary>
	/// <remarks>
	/// Каждое слейв-устройство должно объявлять свой конструктор с параметрами соответственно описанным в данной структуре.
	/// И это уже требует того, что бы этот конструктор был где-то описан.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class I_Am_SlaveDeviceImpl :
		Attribute,
		I_Am_SlaveDeviceMainAttribute {
		private string m_Template_DeviceName;
		private Type[] m_ParentSlaveDeviceType;
		private AvailableDevicesFamiliesEnum m_Template_DeviceFamily;
		private FeaturesFlagsEnum m_Features;
		private byte[] m_FWArray_IdBlock;

		/// <summary>
		/// Простой конструктор. Устанавливает все свойства в null или в дефолтные значения
		/// </summary>
		public I_Am_SlaveDeviceImpl() {
			// TemplateFullDeviceName stays null unless set by name in the attribute usage;
			// ToString then shows "--UnDefined--".
			TemplateFullDeviceName = null;
			TemplateDeviceName = null;
			ParentSlaveDeviceType = null;
			TemplateDeviceFamily = AvailableDevicesFamiliesEnum.Other;
			Features = FeaturesFlagsEnum.None;
		}

		public I_Am_SlaveDeviceImpl(
			Type parent,
			AvailableDevicesFamiliesEnum family,
			string deviceName
		)
			: this() {
			// A single parent is wrapped in a one-element array; a null parent leaves
			// ParentSlaveDeviceType null, not empty.
			m_ParentSlaveDeviceType = parent == null ? null : new Type[] { parent };
			m_Template_DeviceFamily = family;
			m_Template_DeviceName = deviceName;
		}

		public I_Am_SlaveDeviceImpl(
			Type parent,
			AvailableDevicesFamiliesEnum family,
			string deviceName,
			FeaturesFlagsEnum features
		)
			: this(parent, family, deviceName) {
			// Set after the three-argument chain has run, so it overrides the None written by the
			// parameterless constructor.
			Features = features;
		}

		/// <summary>
		/// All optional parameters forward to the five-argument constructor; availableFWs is
		/// accepted but not passed on, so it has no effect on the descriptor.
		/// </summary>
		public I_Am_SlaveDeviceImpl(
			Type parent = null,
			AvailableDevicesFamiliesEnum family = AvailableDevicesFamiliesEnum.Other,
			string deviceName = null,
			Type[] availableFWs = null,
			FeaturesFlagsEnum features = FeaturesFlagsEnum.None,
			byte[] idRecordBytes = null
		)
			: this(parent, family, deviceName, features, idRecordBytes) {
		}

		/// <summary>
		/// Конструктор для задания уже готовых блоков информации об устройстве. 
		/// Полностью задаёт этот объект-дескриптор, без обращения к юнит-тестам из тестовой сборки.
		/// </summary>
		/// <param name="parent">Предок</param>
		/// <param name="family">Семейство устройства</param>
		/// <param name="deviceName">Имя устройства</param>
		/// <param name="features">Возможности устройства</param>
		/// <param name="idRecordBytes">
		/// Блок с секцией байтов FrameDefine_IdentifyResponse,
		/// и после него уже, в том же массиве байтов, сам блок доп. информации от устройства тип PDU = 0x12 ReportSlaveId.
		/// Именно в том формате, в котором он приходит от устройства.
		/// Начиная с Packet.Segment_Address потом Segment_FC и далее все байты.
		/// Контрольная сумма отбрасывается.
		/// </param>
		public I_Am_SlaveDeviceImpl(
			Type parent,
			AvailableDevicesFamiliesEnum family,
			string deviceName,
			FeaturesFlagsEnum features,
			byte[] idRecordBytes
		)
			: this(parent, family, deviceName, features) {
			// A null or empty block leaves m_FWArray_IdBlock null, so FW_ReportTable_HashCode
			// returns null rather than an empty array.
			if (idRecordBytes == null || idRecordBytes.Length == 0)
				return;
			// The array is stored by reference, so later changes by the caller show through
			// FW_ReportTable_HashCode.
			m_FWArray_IdBlock = idRecordBytes;
		}

		/// <summary>
		/// База для наименования устройства.
		/// Набор будет как минимум содержать Model (например Микро Цифробит) плюс еще возможны значения Modification, Version
		/// </summary>
		string I_Am_SlaveDeviceMainAttribute.TemplateDeviceName {
			// The explicit interface members read the same fields as the public properties, so
			// setting a public property also changes what the interface returns.
			get { return this.m_Template_DeviceName; }
		}

		/// <summary>
		/// На основании этого типа можно получить информацию и о классе предка
		/// </summary>
		Type[] I_Am_SlaveDeviceMainAttribute.ParentSlaveDeviceType {
			get { return this.m_ParentSlaveDeviceType; }
		}

		AvailableDevicesFamiliesEnum I_Am_SlaveDeviceMainAttribute.TemplateDeviceFamily {
			get { return m_Template_DeviceFamily; }
		}

		FeaturesFlagsEnum I_Am_SlaveDeviceMainAttribute.Features {
			get { return m_Features; }
		}

		byte[] I_Am_SlaveDeviceMainAttribute.FW_ReportTable_HashCode {
			get { return m_FWArray_IdBlock; }
		}

		/// <summary>
		/// Это полное, закрывающее имя устройства.
		/// По идее не имеет смысла его менять, хотя в актуальных версиях программы, нужный метод есть для этого.
		/// </summary>
		public string TemplateFullDeviceName { get; set; }

		/// <summary>
		/// База для наименования устройства.
		/// Набор будет как минимум содержать Model (например Микро Цифробит) плюс еще возможны значения Modification, Version
		/// </summary>
		public string TemplateDeviceName {
			get { return this.m_Template_DeviceName; }
			set {
				this.m_Template_DeviceName = value;
			}
		}

		/// <summary>
		/// На основании этого типа можно получить информацию и о классе предка
		/// </summary>
		public Type[] ParentSlaveDeviceType {
			get { return m_ParentSlaveDeviceType; }
			set { m_ParentSlaveDeviceType = value; }
		}

		/// <summary>
		/// Семейство или серия устройства
		/// </summary>
		/// <remarks>
		/// Таким способом можно объединить какой-то набор устройств, которые, возможно, уже по своему составу могут объединяться
		/// по типу применения AvailableDevicesApplicableEnum
		/// </remarks>
		public AvailableDevicesFamiliesEnum TemplateDeviceFamily {
			get { return m_Template_DeviceFamily; }
			set { m_Template_DeviceFamily = value; }
		}

		/// <summary>
		/// Особые флаги, описывающие устройство
		/// </summary>
		public FeaturesFlagsEnum Features {
			get { return m_Features; }
			set { m_Features = value; }
		}

		/// <summary>
		/// Only the full name is shown, so two attributes with the same or no full name print
		/// identically.
		/// </summary>
		public override string ToString() {
			return "I_Am_SlaveDevice constructor Attribute: " + (TemplateFullDeviceName ?? "--UnDefined--");
		}
	}
}
