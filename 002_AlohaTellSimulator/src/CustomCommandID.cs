/*
 * Defines the command ids and two duplex WCF contract pairs used to talk to the settings
 * application. IHost and ICallback carry a client id, a phone number and a server id; IHostSim and
 * ICallbackSim carry one id each way. Every operation is one-way, so a sender never waits for a
 * result and answers arrive only through the matching callback contract.
 */
using System;
using System.ServiceModel;

namespace AlohaTellSimulator
{
   // 設定アプリケーションとの通信メッセージ定義
   public enum CustomCommandID
   {
      /// <summary>
      /// Unset sits apart from the consecutive values 1 through 7 that follow.
      /// </summary>
      Unset = -99,
      TestSetUp = 1,
      TestCallStart,
      TestCallEnd,
      TestOffHook,
      TestOnHook,
      TestDisConnect,
      TestConnectEst
   }

   // サーバー契約
   [ServiceContract(CallbackContract = typeof(ICallback))]
   interface IHost
   {
      // コールバック指定
      [OperationContract(IsOneWay = true)]
      void SendHost(  CustomCommandID clientCcid,
                      String  telnum,
                      CustomCommandID serverCcid);
   }

   // クライアント契約
   [ServiceContract]
   interface ICallback
   {
      [OperationContract(IsOneWay = true)]
      void SendClient(  CustomCommandID clientCcid,
                        String  telnum,
                        CustomCommandID serverCcid);
   }

   // サーバー契約
   [ServiceContract(CallbackContract = typeof(ICallbackSim))]
   interface IHostSim
   {
      // コールバック指定
      [OperationContract(IsOneWay = true)]
      void SendHost(CustomCommandID message);
   }

   // クライアント契約
   [ServiceContract]
   interface ICallbackSim
   {
      [OperationContract(IsOneWay = true)]
      void SendClient(CustomCommandID message);
   }
}
