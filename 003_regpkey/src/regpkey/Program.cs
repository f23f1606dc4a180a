using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tlog4net;

namespace regpkey
{
    /// <summary>
    /// regpkey (プロダクトキー登録プログラム)　メイン
    /// </summary>
    class Program
    {
        // 待ち受けホスト名
        private const string host = "127.0.0.1";
         // 待ち受けポート番号
        private const int    port = 60005;       
        // ロガー
        private static ILog  logger;

        /// <summary>
        /// regpkey (プロダクトキー登録プログラム)　main
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static int Main(string[] args)
        {
            // ***
            //   多重起動処理
            // ***
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, "AlohaRegPkey");
            // WaitOne(0) does not block: if another process already holds the mutex, this run
            // exits at once with 99 before logging is set up.
            if (!mutex.WaitOne(0, false))
            {
                mutex.Close();
                mutex = null;
                // GetHashCode on this int-backed enum gives its numeric value, so the exit code
                // here is 99.
                return PkeyResults.ResultCode.UnexpectedError.GetHashCode();  // 予期しないエラー
            }

            // ***
            //   ロガー初期化処理
            // ***
            try
            {
                // XMLファイルからロガーを初期化(regpkeyLog.config指定)
                XmlConfigurator.Configure( new FileInfo( AppDomain.CurrentDomain.BaseDirectory + "regpkeyLog.config"));

                // ロガー生成
                RollingFileAppenderClean.DateClean();                         // ログファイル掃除処理(同期)
                // The logger is fetched after Configure so it writes through the appenders the
                // file defines; DateClean above relies on the same order.
                logger = LogManager.GetLogger("Default");
            }
            catch
            {
                // 初期化や掃除に失敗してもロガーは取得し、処理を続ける
                logger = LogManager.GetLogger("Default");
            }
            logger.Info("regpkeyを起動しました。");

            // ***
            //   処理開始
            // ***
            if (args.Length > 0 && args[0] == "-r")
            {
                // プロダクトキーを読込み、判定する
                logger.Info("プロダクトキー読込を開始します。");
                try
                {
                    RegKeyAccess      regKeyAccess = new RegKeyAccess();

                    // プロダクトキー読込
                    string            pkey         = regKeyAccess.PkeyRead();

                    // プロダクトキー登録日読込
                    string            pdate        = regKeyAccess.PdateRead();

                    // A missing registry key, a missing value or an empty value all read as empty,
                    // so Blankkey (5) is printed while the exit code is 99.
                    if (string.IsNullOrEmpty(pkey) || string.IsNullOrEmpty(pdate))
                    {
                        // プロダクトキー未登録
                        logger.Info("プロダクトキーが未登録です。");
                        ReturnConsoleManager.ReturnReadResult(PkeyResults.ResultCode.Blankkey, pkey, 0, null);
                        return PkeyResults.ResultCode.UnexpectedError.GetHashCode();  // 予期しないエラー
                    }

                    // プロダクトキー登録日変換
                    DateTime pDate;
                    // PDAY is stored as yyyy/MM/dd by PkeyWrite; a value that does not parse is
                    // handled the same way as an unregistered key.
                    if (DateTime.TryParse(pdate, out pDate) == false)
                    {
                        logger.Info("プロダクトキーが未登録です。");
                        ReturnConsoleManager.ReturnReadResult(PkeyResults.ResultCode.Blankkey, pkey, 0, null);
                        return PkeyResults.ResultCode.UnexpectedError.GetHashCode();  // 予期しないエラー
                    }

                    // プロダクトキー判定
                    Decryption decryption = new Decryption();
                    int        days;
                    // The key is judged against its stored registration date, and days receives
                    // the remaining usable days, printed as the third output line.
                    PkeyResults.ResultCode resultCode = decryption.ValidatPkey(pkey, pDate, out days);

                    // プロダクトキー読込処理の終了
                    logger.Info("プロダクトキー読込を終了します。");

                    // 結果をコンソールに返す
                    ReturnConsoleManager.ReturnReadResult(resultCode, pkey, days, null);
                    // Exit code 0 means only that the check ran; the key's status is carried by
                    // the printed result code.
                    return PkeyResults.ResultCode.Complete.GetHashCode();         // 正常終了
                }
                catch (Exception ex)
                {
                    logger.Error("プロダクトキー読込に失敗しました。", ex);
                    // A read failure prints InvalidKey (6) with an empty key and puts the
                    // exception message on the last output line.
                    ReturnConsoleManager.ReturnReadResult(PkeyResults.ResultCode.InvalidKey, String.Empty, 0, ex);
                    return PkeyResults.ResultCode.UnexpectedError.GetHashCode();  // 予期しないエラー
                }
            }
            else if (args.Length > 0 && args[0] == "-w")
            {
                // プロダクトキーを書き込む
                logger.Info("プロダクトキー登録を開始します。");

                // Declared before the try so the catch can tell whether a connection was made.
                TcpClient tcpClient = null;
                try
                {
                    // 登録で呼ばれたのか確認用にTCP通信を開始
                    tcpClient = new TcpClient();
                    // 待ち受けがなければ Connect が例外を投げ、catch で予期しないエラーを返す
                    tcpClient.Connect(host, port);

                    // プロダクトキーバリデーションチェック

                    // 入力値取得
                    string pkey = args[1];
                    // With no second argument, args[1] throws after the connection is made, and
                    // the catch then replies with InvalidKey.
                    if (string.IsNullOrEmpty(pkey))
                    {
                        // 無効なプロダクトキー
                        logger.Info("無効なプロダクトキーです。");
                        // Each reply is the decimal text of the code in UTF-8 with no terminator,
                        // here "6". The 3-second pause comes before exit, and the exit code stays
                        // 0 because the outcome goes over the socket.
                        tcpClient.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(PkeyResults.ResultCode.InvalidKey.GetHashCode().ToString()));
                        Thread.Sleep(3000);
                        return PkeyResults.ResultCode.Complete.GetHashCode();          // 正常終了
                    }

                    // プロダクトキー判定
                    int days;
                    Decryption decryption = new Decryption();
                    PkeyResults.ResultCode resultCode = decryption.ValidatPkey(pkey, DateTime.Now, out days);

                    // プロダクトキー読込
                    RegKeyAccess regKeyAccess = new RegKeyAccess();
                    // Only TrialVersion and RegularVersion go on to the registry write; any other
                    // result is sent back as it is.
                    if (resultCode == PkeyResults.ResultCode.TrialVersion)
                    {
                        // もし入力したキーが試用版であれば
                        // PCに登録しているキーを再確認して、存在していた場合は延長しない。
                        // （レジストリの再書き込みが往復ハガキを復活させる事をブロック）
                        string pkeyCheck = regKeyAccess.PkeyRead();

                        // Any key already stored, trial or regular, blocks a trial key, so a trial
                        // key can be stored only when no key is present.
                        if (!string.IsNullOrEmpty(pkeyCheck))
                        {
                            // 試用版プロダクトキーは延長して利用できない
                            logger.Info("試用版プロダクトキーは延長して利用できません。");
                            tcpClient.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(PkeyResults.ResultCode.TrialAgain.GetHashCode().ToString()));
                            Thread.Sleep(3000);
                            return PkeyResults.ResultCode.Complete.GetHashCode();          // 正常終了
                        }
                    }
                    else if (resultCode != PkeyResults.ResultCode.RegularVersion)
                    {
                        // 登録できないプロダクトキー
                        logger.Info("登録できないプロダクトキーです。");
                        // Example: a TrialExpired result is sent as "3".
                        tcpClient.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(resultCode.GetHashCode().ToString()));
                        Thread.Sleep(3000);
                        return PkeyResults.ResultCode.Complete.GetHashCode();          // 正常終了
                    }

                    // レジストリ登録
                    if (!(regKeyAccess.PkeyWrite(pkey, DateTime.Now)))
                    {
                        // 登録失敗
                        logger.Info("プロダクトキーの書き込みに失敗しました。");
                        tcpClient.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(PkeyResults.ResultCode.RegWriteError.GetHashCode().ToString()));
                        Thread.Sleep(3000);
                        return PkeyResults.ResultCode.Complete.GetHashCode();          // 正常終了
                    }

                    // プロダクトキー登録処理の終了
                    logger.Info("プロダクトキー登録を終了します。");
                    // On success the checked code (1 or 2) is sent, and PDAY now holds today's
                    // date, which later -r runs pass to ValidatPkey.
                    tcpClient.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(resultCode.GetHashCode().ToString()));
                    Thread.Sleep(3000);
                    return PkeyResults.ResultCode.Complete.GetHashCode();          // 正常終了
                }
                catch (Exception ex)
                {
                    logger.Error("プロダクトキー登録に失敗しました。", ex);
                    // 接続済みのときだけ結果を送信して正常終了、未接続なら予期しないエラー
                    if (tcpClient != null && tcpClient.Connected)
                    {
                        // When the connection exists, for example after a registry exception from
                        // PkeyWrite, the caller gets InvalidKey (6) and the exit code is 0; a
                        // failed Connect gives 99 with nothing sent.
                        tcpClient.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(PkeyResults.ResultCode.InvalidKey.GetHashCode().ToString()));
                        Thread.Sleep(3000);
                        return PkeyResults.ResultCode.Complete.GetHashCode();          // 正常終了
                    }
                    return PkeyResults.ResultCode.UnexpectedError.GetHashCode();  // 予期しないエラー
                }
            }
            else if (args.Length > 0 && args[0] == "-d")
            {
                // プロダクトキー登録日読込（現在は認識のみ、動作はしない）
                logger.Info("プロダクトキー登録日読込を開始します。");
                // "-d" only logs and exits with 99; nothing is read.
                return PkeyResults.ResultCode.UnexpectedError.GetHashCode();  // 予期しないエラー
            }
            else
            {
                // プログラムに引き渡す第一引数の入力値エラー
                ReturnConsoleManager.ReturnReadResult(PkeyResults.ResultCode.FirstArgError, string.Empty, 0, null);
                // A missing or unknown first argument prints FirstArgError (91) and exits with 99.
                return PkeyResults.ResultCode.UnexpectedError.GetHashCode();  // 予期しないエラー
            }
        }
    }
}
