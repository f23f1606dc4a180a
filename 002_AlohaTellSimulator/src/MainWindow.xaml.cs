/*
 * Main window of a phone-call simulator that talks to the settings application over named-pipe
 * WCF. It hosts the HostSim service so the settings application can report connect and disconnect,
 * and it holds a duplex client channel for sending call events back. Button handlers send a
 * command through Send and then move the three call buttons through idle, ringing and off-hook
 * states. ResetCall returns them to idle whenever a call ends or the connection drops.
 */
using System;
using System.ServiceModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using log4net;

namespace AlohaTellSimulator
{
   /// <summary>
   /// MainWindow.xaml の相互作用ロジック
   /// </summary>
   public partial class MainWindow : Window
   {
      private static readonly ILog logger = LogManager.GetLogger("Default");

      // 設定アプリ(Host)の待ち受けアドレス
      private const string appAddress = "net.pipe://localhost/wcfInterProcessCommunicationForAlohaApp";
      // シミュレータ(HostSim)の待ち受けアドレス
      private const string simAddress = "net.pipe://localhost/wcfInterProcessCommunicationForAlohaSim";
      // 発信ボタンの表示
      private const string callStart = "発信開始";
      private const string callStop  = "発信停止";

      private ServiceHost serviceHost;
      private DuplexChannelFactory<IHost> factory;
      private IHost host;

      public MainWindow()
      {
         InitializeComponent();
         // Both arrow images share one grey bitmap built from the embedded icon.
         imgCallArrow.Source = imgOffHookArrow.Source = GreyArrow();

         // 設定アプリからの接続・切断要求を受ける
         Common.SharedState.CurrentWindow = this;
         // The same binding with no security is reused for the hosted endpoint and for the
         // outgoing channel.
         NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
         // The window was stored in the shared state above before the host opens, so it is in
         // place before any incoming call can arrive.
         serviceHost = new ServiceHost(typeof(HostSim));
         serviceHost.AddServiceEndpoint(typeof(IHostSim), binding, simAddress);
         serviceHost.Open();

         // 設定アプリへの送信チャンネル
         factory = new DuplexChannelFactory<IHost>(new InstanceContext(new Callback(this)), binding, new EndpointAddress(appAddress));
         // CreateChannel does not connect yet; an absent settings application shows up only when
         // Send first calls SendHost.
         host = factory.CreateChannel();
      }

      /// <summary>
      /// 設定アプリからの接続状態を画面に反映する（サービススレッドから呼ばれる）
      /// </summary>
      public void UpdateWindow(bool connected)
      {
         // Invoke runs the update on the UI thread and blocks the calling service thread until the
         // controls have changed.
         Dispatcher.Invoke(() =>
         {
            lblConnect.Visibility = connected ? Visibility.Visible : Visibility.Hidden;
            if (!connected)
            {
               ResetCall();
            }
         });
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         Send(CustomCommandID.TestSetUp, string.Empty);
      }

      private void Window_Closed(object sender, EventArgs e)
      {
         // The disconnect notice goes out before the factory is closed, since afterward there is
         // no channel left to send on.
         Send(CustomCommandID.TestDisConnect, string.Empty);
         try
         {
            factory.Close();
            serviceHost.Close();
         }
         catch (Exception ex)
         {
            logger.Error("WCFチャンネルのクローズに失敗しました。", ex);
         }
      }

      private void btnCall_Click(object sender, RoutedEventArgs e)
      {
         // The button caption doubles as the call state: callStart means idle, anything else means
         // a call is ringing.
         if ((string)btnCall.Content == callStart)
         {
            // 発信開始
            if (Send(CustomCommandID.TestCallStart, tbxTelNum.Text))
            {
               // The buttons change only when the send succeeded, so a failed send leaves the
               // window idle.
               btnCall.Content = callStop;
               btnOffFook.IsEnabled = true;
            }
         }
         else
         {
            // 相手が受話器を取らないで切った
            Send(CustomCommandID.TestCallEnd, string.Empty);
            // The window is reset even if TestCallEnd could not be sent.
            ResetCall();
         }
      }

      private void btnOffFook_Click(object sender, RoutedEventArgs e)
      {
         if (Send(CustomCommandID.TestOffHook, string.Empty))
         {
            // Once off-hook, only the on-hook button stays enabled, so the call can end only
            // through btnOnFook_Click.
            btnCall.IsEnabled = false;
            btnOffFook.IsEnabled = false;
            btnOnFook.IsEnabled = true;
         }
      }

      private void btnOnFook_Click(object sender, RoutedEventArgs e)
      {
         Send(CustomCommandID.TestOnHook, string.Empty);
         ResetCall();
      }

      /// <summary>
      /// 通話操作を開始前の状態に戻す
      /// </summary>
      private void ResetCall()
      {
         btnCall.Content = callStart;
         btnCall.IsEnabled = true;
         btnOffFook.IsEnabled = false;
         btnOnFook.IsEnabled = false;
      }

      /// <summary>
      /// 設定アプリへメッセージを送信する（失敗時はログとメッセージで知らせる）
      /// </summary>
      private bool Send(CustomCommandID clientCcid, string telnum)
      {
         try
         {
            host.SendHost(clientCcid, telnum, CustomCommandID.Unset);
            return true;
         }
         catch (Exception ex)
         {
            logger.Error("AlohaSettingAppliへの送信に失敗しました。カスタムコマンドID:" + clientCcid, ex);
            // 失敗したチャンネルは使えないので作り直す
            ((ICommunicationObject)host).Abort();
            host = factory.CreateChannel();
            MessageBox.Show("AlohaSettingAppliへの送信に失敗しました。\r\n設定アプリが起動している事を確認してください。");
            return false;
         }
      }

      [System.Runtime.InteropServices.DllImport("gdi32.dll")]
      private static extern bool DeleteObject(IntPtr hObject);

      /// <summary>
      /// 灰色の矢印画像を作る（UIスレッドで呼ぶ。GDIハンドルと一時ビットマップは解放する）
      /// </summary>
      internal static BitmapSource GreyArrow()
      {
         using (System.Drawing.Bitmap bitmap = Properties.Resources._112_RightArrowShort_Grey.ToBitmap())
         {
            // GetHbitmap creates a GDI bitmap outside the garbage collector;
            // CreateBitmapSourceFromHBitmap copies its pixels, so the handle is deleted right
            // after to avoid leaking GDI handles.
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(
                              hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            return source;
         }
      }
   }
}
