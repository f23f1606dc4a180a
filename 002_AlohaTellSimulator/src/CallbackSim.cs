/*
 * Forwards one command id to whichever client made the current WCF call, through its ICallbackSim
 * channel; works only while an incoming operation is being handled.
 */
using log4net;
using log4net.Config;

using System.Windows;
using System.ServiceModel;
using System.Diagnostics;


namespace AlohaTellSimulator
{
   class CallbackSim : ICallbackSim
   {
      private static readonly ILog logger = LogManager.GetLogger("Default");
      public void SendClient
      (CustomCommandID message)
      {
         logger.Debug("AlohaSettingAppliへのコールバック要求を処理します。");
         OperationContext.Current.GetCallbackChannel<ICallbackSim>().SendClient(message);
      }
   }
}
