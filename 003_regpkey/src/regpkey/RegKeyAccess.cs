/*
 * Reads and writes the product key (value PKEY) and its registration date (value PDAY) under one
 * fixed key in HKEY_LOCAL_MACHINE. A read returns an empty string when the key or value is absent.
 * Any registry failure is logged and rethrown wrapped in an Exception with the same message, and
 * Program's catch blocks turn it into result codes.
 */
using log4net;
using Microsoft.Win32;
using System;

namespace regpkey
{
    /// <summary>
    /// レジストリからプロダクトキーを読込む
    /// </summary>
    class RegKeyAccess
    {
        #region "private変数"
        private static ILog logger = LogManager.GetLogger("Default");
        /// <summary>プロダクトキーが格納されているレジストリパスが保持された変数</summary>
        private string regKeyPath = @"Software\CLASSES\CLSID\{59979f7b-554d-4c0b-b3c5-7b0daa35a737}\Information";
        /// <summary>プロダクトキー値名が保持された変数</summary>
        private string regKeyNamePkey  = "PKEY";
        /// <summary>
        /// PDAY holds the date as a yyyy/MM/dd string, not as a registry date type.
        /// </summary>
        private string regKeyNamePdate = "PDAY";
        #endregion

        /// <summary>
        /// プロダクトキーの読込み
        /// </summary>
        /// <returns>プロダクトキー</returns>
        internal string PkeyRead()
        {
            string key = string.Empty;
            try
            {
                using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyPath, false))
                {
                    if (rkey == null)
                    {
                        // キーが見つからなかった場合は、nullキーになって、.getvalueで再度エラー。。が分けても
                        return string.Empty;
                    }
                    // The default makes a missing value read as empty; a value stored as a
                    // non-string kind fails the cast and is rethrown below.
                    key = (string)rkey.GetValue(regKeyNamePkey, string.Empty);
                    rkey.Close();
                }
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの読込に失敗しました。", ex);
                throw new Exception("プロダクトキーの読込に失敗しました。", ex);
            }
            return key;
        }

        /// <summary>
        /// プロダクトキーの書込み
        /// </summary>
        /// <param name="pkey"></param>
        /// <returns></returns>
        internal bool PkeyWrite(string pkey, DateTime pDate)
        {
            try
            {
                using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regKeyPath))
                {
                    rkey.SetValue(regKeyNamePkey, pkey, RegistryValueKind.String);
                    // CreateSubKey opens the key or creates the whole path, and both values are
                    // rewritten on each registration.
                    rkey.SetValue(regKeyNamePdate, pDate.ToString("yyyy/MM/dd"), RegistryValueKind.String);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの登録に失敗しました。", ex);
                throw new Exception("プロダクトキーの登録に失敗しました。", ex);
            }
        }

        /// <summary>
        /// プロダクトキー登録日の読込み
        /// </summary>
        /// <returns>プロダクトキー登録日</returns>
        internal string PdateRead()
        {
            string date = string.Empty;
            try
            {
                using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyPath, false))
                {
                    if (rkey == null)
                    {
                        // キーが見つからなかった場合は、nullキーになって、.getvalueで再度エラー。。が分けても
                        return string.Empty;
                    }
                    // Same lookup as PkeyRead but for PDAY; Program parses the result with
                    // DateTime.TryParse.
                    date = (string)rkey.GetValue(regKeyNamePdate, string.Empty);
                    rkey.Close();
                }
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの登録日の読込に失敗しました。", ex);
                throw new Exception("プロダクトキー登録日の読込に失敗しました。", ex);
            }
            return date;
        }
    }
}
