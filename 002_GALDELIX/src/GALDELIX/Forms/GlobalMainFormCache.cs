using System.Xml.Serialization;
using System.Collections.Generic;
using System.Management;

namespace GALDELIX.Forms
{
 class GlobalMainFormCache
 {
  //список паролей, введённых оператором
  /// <summary>
  /// Получить пароль , использованный при подключении к слейву с объектом объект
  /// </summary>
  /// <param name="objRef"></param>
  /// <returns>null - если пароль не запомнен либо подключения были без пароля</returns>
  public string GetPasswordByObject(object objRef)
  {
   string pwd = null;

   // Entries are matched by reference identity, not Equals. If several match, the last one wins.
   for(int i = 0; i < PasswordsCache.Count; i++)
   {
    if ( ReferenceEquals(objRef, PasswordsCache[i].Key))
    {
     pwd = PasswordsCache[i].Value;
    }
   }

   return pwd;
  }

  public void AddPasswordToCache(object objRef, string pwd)
  {
   // The first non-null password stored for an object is kept. An entry holding a null password
   // does not block adding another.
   if (GetPasswordByObject(objRef) == null)
   {
    PasswordsCache.Add(new KeyValuePair<object,string>(objRef,pwd));
   }
  }

  public List<KeyValuePair<object, string>> PasswordsCache = new List<KeyValuePair<object, string>>();
 }
}
