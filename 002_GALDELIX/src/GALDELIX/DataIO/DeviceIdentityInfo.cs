/*
 * Holds identity data read from a device and compares its firmware version string with another
 * one. TryCompareVK_Versions turns hyphens into dots and pads the version with fewer segments with
 * ".0" parts. It then walks both versions segment by segment, packing each segment's ASCII bytes
 * into a number with GetEncodedVer. It stops at the first segment that differs.
 */
using System;
using System.Text;

namespace GALDELIX.DataIO
{
 class DeviceIdentityInfo
 {
  public string DeviceName;
  public string DeviceSerialNum;
  public string DeviceMtrFWVer;
  public string DeviceNonMtrFWVer;
  public string DeviceFWVer;
  public DateTime? DeviceDateTime;
  public int? TimeZone;

  public TimeSpan DateTimeDelta;
  public string HardwareVersion;
  public UInt64 DeviceID;

  /// <summary>
  /// Получить 64-разрядное представление последовательности байтов
  /// </summary>
  static UInt64 GetEncodedVer(byte []buf, int begin, int end)
  {
   // Packs bytes from begin up to (not including) end, most significant first: each step shifts
   // one byte left and ORs in the next, so "12" gives 0x3132 and an empty range gives 0.
   UInt64 val = 0;
   for(;begin != end; begin++)
   {
    val <<= 8;
    val |= buf[begin];
   }
   return val;
  }

  /// <summary>
  /// Попробовать сравнить с GALDELIX-версией прошивкой.
  /// GALDELIX-версия - это часть версии в том виде, как обычно выводится в XGViewer
  /// </summary>
  public int? TryCompareVK_Versions(string ver2)
  {
   var ver1  = DeviceFWVer;
   int? Compared = null;

   // Returns null when either version is null or empty.
   if (!string.IsNullOrEmpty(ver1) && !string.IsNullOrEmpty(ver2))
   {
    int index = ver1.IndexOf('.');
    int index2 = ver2.IndexOf('.');
    // Both versions need a dot that is not their first character; otherwise the result stays null.
    if (index > 0 && index2 > 0)
    {
     ver1 = ver1.Replace('-', '.');
     ver2 = ver2.Replace('-', '.');

     int dotCounter = 0;
     int dotCounter2 = 0;

     for(int i = 0; i < ver1.Length; i++) if (ver1[i] == '.') dotCounter++;
     for(int i = 0; i < ver2.Length; i++) if (ver2[i] == '.') dotCounter2++;
     // Example: "1.2.3" against "1.2" makes ver2 "1.2.0"; segments 1 and 2 match, then 0x33 > 0x30
     // gives 1.
     if (dotCounter != dotCounter2)
     {
      for(int i = Math.Abs(dotCounter - dotCounter2); i > 0; i--)
      {
       if(dotCounter > dotCounter2) ver2 += ".0";
       else ver1 += ".0";
      }
     }
     var bytes1 = Encoding.ASCII.GetBytes(ver1);
     var bytes2 = Encoding.ASCII.GetBytes(ver2);
     byte dot = (byte)'.';

     int begin1 = 0;
     int begin2 = 0;

     int end1 = 0;
     int end2 = 0;

     UInt64 v1 = 0;
     UInt64 v2 = 0;

     do
     {
      end1 = Array.IndexOf(bytes1, dot, begin1);
      end2 = Array.IndexOf(bytes2, dot, begin2);
      // After padding, both have the same number of dots, so both reach their last segment
      // together; both ends then move to the array length.
      if(end1 < 0 || end2 < 0)
      {
       end1 = bytes1.Length;
       end2 = bytes2.Length;
      }
      v1 = GetEncodedVer(bytes1, begin1, end1);
      v2 = GetEncodedVer(bytes2, begin2, end2);
      if (v1 == v2 && end1 < bytes1.Length)
      {
       begin1 = end1+1;
       begin2 = end2+1;
      }

     }while(v1 == v2 && end1 < bytes1.Length);

     if (v1 == v2)
     {
      Compared = 0;
     }else
     {
      Compared = (v1 < v2) ? -1 : 1;
     }
    }/*mif(index > 0 && index2 > 0)*/
   }
   return Compared;
  }/*mTryCompareVK_Versions()*/
 }

}
