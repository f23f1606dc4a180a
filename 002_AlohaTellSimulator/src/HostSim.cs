/*
 * Receives single command ids from the settings application through IHostSim and answers through
 * the caller's ICallbackSim channel. SendHost raises ServerReceived, which the constructor wires
 * to ServerEvent. Only TestSetUp and TestDisConnect are acted on: each updates the window in
 * SharedState.CurrentWindow and sends a reply, while any other id is only logged at debug level
 * and gets no answer.
 */
using log4net;
using log4net.Config;

using System.Windows;
using System.ServiceModel;
using System.Diagnostics;


namespace AlohaTellSimulator
{
   // サーバークラス
   public class HostSim : IHostSim
   {
      private static readonly ILog logger = LogManager.GetLogger("Default");
      public delegate void ServerReceivedEventHandler
                                 (object sender,
                                  CustomCommandID clientCcid);
      public event ServerReceivedEventHandler ServerReceived;

      private HostSim()
      {
         ServerReceived += ServerEvent;
      }

      protected virtual void OnServeReceived(CustomCommandID clientCcid)
      {
         if (ServerReceived != null)
         {
            ServerReceived(this, clientCcid);
         }
      }

      private void ServerEvent
      (
         object sender,
         CustomCommandID clientCcid)
      {
         logger.Debug("AlohaSettingAppliからのメッセージを受信しました。");
         if (clientCcid == CustomCommandID.TestSetUp)
         {
            logger.Info("AlohaSettingAppliからの接続要求を受信しました。");
            // SharedState.CurrentWindow must be set before the first message arrives, otherwise
            // this throws.
            Common.SharedState.CurrentWindow.UpdateWindow(true);
            // The handler runs synchronously inside SendHost, so OperationContext.Current still
            // refers to the incoming call and the reply reaches that same client: TestSetUp in,
            // TestConnectEst out.
            OperationContext.Current.GetCallbackChannel<ICallbackSim>().SendClient(CustomCommandID.TestConnectEst);
         }
         else if (clientCcid == CustomCommandID.TestDisConnect)
         {
            logger.Info("AlohaSettingAppliからの切断要求を受信しました。");
            Common.SharedState.CurrentWindow.UpdateWindow(false);
            OperationContext.Current.GetCallbackChannel<ICallbackSim>().SendClient(CustomCommandID.TestDisConnect);
         }
      }
      /// <summary>
      /// AlohaSettingAppliからのメッセージ
      /// </summary>
      /// <param name="message">CustomCommandID</param>
      public void SendHost(CustomCommandID message)
      {
         this.OnServeReceived(message);
      }
   }
}
