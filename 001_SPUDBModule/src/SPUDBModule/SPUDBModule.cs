using System;
using System.IO;

namespace SPUDBModule
{
    /// <summary>
    /// Невизуальный компонент модуля: база данных протоколов поверки (протоколы, точки, типы
    /// счётчиков). Хост создаёт его и передаёт формам в списке компонентов.
    /// </summary>
    public class SPUDBModule
    {
        /// <summary> Файл базы данных по умолчанию: SPU3Checks.sqlite в папке данных пользователя </summary>
        public static readonly string S_DefaultDatabaseFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPU3", "SPU3Checks.sqlite");

        /// <summary> Файл базы данных протоколов </summary>
        public readonly string DatabaseFile;

        public SPUDBModule() : this(S_DefaultDatabaseFile)
        {
        }

        public SPUDBModule(string databaseFile)
        {
            DatabaseFile = databaseFile;
        }
    }
}
