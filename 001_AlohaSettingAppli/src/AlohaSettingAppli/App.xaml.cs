/*
 * Runs the WPF tray application's startup and shutdown. A named, machine-wide mutex blocks a
 * second instance. log4net is then configured from a file next to the executable and old dated
 * logs are pruned. Settings are loaded, and the registry product key sets the authorization state
 * in static fields on R. After output files are cleaned, it creates the tray icon controller,
 * opens ports from the saved settings and reports the result. OnExit and the unhandled-exception
 * handler both tear down the socket and socket-thread references kept on R.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

using log4net;
using log4net.Config;
using Tlog4net;

using AlohaSettingAppli.Common;
using AlohaSettingAppli.FormAndWindow;

namespace AlohaSettingAppli
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Assigned in OnStartup on both the success and the failure path of the log4net setup.
        /// Until then it is null, which is why OnExit tests it before logging.
        /// </summary>
        private static ILog logger;

        /// <summary>
        /// Created unowned, and OnStartup takes it with WaitOne. Every early-exit path in OnStartup
        /// closes it and sets the field to null. OnExit therefore calls ReleaseMutex only while the
        /// field is still set.
        /// </summary>
        Mutex mutex = new Mutex(false, "AlohaCTIEngine2");

        public App()
            : base()
        {
            // Subscribed in the constructor so that an exception escaping any thread reaches the
            // cleanup handler, even one thrown before OnStartup finishes.
            AppDomain.CurrentDomain.UnhandledException
                += this.CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Handles an exception that escaped any thread. It drops the socket thread reference,
        /// closes the socket, logs where and why the failure happened, and ends the process with
        /// Environment.Exit.
        /// </summary>
        void CurrentDomain_UnhandledException(
            object sender, UnhandledExceptionEventArgs e)
        {
            //予期せぬ例外でアプリケーションがクラッシュした時
            //ここでソケットのclose、スレッド参照の破棄を行う。

            Exception commonException = e.ExceptionObject as Exception;

            // ExceptionObject is not required to be an Exception. When it is not, only a message
            // box is shown and none of the socket cleanup below runs.
            if (commonException == null)
            {
                MessageBox.Show("想定外のエラーが発生しました。\r\nアロハCTIエンジンⅡを終了します。");
                return;
            }

            //スレッド参照を破棄
            if (R.socketThread != null)
            {
                // Only the reference is cleared here; the thread itself is not stopped by this
                // handler.
                R.socketThread = null;
            }

            //プロセス終了前にソケットを閉じる
            if (R.socketObj != null)
            {
                // The finally block clears R.socketObj even if Close throws, so OnExit will not
                // try to close the same socket again.
                try
                {
                    R.socketObj.Close();
                }
                finally
                {
                    R.socketObj = null;
                }
            }


            // TargetSite は無い場合があり、logger は起動前なら未取得のため、どちらも null を許す
            string exceptionTargetSitename = commonException.TargetSite?.Name;
            string exceptionMessage = commonException.Message;

            string exception = string.Format("例外が{0}で発生。プログラムは終了します。エラーメッセージ：{1}", exceptionTargetSitename, exceptionMessage);
            logger?.Error(exception);

            System.Environment.Exit(0);
        }

        /// <summary>
        /// ShutdownMode is set to OnExplicitShutdown. The app has no main window, so it keeps
        /// running until one of the Shutdown calls below or elsewhere is made.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //VisualStudioで実行するとログファイルが作成されるパスが変わるのに注意
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            //二重起動の抑止
            if (!mutex.WaitOne(0, false))
            {
                // WaitOne(0) returns at once. A false result means another process holds the named
                // mutex, so this instance shows a notice and shuts down before logging or settings
                // are touched.
                MessageDialogWindow mm = new MessageDialogWindow("アロハCTIエンジンⅡ は既に起動しています。\r\nこのメッセージは５秒後に自動的に閉じられます。");
                
                
                // The 3 s pause blocks the UI thread before the dialog is shown.
                Thread.Sleep(3 * 1000);
                mm.ShowMessage();
                
                mm.Dispose();
                // Closing the mutex and setting the field to null stops OnExit from calling
                // ReleaseMutex on a mutex this instance never acquired, which would throw.
                mutex.Close();
                mutex = null;
                
                Shutdown();
                return;
            }

            //log4netの初期化
            try
            {
                // The config path is built from the executable's base directory, not from the
                // current working directory.
                XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "SettingAppliLog.config"));
                // 起動時に一度掃除し、以後は毎日の掃除タイマーで掃除する
                RollingFileAppenderClean.DateClean();
                RollingFileAppenderClean.DateCleanTimer();
                logger = LogManager.GetLogger("Default");
                logger.Info("アロハCTIエンジンⅡを開始しました。");
            }
            catch (Exception ex)
            {
                // 初期化や掃除に失敗してもロガーは取得し、起動を続ける
                logger = LogManager.GetLogger("Default");
                logger.Error("ログの初期化に失敗しました。", ex);
            }
            

            //設定情報取得
            if (!AlohaCommonSetting.LoadSetting())
            {
                // logger is non-null here because both branches of the log4net setup assign it.
                logger.Fatal("設定ファイル読込に失敗しました。アプリケーションを終了します。");
                MessageDialogWindow mm = new MessageDialogWindow("設定ファイル読込に失敗しました。\r\nアロハCITエンジンⅡを終了します。\r\nこのメッセージは５秒後に自動的に閉じられます。");
                Thread.Sleep(3 * 1000);
                mm.ShowMessage();
                mm.Dispose();
                mutex.Close();
                mutex = null;
                Shutdown();
                return;
            }

            //レジストリのプロダクトキー確認
            RegKeyManager regman = new RegKeyManager();

            string realProductKey;
            int trialdaysleft;
            // ReadProductKey returns the key and the remaining trial days through out parameters.
            // Only ExecuteError stops startup. Every other result sets R.AuthState and R.UsingPkey
            // and lets startup continue.
            R.ResultCode result = regman.ReadProductKey(out realProductKey,out trialdaysleft);
            switch (result)
            {
                case R.ResultCode.RegularVersion:
                    //正規版
                    logger.Info("アロハCTIエンジンⅡは正規版で起動されました。");
                    R.AuthState = R.Authtype.Auth;
                    R.UsingPkey = realProductKey;
                    break;

                case R.ResultCode.TrialVersion:
                    //使用制限つきの試用版
                    logger.Info("アロハCTIエンジンⅡは試用版で起動されました。");
                    R.AuthState = R.Authtype.Trial;
                    R.UsingPkey = realProductKey;
                    R.TrialDaysLeft = trialdaysleft;
                    break;

                case R.ResultCode.TrialExpired:
                    //使用制限を使い切った時
                    logger.Info("アロハCTIエンジンⅡは試用版(期限切れ)で起動されました。");
                    R.AuthState = R.Authtype.Expired;
                    R.UsingPkey = realProductKey;
                    R.TrialDaysLeft = 0;
                    break;

                case R.ResultCode.ExecuteError:
                    //この時だけはアプリケーションを終了せねばならない。
                    logger.Fatal("プロダクトキー確認処理が中断されました。アプリケーションを終了します。");
                    MessageDialogWindow mm = new MessageDialogWindow("プロダクトキー確認処理が中断されました。\r\nアロハCITエンジンⅡを終了します。\r\nこのメッセージは５秒後に自動的に閉じられます。");
                    Thread.Sleep(3 * 1000);
                    mm.ShowMessage();
                    mm.Dispose();
                    mutex.Close();
                    mutex = null;
                    Shutdown();
                    return;

                // Any result not listed above is treated as unauthenticated, with an empty key and
                // zero trial days.
                default:
                    //それ以外の状態

                    logger.Info("アロハCTIエンジンⅡは未認証で起動されました。");
                    R.AuthState = R.Authtype.Blank;
                    R.UsingPkey = string.Empty;
                    R.TrialDaysLeft = 0;
                    break;
            }

            //出力クリーニング等
            //システムトレイ初期化
            try
            {
                FileControl fileManager = new FileControl();
                // CleanOutputFiles returns -1 for a general failure and 1 for a format error in an
                // output file. Both cases only warn and log, and any other value passes silently,
                // so startup continues either way.
                int cleanResult = fileManager.CleanOutputFiles();

                if (cleanResult == -1)
                {
                    MessageBox.Show("出力ファイルのクリーニング処理に失敗しました。","警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    logger.Error("出力ファイルのクリーニング処理に失敗しました。");
                }
                else if (cleanResult ==  1)
                {
                    MessageBox.Show("出力ファイルのクリーニング処理に失敗しました。\r\n出力ファイル内に書式違反の記述が存在します。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    logger.Error("出力ファイルのクリーニング処理に失敗しました。[書式エラー]");
                }

                // Stored on R so that OnExit can clean up and dispose it.
                R.cont = new NotifyIconController();


                NotifyIconController.ConnectionResult connectionResult;

                //ポートオープンしつつシステムトレイアイコンの変更及びメッセージを表示
                if (R.cont.ConnectByFileForStartUp(out connectionResult))
                {
                    // Counts which of the four port flags are set, and that count selects the
                    // icon. For example, ports 0 and 2 connected gives 2. The icon changes only
                    // when ConnectByFileForStartUp returns true, but the balloon for
                    // connectionResult is shown either way.
                    int connectCnt = 0;
                    if (AlohaCommonSetting.Settings.Port0IsConnect)
                    {
                        connectCnt++;
                    }
                    if (AlohaCommonSetting.Settings.Port1IsConnect)
                    {
                        connectCnt++;
                    }
                    if (AlohaCommonSetting.Settings.Port2IsConnect)
                    {
                        connectCnt++;
                    }
                    if (AlohaCommonSetting.Settings.Port3IsConnect)
                    {
                        connectCnt++;
                    }

                    R.cont.ChangeIcon(connectCnt);
                    
                }
                R.cont.Show();

                R.cont.ConnectionResultBalloon(connectionResult);
                
            }
            catch (Exception ex)
            {
                // The error is only logged here, and Shutdown is not called on this path.
                logger.Error("想定外のエラーが発生しました。", ex);
            }
        }

        /// <summary>
        /// Tears down in order: log the exit, release the mutex, dispose the tray controller, then
        /// close and dispose the socket, and finally abort the socket thread. Close and Dispose
        /// each have their own try block, so a failure in Close still lets Dispose run.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (logger != null)
            {
                logger.Info("アロハCTIエンジンⅡを終了します。");
            }

            if (mutex != null)
            {

                mutex.ReleaseMutex();
                mutex.Close();
            }

            //ノーティファイアイコン及びメインウィンドウを閉じる
            if (R.cont != null)
            {

                R.cont.CleanupBeforShutdown();
                R.cont.Dispose();
                R.cont = null;
            }

            //動作中ソケットを閉じる
            if (R.socketObj != null)
            {
                try
                {
                    R.socketObj.Close();
                }
                catch
                {

                }

                try
                {
                    R.socketObj.Dispose();
                }
                catch
                {

                }
                R.socketObj = null;
            }

            if (R.socketThread != null)
            {
                try
                {
                    // Abort raises ThreadAbortException in the socket thread. Any exception from
                    // the call is ignored, so base.OnExit still runs.
                    R.socketThread.Abort();
                }
                catch
                {
                }
                R.socketThread = null;
            }
            base.OnExit(e);
        }
    }
}
