/*
 * Serializable settings for data registration: the recording target (table, single file or
 * directory), how a run starts, run length, update period, compression and file naming. MakeClone
 * makes a member-by-member copy. PackToBytes and UnpackConnectionInfo pass the object to and from
 * bytes through ObjectSerializator.
 */
using System;

using System.Xml.Serialization;
using System.Management;

namespace GALDELIX.Forms
{
 [Serializable]
 internal class DataRegistratorSettings
 {
  public enum RegistrationModes
  {
   InTable,
   InSingleFile,
   InDirectory
  }

  public enum RunModes
  {
   Manual,
   AfterWaitTime,
   AfterSystemTime
  }

  public RegistrationModes RegistrationMode;
  public RunModes RunMode;

  /// <summary>
  /// Default run length is ten minutes.
  /// </summary>
  public TimeSpan RegDurationTime = new TimeSpan(0, 10, 0);
  public int UpdatePeriod_MSec = 5000;

  public bool CompressFiles_Zip;

  public TimeSpan StartDumpTime = new TimeSpan(0, 0, 0);
  /// <summary>
  /// Default wait before start is one minute.
  /// </summary>
  public TimeSpan TimeToStartDump = new TimeSpan(0, 1, 0);

  public string DumpFileName;
  public string DumpDirectory;

  public char FileCellsSpacer = ';'; // разделитель

  //*******************
  public DataRegistratorSettings MakeClone()
  {
   var clone = MemberwiseClone() as DataRegistratorSettings;

   // Empty strings become null in the clone, so a caller needs to test the clone's name and
   // directory only for null.
   clone.DumpFileName = string.IsNullOrEmpty(DumpFileName) ? null : DumpFileName;
   clone.DumpDirectory = string.IsNullOrEmpty(DumpDirectory) ? null : DumpDirectory;
   return clone;
  }


  public string RegistrationModeTxt
  {
   get
   {
    // The table label stays for InTable and for any value not listed below.
    string resStr = "Таблица";
    switch (RegistrationMode)
    {
     case RegistrationModes.InDirectory:
      resStr = "Каталог";
      break;

     case RegistrationModes.InSingleFile:
      resStr = "Файл";
      break;
    }
    return resStr;
   }
  }

  //**************************************************
  internal byte[] PackToBytes()
  {
   return ObjectSerializator.SerializeToBytes(this);
  }

  /// <summary> Восстановить инфо о подключении из массива байтов и вернуть полученный результат.
  /// На выходе - клон оригинального объекта pack
  /// </summary>
  internal static DataRegistratorSettings UnpackConnectionInfo(byte[] pack)
  {
   DataRegistratorSettings res = null;

   // A null pack gives null, and so does a deserialized object of another type.
   if (pack != null)
    res = ObjectSerializator.DeserializeFromBytes(pack) as DataRegistratorSettings;

   return res;
  }
  //конец
 }

}
