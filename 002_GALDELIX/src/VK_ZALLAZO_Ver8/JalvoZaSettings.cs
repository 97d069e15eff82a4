/*
 * Program settings stored as one compressed file under the user's roaming application-data folder.
 * SaveToRegistryOrFile serializes the whole object, nested settings objects included, with
 * BinaryFormatter through a Deflate stream into memory. It skips the write when the SHA-1 of the
 * result equals the caller's previous hash. LoadFromRegistryOrFile reads the file back through a
 * Deflate stream. PasswordCacheMode is stored inside the parameter-view settings, not in a field
 * of its own.
 */
using System;

using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Management;
using System.Reflection;

namespace VK_ZALLAZO_Ver8
{
 [Serializable]
 class JalvoZaSettings
 {
  public const int MaxLastEndPoints = 10;
  public const int MaxLastDeviceConnections = 20;

  public GALDELIX.DataIO.SoftwareApplicationEnum LastApplicable = GALDELIX.DataIO.SoftwareApplicationEnum.CommercialUser;

  public bool ConnectToLastDeviceAfterLoading = true;
  public bool ShowSelectApplicableDialog = true;

  
  public GALDELIX.DataIO.AvailableDevicesFamiliesEnum UsedDevicesFamily = GALDELIX.DataIO.AvailableDevicesFamiliesEnum.Group_UFG;
  public List<GALDELIX.DataIO.SlaveDeviceConnectionInfo> LastUfgDeviceConnectionsInfo2 = new List<GALDELIX.DataIO.SlaveDeviceConnectionInfo>();
  public GALDELIX.DataIO.SlaveDeviceConnectionInfo LastUfgDeviceConnectionInfo2;

  public List<string> LastEndPointsList = new List<string>();

  public bool ArchDataView_IsNextRowMode;

  public bool LoadAdditionalSerialPortsInfo;

  public string LastUsedPrinterStr;

  public GALDELIX.Forms.ProgramFormsSkin FormsSkinSettings = new GALDELIX.Forms.ProgramFormsSkin();
  public bool FormsSkinSettingsEnabled;

  // настройки окна регистрации данных
  public GALDELIX.Forms.DataRegistratorSettings RegistratorSettings = new GALDELIX.Forms.DataRegistratorSettings();

  public GALDELIX.Forms.DeviceParametersViewSettings s_ParamsView = new GALDELIX.Forms.DeviceParametersViewSettings();

  public GALDELIX.Forms.TrendsSettings s_TrendsSettings = new GALDELIX.Forms.TrendsSettings();

  public GALDELIX.Forms.PasswordCacheModeEnum PasswordCacheMode
  {
   get
   {
    return s_ParamsView.PasswordCacheMode;
   }
   set
   {
    s_ParamsView.PasswordCacheMode = value;

   }
  }

  public string LastSWVersion;
  /// <summary>
  /// Computed from the running assembly on each read, unlike LastSWVersion, which is stored.
  /// </summary>
  public string CurrentSWVersion
  {
   get
   {
    return GetMyAssemblyVersion();
   }
  }

  public bool LastConnectionsList_ShowGroups;
  public string LastConnectionsList_View = "Details";

  public int NoAnswersForYellowState;

  public string ModemConnectionInfoStr;

  
  static string GetMyAssemblyVersion()
  {
   return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
  }

  /// <summary>
  /// Получить полный путь к папке для сериализации настроек
  /// А как бонус - получить имя папки для сериализации настроек
  /// </summary>
  /// <returns></returns>
  static internal string GetMySerializedDataPath(string swSubTypeUId)
  {
   string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
   // An empty subtype id uses the "XG Viewer" folder directly; any other id gets its own subfolder
   // under "XGViewer".
   if (string.IsNullOrEmpty(swSubTypeUId))
   {
    return Path.Combine(basePath, "XG Viewer");
   }else
   {
    return Path.Combine(basePath, "XGViewer", swSubTypeUId);
   }
  }

  /// <summary>
  /// Получить полный путь, включая имя файла, которое используется для хранения настроек
  /// </summary>
  /// <returns></returns>
  static internal string GetMySerializedDataFullFileName(string swSubTypeUId)
  {
   string basePath = GetMySerializedDataPath(swSubTypeUId);

   return Path.Combine(basePath, @"xFGCymeNoSettings.xfgbin");
  }

  internal void SaveToRegistryOrFile(string _swSubTypeUId, string oldSettingsHashCode)
  {
   Stream stream = null;
   System.IO.Compression.DeflateStream zipStream = null;

   try
   {
    var memStream = new MemoryStream();
    // With leaveOpen false, closing zipStream also closes memStream; MemoryStream.ToArray still
    // works after that.
    zipStream = new System.IO.Compression.DeflateStream(memStream, System.IO.Compression.CompressionMode.Compress, false);


    // Set before serializing, so the saved data records the version that wrote it.
    LastSWVersion = GetMyAssemblyVersion();

    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
    serializer.Serialize(zipStream, this);
    zipStream.Flush();
    // Closing writes the final compressed block; without it, ToArray would return incomplete data.
    zipStream.Close();

    var bytesToWrite = memStream.ToArray();

    bool needToSave = true;

    if (!string.IsNullOrEmpty(oldSettingsHashCode))
    {
     var hasher = System.Security.Cryptography.SHA1.Create();
     // The hash is uppercase hex without dashes, and it is compared as an exact string with
     // oldSettingsHashCode.
     string newSettingsHashCode = BitConverter.ToString(hasher.ComputeHash(bytesToWrite)).Replace("-", string.Empty).ToUpper();

     needToSave = newSettingsHashCode != oldSettingsHashCode;
    }

    if (needToSave)
    {

     string settingsRootDir = GetMySerializedDataPath(_swSubTypeUId);
     if (!Directory.Exists(settingsRootDir))
     {
      Directory.CreateDirectory(settingsRootDir);
     }
    
     if (Directory.Exists(settingsRootDir))
     {
      // The directory is checked again because CreateDirectory may not have produced it; with no
      // directory, stream stays null and nothing is written.
      stream = System.IO.File.OpenWrite(GetMySerializedDataFullFileName(_swSubTypeUId));
     }


     if (stream != null)
     {
      stream.Write(bytesToWrite, 0, bytesToWrite.Length);
      stream.Flush();
     }
   }
   }catch (Exception ex)
   {
    // Any failure while serializing or writing is swallowed, and the method returns without
    // notice.
    var message = ex.Message;
   }
   finally
   {
    if (stream != null)
     stream.Close();
   }
  }

  /// <summary>
  /// Загрузить настройки из файла
  /// </summary>
  static internal JalvoZaSettings LoadFromRegistryOrFile(string swSubTypeUId, out string settingsHashCode)
  {
   JalvoZaSettings settings = null;
   Stream stream = null;
   System.IO.Compression.DeflateStream zipStream = null;

   // The out parameter is set first so that it holds a value on every return path.
   settingsHashCode = default(string);

   try
   {
    string settingsRootDir = GetMySerializedDataFullFileName(swSubTypeUId);
    // With no settings file, stream stays null and the method returns null.
    if (File.Exists(settingsRootDir ))
    {
     stream = File.OpenRead(settingsRootDir);
    }

    if (stream != null)
    {
     zipStream = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress, false);

     System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

     // The result is null if the file holds an object of another type.
     settings = serializer.Deserialize(zipStream) as JalvoZaSettings;

     zipStream.Close();
     zipStream = null;

     var hasher = System.Security.Cryptography.SHA1.Create();
    }
   }
   catch (System.Exception)
   {
    // Any read or deserialization error also gives null.
    settings = null;
   }

   finally
   {
    // zipStream is null after a normal close, so this runs only on error; closing it also closes
    // the file stream.
    if (zipStream != null)
     zipStream.Close();
   }

   return settings;
  }

  //конец
 }

}
