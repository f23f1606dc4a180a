/*
 * Receives replies from the settings application over a WCF duplex callback and turns each into UI
 * changes, log entries and, on failure, a message box. SendClient raises CallbackReceived, and the
 * constructor subscribes CallbackEvent to it, so every reply reaches the switch there. The switch
 * keys on clientCcid and checks serverCcid: for five of the commands TestConnectEst means success,
 * while a disconnect succeeds only when serverCcid echoes TestDisConnect. All UI work goes through
 * the MainWindow handed to the constructor.
 */
using System;

using log4net;
using log4net.Config;


namespace AlohaTellSimulator
{
   class Callback : ICallback
   {
      private static readonly ILog logger = LogManager.GetLogger("Default");

      /// <summary>
      /// Carries both command ids plus telnum; only the TestCallStart failure log uses telnum.
      /// </summary>
      public delegate void CallbackReceivedEventHandler(
                                 object sender, 
                                 CustomCommandID clientCcid, 
                                 String telnum, 
                                 CustomCommandID serverCcid);
      public event CallbackReceivedEventHandler CallbackReceived;

      /// <summary>
      /// Window whose controls and UpdateWindow the cases of CallbackEvent act on; set once in the
      /// constructor.
      /// </summary>
      private MainWindow outClass;

      public Callback(MainWindow outer)
      {
         this.outClass = outer;
         // This subscription is what links SendClient to CallbackEvent; without it replies would
         // be raised with nothing listening.
         CallbackReceived += CallbackEvent;

      }
      protected virtual void OnCallbackReceived( CustomCommandID clientCcid, 
                                                 String telnum, 
                                                 CustomCommandID serverCcid)
      {
         // Skips the raise when no handler is attached, which would otherwise throw
         // NullReferenceException.
         if(CallbackReceived != null)
         {
            CallbackReceived(this, clientCcid, telnum, serverCcid);
         }
      }

      private void CallbackEvent( object sender,
                                  CustomCommandID clientCcid,
                                  String telnum,
                                  CustomCommandID serverCcid)
      {
         switch(clientCcid)
         {
            // With clientCcid Unset the reply itself drives the window: TestSetUp calls
            // UpdateWindow(true), TestDisConnect calls UpdateWindow(false), and any other reply is
            // ignored.
            case CustomCommandID.Unset:
               if (serverCcid == CustomCommandID.TestSetUp) {
                  outClass.UpdateWindow(true);
               }
               else if(serverCcid == CustomCommandID.TestDisConnect)
               {
                  outClass.UpdateWindow(false);
               }
               break;

            case CustomCommandID.TestSetUp:
               // Only TestConnectEst counts as connected; any other reply, Unset included, hides
               // lblConnect. Dispatcher.Invoke is synchronous, so this callback waits until the UI
               // thread applies the change.
               if (serverCcid == CustomCommandID.TestConnectEst) {
                  outClass.lblConnect.Dispatcher.Invoke(
                                   () => outClass.lblConnect.Visibility = System.Windows.Visibility.Visible);
                  logger.Info("AlohaSettingAppliとの接続に成功しました。");
               }
               else
               {
                  outClass.lblConnect.Dispatcher.Invoke(
                                   () => outClass.lblConnect.Visibility = System.Windows.Visibility.Hidden);
                  logger.Warn("AlohaSettingAppliとの接続に失敗しました。");
               }
               break;

            case CustomCommandID.TestCallStart:
               if (serverCcid == CustomCommandID.TestConnectEst) {
                  logger.Info("AlohaSettingAppliからの発信信号コールバックを受信しました。");
               }
               else
               {
                  // Failure path: hide the connection label, then restore the call controls in one
                  // UI-thread block so the grey arrows, button text and disabled hook buttons
                  // change together.
                  outClass.lblConnect.Dispatcher.Invoke(
                                   () => outClass.lblConnect.Visibility = System.Windows.Visibility.Hidden);
                  // 画面の部品はUIスレッドでしか触れないため、Dispatcher経由で戻す
                  outClass.Dispatcher.Invoke(() =>
                  {
                     // Both arrows share one grey image.
                     outClass.imgCallArrow.Source = outClass.imgOffHookArrow.Source = MainWindow.GreyArrow();
                     outClass.btnCall.Content = "発信開始";
                     outClass.btnOffFook.IsEnabled = false;
                     outClass.btnOnFook.IsEnabled = false;
                  });
                  // Example: clientCcid TestCallStart with serverCcid Unset logs the number and an
                  // exception whose text ends in "Unset", then shows the dialog.
                  logger.Error("AlohaSettingAppliへの発信に失敗しました。発信番号：" + telnum, 
                                      new System.Exception("コールバックCustomCommandIDが不正です。カスタムコマンドID:"
                                      + serverCcid));
                  // MessageBox.Show blocks until the user closes it, so this callback does not
                  // return before then.
                  System.Windows.MessageBox.Show(
                             "発信に失敗しました。\r\n設定アプリからシミュレータとの接続が確立されている事を確認してください。");
               }
               break;

            case CustomCommandID.TestCallEnd:
               if (serverCcid == CustomCommandID.TestConnectEst) {
                  logger.Info("AlohaSettingAppliからの発信信号コールバックを受信しました。");
               }
               else
               {
               // Unlike the call, off-hook and on-hook failures, a failed TestCallEnd only hides
               // the label and leaves arrows and buttons as they are.
               outClass.lblConnect.Dispatcher.Invoke(
                                   () => outClass.lblConnect.Visibility = System.Windows.Visibility.Hidden);
                  logger.Error("AlohaSettingAppliへの発信停止に失敗しました。",
                                                   new System.Exception("コールバックCustomCommandIDが不正です。カスタムコマンドID:"
                                                   + serverCcid));
                  System.Windows.MessageBox.Show(
                                 "発信停止に失敗しました。\r\n設定アプリからシミュレータとの接続が確立されている事を確認してください。");
               }
               break;

            case CustomCommandID.TestOffHook:
               if (serverCcid == CustomCommandID.TestConnectEst) {
                  logger.Info("AlohaSettingAppliからのオフフック信号コールバックを受信しました。");
               }
               else
               {
                  outClass.lblConnect.Dispatcher.Invoke(
                                   () => outClass.lblConnect.Visibility = System.Windows.Visibility.Hidden);
                  // 画面の部品はUIスレッドでしか触れないため、Dispatcher経由で戻す
                  outClass.Dispatcher.Invoke(() =>
                  {
                     // Both arrows share one grey image.
                     outClass.imgCallArrow.Source = outClass.imgOffHookArrow.Source = MainWindow.GreyArrow();
                     outClass.btnCall.Content = "発信開始";
                     outClass.btnOffFook.IsEnabled = false;
                     outClass.btnOnFook.IsEnabled = false;
                  });
                  logger.Error("AlohaSettingAppliへのオフフック信号発信に失敗しました。", 
                                                  new System.Exception("コールバックCustomCommandIDが不正です。カスタムコマンドID:"
                                                  + serverCcid));
                  System.Windows.MessageBox.Show(
                                "オフフック発信に失敗しました。\r\n設定アプリからシミュレータとの接続が確立されている事を確認してください。");
               }
               break;

            case CustomCommandID.TestOnHook:
               if (serverCcid == CustomCommandID.TestConnectEst) {
                  logger.Info("AlohaSettingAppliからのオンフック信号コールバックを受信しました。");
               }
               else
               {
                  outClass.lblConnect.Dispatcher.Invoke(
                                   () => outClass.lblConnect.Visibility = System.Windows.Visibility.Hidden);
                  // 画面の部品はUIスレッドでしか触れないため、Dispatcher経由で戻す
                  outClass.Dispatcher.Invoke(() =>
                  {
                     // Both arrows share one grey image.
                     outClass.imgCallArrow.Source = outClass.imgOffHookArrow.Source = MainWindow.GreyArrow();
                     outClass.btnCall.Content = "発信開始";
                     outClass.btnOffFook.IsEnabled = false;
                     outClass.btnOnFook.IsEnabled = false;
                  });
                  logger.Error("AlohaSettingAppliへのオンフック信号発信に失敗しました。", 
                                                  new System.Exception("コールバックCustomCommandIDが不正です。カスタムコマンドID:" + serverCcid));
                  System.Windows.MessageBox.Show(
                                "オンフック発信に失敗しました。\r\n設定アプリからシミュレータとの接続が確立されている事を確認してください。");
               }
               break;

            // Success here is an echoed TestDisConnect rather than TestConnectEst, and neither
            // outcome touches the UI.
            case CustomCommandID.TestDisConnect:
               if (serverCcid == CustomCommandID.TestDisConnect) {
                  logger.Info("AlohaSettingAppliとの接続切断に成功しました。");
               }
               else
               {
                  logger.Warn("AlohaSettingAppliとの接続切断に失敗しました。");
               }
               break;

            // A clientCcid of TestConnectEst or any value outside the enum is ignored without
            // logging.
            default:
               break;
         }
      }
      /// <summary>
      /// Callback operation of the IHost duplex contract; it only raises the event, so all handling
      /// runs synchronously on the thread WCF delivers the call on.
      /// </summary>
      public void SendClient
      (CustomCommandID clientCcid,
       String telnum,
       CustomCommandID serverCcid)
      {
         this.OnCallbackReceived(clientCcid, telnum, serverCcid);
      }
   }
}
