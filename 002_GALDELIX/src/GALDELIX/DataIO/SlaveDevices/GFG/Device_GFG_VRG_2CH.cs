/*
 * Defines the two-channel variant of the GFG volume-computer device. The attribute registers it in
 * the GFG family with its name, an empty type list and flags for firmware auto-identification and
 * an info report. The constructor offers channels 0 and 1. Loading the 2015 parameter map adds the
 * archive-count setting for the producer only. It also adds a read/write word group with an
 * "Active channel" enum, so the device's active channel can be switched.
 */
using System;
using System.Collections.Generic;

namespace GALDELIX.DataIO.SlaveDevices.GFG
{
    [I_Am_SlaveDeviceImpl(typeof(Device_GFG_VRG_2CH),
                          AvailableDevicesFamiliesEnum.Group_GFG,
                          C_DeviceName_2CH,
                          new Type[] { },
                          FeaturesFlagsEnum.AutoIdentificateFWVer | FeaturesFlagsEnum.HasDeviceInfoReport)]
    class Device_GFG_VRG_2CH : Device_GFG_VRG
    {
#region Конструкторы
        internal const string C_DeviceName_2CH = "Вычислитель объёма GFG (2 канала)";
        // These texts label both the channel list and the active-channel enum choices, so editing
        // one changes both places.
        internal static string S_Channel_0_Text = "Канал 1";
        internal static string S_Channel_1_Text = "Канал 2";

        public Device_GFG_VRG_2CH()
            : base(C_DeviceName_2CH, 
                   "РШ GFG (2 канала)")
        {
            mp_AvailableChannels = new KeyValuePair<uint, String>[]
            {
                new KeyValuePair<uint, String>(0, S_Channel_0_Text),
                new KeyValuePair<uint, String>(1, S_Channel_1_Text)
            };
        }
#endregion Конструкторы

        protected override void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp)
        {
            // Base loading runs first, and the additions below extend the variable set it builds.
            base.LoadVersion_2015(verID, swApp);
            if (OnlyForProducer)
                m_CommonSettings.AddVariable(Var_ArchCount);
            // The group uses Var_ArchNumber's segment, and the enum uses its linear address and
            // byte order. The active-channel selector therefore sits at the register the
            // archive-number variable occupies.
            var g = new GroupOfVariables(SegmentCellType.Word, (ushort)Var_ArchNumber.Segment, "Управление каналами");
            g.SetReadWriteAccess(true, true);
            g.CellStoreType = SegmentCellType.Word;
            // Stored as a signed 16-bit value labelled with the same two channel texts that the
            // constructor pairs with channels 0 and 1.
            g.AddVariable(new SlaveVar_Enums(Var_ArchNumber.LinearBeginAddress,
                                       SlaveVar_Enums.ValueTypes.SignedInt16,
                                       Var_ArchNumber.BytesOrder,
                                       "Активный канал", 0, S_Channel_0_Text, S_Channel_1_Text));
            GroupsOfVariables.Add(g);
        }
    }
}
