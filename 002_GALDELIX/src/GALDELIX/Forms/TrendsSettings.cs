using System;

using System.Xml.Serialization;
using System.Management;

namespace GALDELIX.Forms
{
 [Serializable]
 internal class TrendsSettings
 {
  /// <summary>
  /// Defaults are a 10-minute plot window and a 5-second update period.
  /// </summary>
  public TimeSpan PlotsWindowTime = new TimeSpan(0, 10, 0);
  public int UpdatePeriod_MSec = 5000;

  //*******************
  public TrendsSettings MakeClone()
  {
   // A shallow copy is a full copy here, since both fields are value types.
   var clone = MemberwiseClone() as TrendsSettings;

   return clone;
  }

  //**************************************************
  internal byte[] PackToBytes()
  {
   return ObjectSerializator.SerializeToBytes(this);
  }

  /// <summary> Восстановить инфо о подключении из массива байтов и вернуть полученный результат.
  /// На выходе - клон оригинального объекта pack
  /// </summary>
  internal static TrendsSettings UnpackConnectionInfo(byte[] pack)
  {
   TrendsSettings res = null;

   // Returns null both for a null pack and for bytes holding another type.
   if (pack != null)
    res = ObjectSerializator.DeserializeFromBytes(pack) as TrendsSettings;

   return res;
  }
  //конец
 }
}
