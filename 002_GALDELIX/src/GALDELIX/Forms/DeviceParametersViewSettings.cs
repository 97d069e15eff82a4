using System;

using System.Xml.Serialization;
using System.Management;

using GALDELIX.DataIO;

namespace GALDELIX.Forms
{
 /// <summary>
 /// Stored as JalvoZaSettings.s_ParamsView, and its PasswordCacheMode is exposed through
 /// JalvoZaSettings.PasswordCacheMode. Renaming fields changes saved data.
 /// </summary>
 [Serializable]
 internal class DeviceParametersViewSettings
 {
  public PasswordCacheModeEnum PasswordCacheMode;
  public bool ReadGroupAfterClick = true; // Автоматически запускать считывание параметра после нажатия мыши

  public bool UseReadParamsAfterClick = true; // Автоматически запускать считывание параметра после нажатия мыши

  public bool ClearVariablesValues_OnBeginRead = false; // очищать все прочитанные значения перед каждым началом считывания

  public SoftwareApplicationEnum LastApplicable = SoftwareApplicationEnum.CommercialUser;

  //**************************************************
  internal byte[] PackToBytes()
  {
   return ObjectSerializator.SerializeToBytes(this);
  }

  /// <summary> Восстановить инфо о подключении из массива байтов и вернуть полученный результат.
  /// На выходе - клон оригинального объекта pack
  /// </summary>
  internal static DeviceParametersViewSettings UnpackConnectionInfo(byte[] pack)
  {
   DeviceParametersViewSettings res = null;

   // Returns null both for a null pack and for bytes holding another type.
   if (pack != null)
    res = ObjectSerializator.DeserializeFromBytes(pack) as DeviceParametersViewSettings;

   return res;
  }
 }
}
