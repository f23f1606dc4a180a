using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using log4net;
using AlohaSettingAppli.Common;
using System.Linq;
using static AlohaSettingAppli.Common.AlohaDllWrapper;

namespace AlohaSettingAppli.FormAndWindow
{
    /// <summary>
    /// ノーティファイアイコン表示用の画面コントローラ
    /// </summary>
    public class NotifyIconController : Form
    {
        /// <summary>
        /// ロガーインスタンス
        /// </summary>
        private static log4net.ILog logger = log4net.LogManager.GetLogger("Default");

        /// <summary>
        /// ソケット同期用のイベントオブジェクト
        /// </summary>
        private static ManualResetEvent SocketEvent = new ManualResetEvent(false);

        #region クラス定義
        /// <summary>
        /// ドライバーコールバックイベントの汎用情報
        /// </summary>
        public class StateObject
        {
            /// <summary>
            /// 受信バッファサイズ
            /// </summary>
            public const int BUFFER_SIZE = 1024;

            /// <summary>
            /// バッファ
            /// </summary>
            internal byte[] buffer = new byte[BUFFER_SIZE];

            /// <summary>
            /// ソケット
            /// </summary>
            public Socket workSocket { get; set; }

        }

        /// <summary>
        /// Alohaコールバックイベントの汎用情報
        /// </summary>
        public class AlohaCallbackEventArg : EventArgs
        {
            /// <summary>
            /// 端末番号
            /// </summary>
            public int CallbackTerminalNo { get; set; }

            /// <summary>
            /// コールバックイベントID
            /// </summary>
            public uint CallbackEventID { get; set; }

            /// <summary>
            /// コールバックメッセージ
            /// </summary>
            public StringBuilder CallbackMessage { get; set; }

            /// <summary>
            /// コールバックメッセージ長
            /// </summary>
            public uint CallbackMessageLength { get; set; }
        }

        /// <summary>
        /// シミュレーター用の任意イベントクラス
        /// </summary>
        public class SimEventArg
        {
            /// <summary>
            /// 電話番号
            /// </summary>
            public string TelNum = string.Empty;

            /// <summary>
            /// 模擬通話イベント番号
            /// </summary>
            public int Mode = 0;

        }
        /// <summary>
        /// 端末から受信を行うクラス
        /// </summary>
        public class Host : IHost
        {
            #region イベントハンドラ
            /// <summary>
            /// 任意イベントのデリゲート
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="clientCcid"></param>
            /// <param name="telnum"></param>
            /// <param name="serverCcid"></param>
            public delegate void ServerReceivedEventHandler(object sender, R.CustomCommandID clientCcid, string telnum, R.CustomCommandID serverCcid);

            /// <summary>
            /// 任意のコールバックイベントの決め打ち
            /// </summary>
            public event ServerReceivedEventHandler ServerReceived;
            #endregion
            #region 定義
            /// <summary>
            /// ロガーインスタンス
            /// </summary>
            private static log4net.ILog logger = log4net.LogManager.GetLogger("Default");

            /// <summary>
            /// Hostコンストラクタ
            /// </summary>
            private Host()
            {
                // Host subscribes its own ServerEvent to ServerReceived, so a SendHost call from
                // the sample application runs SendHost, then OnServeReceived, then ServerEvent on
                // the same instance and on the same thread.
                ServerReceived += new ServerReceivedEventHandler(ServerEvent);
            }

            /// <summary>
            /// OnServeReceivedメソッド
            /// </summary>
            /// <param name="clientCcid"></param>
            /// <param name="telnum"></param>
            /// <param name="serverCcid"></param>
            protected virtual void OnServeReceived(R.CustomCommandID clientCcid, string telnum, R.CustomCommandID serverCcid)
            {
                // The null check skips raising when no handler is attached; after the constructor
                // the list holds ServerEvent unless it has been removed.
                if (ServerReceived != null)
                {
                    ServerReceived(this, clientCcid, telnum, serverCcid);
                }
            }

            /// <summary>
            /// SendClient後にServerReceivedイベントが発生した時に行う処理
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="clientCcid"></param>
            /// <param name="telnum"></param>
            /// <param name="serverCcid"></param>
            private void ServerEvent(object sender, R.CustomCommandID clientCcid, string telnum, R.CustomCommandID serverCcid)
            {
                // ServerEvent answers the caller on its WCF callback channel, and the third
                // SendClient argument carries the verdict: TestConnectEst accepts the simulated
                // action and TestDisConnect refuses it. Mode and TelNum on e are passed to
                // MsgOnTrance, which as defined in this class treats 1 as connect, 2 as call
                // start, 3 as call end, 4 as off-hook, 5 as on-hook and 6 as disconnect.
                SimEventArg e = new SimEventArg();
                // As defined in this class, CheckTestSetting returns null when slot 0 is not set
                // up for the simulator, false when it is set up but not connected, and true when
                // it is connected; every case below branches on these three values.
                bool? option = R.cont.CheckTestSetting();
                // The callback channel comes from OperationContext.Current, so this method has to
                // run inside the SendHost operation; it reaches the same client that sent the
                // command.
                ICallback client = OperationContext.Current.GetCallbackChannel<ICallback>();
                try
                {
                    // Unset gets no reply, and so does any identifier not listed in the switch,
                    // since the default branch does nothing.
                    if (clientCcid != R.CustomCommandID.Unset)
                    {
                        switch (clientCcid)
                        {
                            // Set-up is the one command that can change state when option is
                            // false: mode 1 marks every simulator slot connected before
                            // TestConnectEst is returned. Example: slot 0 with ComNum 0,
                            // AutoConnect false and IsConnect false gives option false, so mode 1
                            // runs and the reply is TestConnectEst; with no simulator slot (null)
                            // the reply is TestDisConnect.
                            case R.CustomCommandID.TestSetUp:
                                if (!option.HasValue)
                                {
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestDisConnect);
                                }
                                else if (option == false)
                                {
                                    e.Mode = 1;
                                    e.TelNum = string.Empty;
                                    R.cont.MsgOnTrance(e);
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestConnectEst);
                                }
                                else
                                {
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestConnectEst);
                                }
                                break;
                            // Call start is forwarded only while option is true, that is while the
                            // simulator slot is connected; mode 2 is the only mode that carries
                            // the phone number, which MsgOnTrance pads into the 20-character
                            // number field.
                            case R.CustomCommandID.TestCallStart:
                                if (!option.HasValue || option == false)
                                {
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestDisConnect);
                                }
                                else
                                {
                                    e.Mode = 2;
                                    e.TelNum = telnum;
                                    R.cont.MsgOnTrance(e);
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestConnectEst);
                                }
                                break;
                            // Call end becomes mode 3, which MsgOnTrance turns into an
                            // 11-character hook message ending in UR; when not connected the
                            // caller just gets TestDisConnect and nothing is raised.
                            case R.CustomCommandID.TestCallEnd:
                                if (!option.HasValue || option == false)
                                {
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestDisConnect);
                                }
                                else
                                {
                                    e.Mode = 3;
                                    e.TelNum = string.Empty;
                                    R.cont.MsgOnTrance(e);
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestConnectEst);
                                }
                                break;
                            // Off-hook becomes mode 4, an 11-character hook message ending in OF,
                            // only while the simulator slot is connected.
                            case R.CustomCommandID.TestOffHook:
                                if (!option.HasValue || option == false)
                                {
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestDisConnect);
                                }
                                else
                                {
                                    e.Mode = 4;
                                    e.TelNum = string.Empty;
                                    R.cont.MsgOnTrance(e);
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestConnectEst);
                                }
                                break;
                            // On-hook becomes mode 5, an 11-character hook message ending in ON,
                            // only while the simulator slot is connected.
                            case R.CustomCommandID.TestOnHook:
                                if (!option.HasValue || option == false)
                                {
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestDisConnect);
                                }
                                else
                                {
                                    e.Mode = 5;
                                    e.TelNum = string.Empty;
                                    R.cont.MsgOnTrance(e);
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestConnectEst);
                                }
                                break;
                            // A disconnect is answered with TestDisConnect in both branches; when
                            // connected, mode 6 first clears every slot mapped to the simulator
                            // and resets its terminalList entry.
                            case R.CustomCommandID.TestDisConnect:
                                if (!option.HasValue || option == false)
                                {
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestDisConnect);
                                }
                                else
                                {
                                    e.Mode = 6;
                                    e.TelNum = string.Empty;
                                    R.cont.MsgOnTrance(e);
                                    client.SendClient(clientCcid, telnum, R.CustomCommandID.TestDisConnect);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the block, including a failed SendClient, is handled like a
                    // disconnect: mode 6 clears the simulator slots even though no reply reached
                    // the simulator.
                    e.Mode = 6;
                    e.TelNum = string.Empty;
                    R.cont.MsgOnTrance(e);
                    //AlohaSettingSimulatorにコールバックできない
                    logger.Error("AlohaSettingSimulatorへのコールバックに失敗しました。", ex);
                }
            }

            /// <summary>
            /// SendClientメソッド
            /// </summary>
            /// <param name="clientCcid"></param>
            /// <param name="telnum"></param>
            /// <param name="serverCcid"></param>
            public void SendHost(R.CustomCommandID clientCcid, string telnum, R.CustomCommandID serverCcid)
            {
                // Entry point of the IHost contract; the operation is one-way, so the sample
                // application does not wait for ServerEvent to finish or see its exceptions.
                OnServeReceived(clientCcid, telnum, serverCcid);
            }
            #endregion
        }

        /// <summary>
        /// コールバックのインプリ
        /// </summary>
        class Callback : ICallback
        {
            public void SendClient(R.CustomCommandID clientCcid, string telnum, R.CustomCommandID serverCcid)
            {
                // Forwards the three values to the callback channel of whichever WCF operation is
                // current when this runs.
                OperationContext.Current.GetCallbackChannel<ICallback>().SendClient(clientCcid, telnum, serverCcid);
            }
        }

        /// <summary>
        /// シミュレーターを呼び出すクラス
        /// </summary>
        public class HostSim : IHostSim
        {
            /// <summary>
            /// ロガーインスタンス
            /// </summary>
            private static log4net.ILog logger = log4net.LogManager.GetLogger("Default");

            /// <summary>
            /// SendClientメソッドをシミュレータに対して投げる
            /// </summary>
            /// <param name="message"></param>
            public void SendHost(R.CustomCommandID message)
            {
                // Sends the command back over the ICallbackSim channel of the current operation,
                // so it only works while handling a call from the simulator side.
                logger.Debug("AlohaSettingSimulatorに接続/切断要求を送信します。");
                try
                {
                    OperationContext.Current.GetCallbackChannel<ICallbackSim>().SendClient(message);
                }
                catch (Exception ex)
                {
                    logger.Error("AlohaTellSimulatorからのコールバック取得に失敗しました。カスタムコマンドID:" + message.ToString(), ex);
                    // The failure is logged together with the command identifier and then rethrown
                    // to the WCF runtime.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// シミュレータからコールバックされるクラス
        /// </summary>
        private class CallbackSim : ICallbackSim
        {
            /// <summary>
            /// ロガーインスタンス
            /// </summary>
            private static log4net.ILog logger = log4net.LogManager.GetLogger("Default");

            /// <summary>
            /// 任意のコールバックのイベントハンドラ
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="clientCcid"></param>
            public delegate void CallbackReceivedEventHandler(object sender, R.CustomCommandID clientCcid);

            /// <summary>
            /// 任意のコールバックのイベントの決め打ち
            /// </summary>
            public event CallbackReceivedEventHandler CallbackReceived;

            /// <summary>
            /// CallbackSimコンストラクタ
            /// </summary>
            public CallbackSim()
            {
                // A fresh CallbackSim is built by the constructor and by CreateChannel,
                // ResetChannel and DeleteChannel, and each one wires CallbackEvent to itself here,
                // so every channel instance answers through its own handler.
                CallbackReceived += new CallbackReceivedEventHandler(CallbackEvent);
            }

            /// <summary>
            /// OnCallbackRescivedメソッド
            /// </summary>
            /// <param name="clientCcid"></param>
            protected virtual void OnCallbackReceived(R.CustomCommandID clientCcid)
            {
                // Raises CallbackReceived synchronously on the thread that delivered SendClient;
                // with the constructor's subscription this reaches CallbackEvent.
                if (CallbackReceived != null)
                {
                    CallbackReceived(this, clientCcid);
                }
            }

            /// <summary>
            /// SendClient後にCallbackReceivedイベントが発生した時に行う処理
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="clientCcid"></param>
            private void CallbackEvent(object sender, R.CustomCommandID clientCcid)
            {
                // Only slot 0's connection flag is updated: TestConnectEst sets it true and every
                // other command sets it false, whichever slot holds the simulator mapping.
                if (clientCcid == R.CustomCommandID.TestConnectEst)
                {
                    AlohaCommonSetting.Settings.Port0IsConnect = true;
                }
                else
                {
                    AlohaCommonSetting.Settings.Port0IsConnect = false;
                }
                // The flag is persisted first, then WindowUpdate and ChangeIcon are called through
                // R.cont, with the count supplied by CountConUnit, so window and icon reflect the
                // new flag.
                AlohaCommonSetting.SaveSetting();
                R.cont.WindowUpdate();
                R.cont.ChangeIcon(R.cont.CountConUnit());
            }

            /// <summary>
            /// SendClientメソッド
            /// </summary>
            /// <param name="message"></param>
            public void SendClient(R.CustomCommandID message)
            {
                OnCallbackReceived(message);
            }
        }

        /// <summary>
        /// 接続結果格納用クラス
        /// </summary>
        public class ConnectionResult
        {
            /// <summary>
            /// ポート0の接続結果
            /// </summary>
            public int port0result { get; set; }

            /// <summary>
            /// ポート1の接続結果
            /// </summary>
            public int port1result { get; set; }

            /// <summary>
            /// ポート2の接続結果
            /// </summary>
            public int port2result { get; set; }

            /// <summary>
            /// ポート3の接続結果
            /// </summary>
            public int port3result { get; set; }

            /// <summary>
            /// ポート0の接続エラー時のCOM番号
            /// </summary>
            public int port0ErrorCom { get; set; }

            /// <summary>
            /// ポート1の接続エラー時のCOM番号
            /// </summary>
            public int port1ErrorCom { get; set; }

            /// <summary>
            /// ポート2の接続エラー時のCOM番号
            /// </summary>
            public int port2ErrorCom { get; set; }

            /// <summary>
            /// ポート3の接続エラー時のCOM番号
            /// </summary>
            public int port3ErrorCom { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ConnectionResult()
            {
                // Every result and error COM starts at -1, which ConnectionResultBalloon treats as
                // nothing to report; ConnectByFileForStartUp overwrites results with 0, 1, 2 or 9
                // and the error COM with the configured COM number before a connection attempt.
                this.port0result = -1;
                this.port1result = -1;
                this.port2result = -1;
                this.port3result = -1;
                this.port0ErrorCom = -1;
                this.port1ErrorCom = -1;
                this.port2ErrorCom = -1;
                this.port3ErrorCom = -1;
            }
        }

        /// <summary>
        /// ND6からのコールバックデリゲート
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void CallbackReceivedEventHandler(object sender, AlohaCallbackEventArg e);

        /// <summary>
        /// SettingAppliのUSBプラグイン/プラグアウト時のデリゲート
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="m"></param>
        public delegate void PlugInEventHandler(object sender, System.Windows.Forms.Message m);

        /// <summary>
        /// WCF双方通信用のクラス
        /// </summary>
        [ServiceContract]
        internal interface ICallback
        {
            /// <summary>
            /// IsOneWay makes SendClient return once the message is handed to the channel, with no
            /// reply and no fault coming back from the receiver.
            /// </summary>
            [OperationContract(IsOneWay = true)]
            void SendClient(R.CustomCommandID clientCcid, string telnum, R.CustomCommandID serverCcid);
        }

        /// <summary>
        /// WCF双方通信用のクラスシム
        /// </summary>
        [ServiceContract]
        internal interface ICallbackSim
        {
            /// <summary>
            /// One-way as well: the simulator's SendClient carries only a command identifier, which
            /// CallbackSim turns into slot 0's connection flag.
            /// </summary>
            [OperationContract(IsOneWay = true)]
            void SendClient(R.CustomCommandID message);
        }

        /// <summary>
        /// 端末からの受信クラス
        /// </summary>
        [ServiceContract(CallbackContract = typeof(ICallback))]
        internal interface IHost
        {
            /// <summary>
            /// IHost is the contract served by sh; CallbackContract ties it to ICallback so Host
            /// can answer on the same duplex session the sample application opened.
            /// </summary>
            [OperationContract(IsOneWay = true)]
            void SendHost(R.CustomCommandID clientCcid, string telnum, R.CustomCommandID serverCcid);
        }

        /// <summary>
        /// シミュレータからの受信クラス
        /// </summary>
        [ServiceContract(CallbackContract = typeof(ICallbackSim))]
        internal interface IHostSim
        {
            /// <summary>
            /// IHostSim is the client side used through the host field; its callback contract
            /// ICallbackSim is implemented locally by CallbackSim, so the simulator can answer on
            /// the same channel.
            /// </summary>
            [OperationContract(IsOneWay = true)]
            void SendHost(R.CustomCommandID message);
        }

        /// <summary>
        /// Only WM_DEVICECHANGE (0x0219, the Windows device-change notification) is named; any
        /// other message value still casts to this enum and falls to the default branch of WndProc.
        /// </summary>
        enum WINDOW_MESSAGES : uint
        {
            // 機器変更通知
            WM_DEVICECHANGE = 0x0219
        }
        #endregion

        #region 変数設定
        /// <summary>
        /// ノーティファイ用アイコン
        /// </summary>
        private NotifyIcon notifyIcon;

        /// <summary>
        /// プロダクトキー入力画面
        /// </summary>
        private InputProductKey pkeyWnd;

        /// <summary>
        /// メイン設定画面
        /// </summary>
        private MainWindow optWnd;

        /// <summary>
        /// プロダクトキー入力画面が既に開かれているかどうか
        /// </summary>
        private bool isOpenPkeyWindow;

        /// <summary>
        /// メッセージボックス表示中またはコンテキストメニュー起動中に別のメッセージボックスを呼び出さないようにするフラグ
        /// </summary>
        private bool isShownMessage;

        /// <summary>
        /// チャンネルがあるかどうか
        /// </summary>
        private bool hasChannel;

        /// <summary>
        /// ソケット通信用テストポート配列
        /// </summary>
        private List<string> testConnectPort = new List<string>();

        /// <summary>
        /// ターミナルIDの番号リスト
        /// </summary>
        private int[] terminalList = new int[4];

        /// <summary>
        /// ソケット通信のIPアドレス
        /// </summary>
        private const string socketHost = "127.0.0.1";

        /// <summary>
        /// ソケット通信ポート
        /// </summary>
        private const int socketPort = 60005;

        /// <summary>
        /// ソケット通信スレッド表示フラグ
        /// </summary>
        private bool socketEnabled = true;

        /// <summary>
        /// 特定サンプルアプリ用WCFホスト
        /// </summary>
        ServiceHost sh;

        /// <summary>
        /// 特定サンプルアプリ用WCF用接続オブジェクト
        /// </summary>
        private IHostSim host;

        /// <summary>
        /// ND6からのコールバックデリゲートインスタンス
        /// </summary>
        private AlohaDLLCallback delegateObject;

        /// <summary>
        /// シャットダウンイベント用タイマー設定(猶予)
        /// </summary>
        DispatcherTimer shutdownTimer = new DispatcherTimer();
        #endregion

        #region アロハ認証リソース解放
        /// <summary>
        /// アロハ認証ライブラリをリソース解放する。
        /// ライブラリツール、設定アプリ、CTIエンジン共通
        /// </summary>
        public void Dispose()
        {
            // Kills each process id in R.processIDList, then closes and disposes R.socketObj, then
            // disposes the form; each step swallows its own exceptions so one failure does not
            // stop the rest. Example: an id whose process has already exited makes GetProcessById
            // throw, and the loop moves on to the next id.
            foreach (var processId in R.processIDList)
            {
                try
                {
                    Process tarProc = Process.GetProcessById(processId);
                    tarProc.Kill();
                }
                catch (Exception ex)
                {
                    //例外処理は行わない
                }
            }

            // Closing the listener makes a pending BeginAccept complete; OnConnectRequest then
            // signals SocketEvent before EndAccept throws ObjectDisposedException, which is
            // ignored, so Round wakes up.
            if (R.socketObj != null)
            {
                //ソケットを閉じる
                try
                {
                    R.socketObj.Close();
                }
                catch (Exception ex)
                {
                    //例外処理は行わない
                }
                //リソース解放を行う
                try
                {
                    R.socketObj.Dispose();
                }
                catch (Exception ex)
                {
                    //例外処理は行わない
                }
                // Setting the reference to null is what makes Round's loop condition fail on its
                // next check, ending the accept thread.
                R.socketObj = null;
            }
            GC.SuppressFinalize(this);

            // Runs the Component dispose path, which calls Dispose(true) further down and so
            // disposes the designer-created menu strip and timers.
            base.Dispose();
        }
        #endregion
        #region イベント設定
        /// <summary>
        /// USBのプラグイン/プラグアウト時のイベント
        /// </summary>
        public event PlugInEventHandler PlugInEvent;

        /// <summary>
        /// ND6からのコールバックイベント
        /// </summary>
        public event CallbackReceivedEventHandler CallbackReceived;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// SettingAppliを起動ウィンドウを制御するクラスをインスタンス化する時に行う処理。コンストラクタ。
        /// </summary>
        public NotifyIconController()
        {
            // 呼び出し元のアプリケーションパスを控える     
            R.BatchFileDirectory = System.Windows.Forms.Application.StartupPath;

            //デザイナ
            InitializeComponent();

            //毎日の時刻合わせ・出力ファイルクリーニングを開始
            timSync.Start();

            // Starts false so the first settings-window or product-key request is not refused.
            isOpenPkeyWindow = false;

            #region アイコン表示部分
            /// <summary>
            /// アイコン表示部分
            /// </summary>
            notifyIcon = new NotifyIcon();
            // The icon is hidden while Icon is replaced and shown again, the same pattern
            // ChangeIcon uses; the starting image is the one ChangeIcon shows for zero
            // connections. The path is relative, so it is resolved against the process's current
            // directory.
            notifyIcon.Visible = false;
            notifyIcon.Text = "アロハCTIエンジンⅡ";
            notifyIcon.Icon = new System.Drawing.Icon("Resources\\Aloha_No_CON.ico");
            notifyIcon.Visible = true;                                   //アイコン表示
            #endregion

            #region 各種イベントに対する処理
            /// <summary>
            /// 各種イベントに対する処理
            /// </summary>
            notifyIcon.MouseUp += new MouseEventHandler(notifyIcon_MouseClick);
            // These handlers need the menu objects created by InitializeComponent above, so the
            // wiring has to stay after that call.
            toolStripMenuItem_Option.Click += new EventHandler(toolStripMenuItem_Open_Click);
            toolStripMenuItem_Exit.Click += new EventHandler(toolStripMenuItem_Exit_Click);
            toolStripMenuItem_Pkey.Click += new EventHandler(toolStripMenuItem_Pkey_Click);
            contextMenuStrip1.MouseLeave += new EventHandler(contextMenuStrip1_MouseLeave);
            // KeyUp makes O, P and X act as shortcuts while the menu is enabled, matching the (o),
            // (p) and (x) in the item captions set by InitializeComponent.
            contextMenuStrip1.KeyUp += new KeyEventHandler(contextMenuShortcut);
            #region ND6からコールバック関連
            /// <summary>
            /// ND6のコールバックとイベントを紐づける
            /// </summary>
            PlugInEvent += new PlugInEventHandler(this.PlugInUSB);
            // Both AlohaCallback (device driver side) and MsgOnTrance (simulator side) raise
            // CallbackReceived, so this subscription is the single entry into CallbackEvent.
            CallbackReceived += new CallbackReceivedEventHandler(this.CallbackEvent);
            #endregion

            #endregion

            #region アロハCTIツールのサンプルアプリとの接続処理
            #region Socket通信
            /// <summary>
            /// ソケット受信接続
            /// </summary>
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(socketHost), socketPort);
            // A TCP listener bound to the loopback address with a backlog of 10 pending
            // connections; Bind throws if the port is already taken, which aborts the constructor
            // before the WCF setup below.
            R.socketObj = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            R.socketObj.Bind(localEndPoint);
            R.socketObj.Listen(10);
            // Round runs on its own thread, started here with the default foreground setting, and
            // keeps accepting until disConnect or Dispose closes the socket.
            R.socketThread = new Thread(new ThreadStart(Round));
            R.socketThread.Start();
            #endregion

            //シャットダウンを遅延させる用
            shutdownTimer.Interval = TimeSpan.FromSeconds(3);
            // A shutdown request received on the socket only starts this timer; after 3 seconds
            // TickTimer runs on the dispatcher that created the timer.
            shutdownTimer.Tick += this.TickTimer;

            #region WCF通信
            #region アロハサンプルアプリ接続用
            /// <summary>
            /// サンプルアプリとの通信受信用セットアップ
            /// </summary>
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            // WCF creates Host instances itself from the type given here, and each Host wires its
            // handler in its own constructor; the pipe binding uses no transport security.
            sh = new ServiceHost(typeof(Host));
            sh.AddServiceEndpoint(typeof(IHost), binding, "net.pipe://localhost/wcfInterProcessCommunicationForAlohaApp");
            // Open starts listening on the named pipe immediately, so the sample application can
            // call SendHost from this point on.
            sh.Open();
            #endregion

            #region アロハシミュレータ接続用
            /// <summary>
            /// シミュレータ用通信セットアップ
            /// </summary>
            NetNamedPipeBinding simPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            CallbackSim callback = new CallbackSim();
            // The channel to the simulator is created once here with a CallbackSim and later
            // aborted and replaced by CreateChannel, ResetChannel and DeleteChannel. Nothing is
            // sent here; the first SendHost call opens the connection, so a simulator that is not
            // running does not fail the constructor.
            host = DuplexChannelFactory<IHostSim>.CreateChannel(new InstanceContext(callback), simPipeBinding, new EndpointAddress("net.pipe://localhost/wcfInterProcessCommunicationForAlohaSim"));
            #endregion
            #endregion
            #endregion
        }
        #endregion
        #region サンプルアプリソケット通信処理
        /// <summary>
        /// サンプルアプリとの通信ループ
        /// </summary>
        private void Round()
        {
            // Issues one BeginAccept at a time and blocks on SocketEvent until OnConnectRequest
            // signals, so each incoming connection is accepted before the next accept is posted.
            // The loop ends when socketEnabled is false or R.socketObj is null.
            while (R.socketObj != null && socketEnabled)
            {
                try
                {
                    // Resetting before BeginAccept matters: a Set left over from the previous
                    // connection would otherwise let WaitOne return at once and post a second
                    // accept.
                    SocketEvent.Reset();
                    R.socketObj.BeginAccept(OnConnectRequest, R.socketObj);
                    SocketEvent.WaitOne();
                }
                catch (ObjectDisposedException ex)
                {
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged and the loop tries again on the next pass;
                    // ObjectDisposedException, raised after the socket is closed, is ignored
                    // silently.
                    logger.Error("ソケットの接続監視時に例外エラーが発生しました。", ex);
                }
            }
        }

        /// <summary>
        /// サンプルアプリからのメッセージ受信時の処理
        /// </summary>
        /// <param name="ar"></param>
        private void OnConnectRequest(IAsyncResult ar)
        {
            // Set is the first action in the try so Round is released to post the next accept even
            // when EndAccept below throws, for example after the listener has been closed.
            logger.Info("ソケット受信接続");
            try
            {
                //イベント送信
                SocketEvent.Set();

                // AsyncState is the listening socket that Round passed to BeginAccept.
                Socket listener = (System.Net.Sockets.Socket)ar.AsyncState;
                Socket handler = listener.EndAccept(ar);

                StateObject state = new StateObject();
                state.workSocket = handler;
                // One receive of at most BUFFER_SIZE (1024) bytes into the new StateObject's
                // buffer; ReadCallback continues with the same StateObject.
                handler.BeginReceive(state.buffer, 0, StateObject.BUFFER_SIZE, 0,
                                     new AsyncCallback(ReadCallback), state);
            }
            catch (ObjectDisposedException ex)
            {
            }
            catch (Exception ex)
            {
                logger.Error("ソケット受信接続時に例外エラーが発生しました。", ex);
            }
        }
        /// <summary>
        /// サンプルアプリからのメッセージの内容読込処理
        /// </summary>
        /// <param name="ar"></param>
        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                // EndReceive returns 0 when the peer closed without sending. The accepted socket
                // is closed right after this single receive, so a message longer than 1024 bytes,
                // or one split across several sends, is cut to what arrived first.
                int byteSize = state.workSocket.EndReceive(ar);
                //受信は一度だけなので、受け付けたソケットを閉じる
                state.workSocket.Close();
                if (byteSize < 1)
                {
                    logger.Info("ソケット受信メッセージ無し");
                    return;
                }
                byte[] data = new byte[byteSize];
                Array.Copy(state.buffer, data, byteSize);
                // Only the bytes actually received are decoded, as UTF-8; the text is then
                // compared whole, so trailing whitespace or a newline would stop it matching.
                string stringData = Encoding.UTF8.GetString(data);

                logger.Info("ソケット受信メッセージ:" + stringData);

                // Exact, case-sensitive comparison with the shutdown keyword.
                if (stringData == "AlohaShutdown")
                {
                    logger.Info("アロハシャットダウン信号を受信しました。");
                    // The shutdown is deferred to shutdownTimer (3 seconds) and the method returns
                    // so the keyword is not also handed to the product key window as a result
                    // code.
                    shutdownTimer.Start();
                    return;
                }
                //プロダクト登録チェックコールバック送信
                if (pkeyWnd != null)
                {
                    // Reached only while a product key window is open; otherwise the message is
                    // logged and dropped. Example: "12" parses to 12 and is passed as R.ResultCode
                    // 12, while "abc" becomes UnexpectedError.
                    int result = 0;
                    if (int.TryParse(stringData, out result))
                    {
                        this.pkeyWnd.CallBackWriteProductKey((R.ResultCode)result);
                    }
                    else
                    {
                        this.pkeyWnd.CallBackWriteProductKey(R.ResultCode.UnexpectedError);

                    }
                }
            }
            catch (ObjectDisposedException ex)
            {

            }
            catch (Exception ex)
            {
                logger.Error("ソケットの受信結果読み取り時に例外エラーが発生しました。", ex);
            }
        }
        /// <summary>
        /// ソケットクローズ処理
        /// </summary>
        private void disConnect()
        {
            logger.Info("ソケットクローズ");
            try
            {
                // socketEnabled is cleared before closing so that, when closing releases Round's
                // pending accept, the loop condition fails instead of posting a new accept.
                socketEnabled = false;
                R.socketObj.Close();
                // Close and Dispose share one try; if Close throws, Dispose is skipped and the
                // exception is logged or, for ObjectDisposedException, ignored.
                R.socketObj.Dispose();
            }
            catch (ObjectDisposedException ex)
            {
            }
            catch (Exception ex)
            {
                logger.Error("ソケットを閉じるときに例外エラーが発生しました。", ex);
            }
        }
        #endregion
        #region ウィンドウ表示側の処理
        /// <summary>
        /// スタートアップ設定画面の状態更新
        /// </summary>
        public void WindowUpdate()
        {
            // Does nothing while the settings window is closed; when open, its connection tab is
            // rebuilt from the current settings.
            if (optWnd != null)
            {
                optWnd.InitializeConnectTab();
            }
        }

        /// <summary>
        /// 毎日実行タイマイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timSync_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while calendar sync and file cleanup run and started again
            // afterwards; the designer sets an interval of 86400000 ms, 24 hours. SyncCalendar's
            // result is not checked here; only a cleanup failure is logged.
            timSync.Stop();
            //受番の時刻合わせを行う
            this.SyncCalendar();
            //クリーン用出力ファイル内容のクリーニングを行う
            FileControl fc = new FileControl();
            if (!fc.CleanOutputFile())
            {
                logger.Error("出力ファイルのクリーニング処理に失敗しました。");
            }
            timSync.Start();
        }

        /// <summary>
        /// 5分毎タイマイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timConnection_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 接続中端末数を数える処理（サンプルアプリ用）
        /// </summary>
        /// <returns></returns>
        public int CountConUnit()
        {
            // Counts the IsConnect flags of slots 0–3, so the result is 0 to 4. Example: slots 0
            // and 2 connected gives 2, which ChangeIcon maps to the two-connection icon.
            int conCount = 0;

            if (AlohaCommonSetting.Settings.Port0IsConnect)
            {
                conCount++;
            }
            if (AlohaCommonSetting.Settings.Port1IsConnect)
            {
                conCount++;
            }
            if (AlohaCommonSetting.Settings.Port2IsConnect)
            {
                conCount++;
            }
            if (AlohaCommonSetting.Settings.Port3IsConnect)
            {
                conCount++;
            }
            return conCount;
        }

        /// <summary>
        /// ツールバーにあるアイコン表示の変更処理
        /// </summary>
        /// <param name="connectionNum"></param>
        public void ChangeIcon(int connectionNum)
        {
            //差し替える前のアイコンは最後に破棄する
            System.Drawing.Icon oldIcon = notifyIcon.Icon;
            // Counts 1 to 4 each pick their own icon file; 0, negatives and anything above 4 fall
            // to the default no-connection icon.
            switch (connectionNum)
            {
                case 1:
                    notifyIcon.Visible = false;
                    notifyIcon.Icon = new System.Drawing.Icon("Resources\\Aloha_CON_1.ico");
                    notifyIcon.Visible = true;                                   //アイコン表示
                    break;
                case 2:
                    notifyIcon.Visible = false;
                    notifyIcon.Icon = new System.Drawing.Icon("Resources\\Aloha_CON_2.ico");
                    notifyIcon.Visible = true;                                   //アイコン表示
                    break;
                case 3:
                    notifyIcon.Visible = false;
                    notifyIcon.Icon = new System.Drawing.Icon("Resources\\Aloha_CON_3.ico");
                    notifyIcon.Visible = true;                                   //アイコン表示
                    break;
                case 4:
                    notifyIcon.Visible = false;
                    notifyIcon.Icon = new System.Drawing.Icon("Resources\\Aloha_CON_4.ico");
                    notifyIcon.Visible = true;                                   //アイコン表示
                    break;
                default:
                    notifyIcon.Visible = false;
                    notifyIcon.Icon = new System.Drawing.Icon("Resources\\Aloha_No_CON.ico");
                    notifyIcon.Visible = true;                                   //アイコン表示
                    break;
            }
            // The previous icon is disposed only after the new one has been assigned, so
            // NotifyIcon never holds a disposed icon.
            oldIcon?.Dispose();
        }


        #region イベント
        /// <summary>
        /// アイコンがクリックされた時に行う処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Left and right buttons show the same menu. The strip is re-enabled here because
                // MouseLeave and the menu actions disable it.
                if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
                {
                    contextMenuStrip1.Enabled = true;
                    //メニューを表示する
                    notifyIcon.ContextMenuStrip = contextMenuStrip1;
                    // Reflection calls NotifyIcon's non-public ShowContextMenu, which makes the
                    // menu appear on a left click as well. If the method is not found, GetMethod
                    // returns null and the Invoke call throws, which the catch below logs.
                    typeof(NotifyIcon).GetMethod("ShowContextMenu",
                                                 System.Reflection.BindingFlags.Instance |
                                                 System.Reflection.BindingFlags.NonPublic).
                                                 Invoke(notifyIcon, null);
                    // The strip is attached only for the duration of the call, so between clicks
                    // notifyIcon has no menu of its own.
                    notifyIcon.ContextMenuStrip = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("メニュー表示エラー", ex);
            }
        }

        /// <summary>
        /// コンテキストメニュー上にあるマウスポインターを出してからのイベント発火時に閉じる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contextMenuStrip1_MouseLeave(object sender, EventArgs e)
        {
            //メニューを閉じる
            contextMenuStrip1.Hide();
            // Disabling the strip makes contextMenuShortcut ignore key presses once the pointer
            // has left the menu.
            contextMenuStrip1.Enabled = false;
            return;
        }

        /// <summary>
        /// コンテキストメニューの設定をクリックされた時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripMenuItem_Open_Click(object sender, EventArgs e)
        {
            //メニューを閉じる
            ShowOptionSettingWindow();
        }

        /// <summary>
        /// コンテキストメニューのプロダクトキー入力をクリックされた時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripMenuItem_Pkey_Click(object sender, EventArgs e)
        {
            //プロダクトキー入力（未入力、有効期間切れでも見えるように）
            ShowInputPkeyWindow();
        }

        /// <summary>
        /// コンテキストメニューの終了をクリックされた時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripMenuItem_Exit_Click(object sender, EventArgs e)
        {
            //アロハシャットダウン処理
            ExitProc();
        }

        /// <summary>
        /// コンテキストメニューのキーイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contextMenuShortcut(object sender, KeyEventArgs e)
        {
            // Shortcuts act only while the strip is enabled, and the opening handlers disable it,
            // so a key held down does not trigger the same action twice.
            if (contextMenuStrip1.Enabled)
            {
                switch (e.KeyCode)
                {
                    case Keys.O:
                        ShowOptionSettingWindow();
                        return;

                    case Keys.P:
                        ShowInputPkeyWindow();
                        return;

                    case Keys.X:
                        ExitProc();
                        return;

                }
            }
        }
        #endregion

        #region コンテキストメニュー表示用
        /// <summary>
        /// オプション設定画面表示処理
        /// </summary>
        private void ShowOptionSettingWindow()
        {
            //メニューを閉じる
            contextMenuStrip1.Enabled = false;
            // The menu is disabled, hidden and closed before any check, so it never stays open
            // behind one of the message boxes below.
            contextMenuStrip1.Hide();
            contextMenuStrip1.Close();

            // isShownMessage is true while one of this class's modal message boxes or the exit
            // sequence is running; a second menu action during that time returns here without
            // showing anything.
            if (isShownMessage)
            {
                //現在メッセージ表示中につき、さらにメッセージを表示しない
                return;
            }

            //表示したいウィンドウがプロダクトキー入力画面の場合（未入力、有効期間切れでも見えるように）
            if (isOpenPkeyWindow)
            {
                //プロダクトキー入力画面が開いている場合、設定アプリの設定画面を開けない
                isShownMessage = true;
                // The flag wraps the modal box so a second request made while it is open returns
                // at the guard above; pkeyWnd as owner keeps the box over the product key window.
                System.Windows.MessageBox.Show(pkeyWnd, "プロダクトキー入力画面表示中は設定画面を開けません。", "警告");
                isShownMessage = false;
                return;
            }

            // Only one settings window exists at a time; optWnd goes back to null in
            // optWnd_Closed.
            if (optWnd != null)
            {
                //表示したいウィンドウが既に開かれているので、開かない
                isShownMessage = true;
                System.Windows.MessageBox.Show(optWnd, "設定画面が既に開かれています。", "警告");
                isShownMessage = false;
                return;
            }

            //認証成功しているとき
            if (R.AuthState == R.Authtype.Auth || R.AuthState == R.Authtype.Trial)
            {
                //プロダクトキー入力画面を未表示の場合かつ設定画面を表示していない場合
                if (optWnd == null || !isOpenPkeyWindow)
                {
                    // A new settings window is created only in the Auth or Trial state; any other
                    // state takes the else branch with its message instead.
                    optWnd = new MainWindow();//新規に設定画面を起動

                    //座標指定
                    if (R.IsFixSettingWindow)
                    {
                        // The position values from R are applied only when R.IsFixSettingWindow is
                        // set; otherwise the window uses its own startup location.
                        optWnd.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual; //座標指定
                        optWnd.Top = R.SettingWindowPositionY;
                        optWnd.Left = R.SettingWindowPositionX;
                    }

                    // SetCaller hands this controller to the window before InitializeConnectTab
                    // runs, so the window can call back into it.
                    optWnd.SetCaller(this);
                    //親ウィンドウ側(本ウィンドウ)/子ウィンドウ側で相互に最前面のウィンドウを取得させる
                    if (!optWnd.InitializeConnectTab())
                    {
                        // A failed initialisation only shows a message; the window is still shown
                        // below.
                        System.Windows.Forms.MessageBox.Show(this, "画面の初期化に失敗しました設定ファイルが破損していないか確認してください。");
                    }
                    // Without this handler optWnd would never return to null, and every later
                    // request would hit the already-open warning.
                    optWnd.Closed += optWnd_Closed;
                    optWnd.Show();              //表示

                }
            }

            else
            {
                // Shown when the state is neither Auth nor Trial; the flag blocks other menu
                // actions while the box is open.
                isShownMessage = true;
                System.Windows.Forms.MessageBox.Show(this, "有効なプロダクトキーが入力されていません。\r\nプロダクトキー入力画面から確認・入力を行ってください。");
                isShownMessage = false;
            }

            return;
        }

        /// <summary>
        /// 設定画面クローズ時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void optWnd_Closed(object sender, EventArgs e)
        {
            // Removes the handler, calls Close and clears optWnd, so the next request creates a
            // fresh window and ShowInputPkeyWindow stops refusing to open.
            optWnd.Closed -= optWnd_Closed;
            optWnd.Close();
            optWnd = null;
        }

        /// <summary>
        /// プロダクトキー入力画面表示処理
        /// </summary>
        private void ShowInputPkeyWindow()
        {
            // Same guard as in ShowOptionSettingWindow: while a modal box or the exit sequence is
            // active, the request is dropped.
            if (isShownMessage)
            {
                //現在メッセージ表示中につき、さらにメッセージを表示しない
                //メッセージを開かない
                return;
            }
            //optWindow起動中
            if (isOpenPkeyWindow)
            {
                // A second product key window is refused with a warning owned by the open one.
                isShownMessage = true;
                System.Windows.MessageBox.Show(pkeyWnd, "プロダクトキー入力画面が既に開かれています。", "警告");
                isShownMessage = false;
                return;
            }
            // options起動中
            if (optWnd != null)
            {
                //既にプロダクトキーを入力しているはずなので？
                isShownMessage = true;
                // The product key window cannot open while the settings window is open.
                System.Windows.MessageBox.Show(optWnd, "設定画面表示中はプロダクトキー入力画面を開けません。", "警告");
                isShownMessage = false;
                return;
            }

            // The flag is set before the dialog opens so ShowOptionSettingWindow refuses while it
            // is up; it is cleared only at the end of this method.
            isOpenPkeyWindow = true;
            contextMenuStrip1.Enabled = false;
            contextMenuStrip1.Close();

            // A new dialog instance every time; pkeyWnd is also what ReadCallback checks before
            // forwarding a socket result.
            pkeyWnd = new InputProductKey();

            //座標指定
            if (R.IsFixPkeyWindow)
            {
                // The position values from R are applied only when R.IsFixPkeyWindow is set.
                pkeyWnd.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual; //座標指定
                pkeyWnd.Top = R.PkeyWindowPositionY;
                pkeyWnd.Left = R.PkeyWindowPositionX;
            }

            // ShowDialog blocks this handler until the dialog closes; during that time
            // ReadCallback can deliver a result through pkeyWnd.CallBackWriteProductKey, and once
            // pkeyWnd is cleared below, socket messages are no longer forwarded.
            pkeyWnd.ShowDialog(); // Show()だと先に別のウィンドウを落とさないといけないので、ダイアログを使用する


            //プロダクトキーの呼び出し結果によって画面起動
            pkeyWnd = null;

            //起動後一回目
            if (R.AuthState == R.Authtype.Auth && R.BeforStartUpSetting||
                 R.AuthState == R.Authtype.Trial && R.BeforStartUpSetting)
            {
                //携帯用クライアントを使用するかつ出力ファイルが存在する
                FileControl cleanOutputFiles = new FileControl();
                // This block runs only when the state after the dialog is Auth or Trial and
                // R.BeforStartUpSetting is still set, and output-file cleanup always comes before
                // the connection step. A result of -1 shows the general failure message, 1 the
                // format-error message, and any other value shows nothing.
                int cleanResult = cleanOutputFiles.CleanOutputFiles();

                // Each warning box is wrapped in isShownMessage so menu actions are ignored while
                // it is open.
                if (cleanResult == -1)
                {
                    isShownMessage = true;
                    System.Windows.Forms.MessageBox.Show(this, "出力ファイルのクリーニング処理に失敗しました。", "警告",
                   System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    isShownMessage = false;
                    logger.Error("出力ファイルのクリーニング処理に失敗しました。");
                }
                else if (cleanResult == 1)
                {
                    isShownMessage = true;
                    System.Windows.Forms.MessageBox.Show("出力ファイルのクリーニング処理に失敗しました。\r\n出力ファイル内に書式違反の記述が存在します。", "警告",
                   System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    isShownMessage = false;
                    logger.Error("出力ファイルのクリーニング処理に失敗しました。[書式エラー]");
                }

                //ポート接続
                NotifyIconController.ConnectionResult conRes;

                //どこか一箇所でも、接続できているなら
                if (R.cont.ConnectByFileForStartUp(out conRes))
                {
                    // The icon is changed only when ConnectByFileForStartUp (called through
                    // R.cont) returns true; the balloon after it always runs, with conRes filled
                    // even on a false return, because that method assigns conRes on every return
                    // path.
                    var n = CountConUnit();
                    //アイコンを切り替える
                    R.cont.ChangeIcon(n);

                }

                //ポートが接続できているかどうか確実に見えるようにする
                R.cont.ConnectionResultBalloon(conRes);
            }

            // Cleared on every path that got past the guards, whether or not the startup block
            // ran.
            isOpenPkeyWindow = false;
        }

        /// <summary>
        /// アロハCTI終了処理
        /// </summary>
        private void ExitProc()
        {
            // Exit is refused while a message box is up; once it starts, the flag stays set so no
            // menu action can interleave with it.
            if (isShownMessage)
            {
                //現在メッセージ表示中につき、さらにメッセージを表示しない
                return;
            }

            isShownMessage = true;
            //メニューを閉じる
            contextMenuStrip1.Enabled = false;
            contextMenuStrip1.Hide();

            // DeleteChannel tells the simulator to disconnect and closes the socket listener; only
            // then the balloon is shown, the UI thread sleeps 3 seconds so it can be seen, and the
            // WPF application shuts down. If DeleteChannel returns false, the flag is cleared and
            // the application keeps running.
            if (DeleteChannel())
            {
                notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ停止", "アロハCTIエンジンⅡを停止します", ToolTipIcon.Info);
                System.Threading.Thread.Sleep(3000);
                //終了処理
                System.Windows.Application.Current.Shutdown();
            }
            // Reached only when DeleteChannel returned false, or after Shutdown returns.
            isShownMessage = false;
        }



        /// <summary>
        /// WndProc
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Any message value casts to the enum, so unknown values simply take the default
            // branch. PlugInEvent is raised without a null check and relies on the subscription
            // made in the constructor; base.WndProc runs afterwards for every message so normal
            // processing continues.
            WINDOW_MESSAGES message = (WINDOW_MESSAGES)m.Msg;

            switch (message)
            {
                // DEVICECHANGEメッセージ
                case WINDOW_MESSAGES.WM_DEVICECHANGE:
                    // USBの着脱検出を登録
                    this.PlugInEvent(this, m);
                    break;
                default:
                    break;
            }

            // 元のメッセージを処理させる
            base.WndProc(ref m);
        }

        /// <summary>
        /// USBプラグイン/プラグアウト時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="m"></param>
        private void PlugInUSB(object sender, System.Windows.Forms.Message m)
        {
            // Passes incOnly true, so only COM ports not in the previous list count as added;
            // removed ports are handled either way. WM_DEVICECHANGE arrives for many device
            // events, and the method returns early when the COM list has not changed.
            logger.Debug("USBプラグイン/アウト時処理を開始します。");
            //ND6検索
            this.SearchAndConnectionND6(true);
            logger.Debug("USBプラグイン/アウト時処理を終了します。");
        }

        /// <summary>
        /// ND6検索・接続処理(USBプラグイン/プラグアウト時の処理)
        /// </summary>
        /// <param name="incOnly">増加のみの検索にするかどうか</param>
        private void SearchAndConnectionND6(bool incOnly)
        {
            // Skipped completely while R.BeforStartUpSetting is set, because
            // ConnectByFileForStartUp is then responsible for the port list.
            logger.Debug("PC接続中のCOMとアロハND6との接続を試みます。");
            //起動時接続状態確認中は処理を抜ける
            if (R.BeforStartUpSetting)
            {
                return;
            }

            //これまでに認識していたCOMポート情報を格納
            string[] prevComList = R.ComList;
            //現在のCOMポート情報を取得
            try
            {
                // R.ComList is replaced by the current names; if GetPortNames throws, R.ComList
                // keeps the previous list, both difference lists come out empty and the method
                // returns below.
                R.ComList = SerialPort.GetPortNames();
                //COM1が削除された場合にnullが格納されてくるのでnull代入対策
                if (R.ComList == null)
                {
                    R.ComList = new string[0];
                }
            }
            catch (Exception ex)
            {
                logger.Error("SerialPort.GetPortNamesでエラー発生 (NortifyIconController PlugInUSB())", ex);
            }

            //新規増加ポート情報リスト
            List<string> incPorts = new List<string>();
            // Example: previous {COM3, COM4} and current {COM4, COM5} give added {COM5} and
            // removed {COM3}; with incOnly false every current port would count as added.
            foreach (string now in R.ComList)//現在の接続数分loop
            {
                if (incOnly)
                {
                    //存在しているならいらない
                    if (!prevComList.Contains(now))
                    {
                        incPorts.Add(now);      //現在のCOMと前回続数を比較し、増えていればリストに追加
                    }
                }
                else
                {
                    incPorts.Add(now);
                }
            }

            //減ったポート情報リスト
            List<string> redPorts = new List<string>();
            foreach (string prev in prevComList)//前回の接続数分loop
            {
                if (!R.ComList.Contains(prev))
                {
                    redPorts.Add(prev);      //前回のCOMと前回続数を比較し、減っていればリストに追加
                }
            }

            //増減したCOMが無い場合は抜ける
            if (!(incPorts.Count > 0 || redPorts.Count > 0))
            {
                // Nothing added or removed: settings are not loaded or saved and nothing is
                // redrawn.
                return;
            }

            // LoadSetting runs before any per-slot field is changed, and SaveSetting runs after
            // all changes below.
            AlohaCommonSetting.LoadSetting();

            string incComListText = string.Empty;

            //刺したポート
            foreach (string com in incPorts)
            {
                //表示上限を超える場合は先にバルーン表示
                if (Encoding.GetEncoding("Shift_JIS").GetByteCount(incComListText + $"{com}を認識しました。\r\n") > 144)
                {
                    // The balloon text is limited to 144 Shift_JIS bytes. Example:
                    // "COM3を認識しました。\r\n" is 4 + 16 + 2 = 22 bytes, so six lines make 132 and a
                    // seventh would make 154, so the first six are shown first. Each balloon is
                    // followed by a blocking 3-second sleep.
                    notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ", incComListText, ToolTipIcon.Info);
                    System.Threading.Thread.Sleep(3000);
                    incComListText = string.Empty;
                }
                // The line for this port is appended after any flush, so it starts the next batch.
                incComListText += $"{com}を認識しました。\r\n";
            }

            //改行使用限度
            //144文字    6行(24文字（全角12文字）*6行)
            //72文字    3行(24文字（全角12文字）*3行)
            if (!string.IsNullOrEmpty(incComListText))
            {
                // Shows whatever is left after the loop, if anything.
                notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ", incComListText, ToolTipIcon.Info);
                System.Threading.Thread.Sleep(3000);
            }

            //刺さって無かったポート
            string redComListText = string.Empty;

            foreach (string com in redPorts)
            {
                // DisConnectByCom succeeds only when a connected slot has this COM number; then
                // every slot with that number is cleared, with AutoConnect true and ComNum -1,
                // which ConnectByFileForStartUp later treats as a blank slot.
                logger.Debug($"減ったCOMポート{com}との接続を切断します。");
                if (this.DisConnectByCom(com))
                {
                    //切断処理
                    int comNum = int.Parse(com.Substring(3));
                    if (AlohaCommonSetting.Settings.Port0ComNum == comNum)
                    {
                        AlohaCommonSetting.Settings.Port0IsConnect = false;
                        AlohaCommonSetting.Settings.Port0AutoConnect = true;
                        AlohaCommonSetting.Settings.Port0ComNum = -1;
                        AlohaCommonSetting.Settings.Port0LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port0ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port0UnitNum = -1;
                        // The terminalList entry is reset too, so later device callbacks for the
                        // old unit no longer match this slot in FindPortNum.
                        terminalList[0] = -1;

                        //画面の表示更新
                        if (optWnd != null)
                        {
                            optWnd.PortViewDisc(0);
                        }
                    }
                    if (AlohaCommonSetting.Settings.Port1ComNum == comNum)
                    {
                        AlohaCommonSetting.Settings.Port1IsConnect = false;
                        AlohaCommonSetting.Settings.Port1AutoConnect = true;
                        AlohaCommonSetting.Settings.Port1ComNum = -1;
                        AlohaCommonSetting.Settings.Port1LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port1ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port1UnitNum = -1;
                        terminalList[1] = -1;

                        //画面の表示更新
                        if (optWnd != null)
                        {
                            optWnd.PortViewDisc(1);
                        }
                    }
                    if (AlohaCommonSetting.Settings.Port2ComNum == comNum)
                    {
                        AlohaCommonSetting.Settings.Port2IsConnect = false;
                        AlohaCommonSetting.Settings.Port2AutoConnect = true;
                        AlohaCommonSetting.Settings.Port2ComNum = -1;
                        AlohaCommonSetting.Settings.Port2LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port2ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port2UnitNum = -1;
                        terminalList[2] = -1;

                        //画面の表示更新
                        if (optWnd != null)
                        {
                            optWnd.PortViewDisc(2);
                        }
                    }
                    if (AlohaCommonSetting.Settings.Port3ComNum == comNum)
                    {
                        AlohaCommonSetting.Settings.Port3IsConnect = false;
                        AlohaCommonSetting.Settings.Port3AutoConnect = true;
                        AlohaCommonSetting.Settings.Port3ComNum = -1;
                        AlohaCommonSetting.Settings.Port3LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port3ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port3UnitNum = -1;
                        terminalList[3] = -1;

                        //画面の表示更新
                        if (optWnd != null)
                        {
                            optWnd.PortViewDisc(3);
                        }
                    }
                    // A name equal to "COM-1" gets no balloon in either branch.
                    if (com != "COM-1")
                    {
                        notifyIcon.ShowBalloonTip(2000, "アロハND6切断", $"アロハND6({com})との接続が切断されました", ToolTipIcon.Info);
                        System.Threading.Thread.Sleep(3000);
                    }
                }
                else if (com != "COM-1")
                {
                    //切断できない場合
                    //表示上限を超える場合は先にバルーン表示
                    if (Encoding.GetEncoding("Shift_JIS").GetByteCount(redComListText + string.Format("{0}が切断されました。\r\n", com)) > 144)
                    {
                        // Same 144-byte limit for the removal text. Example: "COM3が切断されました。\r\n"
                        // is 4 + 18 + 2 = 24 bytes, so six lines reach exactly 144, which is not
                        // above the limit, and a seventh would make 168, so the first six are
                        // flushed.
                        notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ", redComListText, ToolTipIcon.Info);
                        System.Threading.Thread.Sleep(3000);
                        redComListText = string.Empty;
                    }
                    // Removed ports with no connected slot are only listed in this text; no
                    // setting is changed for them.
                    redComListText += string.Format("{0}が切断されました。\r\n", com);
                }
            }

            //改行使用限度
            //144文字    6行(24文字（全角12文字）*6行)
            //72文字    3行(24文字（全角12文字）*3行)
            if (!string.IsNullOrEmpty(redComListText))
            {
                // Shows the remaining text after the loop, if any.
                notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ", redComListText, ToolTipIcon.Info);
                System.Threading.Thread.Sleep(3000);
            }

            //接続設定の保存処理を呼び出す
            logger.Debug("プラグイン/プラグアウト処理：接続設定を保存します。");
            // A failed save is only logged; the window and icon are still refreshed from the
            // in-memory settings.
            if (!AlohaCommonSetting.SaveSetting())
            {
                logger.Debug("プラグイン/プラグアウト処理：接続設定の保存に失敗しました。");
            }

            //アイコンや画面を再描画
            logger.Debug("画面再描画処理を呼び出します。");
            if (optWnd != null)
            {
                optWnd.InitializeConnectTab();
            }

            // The icon is recomputed from the IsConnect flags after all removals.
            this.ChangeIcon(this.CountConUnit());

            logger.Debug("ND6との接続試行処理を終了します。");
        }

        /// <summary>
        /// 全ポート接続解除処理
        /// </summary>
        /// <returns></returns>
        public bool DisConnectAllPort()
        {
            // Disconnects each connected slot in order 0 to 3; the bool results of
            // DisConnectByPort are not checked, so false comes back only when an exception
            // escapes.
            logger.Debug("全ポート接続解除処理を開始します。");
            try
            {
                if (AlohaCommonSetting.Settings.Port0IsConnect)
                {
                    this.DisConnectByPort(0);
                }
                if (AlohaCommonSetting.Settings.Port1IsConnect)
                {
                    this.DisConnectByPort(1);
                }
                if (AlohaCommonSetting.Settings.Port2IsConnect)
                {
                    this.DisConnectByPort(2);
                }
                if (AlohaCommonSetting.Settings.Port3IsConnect)
                {
                    this.DisConnectByPort(3);
                }
                logger.Debug("全ポート接続解除処理に成功しました。");
                return true;
            }
            catch
            {
                logger.Debug("全ポート接続解除処理に失敗しました。");
                return false;
            }

        }

        /// <summary>
        /// COM番号指定での接続解除処理
        /// </summary>
        /// <param name="com"></param>
        /// <returns></returns>
        public bool DisConnectByCom(string com)
        {
            // Everything after the first three characters is parsed. Example: "COM12" gives 12 and
            // "COM-1" gives -1; a shorter string or a non-numeric tail makes Substring or
            // int.Parse throw to the caller.
            int comNum = int.Parse(com.Substring(3));
            return this.DisConnectByComNum(comNum);
        }

        /// <summary>
        /// COM番号指定での接続解除処理
        /// </summary>
        /// <param name="comNum"></param>
        /// <returns></returns>
        public bool DisConnectByComNum(int comNum)
        {
            // The first connected slot, in order 0 to 3, whose ComNum matches is disconnected and
            // the method returns; later slots with the same number are left alone. No connected
            // slot with that number gives false.
            if (comNum == AlohaCommonSetting.Settings.Port0ComNum && AlohaCommonSetting.Settings.Port0IsConnect)
            {
                return this.DisConnectByPort(0);
            }
            if (comNum == AlohaCommonSetting.Settings.Port1ComNum && AlohaCommonSetting.Settings.Port1IsConnect)
            {
                return this.DisConnectByPort(1);
            }
            if (comNum == AlohaCommonSetting.Settings.Port2ComNum && AlohaCommonSetting.Settings.Port2IsConnect)
            {
                return this.DisConnectByPort(2);
            }
            if (comNum == AlohaCommonSetting.Settings.Port3ComNum && AlohaCommonSetting.Settings.Port3IsConnect)
            {
                if (this.DisConnectByPort(3))
                {
                    return true;
                }
            }
            //ここまで来たら該当の切断処理が存在しないので接続解除失敗
            return false;
        }

        /// <summary>
        /// ポート番号指定での接続解除処理
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public bool DisConnectByPort(int portNum)
        {
            // portNum must be 0–3 because terminalList has four entries. A slot whose unit equals
            // R.CUSTOM_COMNUM reports success without a teardown and without clearing any flag.
            if (terminalList[portNum] == R.CUSTOM_COMNUM)
            {
                //シミュレータの端末IDなので切断せずに戻る。
                return true;
            }

            // For slots 0–3: teardown of the stored unit, a 500 ms pause, then IsConnect,
            // ManageCode and the terminalList entry are cleared. ComNum and UnitNum are kept, and
            // CommErrorReceiveProc reads ComNum after this call for its balloon.
            if (portNum == 0)
            {
                Aloha_TearDown(terminalList[0]);//接続終了要求
                Thread.Sleep(500);//wait
                AlohaCommonSetting.Settings.Port0IsConnect = false;
                AlohaCommonSetting.Settings.Port0ManageCode = string.Empty;
                terminalList[0] = -1;
                return true;
            }
            else if (portNum == 1)
            {
                Aloha_TearDown(terminalList[1]);//接続終了要求
                Thread.Sleep(500);//wait
                AlohaCommonSetting.Settings.Port1IsConnect = false;
                AlohaCommonSetting.Settings.Port1ManageCode = string.Empty;
                terminalList[1] = -1;
                return true;
            }
            else if (portNum == 2)
            {
                Aloha_TearDown(terminalList[2]);//接続終了要求
                Thread.Sleep(500);//wait
                AlohaCommonSetting.Settings.Port2IsConnect = false;
                AlohaCommonSetting.Settings.Port2ManageCode = string.Empty;
                terminalList[2] = -1;
                return true;
            }
            else if (portNum == 3)
            {
                Aloha_TearDown(terminalList[3]);//接続終了要求
                Thread.Sleep(500);//wait
                AlohaCommonSetting.Settings.Port3IsConnect = false;
                AlohaCommonSetting.Settings.Port3ManageCode = string.Empty;
                terminalList[3] = -1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 接続されている全ポートのACD日時(アロハND6)を現在日時に合わせる
        /// </summary>
        /// <returns></returns>
        public bool SyncCalendar()
        {
            // Skips slots that are not connected or whose UnitNum equals R.CUSTOM_COMNUM, and
            // passes the unit stored in terminalList. Any exception returns false and leaves the
            // remaining slots unsynchronised.
            try
            {
                if (AlohaCommonSetting.Settings.Port0IsConnect &&
                     AlohaCommonSetting.Settings.Port0UnitNum != R.CUSTOM_COMNUM)
                { //アロハND6の日時を現在日時に合わせる
                    Aloha_SyncCalendar(terminalList[0]);
                }
                if (AlohaCommonSetting.Settings.Port1IsConnect &&
                     AlohaCommonSetting.Settings.Port1UnitNum != R.CUSTOM_COMNUM)
                { //アロハND6の日時を現在日時に合わせる
                    Aloha_SyncCalendar(terminalList[1]);
                }
                if (AlohaCommonSetting.Settings.Port2IsConnect &&
                     AlohaCommonSetting.Settings.Port2UnitNum != R.CUSTOM_COMNUM)
                { //アロハND6の日時を現在日時に合わせる
                    Aloha_SyncCalendar(terminalList[2]);
                }
                if (AlohaCommonSetting.Settings.Port3IsConnect &&
                     AlohaCommonSetting.Settings.Port3UnitNum != R.CUSTOM_COMNUM)
                { //アロハND6の日時を現在日時に合わせる
                    Aloha_SyncCalendar(terminalList[3]);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 接続されているポートの管理コードを指定した番号にセットする処理
        /// </summary>
        /// <param name="portNum"></param>
        /// <param name="manageCode"></param>
        /// <returns></returns>
        public bool SetManageCode(int portNum, string manageCode)
        {
            // The unit number is read from the saved settings for the slot; a slot number outside
            // 0–3 returns false before any call.
            int unitcode = -1;
            switch (portNum)
            {
                case 0:
                    unitcode = AlohaCommonSetting.Settings.Port0UnitNum;
                    break;
                case 1:
                    unitcode = AlohaCommonSetting.Settings.Port1UnitNum;
                    break;
                case 2:
                    unitcode = AlohaCommonSetting.Settings.Port2UnitNum;
                    break;
                case 3:
                    unitcode = AlohaCommonSetting.Settings.Port3UnitNum;
                    break;
                default:
                    return false; //バグを回避
            }
            // A slot set up for the simulator has no device, so true is returned without a call.
            if (unitcode == R.CUSTOM_COMNUM)
            {
                //シミュレータなので処理する必要ナシ
                return true;
            }
            StringBuilder sb = new StringBuilder(manageCode);
            // Any nonzero return from Aloha_SetDeviceID counts as failure.
            if (Aloha_SetDeviceID(unitcode, sb) != 0)
            {
                return false;
            }
            sb.Clear(); //要らないと思うけど

            return true;
        }


        /// <summary>
        /// 各ポートの接続結果をバルーン表示する
        /// </summary>
        /// <param name="conRes"></param>
        /// <returns></returns>
        public void ConnectionResultBalloon(ConnectionResult conRes)
        {
            // Results 1 and 2 take priority over 9. Each slot with result 1 gets its own balloon
            // naming its error COM, then one general failure balloon follows; only when no slot
            // has 1 or 2 does a 9 give a single "state changed" balloon. Example: port0result 1
            // with port0ErrorCom 5 shows the COM5 balloon, then the general one; results 0 and -1
            // show nothing. Every balloon is followed by a blocking 3-second sleep.
            if (conRes.port0result == 1 || conRes.port1result == 1 || conRes.port2result == 1 || conRes.port3result == 1 ||
                 conRes.port0result == 2 || conRes.port1result == 2 || conRes.port2result == 2 || conRes.port3result == 2)
            {
                string fault = string.Empty;

                if (conRes.port0result == 1)
                {
                    notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ",
                                               string.Format("接続されていないCOM番号(COM{0})をポートから削除しました。",
                                               conRes.port0ErrorCom), ToolTipIcon.Info);
                    System.Threading.Thread.Sleep(3000);
                }
                if (conRes.port1result == 1)
                {
                    notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ",
                                               string.Format("接続されていないCOM番号(COM{0})をポートから削除しました。",
                                               conRes.port1ErrorCom), ToolTipIcon.Info);
                    System.Threading.Thread.Sleep(3000);
                }
                if (conRes.port2result == 1)
                {
                    notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ",
                                               string.Format("接続されていないCOM番号(COM{0})をポートから削除しました。",
                                               conRes.port2ErrorCom), ToolTipIcon.Info);
                    System.Threading.Thread.Sleep(3000);
                }
                if (conRes.port3result == 1)
                {
                    notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ",
                                               string.Format("接続されていないCOM番号(COM{0})をポートから削除しました。",
                                               conRes.port3ErrorCom), ToolTipIcon.Info);
                    System.Threading.Thread.Sleep(3000);
                }

                fault = "接続に失敗したポートが存在します。\r\n設定画面の接続タブから接続状態をご確認ください。" + fault;

                notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ", fault, ToolTipIcon.Info);
                System.Threading.Thread.Sleep(3000);
            }
            else if (conRes.port0result == 9 || conRes.port1result == 9 || conRes.port2result == 9 || conRes.port3result == 9)
            {
                //起動時接続状態とポートの接続状態履歴を合わせる
                notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ",
                                            "ポートの接続状態が変更されています。\r\n設定画面の接続タブから接続状態をご確認ください。"
                                            , ToolTipIcon.Info);
                System.Threading.Thread.Sleep(3000);
            }
        }


        /// <summary>
        /// アプリケーション起動時の自動接続用処理（認証試しで大丈夫）
        /// </summary>
        /// <param name="conRes"></param>
        /// <returns></returns>
        public bool ConnectByFileForStartUp(out ConnectionResult conRes)
        {
            // Order of work: check authentication, reset the simulator channel, tear down every
            // unit, read the COM list, handle each slot's fixed setting, optionally auto-connect
            // free slots, clear R.BeforStartUpSetting, save. conRes is assigned on every return
            // path.
            logger.Debug("起動時接続処理処理を開始します。");
            ConnectionResult result = new ConnectionResult();

            // Without Auth or Trial it returns false with every result at -1; nothing is torn down
            // or saved and R.BeforStartUpSetting is left unchanged.
            if (R.AuthState != R.Authtype.Auth && R.AuthState != R.Authtype.Trial)//有効なプロダクトキーを入力させてから接続する
            {
                logger.Debug("起動時接続処理処理：認証状態が不正な為処理を中断します。");
                conRes = result;
                return false;
            }

            //チャンネル開放処理
            if (!this.ResetChannel())
            {//シミュレータとチャンネル開放
                // A failed reset, for example when the simulator is not running, is only logged as
                // a warning.
                logger.Warn("起動時接続処理処理：シミュレータのチャンネル登録解除に失敗しました。");
            }

            //アロハND6との接続を開放する
            logger.Debug("起動時接続処理処理：全接続を強制解除します。");
            // Units 0 to 7 are torn down, the same range ConnectByNumber accepts; with 500 ms
            // after each, this step alone takes about 4 seconds.
            for (int i = 0; i < 8; i++)
            {
                Aloha_TearDown(i);
                System.Threading.Thread.Sleep(500);//wait
            }
            //PC接続中のCOM番号を一括取得
            R.ComList = SerialPort.GetPortNames();
            //COM1が削除された場合にnullが格納されてくるのでnull代入対策
            if (R.ComList == null)
            {
                R.ComList = new string[0];
            }

            //接続できた固定設定リスト
            List<string> ports = new List<string>();
            logger.Debug("起動時接続処理処理：固定設定ポートへの接続処理を開始します。");
            // Each slot follows the same rule: ComNum below 0 is a blank slot, 0 means the
            // simulator, and a positive value is a fixed COM port.
            if (AlohaCommonSetting.Settings.Port0ComNum >= 0)
            { //設定ファイルにポート0接続番号が設定されている(COM-1、COM0はシミュレータのような予約ID)

                if (AlohaCommonSetting.Settings.Port0ComNum == 0)
                {//スタートアップ設定がシミュレータだった場合//接続時にシミュレータのプログラム側にデリゲート登録
                    logger.Debug("起動時接続処理処理：ポート0のシミュレータ接続設定処理を開始します。");
                    // CreateChannel sends TestSetUp to the simulator; the slot stays not connected
                    // with UnitNum and terminalList set to R.CUSTOM_COMNUM until the simulator's
                    // answer sets the flag. The result stays -1, so no balloon is shown for it.
                    CreateChannel();
                    AlohaCommonSetting.Settings.Port0IsConnect = false;
                    AlohaCommonSetting.Settings.Port0ComNum = 0;//0を0として再度代入 //値が-1だと切断で生取得する時に使い分けるために設けている。
                    AlohaCommonSetting.Settings.Port0UnitNum = R.CUSTOM_COMNUM;
                    terminalList[0] = R.CUSTOM_COMNUM;
                    result.port0result = -1;
                    AlohaCommonSetting.Settings.Port0AutoConnect = false;//-1だとシミュレータは自動接続扱いなので切断する
                    logger.Debug("起動時接続処理処理：ポート0のシミュレータ接続設定処理を終了します。");
                }
                else
                {//ND6非接続時排除用処理
                    logger.Debug("起動時接続処理処理：ポート0のCOM固定設定接続処理を開始します。");
                    // The COM number is recorded before the attempt so the balloon can still name
                    // it after the slot has been cleared.
                    result.port0ErrorCom = AlohaCommonSetting.Settings.Port0ComNum;
                    // Example: Port0ComNum 5 and no "COM5" in GetPortNames clears the slot, sets
                    // AutoConnect true and result 1; with AutoConnectFlag set, the auto-connect
                    // pass below may then fill this slot from another COM.
                    if (!R.ComList.Contains("COM" + AlohaCommonSetting.Settings.Port0ComNum))
                    {//前回起動時に接続成功していたポートがここではないので設定から削除する
                        AlohaCommonSetting.Settings.Port0IsConnect = false;
                        AlohaCommonSetting.Settings.Port0AutoConnect = true;
                        AlohaCommonSetting.Settings.Port0ComNum = -1;
                        AlohaCommonSetting.Settings.Port0LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port0ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port0UnitNum = -1;
                        terminalList[0] = -1;
                        result.port0result = 1;
                    }
                    else if (ConnectByNumber(0, AlohaCommonSetting.Settings.Port0ComNum))
                    {//前回起動時に接続成功していたポートに接続できた
                        // A connected fixed COM is added to ports so no other slot's auto-connect
                        // tries it again.
                        ports.Add("COM" + AlohaCommonSetting.Settings.Port0ComNum);
                        result.port0result = 0;
                        AlohaCommonSetting.Settings.Port0AutoConnect = false;
                    }
                    else
                    {//ポートには接続されているが、ND6とは接続できない状態
                        // The COM exists but the connection failed: result 2 and AutoConnect
                        // false, so the auto-connect pass leaves this slot alone. ConnectByNumber
                        // has already reset this slot's ComNum to -1 on failure.
                        AlohaCommonSetting.Settings.Port0IsConnect = false;
                        result.port0result = 2;
                        AlohaCommonSetting.Settings.Port0AutoConnect = false;
                    }

                    logger.Debug("起動時接続処理処理：ポート0のCOM固定設定接続処理を終了します。");
                }
            }
            else//currentPort0ComNum<0
            {//ポート0空欄の設定
                // A blank slot is marked for auto-connect and unmapped in terminalList, so no
                // callback matches it.
                logger.Debug("起動時接続処理処理：ポート0空白設定時処理を開始します。");
                AlohaCommonSetting.Settings.Port0IsConnect = false;
                AlohaCommonSetting.Settings.Port0UnitNum = -1;
                AlohaCommonSetting.Settings.Port0ManageCode = string.Empty;
                terminalList[0] = -1;
                result.port0result = -1;
                AlohaCommonSetting.Settings.Port0AutoConnect = true;
                logger.Debug("起動時接続処理処理：ポート0空白設定時処理を終了します。");
            }

            // Slot 1 follows exactly the same rules as slot 0 above, writing the Port1 settings,
            // terminalList[1] and port1result.
            if (AlohaCommonSetting.Settings.Port1ComNum >= 0)
            { //設定ファイルにポート1接続番号が設定されている(COM-1、COM0はシミュレータのような予約ID)

                if (AlohaCommonSetting.Settings.Port1ComNum == 0)
                {//スタートアップ設定がシミュレータだった場合//接続時にシミュレータのプログラム側にデリゲート登録
                    logger.Debug("起動時接続処理処理：ポート1のシミュレータ接続設定処理を開始します。");
                    CreateChannel();
                    AlohaCommonSetting.Settings.Port1IsConnect = false;
                    AlohaCommonSetting.Settings.Port1ComNum = 0;//0を0として再度代入 //値が-1だと切断で生取得する時に使い分けるために設けている。
                    AlohaCommonSetting.Settings.Port1UnitNum = R.CUSTOM_COMNUM;
                    terminalList[1] = R.CUSTOM_COMNUM;
                    result.port1result = -1;
                    AlohaCommonSetting.Settings.Port1AutoConnect = false;//-1だとシミュレータは自動接続扱いなので切断する
                    logger.Debug("起動時接続処理処理：ポート1のシミュレータ接続設定処理を終了します。");
                }
                else
                {//ND6非接続時排除用処理
                    logger.Debug("起動時接続処理処理：ポート1のCOM固定設定接続処理を開始します。");
                    result.port1ErrorCom = AlohaCommonSetting.Settings.Port1ComNum;
                    if (!R.ComList.Contains("COM" + AlohaCommonSetting.Settings.Port1ComNum))
                    {//前回起動時に接続成功していたポートがここではないので設定から削除する
                        AlohaCommonSetting.Settings.Port1IsConnect = false;
                        AlohaCommonSetting.Settings.Port1AutoConnect = true;
                        AlohaCommonSetting.Settings.Port1ComNum = -1;
                        AlohaCommonSetting.Settings.Port1LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port1ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port1UnitNum = -1;
                        terminalList[1] = -1;
                        result.port1result = 1;
                    }
                    else if (ConnectByNumber(1, AlohaCommonSetting.Settings.Port1ComNum))
                    {//前回起動時に接続成功していたポートに接続できた
                        ports.Add("COM" + AlohaCommonSetting.Settings.Port1ComNum);
                        result.port1result = 0;
                        AlohaCommonSetting.Settings.Port1AutoConnect = false;
                    }
                    else
                    {//ポートには接続されているが、ND6とは接続できない状態
                        AlohaCommonSetting.Settings.Port1IsConnect = false;
                        result.port1result = 2;
                        AlohaCommonSetting.Settings.Port1AutoConnect = false;
                    }

                    logger.Debug("起動時接続処理処理：ポート1のCOM固定設定接続処理を終了します。");
                }
            }
            else//currentPort1ComNum<0
            {//ポート1空欄の設定
                logger.Debug("起動時接続処理処理：ポート1空白設定時処理を開始します。");
                AlohaCommonSetting.Settings.Port1IsConnect = false;
                AlohaCommonSetting.Settings.Port1UnitNum = -1;
                AlohaCommonSetting.Settings.Port1ManageCode = string.Empty;
                terminalList[1] = -1;
                result.port1result = -1;
                AlohaCommonSetting.Settings.Port1AutoConnect = true;
                logger.Debug("起動時接続処理処理：ポート1空白設定時処理を終了します。");
            }

            // Slot 2 follows the same rules, writing the Port2 settings, terminalList[2] and
            // port2result.
            if (AlohaCommonSetting.Settings.Port2ComNum >= 0)
            { //設定ファイルにポート2接続番号が設定されている(COM-1、COM0はシミュレータのような予約ID)

                if (AlohaCommonSetting.Settings.Port2ComNum == 0)
                {//スタートアップ設定がシミュレータだった場合//接続時にシミュレータのプログラム側にデリゲート登録
                    logger.Debug("起動時接続処理処理：ポート2のシミュレータ接続設定処理を開始します。");
                    CreateChannel();
                    AlohaCommonSetting.Settings.Port2IsConnect = false;
                    AlohaCommonSetting.Settings.Port2ComNum = 0;//0を0として再度代入 //値が-1だと切断で生取得する時に使い分けるために設けている。
                    AlohaCommonSetting.Settings.Port2UnitNum = R.CUSTOM_COMNUM;
                    terminalList[2] = R.CUSTOM_COMNUM;
                    result.port2result = -1;
                    AlohaCommonSetting.Settings.Port2AutoConnect = false;//-1だとシミュレータは自動接続扱いなので切断する
                    logger.Debug("起動時接続処理処理：ポート2のシミュレータ接続設定処理を終了します。");
                }
                else
                {//ND6非接続時排除用処理
                    logger.Debug("起動時接続処理処理：ポート2のCOM固定設定接続処理を開始します。");
                    result.port2ErrorCom = AlohaCommonSetting.Settings.Port2ComNum;
                    if (!R.ComList.Contains("COM" + AlohaCommonSetting.Settings.Port2ComNum))
                    {//前回起動時に接続成功していたポートがここではないので設定から削除する
                        AlohaCommonSetting.Settings.Port2IsConnect = false;
                        AlohaCommonSetting.Settings.Port2AutoConnect = true;
                        AlohaCommonSetting.Settings.Port2ComNum = -1;
                        AlohaCommonSetting.Settings.Port2LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port2ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port2UnitNum = -1;
                        terminalList[2] = -1;
                        result.port2result = 1;
                    }
                    else if (ConnectByNumber(2, AlohaCommonSetting.Settings.Port2ComNum))
                    {//前回起動時に接続成功していたポートに接続できた
                        ports.Add("COM" + AlohaCommonSetting.Settings.Port2ComNum);
                        result.port2result = 0;
                        AlohaCommonSetting.Settings.Port2AutoConnect = false;
                    }
                    else
                    {//ポートには接続されているが、ND6とは接続できない状態
                        AlohaCommonSetting.Settings.Port2IsConnect = false;
                        result.port2result = 2;
                        AlohaCommonSetting.Settings.Port2AutoConnect = false;
                    }

                    logger.Debug("起動時接続処理処理：ポート2のCOM固定設定接続処理を終了します。");
                }
            }
            else//currentPort2ComNum<0
            {//ポート2空欄の設定
                logger.Debug("起動時接続処理処理：ポート2空白設定時処理を開始します。");
                AlohaCommonSetting.Settings.Port2IsConnect = false;
                AlohaCommonSetting.Settings.Port2UnitNum = -1;
                AlohaCommonSetting.Settings.Port2ManageCode = string.Empty;
                terminalList[2] = -1;
                result.port2result = -1;
                AlohaCommonSetting.Settings.Port2AutoConnect = true;
                logger.Debug("起動時接続処理処理：ポート2空白設定時処理を終了します。");
            }

            // Slot 3 follows the same rules, writing the Port3 settings, terminalList[3] and
            // port3result.
            if (AlohaCommonSetting.Settings.Port3ComNum >= 0)
            { //設定ファイルにポート3接続番号が設定されている(COM-1、COM0はシミュレータのような予約ID)

                if (AlohaCommonSetting.Settings.Port3ComNum == 0)
                {//スタートアップ設定がシミュレータだった場合//接続時にシミュレータのプログラム側にデリゲート登録
                    logger.Debug("起動時接続処理処理：ポート3のシミュレータ接続設定処理を開始します。");
                    CreateChannel();
                    AlohaCommonSetting.Settings.Port3IsConnect = false;
                    AlohaCommonSetting.Settings.Port3ComNum = 0;//0を0として再度代入 //値が-1だと切断で生取得する時に使い分けるために設けている。
                    AlohaCommonSetting.Settings.Port3UnitNum = R.CUSTOM_COMNUM;
                    terminalList[3] = R.CUSTOM_COMNUM;
                    result.port3result = -1;
                    AlohaCommonSetting.Settings.Port3AutoConnect = false;//-1だとシミュレータは自動接続扱いなので切断する
                    logger.Debug("起動時接続処理処理：ポート3のシミュレータ接続設定処理を終了します。");
                }
                else
                {//ND6非接続時排除用処理
                    logger.Debug("起動時接続処理処理：ポート3のCOM固定設定接続処理を開始します。");
                    result.port3ErrorCom = AlohaCommonSetting.Settings.Port3ComNum;
                    if (!R.ComList.Contains("COM" + AlohaCommonSetting.Settings.Port3ComNum))
                    {//前回起動時に接続成功していたポートがここではないので設定から削除する
                        AlohaCommonSetting.Settings.Port3IsConnect = false;
                        AlohaCommonSetting.Settings.Port3AutoConnect = true;
                        AlohaCommonSetting.Settings.Port3ComNum = -1;
                        AlohaCommonSetting.Settings.Port3LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port3ManageCode = string.Empty;
                        AlohaCommonSetting.Settings.Port3UnitNum = -1;
                        terminalList[3] = -1;
                        result.port3result = 1;
                    }
                    else if (ConnectByNumber(3, AlohaCommonSetting.Settings.Port3ComNum))
                    {//前回起動時に接続成功していたポートに接続できた
                        ports.Add("COM" + AlohaCommonSetting.Settings.Port3ComNum);
                        result.port3result = 0;
                        AlohaCommonSetting.Settings.Port3AutoConnect = false;
                    }
                    else
                    {//ポートには接続されているが、ND6とは接続できない状態
                        AlohaCommonSetting.Settings.Port3IsConnect = false;
                        result.port3result = 2;
                        AlohaCommonSetting.Settings.Port3AutoConnect = false;
                    }

                    logger.Debug("起動時接続処理処理：ポート3のCOM固定設定接続処理を終了します。");
                }
            }
            else//currentPort3ComNum<0
            {//ポート3空欄の設定
                logger.Debug("起動時接続処理処理：ポート3空白設定時処理を開始します。");
                AlohaCommonSetting.Settings.Port3IsConnect = false;
                AlohaCommonSetting.Settings.Port3UnitNum = -1;
                AlohaCommonSetting.Settings.Port3ManageCode = string.Empty;
                terminalList[3] = -1;
                result.port3result = -1;

                AlohaCommonSetting.Settings.Port3AutoConnect = true;
                logger.Debug("起動時接続処理処理：ポート3空白設定時処理を終了します。");
            }

            // Runs only when AutoConnectFlag is set. Each slot with AutoConnect true that is not
            // connected tries, in GetPortNames order, every COM not already taken (ports) and not
            // already failed (nd6cons). Example: COM3 and COM4 present, slot 0 fixed on COM3 and
            // connected, slot 1 blank: slot 1 tries COM4 and, on success, gets result 9.
            if (AlohaCommonSetting.Settings.AutoConnectFlag)
            {
                //インストール後最初の起動か、ポート検索切り替えボタンが押されていてかつ、自動接続できない場合に呼び出す

                //ND6と接続できなかったCOMのリスト
                List<string> nd6cons = new List<string>();

                logger.Debug("起動時接続処理処理：自動接続ポートへの接続処理を開始します。");
                if (AlohaCommonSetting.Settings.Port0AutoConnect && !AlohaCommonSetting.Settings.Port0IsConnect)
                {
                    logger.Debug("起動時接続処理処理：ポート0の自動接続処理を開始します。");
                    //通常通り動く
                    foreach (string com in R.ComList)
                    {
                        if (!ports.Contains(com) && !nd6cons.Contains(com))
                        {
                            // The result is set to 2 before each attempt, so a slot that tried and
                            // failed on every candidate reports 2, and success overwrites it with
                            // 9; a slot with no candidate left keeps its earlier result.
                            result.port0result = 2;
                            logger.Debug($"起動時接続処理処理：ポート0とCOM{com}の自動接続処理を開始します。");
                            // The string overload parses the number from the COM name; a failed
                            // attempt has already reset this slot's fields in ConnectByNumber.
                            if (ConnectByNumber(0, com))
                            {
                                ports.Add(com);
                                result.port0result = 9;
                                AlohaCommonSetting.Settings.Port0AutoConnect = false;
                                break;
                            }
                            else
                            {
                                // A COM that failed for one slot is recorded so later slots in
                                // this pass skip it.
                                nd6cons.Add(com);
                                AlohaCommonSetting.Settings.Port0IsConnect = false;
                            }
                        }
                    }
                    logger.Debug("起動時接続処理処理：ポート0の自動接続処理を終了します。");
                }
                // Slot 1 auto-connect with the same rules, skipping COMs taken by slot 0 or
                // already failed.
                if (AlohaCommonSetting.Settings.Port1AutoConnect && !AlohaCommonSetting.Settings.Port1IsConnect)
                {
                    logger.Debug("起動時接続処理処理：ポート1の自動接続処理を開始します。");
                    foreach (string com in R.ComList)
                    {

                        if (!ports.Contains(com) && !nd6cons.Contains(com))
                        {
                            result.port1result = 2;
                            logger.Debug($"起動時接続処理処理：ポート1とCOM{com}の自動接続処理を開始します。");
                            if (ConnectByNumber(1, com))
                            {
                                ports.Add(com);
                                result.port1result = 9;
                                AlohaCommonSetting.Settings.Port1AutoConnect = false;
                                break;
                            }
                            else
                            {
                                nd6cons.Add(com);
                                AlohaCommonSetting.Settings.Port1IsConnect = false;
                            }

                        }
                    }
                    logger.Debug("起動時接続処理処理：ポート1の自動接続処理を終了します。");
                }
                // Slot 2 auto-connect with the same rules and the shared ports and nd6cons lists.
                if (AlohaCommonSetting.Settings.Port2AutoConnect && !AlohaCommonSetting.Settings.Port2IsConnect)
                {
                    logger.Debug("起動時接続処理処理：ポート2の自動接続処理を開始します。");
                    foreach (string com in R.ComList)
                    {

                        if (!ports.Contains(com) && !nd6cons.Contains(com))
                        {
                            result.port2result = 2;
                            logger.Debug($"起動時接続処理処理：ポート2とCOM{com}の自動接続処理を開始します。");
                            if (ConnectByNumber(2, com))
                            {
                                ports.Add(com);
                                result.port2result = 9;
                                AlohaCommonSetting.Settings.Port2AutoConnect = false;
                                break;
                            }
                            else
                            {
                                nd6cons.Add(com);
                                AlohaCommonSetting.Settings.Port2IsConnect = false;
                            }
                        }
                    }
                    logger.Debug("起動時接続処理処理：ポート2の自動接続処理を終了します。");
                }
                // Slot 3 auto-connect with the same rules and the shared lists.
                if (AlohaCommonSetting.Settings.Port3AutoConnect && !AlohaCommonSetting.Settings.Port3IsConnect)
                {
                    logger.Debug("起動時接続処理処理：ポート3の自動接続処理を開始します。");
                    foreach (string com in R.ComList)
                    {

                        if (!ports.Contains(com) && !nd6cons.Contains(com))
                        {
                            result.port3result = 2;
                            logger.Debug($"起動時接続処理処理：ポート3とCOM{com}の自動接続処理を開始します。");
                            if (ConnectByNumber(3, com))
                            {
                                ports.Add(com);
                                result.port3result = 9;
                                AlohaCommonSetting.Settings.Port3AutoConnect = false;
                                break;
                            }
                            else
                            {
                                nd6cons.Add(com);
                                AlohaCommonSetting.Settings.Port3IsConnect = false;
                            }
                        }
                    }
                    logger.Debug("起動時接続処理処理：ポート3の自動接続処理を終了します。");
                }

                // Cleared after one pass, so auto-connect runs at startup only until the flag is
                // set again.
                AlohaCommonSetting.Settings.AutoConnectFlag = false;
            }

            //接続を行ったので、起動時設定状態を無視する
            R.BeforStartUpSetting = false;

            //アプリ起動時の自動接続処理の終わりに必ず行う。
            //接続設定の保存処理を呼び出す
            logger.Debug("起動時接続処理処理：接続設定を保存します。");
            // Clearing R.BeforStartUpSetting above re-enables CallbackEvent and
            // SearchAndConnectionND6, and it happens even when this save fails; a failed save
            // returns false with conRes already filled.
            if (!AlohaCommonSetting.SaveSetting())
            {
                logger.Debug("起動時接続処理処理：接続設定の保存に失敗しました。起動時接続処理処理を中断します。");
                conRes = result;
                return false;
            }
            logger.Debug("起動時接続処理処理を終了します。");
            conRes = result;
            return true;
        }

        /// <summary>
        /// 指定したポートのコールバックデリゲートを登録する処理
        /// </summary>
        /// <param name="portNum"></param>
        /// <param name="comNum"></param>
        /// <returns></returns>
        public bool ConnectByNumber(int portNum, int comNum)
        {
            // Example: (0, 5) builds "COM5" and delegates to the three-argument overload.
            string com = "COM" + comNum.ToString();
            return this.ConnectByNumber(portNum, comNum, com);
        }

        /// <summary>
        /// 指定したポートのコールバックデリゲートを登録する処理
        /// </summary>
        /// <param name="portNum"></param>
        /// <param name="com"></param>
        /// <returns></returns>
        public bool ConnectByNumber(int portNum, string com)
        {
            // Example: (1, "COM12") parses 12; a name too short or with a non-numeric tail throws
            // here, outside the three-argument method's try.
            int comNum = int.Parse(com.Substring(3));
            return this.ConnectByNumber(portNum, comNum, com);
        }

        /// <summary>
        /// 指定したポートのコールバックデリゲートを登録する処理
        /// </summary>
        /// <param name="portNum"></param>
        /// <param name="comNum"></param>
        /// <param name="com"></param>
        /// <returns></returns>
        public bool ConnectByNumber(int portNum, int comNum, string com)
        {
            logger.Debug($"COM番号指定での接続処理を開始します。ポート番号:{portNum} COM番号{com}");
            // Slots outside 0–3 return false without touching the device or the settings.
            if (portNum < 0 || portNum > 3)
            {
                return false;
            }
            int nUnit = -1;
            try
            {
                // The callback delegate is created once and kept in this field, so the same
                // instance stays referenced by the controller and is passed to every port setup.
                if (delegateObject == null)
                {
                    delegateObject = AlohaCallback;
                }
                logger.Debug("COM番号指定での接続処理を実行します。");
                // An exception from the setup call is logged and nUnit stays -1, so it is handled
                // as an ordinary failure.
                nUnit = Aloha_SetupPort(com, delegateObject, IntPtr.Zero);
            }
            catch (Exception e)
            {
                logger.Error(e);
                //無視は出来る処理なので呼び出し側には渡さない
            }

            // Only unit numbers 0–7 count as success; any other return, including -1, is a
            // failure. On success the device clock is synchronised and its ID is read into sb,
            // which becomes the slot's ManageCode.
            if (0 <= nUnit && nUnit <= 7)
            {
                logger.Debug("接続したND6の時刻合わせを行います。");
                Aloha_SyncCalendar(nUnit);
                //次で使えるオブジェクトを確保
                StringBuilder sb = new StringBuilder();
                Aloha_GetDeviceID(nUnit, sb);
                switch (portNum)
                {
                    case 0:
                        AlohaCommonSetting.Settings.Port0ComNum = comNum;
                        AlohaCommonSetting.Settings.Port0IsConnect = true;
                        AlohaCommonSetting.Settings.Port0LastTimeConnect = comNum;
                        AlohaCommonSetting.Settings.Port0UnitNum = nUnit;
                        AlohaCommonSetting.Settings.Port0ManageCode = sb.ToString();
                        break;
                    case 1:
                        AlohaCommonSetting.Settings.Port1ComNum = comNum;
                        AlohaCommonSetting.Settings.Port1IsConnect = true;
                        AlohaCommonSetting.Settings.Port1LastTimeConnect = comNum;
                        AlohaCommonSetting.Settings.Port1UnitNum = nUnit;
                        AlohaCommonSetting.Settings.Port1ManageCode = sb.ToString();
                        break;
                    case 2:
                        AlohaCommonSetting.Settings.Port2ComNum = comNum;
                        AlohaCommonSetting.Settings.Port2IsConnect = true;
                        AlohaCommonSetting.Settings.Port2LastTimeConnect = comNum;
                        AlohaCommonSetting.Settings.Port2UnitNum = nUnit;
                        AlohaCommonSetting.Settings.Port2ManageCode = sb.ToString();
                        break;
                    case 3:
                        AlohaCommonSetting.Settings.Port3ComNum = comNum;
                        AlohaCommonSetting.Settings.Port3IsConnect = true;
                        AlohaCommonSetting.Settings.Port3LastTimeConnect = comNum;
                        AlohaCommonSetting.Settings.Port3UnitNum = nUnit;
                        AlohaCommonSetting.Settings.Port3ManageCode = sb.ToString();
                        break;
                }
                sb.Clear();
            }
            else
            {
                // On failure every field of the slot is reset, including ComNum, so a fixed COM
                // setting is removed; terminalList is left as it was.
                logger.Debug("COM番号指定での接続処理に失敗しました。");
                switch (portNum)
                {
                    case 0:
                        AlohaCommonSetting.Settings.Port0ComNum = -1;
                        AlohaCommonSetting.Settings.Port0IsConnect = false;
                        AlohaCommonSetting.Settings.Port0LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port0UnitNum = -1;
                        AlohaCommonSetting.Settings.Port0ManageCode = string.Empty;
                        break;
                    case 1:
                        AlohaCommonSetting.Settings.Port1ComNum = -1;
                        AlohaCommonSetting.Settings.Port1IsConnect = false;
                        AlohaCommonSetting.Settings.Port1LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port1UnitNum = -1;
                        AlohaCommonSetting.Settings.Port1ManageCode = string.Empty;
                        break;
                    case 2:
                        AlohaCommonSetting.Settings.Port2ComNum = -1;
                        AlohaCommonSetting.Settings.Port2IsConnect = false;
                        AlohaCommonSetting.Settings.Port2LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port2UnitNum = -1;
                        AlohaCommonSetting.Settings.Port2ManageCode = string.Empty;
                        break;
                    case 3:
                        AlohaCommonSetting.Settings.Port3ComNum = -1;
                        AlohaCommonSetting.Settings.Port3IsConnect = false;
                        AlohaCommonSetting.Settings.Port3LastTimeConnect = -1;
                        AlohaCommonSetting.Settings.Port3UnitNum = -1;
                        AlohaCommonSetting.Settings.Port3ManageCode = string.Empty;
                        break;
                }
                return false;
            }
            logger.Debug("COM番号指定での接続処理に成功しました。");
            // terminalList is updated only on success; FindPortNum and DisConnectByPort use it to
            // map the unit back to this slot.
            terminalList[portNum] = nUnit;
            return true;
        }

        /// <summary>
        /// ターミナルIDから紐づく端末番号を探す処理
        /// </summary>
        /// <param name="terminalnum"></param>
        /// <returns></returns>
        private List<int> FindPortNum(int terminalnum)
        {
            // Returns, in order 0 to 3, every slot whose terminalList entry equals the given unit.
            // Example: terminalList {2, -1, 2, -1} and unit 2 give [0, 2], so one device event is
            // handled for both slots.
            List<int> result = new List<int>();
            for (int x = 0; x < 4; x++)
            {
                if (terminalList[x] == terminalnum)
                {
                    if (!result.Contains(terminalList[x]))
                    {
                        result.Add(x);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// コールバック受け取り処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CallbackEvent(object sender, AlohaCallbackEventArg e)
        {
            //起動時接続状態確認中はコールバック受信しない
            if (R.BeforStartUpSetting)
            {
                // While the startup connection is pending, every device or simulator callback is
                // dropped here.
                return;
            }
            // Anything other than the three named events, including unknown IDs, is handled as a
            // communication error.
            switch (e.CallbackEventID)
            {
                case (uint)R.NofityCallbackEventID.EVENT_RECEIVE_TELNO://外線相手番号受信
                    this.ForeignTelNoReceiveProc(e);
                    break;
                case (uint)R.NofityCallbackEventID.EVENT_RECEIVE_OFFHOOK://親機オフフック
                    this.HookStatusReceiveProc(e);
                    break;
                case (uint)R.NofityCallbackEventID.EVENT_RECEIVE_ONHOOK://親機オンフック
                    this.HookStatusReceiveProc(e);
                    break;
                default:
                    this.CommErrorReceiveProc(e);
                    break;
            }
        }

        /// <summary>
        /// 外線相手番号受信時のコールバック処理
        /// </summary>
        /// <param name="e"></param>
        private void ForeignTelNoReceiveProc(AlohaCallbackEventArg e)
        {
            // The message must be exactly as long as the reported length and exactly 29
            // characters: a 9-character time prefix and a 20-character number field. Substring(9,
            // 20) takes the field and Trim removes the padding, so "0312345678" padded to 20
            // becomes "0312345678".
            try
            {
                //受け取ったメッセージが有効
                if (e.CallbackMessage != null &&
                     e.CallbackMessage.ToString().Length == e.CallbackMessageLength)
                {
                    //外線相手番号データの場合(固定長29バイト)
                    if (e.CallbackMessage.ToString().Length == 29)
                    {
                        string tel = e.CallbackMessage.ToString().Substring(9, 20);

                        tel = tel.Trim();
                        //接続している端末数分やる
                        //外線相手番号受信メッセージ
                        foreach (int portNum in FindPortNum(e.CallbackTerminalNo))
                        {
                            bool conCheck = false;
                            switch (portNum)
                            {
                                case 0:
                                    conCheck = AlohaCommonSetting.Settings.Port0IsConnect;
                                    break;

                                case 1:
                                    conCheck = AlohaCommonSetting.Settings.Port1IsConnect;
                                    break;

                                case 2:
                                    conCheck = AlohaCommonSetting.Settings.Port2IsConnect;
                                    break;

                                case 3:
                                    conCheck = AlohaCommonSetting.Settings.Port3IsConnect;
                                    break;
                            }
                            //ポートが接続済みならば
                            if (conCheck)
                            {
                                //外部通信処理担当
                                BrowserControl browserControl = new BrowserControl();
                                // For each connected slot mapped to the terminal, the browser call
                                // gets the slot number, the trimmed number and the literal "TELL".
                                browserControl.ShowBrowser(portNum, tel, string.Empty, string.Empty, string.Empty, "TELL");

                                FileControl file = new FileControl();
                                //出力ファイル出力
                                if (AlohaCommonSetting.Settings.InsertAllInformation)
                                {
                                    // InsertAllInformation writes the whole 29-character message
                                    // and takes precedence; otherwise the trimmed number is
                                    // written only when InsertPhoneNum is set and the number is
                                    // not one of the single letters P, O, S, C or E.
                                    file.OutputForFile(portNum, e.CallbackMessage.ToString());
                                }
                                else if (AlohaCommonSetting.Settings.InsertPhoneNum &&
                                            tel != "P" && tel != "O" && tel != "S" && tel != "C" && tel != "E")
                                {
                                    //外線相手番号
                                    file.OutputForFile(portNum, tel);
                                }

                                //クリップボードに外線相手番号設定
                                if (AlohaCommonSetting.Settings.UseClipboard)
                                {
                                    if (tel != "P" && tel != "O" && tel != "S" && tel != "C" && tel != "E")
                                    {
                                        // The same single-letter values are kept off the
                                        // clipboard; the result of SetClipboard is not checked.
                                        this.SetClipboard(tel);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 受話器状態受信時のコールバック処理
        /// </summary>
        /// <param name="e"></param>
        private void HookStatusReceiveProc(AlohaCallbackEventArg e)
        {
            // The actual length may be longer than the reported length, which must be at least 11:
            // 9 characters of time and 2 of status.
            try
            {
                //受け取ったメッセージが有効
                if (e.CallbackMessage != null &&
                     e.CallbackMessage.ToString().Length >= e.CallbackMessageLength &&
                     e.CallbackMessageLength >= 11)
                {
                    string time = e.CallbackMessage.ToString().Substring(0, 9);

                    //受話器ステータスのデータ
                    //固定長11バイト
                    string text = e.CallbackMessage.ToString().Substring(9, 2);
                    //受話器状態受信メッセージ

                    foreach (int portNum in FindPortNum(e.CallbackTerminalNo))
                    {
                        bool conCheck = false;
                        switch (portNum)
                        {
                            case 0:
                                conCheck = AlohaCommonSetting.Settings.Port0IsConnect;
                                break;

                            case 1:
                                conCheck = AlohaCommonSetting.Settings.Port1IsConnect;
                                break;

                            case 2:
                                conCheck = AlohaCommonSetting.Settings.Port2IsConnect;
                                break;

                            case 3:
                                conCheck = AlohaCommonSetting.Settings.Port3IsConnect;
                                break;
                        }
                        if (conCheck)
                        {
                            //外部通信処理担当
                            BrowserControl browserControl = new BrowserControl();

                            // OF, ON and UR each go into a different argument position and also
                            // into the last one; any other status text makes no browser call but
                            // is still written to the file when InsertAllInformation is set.
                            if (text == "OF")
                            {
                                //オフフックの場合、OFをセットする
                                browserControl.ShowBrowser(portNum, string.Empty, text, string.Empty, string.Empty, text);
                            }
                            else if (text == "ON")
                            {
                                //オンフックの場合、ONをセットする
                                browserControl.ShowBrowser(portNum, string.Empty, string.Empty, text, string.Empty, text);
                            }
                            else if (text == "UR")
                            {
                                //着信中断の場合、URをセットする
                                browserControl.ShowBrowser(portNum, string.Empty, string.Empty, string.Empty, text, text);
                            }
                            //出力ファイル出力
                            if (AlohaCommonSetting.Settings.InsertAllInformation)
                            {
                                // The file line is the 9-character time followed by the
                                // 2-character status.
                                FileControl file = new FileControl();
                                //出力ファイルの場合はここで外線オンフックを記述する
                                file.OutputForFile(portNum, time + text);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// アロハND6通信エラー発生時処理
        /// </summary>
        /// <param name="e"></param>
        private void CommErrorReceiveProc(AlohaCallbackEventArg e)
        {
            // Every slot mapped to the failing unit is disconnected, its window row cleared and a
            // balloon shown, then settings are saved and the icon and window refreshed.
            logger.Debug("アロハND6通信エラー発生時処理を開始します。");
            string caption = string.Empty;
            foreach (int portNum in FindPortNum(e.CallbackTerminalNo))
            {
                switch (portNum)
                {
                    case 0:
                        //通信エラー時に、抜けたポートに対しての処理
                        logger.Debug("アロハND6通信エラー発生時処理：ポート0を切断します。");
                        // If a matched slot is already disconnected, the whole method returns at
                        // once, skipping any later slots as well as the save, icon and window
                        // refresh.
                        if (AlohaCommonSetting.Settings.Port0IsConnect)
                        {
                            caption = AlohaCommonSetting.Settings.Port0ManageCode;
                            // DisConnectByPort leaves ComNum untouched, which is what lets the
                            // balloon below name the COM before it is reset to -1.
                            this.DisConnectByPort(0);

                            //画面の表示更新
                            if (optWnd != null)
                            {
                                optWnd.PortViewDisc(0);
                            }

                            //port0がCOMポート接続中なら
                            if (AlohaCommonSetting.Settings.Port0ComNum != -1)
                            {
                                notifyIcon.ShowBalloonTip(2000, "アロハND6切断",
                                                           string.Format("アロハND6(COM{0})との接続が切断されました", AlohaCommonSetting.Settings.Port0ComNum),
                                                           ToolTipIcon.Info);
                                //-1に初期化
                                AlohaCommonSetting.Settings.Port0ComNum = -1;
                                System.Threading.Thread.Sleep(3000);
                            }
                        }
                        else
                        {
                            logger.Debug("アロハND6通信エラー発生時処理：ポート0は既に未接続状態です。");
                            return;
                        }
                        break;

                    case 1:
                        //通信エラー時に、抜けたポートに対しての処理
                        logger.Debug("アロハND6通信エラー発生時処理：ポート1を切断します。");
                        if (AlohaCommonSetting.Settings.Port1IsConnect)
                        {
                            caption = AlohaCommonSetting.Settings.Port1ManageCode;
                            // Slot 1 is handled like slot 0, including the early return when it is
                            // already disconnected.
                            this.DisConnectByPort(1);

                            //画面の表示更新
                            if (optWnd != null)
                            {
                                optWnd.PortViewDisc(1);
                            }

                            //port1がCOMポート接続中なら
                            if (AlohaCommonSetting.Settings.Port1ComNum != -1)
                            {
                                notifyIcon.ShowBalloonTip(2000, "アロハND6切断",
                                                           string.Format("アロハND6(COM{0})との接続が切断されました", AlohaCommonSetting.Settings.Port1ComNum),
                                                           ToolTipIcon.Info);
                                //-1に初期化
                                AlohaCommonSetting.Settings.Port1ComNum = -1;
                                System.Threading.Thread.Sleep(3000);
                            }
                        }
                        else
                        {
                            logger.Debug("アロハND6通信エラー発生時処理：ポート1は既に未接続状態です。");
                            return;
                        }

                        break;

                    case 2:
                        //通信エラー時に、抜けたポートに対しての処理
                        logger.Debug("アロハND6通信エラー発生時処理：ポート2を切断します。");
                        if (AlohaCommonSetting.Settings.Port2IsConnect)
                        {
                            caption = AlohaCommonSetting.Settings.Port2ManageCode;
                            // Slot 2 is handled like slot 0.
                            this.DisConnectByPort(2);

                            //画面の表示更新
                            if (optWnd != null)
                            {
                                optWnd.PortViewDisc(2);
                            }

                            //port2がCOMポート接続中なら
                            if (AlohaCommonSetting.Settings.Port2ComNum != -1)
                            {
                                notifyIcon.ShowBalloonTip(2000, "アロハND6切断",
                                                           string.Format("アロハND6(COM{0})との接続が切断されました", AlohaCommonSetting.Settings.Port2ComNum),
                                                           ToolTipIcon.Info);
                                //-1に初期化
                                AlohaCommonSetting.Settings.Port2ComNum = -1;
                                System.Threading.Thread.Sleep(3000);
                            }
                        }
                        else
                        {
                            logger.Debug("アロハND6通信エラー発生時処理：ポート2は既に未接続状態です。");
                            return;
                        }

                        break;

                    case 3:
                        //通信エラー時に、抜けたポートに対しての処理
                        logger.Debug("アロハND6通信エラー発生時処理：ポート3を切断します。");
                        if (AlohaCommonSetting.Settings.Port3IsConnect)
                        {
                            caption = AlohaCommonSetting.Settings.Port3ManageCode;
                            // Slot 3 is handled like slot 0.
                            this.DisConnectByPort(3);

                            //画面の表示更新
                            if (optWnd != null)
                            {
                                optWnd.PortViewDisc(3);
                            }
                            //port3がCOMポート接続中なら
                            if (AlohaCommonSetting.Settings.Port3ComNum != -1)
                            {
                                notifyIcon.ShowBalloonTip(2000, "アロハND6切断",
                                                           string.Format("アロハND6(COM{0})との接続が切断されました", AlohaCommonSetting.Settings.Port3ComNum),
                                                           ToolTipIcon.Info);
                                //-1に初期化
                                AlohaCommonSetting.Settings.Port3ComNum = -1;
                                System.Threading.Thread.Sleep(3000);
                            }
                        }
                        else
                        {
                            logger.Debug("アロハND6通信エラー発生時処理：ポート3は既に未接続状態です。");
                            return;
                        }

                        break;
                }
            }

            //接続設定の保存処理を呼び出す
            logger.Debug("アロハND6通信エラー発生時処理：設定を保存します。");

            // When the save fails the method returns before the icon and window are updated.
            if (!AlohaCommonSetting.SaveSetting())
            {

                logger.Debug("アロハND6通信エラー発生時処理を中断します。");
                return;
            }

            //ツールバーにあるアイコン表示を変更する
            //接続数取得
            int nConCnt = 0;
            //接続数取得処理
            if (AlohaCommonSetting.Settings.Port0IsConnect)
            {
                nConCnt++;
            }
            if (AlohaCommonSetting.Settings.Port1IsConnect)
            {
                nConCnt++;
            }
            if (AlohaCommonSetting.Settings.Port2IsConnect)
            {
                nConCnt++;
            }
            if (AlohaCommonSetting.Settings.Port3IsConnect)
            {
                nConCnt++;
            }

            // The count is computed the same way as CountConUnit, from the four IsConnect flags
            // after the disconnects.
            logger.Debug("アロハND6通信エラー発生時処理：アイコン表示を更新します。");
            //アイコンを切り替える
            this.ChangeIcon(nConCnt);

            logger.Debug("アロハND6通信エラー発生時処理：設定画面を更新します。");
            if (optWnd != null)
            {

                //設定画面の接続タブを更新する
                optWnd.InitializeConnectTab();
            }
            logger.Debug("アロハND6通信エラー発生時処理を終了します。");
        }

        /// <summary>
        /// ND6ドライバコールバック処理
        /// </summary>
        /// <param name="terminalNo">端末番号</param>
        /// <param name="eventID">コールバックイベントID</param>
        /// <param name="buffer">バッファ</param>
        /// <param name="messageLength">バッファーサイズ</param>
        /// <param name="append">アロハから渡ってきた追加引数（IntPtr）</param>
        public void AlohaCallback(int terminalNo, uint eventID, StringBuilder buffer, uint messageLength, IntPtr append)
        {
            // The driver's arguments are copied into a fresh event argument before
            // CallbackReceived is raised.
            AlohaCallbackEventArg e = new AlohaCallbackEventArg();
            e.CallbackTerminalNo = terminalNo;
            e.CallbackEventID = eventID;

            e.CallbackMessageLength = messageLength;
            //バッファ（受け取ったメッセージ）
            if (buffer == null)
            {
                e.CallbackMessage = new StringBuilder();
            }
            else
            {
                // Handlers get their own copy of the text, and the driver's buffer is cleared
                // after the copy. A null buffer gives an empty message, which fails the length
                // checks of the telephone and hook handlers unless the reported length also allows
                // it.
                e.CallbackMessage = new StringBuilder(buffer.ToString());
                //処理終わったら空にする
                buffer.Clear();
            }

            //アロハNDnシリーズからのコールバックを受け取ったのをイベント発火して知らせる
            OnCallbackReceived(e);
        }

        /// <summary>
        /// OnCallbackRescivedメソッド
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCallbackReceived(AlohaCallbackEventArg e)
        {
            // Raised synchronously, so the handlers run on whatever thread called AlohaCallback or
            // MsgOnTrance.
            if (CallbackReceived != null)
            {
                CallbackReceived(this, e);
            }
        }


        /// <summary>
        /// シミュレータからのコールバックの処理
        /// </summary>
        /// <param name="e"></param>
        public void MsgOnTrance(SimEventArg e)
        {
            //擬似コールバック処理
            AlohaCallbackEventArg arg = new AlohaCallbackEventArg();
            // The built message copies the device layout: MMdd (4 characters) + weekday digit 0–6
            // (1) + HHmm (4) = 9 characters. Using R.CUSTOM_COMNUM as terminal number makes
            // FindPortNum select the slots set up for the simulator.
            arg.CallbackTerminalNo = R.CUSTOM_COMNUM;    //開始終了を無視した記述なので8
            arg.CallbackMessage = new StringBuilder();
            arg.CallbackMessage.Append(DateTime.Now.ToString("MMdd")); //月日
            arg.CallbackMessage.Append((int)DateTime.Now.DayOfWeek);   //曜日
            arg.CallbackMessage.Append(DateTime.Now.ToString("HHmm")); //時刻

            switch (e.Mode)
            {
                case 1:  //connect

                    // Mode 1 raises no callback: it marks each simulator slot connected, saves,
                    // refreshes the settings window and updates the icon.
                    foreach (int portNum in FindPortNum(R.CUSTOM_COMNUM)) //シミュレータ接続時
                    {
                        switch (portNum)
                        {
                            case 0:
                                AlohaCommonSetting.Settings.Port0IsConnect = true;
                                break;

                            case 1:
                                AlohaCommonSetting.Settings.Port1IsConnect = true;
                                break;

                            case 2:
                                AlohaCommonSetting.Settings.Port2IsConnect = true;
                                break;

                            case 3:
                                AlohaCommonSetting.Settings.Port3IsConnect = true;
                                break;
                        }
                    }
                    AlohaCommonSetting.SaveSetting();

                    //スタートアップ設定タブが開いているか確認
                    if (optWnd != null)
                    {
                        //開いていた場合には開いているスタートアップ設定画面に情報を送る
                        optWnd.InitializeConnectTab();
                    }

                    //ツールバーにあるアイコン表示を変更
                    ChangeIcon(CountConUnit());

                    break;
                case 2:  //CallStart
                    // Mode 2 appends the number left-aligned and padded to 20 characters, giving 9
                    // + 20 = 29. Alignment does not truncate, so a number longer than 20
                    // characters makes the text longer than 29, and ForeignTelNoReceiveProc drops
                    // it.
                    arg.CallbackEventID = (uint)R.NofityCallbackEventID.EVENT_RECEIVE_TELNO;
                    //外線相手番号
                    arg.CallbackMessage.Append(String.Format("{0, -20}", e.TelNum));
                    //外線相手番号
                    arg.CallbackMessageLength = 29;

                    //自身にコールバック
                    this.OnCallbackReceived(arg);
                    break;
                case 3:  //CallEnd
                    // Mode 3 gives 9 + 2 = 11 characters ending in UR; CallbackEvent routes this
                    // event ID to HookStatusReceiveProc.
                    arg.CallbackEventID = (uint)R.NofityCallbackEventID.EVENT_RECEIVE_ONHOOK;
                    //相手が受話器を取らないで切った UR
                    arg.CallbackMessage.Append("UR");
                    //相手が受話器を取らないで切った UR
                    arg.CallbackMessageLength = 11;

                    //自身にコールバック
                    this.OnCallbackReceived(arg);
                    break;
                case 4:  //"OFFHook":

                    // Mode 4 gives an 11-character message ending in OF under the off-hook event
                    // ID.
                    arg.CallbackEventID = (uint)R.NofityCallbackEventID.EVENT_RECEIVE_OFFHOOK;
                    //オフフック
                    arg.CallbackMessage.Append("OF");
                    //オフフック
                    arg.CallbackMessageLength = 11;

                    //自身にコールバック
                    this.OnCallbackReceived(arg);
                    break;
                case 5:  //OnHook:

                    // Mode 5 uses the off-hook event ID as well; since CallbackEvent sends both
                    // hook IDs to HookStatusReceiveProc, the "ON" text decides the outcome.
                    arg.CallbackEventID = (uint)R.NofityCallbackEventID.EVENT_RECEIVE_OFFHOOK;
                    //オンフック
                    arg.CallbackMessage.Append("ON");
                    //オンフック
                    arg.CallbackMessageLength = 11;

                    //自身にコールバック                   
                    this.OnCallbackReceived(arg);
                    break;
                case 6:  //Dissconnect

                    // Mode 6 clears every simulator slot fully and resets its terminalList entry,
                    // so later simulator messages match no slot until set-up runs again. Modes
                    // outside 1–6 do nothing.
                    foreach (int portNum in FindPortNum(R.CUSTOM_COMNUM)) //シミュレータ切断時
                    {
                        switch (portNum)
                        {
                            case 0:
                                AlohaCommonSetting.Settings.Port0IsConnect = false;
                                AlohaCommonSetting.Settings.Port0ComNum = -1;
                                AlohaCommonSetting.Settings.Port0ManageCode = "";
                                AlohaCommonSetting.Settings.Port0UnitNum = -1;
                                terminalList[0] = -1;
                                break;

                            case 1:
                                AlohaCommonSetting.Settings.Port1IsConnect = false;
                                AlohaCommonSetting.Settings.Port1ComNum = -1;
                                AlohaCommonSetting.Settings.Port1ManageCode = "";
                                AlohaCommonSetting.Settings.Port1UnitNum = -1;
                                terminalList[1] = -1;
                                break;

                            case 2:
                                AlohaCommonSetting.Settings.Port2IsConnect = false;
                                AlohaCommonSetting.Settings.Port2ComNum = -1;
                                AlohaCommonSetting.Settings.Port2ManageCode = "";
                                AlohaCommonSetting.Settings.Port2UnitNum = -1;
                                terminalList[2] = -1;
                                break;

                            case 3:
                                AlohaCommonSetting.Settings.Port3IsConnect = false;
                                AlohaCommonSetting.Settings.Port3ComNum = -1;
                                AlohaCommonSetting.Settings.Port3ManageCode = "";
                                AlohaCommonSetting.Settings.Port3UnitNum = -1;
                                terminalList[3] = -1;
                                break;
                        }
                    }
                    AlohaCommonSetting.SaveSetting();

                    //スタートアップ設定タブが開いているか確認
                    if (optWnd != null)
                    {
                        //開いていた場合には開いているスタートアップ設定画面に情報を送る
                        optWnd.InitializeConnectTab();
                    }

                    //ツールバーにあるアイコン表示を変更
                    ChangeIcon(CountConUnit());
                    break;
            }

        }

        /// <summary>
        /// テスト接続が成功しているかどうか確認する処理
        /// </summary>
        /// <returns></returns>
        public bool? CheckTestSetting()
        {
            // Only slot 0 is examined: it counts as the simulator slot when AutoConnect is false
            // and ComNum is 0, and its IsConnect flag gives true or false.
            if (!AlohaCommonSetting.Settings.Port0AutoConnect &&
                 AlohaCommonSetting.Settings.Port0ComNum == 0)//シミュレータで接続されていたら
            {
                if (AlohaCommonSetting.Settings.Port0IsConnect)//接続できている
                {
                    return true;
                }
                else if (!AlohaCommonSetting.Settings.Port0IsConnect)//接続できていない
                {
                    return false;
                }
            }

            return null;    //シミュレータ状態ではない
        }


        /// <summary>
        /// ノーティファイ側の読込
        /// 起動時URL飛ばさない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyIconController_Load(object sender, EventArgs e)
        {

            // Blocks the UI thread for 3 seconds after showing the startup balloon.
            notifyIcon.ShowBalloonTip(3000, "アロハCTIエンジンⅡ起動", "アロハCTIエンジンⅡを起動しました", ToolTipIcon.Info);
            System.Threading.Thread.Sleep(3000); //設定アプリ案内を見えるようにする
        }

        /// <summary>
        /// WCFの通信用のチャンネル定義処理（動作確認用）
        /// </summary>
        /// <returns></returns>
        public bool CreateChannel()
        {
            // A new CallbackSim is built, the old channel aborted and a new one created, then
            // TestSetUp is sent; that send opens the pipe, so a simulator that is not running
            // makes it throw and false is returned.
            try
            {
                //接続設定はシミュレータを行う
                logger.Debug("シミュレーター用チャンネル設定処理を開始します。");
                NetNamedPipeBinding simPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                CallbackSim callback = new CallbackSim();
                //前のチャンネルを破棄してから作り直す
                (host as ICommunicationObject)?.Abort();
                host = DuplexChannelFactory<IHostSim>.CreateChannel(new InstanceContext(callback), simPipeBinding, new EndpointAddress("net.pipe://localhost/wcfInterProcessCommunicationForAlohaSim"));
                host.SendHost(R.CustomCommandID.TestSetUp);
                logger.Debug("シミュレーター用チャンネル設定処理を終了します。");
                return true;
            }
            catch (Exception e)
            {
                logger.Debug("シミュレーター用チャンネル設定処理を中断します。", e);
                return false;
            }
        }

        /// <summary>
        /// WCFの通信用のチャンネル定義処理のリセット
        /// </summary>
        /// <returns></returns>
        public bool ResetChannel()
        {
            // Same rebuild as CreateChannel but sends TestDisConnect; failures return false
            // without logging.
            try
            {
                //デリゲートがあった時だけ出発できるように
                NetNamedPipeBinding simPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                CallbackSim callback = new CallbackSim();
                //前のチャンネルを破棄してから作り直す
                (host as ICommunicationObject)?.Abort();
                host = DuplexChannelFactory<IHostSim>.CreateChannel(new InstanceContext(callback), simPipeBinding, new EndpointAddress("net.pipe://localhost/wcfInterProcessCommunicationForAlohaSim"));
                host.SendHost(R.CustomCommandID.TestDisConnect);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// WCFの通信用のチャンネル定義処理の削除
        /// </summary>
        /// <returns></returns>
        public bool DeleteChannel()
        {
            try
            {
                // A failure to reach the simulator is swallowed by the inner catch, so the socket
                // listener is closed by disConnect whether or not the simulator answered.
                try
                {
                    //デリゲートがあった時だけ出発できるように
                    NetNamedPipeBinding simPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    CallbackSim callback = new CallbackSim();
                    (host as ICommunicationObject)?.Abort();
                    host = DuplexChannelFactory<IHostSim>.CreateChannel(new InstanceContext(callback), simPipeBinding, new EndpointAddress("net.pipe://localhost/wcfInterProcessCommunicationForAlohaSim"));
                    host.SendHost(R.CustomCommandID.TestDisConnect);
                }
                catch { /* シミュレータを一度も起動してなくても、ここでは無視して処理を継続するようにしてあげる */ }
                // disConnect catches its own exceptions, so the outer catch only sees failures
                // that escape it.
                this.disConnect();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// クリップボードへの処理
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool SetClipboard(string text)
        {
            // The clipboard must be written from an STA thread, so a short-lived background STA
            // thread does the write. Returns true only when the thread finishes within 100 ms and
            // recorded no exception.
            bool isCompeted = false;
            // thread用オブジェクトはスコープの外
            // 使い終わった後、ガーベジコレクタに
            // 回収されることを期待している

            // コピーが成功したかどうかを返す
            Exception ex = null;

            // ex is captured by the lambda: the worker writes it and the caller reads it after
            // Join.
            var thread = new Thread(() =>
            {
                try
                {
                    System.Windows.Forms.Clipboard.SetText(text);
                }
                catch (Exception e)
                {
                    ex = e;
                }
            });

            // 以下UI操作のおまじない
            thread.SetApartmentState(ApartmentState.STA);
            // Join(100) returns false when the worker is still running after 100 ms; the thread is
            // background, so a stuck one does not keep the process alive.
            try
            {
                // バックグランドスレッドに設定
                thread.IsBackground = true;

                // スレッドスタート
                thread.Start();

                // Join = スレッドが終わるまで待つ
                // 別スレッドのコピーに時間がかかると
                // うまくいかないのでタイムアウトも設定
                isCompeted = thread.Join(100);
            }
            catch (Exception)
            {
                // 何かあったらスレッドを中止する
                try
                {
                    // あんまりいいとは言われてないけど...
                    thread.Abort();
                }
                catch (Exception)
                {
                    //スレッドも止められない場合は無視する
                }

                // 失敗
                return false;
            }

            // スレッドは終わっていなかった
            if (!isCompeted)
            {
                // 何かあったらスレッドを中止する
                try
                {
                    // あんまりいいとは言われてないけど...
                    thread.Abort();
                }
                catch (Exception)
                {
                    //スレッドも止められない場合は無視する
                }
            }

            // 処理中に例外が発生していた
            if (ex != null)
            {
                // 失敗
                return false;
            }

            // isCompetedが無かったらfalseが返る
            return isCompeted;
        }

        /// <summary>
        /// シャットダウン信号を受信したとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TickTimer(object sender, EventArgs e)
        {
            // Stops the timer first so the shutdown sequence runs once per request.
            logger.Info("アロハシャットダウン処理を行います。");
            shutdownTimer.Stop();

            //メッセージボックスを最前面に出すために
            this.TopMost = true;
            // TopMost stays set while DeleteChannel runs, so the failure message box appears above
            // other windows; on success the balloon is shown, the thread sleeps 3 seconds and the
            // WPF application shuts down.
            if (this.DeleteChannel())
            {
                this.TopMost = false;
                logger.Info("アロハシャットダウン処理を行います。");
                notifyIcon.ShowBalloonTip(2000, "アロハCTIエンジンⅡ停止", "アロハCTIエンジンⅡを停止します", ToolTipIcon.Info);
                System.Threading.Thread.Sleep(3000);
                //終了処理
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // On failure only a message is shown and the application keeps running.
                System.Windows.Forms.MessageBox.Show(this, "アロハCTIエンジンⅡの停止に失敗しました。");

            }
            // TopMost is reset on both paths.
            this.TopMost = false;

        }

        /// <summary>
        /// 設定アプリケーション終了前の処理
        /// </summary>
        public void CleanupBeforShutdown()
        {
            //メニューを閉じる
            contextMenuStrip1.Hide();
            // Hides and closes the menu and removes the tray icon from view.
            contextMenuStrip1.Close();
            notifyIcon.Visible = false;
        }
        #endregion
        #endregion

        #region デザイナ生成コード
        /// <summary>
        /// 
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the menu strip and the two timers, then the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Option = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Pkey = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.timConnection = new System.Windows.Forms.Timer(this.components);
            this.timSync = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Option,
            this.toolStripMenuItem_Pkey,
            this.toolStripMenuItem_Exit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(202, 70);
            // 
            // toolStripMenuItem_Option
            // 
            this.toolStripMenuItem_Option.Name = "toolStripMenuItem_Option";
            this.toolStripMenuItem_Option.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItem_Option.Text = "設定(o)";
            // 
            // toolStripMenuItem_Pkey
            // 
            this.toolStripMenuItem_Pkey.Name = "toolStripMenuItem_Pkey";
            this.toolStripMenuItem_Pkey.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItem_Pkey.Text = "プロダクトキー入力(p)";
            // 
            // toolStripMenuItem_Exit
            // 
            this.toolStripMenuItem_Exit.Name = "toolStripMenuItem_Exit";
            this.toolStripMenuItem_Exit.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItem_Exit.Text = "終了(x)";
            // 
            // timConnection
            // 
            this.timConnection.Interval = 300000;
            this.timConnection.Tick += new System.EventHandler(this.timConnection_Tick);
            // 
            // timSync
            // 
            this.timSync.Interval = 86400000;
            this.timSync.Tick += new System.EventHandler(this.timSync_Tick);
            // 
            // NotifyIconController
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotifyIconController";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "NotifyIconController";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.NotifyIconController_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Owns contextMenuStrip1, timConnection and timSync, which are created with it in
        /// InitializeComponent and disposed through Dispose(bool).
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Option;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Pkey;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Exit;
        /// <summary>
        /// Designer interval 300000 ms, 5 minutes; its Tick handler has an empty body.
        /// </summary>
        private System.Windows.Forms.Timer timConnection;
        /// <summary>
        /// Designer interval 86400000 ms, 24 hours; started in the constructor and restarted at the
        /// end of each tick.
        /// </summary>
        private System.Windows.Forms.Timer timSync;
        #endregion
    }
}
