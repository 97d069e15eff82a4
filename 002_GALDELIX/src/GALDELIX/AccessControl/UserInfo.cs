/*
 * Describes application users and database-version records. A user's access level is the top four
 * bits of Flags64, which UserLevel reads and the Is* properties test. Level 15 passes every role
 * check except IsAutologin. GetSystemUsersInfo builds the built-in accounts plus one autologin
 * account, each paired with a password-hash slot.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GALDELIX.AccessControl {
    // User
    internal class UserInfo {
        public readonly long UserID;
        public readonly string Login;
        public readonly string FIO;
        public readonly UInt64 Flags64;
        /// <summary>
        /// Unlike the readonly identity fields, Provider, ProviderID and InitDate can be changed
        /// after construction.
        /// </summary>
        public UserInfo Provider;
        public int? ProviderID;
        public DateTime InitDate;

        /// <summary>
        /// Both constructors overwrite this initializer, so Enabled always equals the argument
        /// passed.
        /// </summary>
        public readonly bool Enabled = true;

        internal UserInfo(long _UserID, string _Login, string _FIO, UInt64 _Flags64, bool _Enabled) {
            UserID = _UserID;//Внутренний ID в таблице User-ов
            Login = _Login;
            FIO = _FIO;
            Flags64 = _Flags64;
            Enabled = _Enabled;
        }

        /// <summary>
        /// UserID is left at its default of 0 here; only the internal constructor sets it.
        /// </summary>
        public UserInfo(string _Login, string _FIO, UInt64 _Flags64, bool _Enabled) {
            Login = _Login;
            FIO = _FIO;
            Flags64 = _Flags64;
            Enabled = _Enabled;
        }

        /// <summary>
        /// Returns six pairs in the fixed order given by the entry comments. Every user has UserID
        /// 0, and the autologin user is paired with null instead of a hash array.
        /// </summary>
        internal static KeyValuePair<UserInfo, byte[]>[] GetSystemUsersInfo(string autologinName, UInt64 autologinFlags) {
            UserInfo uiDeveloper = new UserInfo(0, "DEVELOPER", string.Empty, UInt64.MaxValue, true);
            UserInfo uiFirstTune = new UserInfo(0, "Первичная настройка", string.Empty, 0xE100000000000000, true);
            UserInfo uiCalibrator = new UserInfo(0, "Калибровка", string.Empty, 0xC200000000000000, true);
            UserInfo uiAdmin = new UserInfo(0, "Администратор", string.Empty, 0xA000000000000000, true);
            UserInfo uiChecker = new UserInfo(0, "Поверка", string.Empty, 0x9000000000000000, true);
            // The mask keeps only the low 48 bits, which clears the level nibble. For example,
            // autologinFlags = UInt64.MaxValue becomes 0x0000FFFFFFFFFFFF, giving UserLevel 0, so
            // this account is always IsAutologin.
            UserInfo uiAutologin = new UserInfo(0, autologinName, string.Empty, autologinFlags & 0xFFFFFFFFFFFF, true);

            KeyValuePair<UserInfo, byte[]>[] rv = new KeyValuePair<UserInfo, byte[]>[] {
                new KeyValuePair<UserInfo, byte[]>(uiDeveloper, new byte[32]),//DEVELOPER - 0 (хэш пароля: заполнитель)
                new KeyValuePair<UserInfo, byte[]>(uiFirstTune, new byte[32]),//Первичная настройка - 1 (хэш пароля: заполнитель)
                new KeyValuePair<UserInfo, byte[]>(uiCalibrator, new byte[32]),//Калибровка - 2 (хэш пароля: заполнитель)
                new KeyValuePair<UserInfo, byte[]>(uiAdmin, new byte[32]),//Администратор - 3 (хэш пароля: заполнитель)
                new KeyValuePair<UserInfo, byte[]>(uiChecker, new byte[32]),//Поверка - 4 (хэш пароля: заполнитель)
                new KeyValuePair<UserInfo, byte[]>(uiAutologin, null)//Пустой пароль
            };

            return rv;
        }

        internal int UserLevel {
            get {
                // Shifts the top nibble down. For example, 0xE100000000000000 >> 60 = 14,
                // 0x9000000000000000 gives 9 and UInt64.MaxValue gives 15, so the result is always
                // in the range 0 to 15.
                return (int)(Flags64 >> 60) & 0xF;
            }
        }

        public bool IsFirstTune {
            get {
                // Level 15, which the built-in DEVELOPER account has, passes this check and every
                // role check below it. Level 14 matches the first-tune account.
                return UserLevel == 15 || UserLevel == 14;
            }
        }

        public bool IsCalibrator {
            get {
                return UserLevel == 15 || UserLevel == 12;
            }
        }

        public bool IsAdminLevel {
            get {
                return UserLevel == 15 || UserLevel == 10;
            }
        }

        public bool IsCheckersLevel {
            get {
                return UserLevel == 15 || UserLevel == 9;
            }
        }

        public bool IsAutologin {
            get {
                // Only level 0 counts, which the 48-bit mask in GetSystemUsersInfo ensures for the
                // autologin account.
                return UserLevel == 0;
            }
        }
    }
    
    //DbVersionInfo
    internal class DbVersionInfo {
        public readonly int UpdateID;
        public readonly int DBVersionID;
        public readonly string SWVersion;
        public readonly DateTime InitDate;

        internal DbVersionInfo(int _UpdateID, int _DBVersionID, string _SWVersion, DateTime _InitDate) {
            UpdateID = _UpdateID;
            DBVersionID = _DBVersionID;
            SWVersion = _SWVersion;
            InitDate = _InitDate;
        }

        /// <summary>
        /// Leaves UpdateID at 0 and InitDate at DateTime.MinValue; only the internal constructor
        /// sets them.
        /// </summary>
        public DbVersionInfo(int _DBVersionID, string _SWVersion) {
            DBVersionID = _DBVersionID;
            SWVersion = _SWVersion;
        }
    }
}
