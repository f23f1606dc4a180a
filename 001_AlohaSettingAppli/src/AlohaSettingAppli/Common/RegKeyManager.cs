/*
 * Handles the product key: it reads the key in-process through the regpkey library and writes it
 * by launching regpkey.exe elevated. ReadProductKey fetches the stored key and date, returns
 * Blankkey when either is missing or the date won't parse, and otherwise lets regpkey.Decryption
 * choose the ResultCode and day count. WriteProductKey passes the key with -w and maps the child's
 * exit code to Complete or ExecuteError. Neither method throws; failures are logged and returned
 * as a ResultCode.
 */
using System;
using System.Diagnostics;
using AlohaSettingAppli.Common;
using Microsoft.Win32;
using log4net;

namespace AlohaSettingAppli.Common
{
    class RegKeyManager
    {
        // regpkey.exeが格納されているフォルダのパス
        private readonly string filePath = ".\\regpkey.exe";
        
        // プロダクトキー書込み用
        private readonly string firstArgWritePkey = "-w";
        
        // プロダクトキー読込み用。現状では直接regpkeyからプロダクトキー読込みを行わないことにしている。
        private readonly string firstArgReadPkey = "-r";

        // adminで実行するためのオプション
        private readonly string adminProperty = "runas";

        /// <summary>
        /// プロダクトキー読込み
        /// </summary>
        /// <param name="pkey">プロダクトキー読込み結果</param>
        /// <param name="days">R.TrialDaysLeft読み込み結果</param>
        /// <returns>読込み結果</returns>
        public R.ResultCode ReadProductKey(out string pkey, out int days)
        {
            try
            {
                logger.Info("プロダクトキー読込を開始します。");

                #region プロダクトキー及び試用開始日時を読み込み

                    try
                    {
                        // Reading runs the regpkey library in this process, so unlike writing it
                        // needs no elevated child process.
                        var regKey = new regpkey.RegKeyAccess();

                        // プロダクトキーの中身があるか
                        var regResult = regKey.PkeyRead();
                        var regResult2 = regKey.PdateRead();

                        #region プロダクトキー未登録を確認
                        // A null or empty key or date counts as unregistered, and pkey still
                        // carries whatever key string was read, which may be null.
                        if (string.IsNullOrEmpty(regResult) || string.IsNullOrEmpty(regResult2))
                        {
                            logger.Info("プロダクトキーが未登録です。");

                            pkey = regResult;
                            days = 0;

                            return R.ResultCode.Blankkey;
                        }
                        #endregion

                        #region プロダクトキーの書込み日時に不正なものがないかを確認
                        // A date that DateTime.TryParse rejects is treated like a missing one, so
                        // the caller sees Blankkey with 0 days rather than an error.
                        if (!(DateTime.TryParse(regResult2, out DateTime pdate)))
                        {
                            // キー初期日時が未登録のとき
                            logger.Info("プロダクトキーが未登録です。");

                            pkey = regResult;
                            days = 0;

                            return R.ResultCode.Blankkey;
                        }
                        #endregion
                        regpkey.Decryption dec = new regpkey.Decryption();

                        // The int from ValidatPkey is cast straight to R.ResultCode, so its values
                        // must match that enum's numbering; openDays becomes the out days value.
                        R.ResultCode result =
                            (R.ResultCode)dec.ValidatPkey(regResult, pdate, out int openDays);

                        logger.Info("プロダクトキー読込を終了します。");

                        pkey = regResult;
                        days = openDays;

                        return result;

                    }
                    catch (Exception ex)
                    {
                        logger.Error("プロダクトキー読込に失敗しました。", ex);
                        
                        pkey = string.Empty;
                        days = 0;

                        // Any exception from the regpkey calls ends here as InvalidKey with an
                        // empty key and 0 days.
                        return R.ResultCode.InvalidKey;
                    }

                #endregion
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの読込に失敗しました。", ex);
                
                pkey = string.Empty;
                days = 0;

                // Only exceptions raised outside the inner try reach this point, and they are
                // reported as ExecuteError.
                return R.ResultCode.ExecuteError;
            }
        }

        /// <summary>
        /// プロダクトキー書込み
        /// </summary>
        /// <param name="inputPkey">入力されたプロダクトキー</param>
        /// <returns>書込み結果</returns>
        public R.ResultCode WriteProductKey(string inputPkey)
        {
            #region プロセス開始するための下処理
            //プロセス開始のための準備
            ProcessStartInfo processInfo = new ProcessStartInfo();

            // 実行ファイルのパス
            processInfo.FileName = filePath;

            // 管理者として実行
            processInfo.Verb = adminProperty;

            // プロダクトキー記録
            processInfo.Arguments = firstArgWritePkey + " " + QuoteArgument(inputPkey);

            // ウィンドウなし、リダイレクトなしで起動する
            processInfo.CreateNoWindow = true;
            // Verb "runas" is only honored with UseShellExecute true, and shell execution requires
            // standard output not to be redirected.
            processInfo.UseShellExecute = true;
            processInfo.RedirectStandardOutput = false;

            #endregion

            try
            {
                // If the user declines the elevation prompt, Process.Start throws and the catch
                // returns ExecuteError.
                using (Process prc = Process.Start(processInfo))
                {
                    #region 処理がスタートし終了するまで待機

                    prc.WaitForExit();

                    // regpkeyの書込みの可否を終了コードで判定
                    int exitcode = prc.ExitCode;
                    prc.Close();
                    prc.Dispose();
                    // Only exit code 0 counts as success; any other value from regpkey.exe becomes
                    // ExecuteError.
                    if (exitcode != 0)
                    {
                        // regpkeyがエラー終了の処理
                        logger.Error("プロダクトキーの登録に失敗しました。");

                        return R.ResultCode.ExecuteError;
                    }

                    #endregion

                    return R.ResultCode.Complete;
                }
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの登録に失敗しました。", ex);

                return R.ResultCode.ExecuteError;
            }
        }

        /// <summary>
        /// コマンドライン引数を1つの引数として引用符で囲む
        /// </summary>
        /// <param name="value">引数</param>
        /// <returns>引用符付きの引数</returns>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // A null or empty key adds no argument, so only -w reaches regpkey.exe.
                return string.Empty;
            }

            // Embedded double quotes are removed and trailing backslashes trimmed, so the value
            // can't close the quoted argument early or escape its closing quote; for example,
            // ab"c\ becomes "abc".
            return "\"" + value.Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// ロガー
        /// </summary>
        private static log4net.ILog logger = LogManager.GetLogger("Default");
    }
}
