using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlohaSettingAppli.Common
{
    /// <summary>
    /// AlohaDLLの関数を呼び出すラッパークラス
    /// </summary>
    class AlohaDllWrapper
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public enum AlohaErrorCode
        {
            /// <summary>
            /// Values must match the native library's return codes exactly; -6 has no name, so an
            /// unmatched code casts to an unnamed enum value.
            /// </summary>
            ALOHA_OK                        = 0,    /* Success */
            ALOHA_ERROR_GENERIC             = -1,   /* Fatal library error. */
            ALOHA_ERROR_INVALID_DEVICE_NUMBER   = -2,   /* Device number is out of range. */
            ALOHA_ERROR_COMM_CANNOT_OPEN    = -3,   /* Cannot open COM port. */
            ALOHA_ERROR_COMM_SETUP          = -4,   /* Error on COM port setup. */
            ALOHA_ERROR_COMIO               = -5,   /* Unknown result from device COM I/O. */
            ALOHA_ERROR_TOO_MANY_DEVICES    = -7,   /* Too many devices. */
            ALOHA_ERROR_HOTPLUG_IS_NOT_COMM = -8,   /* Cannot use this board as hot plug interface. */
            ALOHA_ERROR_HOTPLUG_NOT_OPEND   = -9,   /* Hot plug interface is not opened. */
            ALOHA_ERROR_QUEUE_EMPTY         = -10,  /* No packet exists in hot plug queue. */
            ALOHA_ERROR_TIMEOUT             = -11,  /* Timeouted masked by event ID bulk transfer. */
            ALOHA_ERROR_INVALID_PARAM       = -12,  /* Invalid parameter found. */
        }

        /// <summary>
        /// イベントのID
        /// </summary>
        public enum CallbackEventNo
        {
            /// <summary>
            /// The raw eventID the callback receives is a UInt32; cast it to this enum to compare.
            /// </summary>
            ALOHA_EVENT_UNKNOUN             = 0,   /* Unknown event */
            ALOHA_EVENT_FOREIGN_TELNO       = 1,   /* Foreign telephone no. Callback message will follow this code */
            ALOHA_EVENT_HOOK_STATUS         = 2,   /* Hook Status */
            ALOHA_EVENT_UNRESPONED          = 3,   /* Unresponed by pinging Aloha device control MCU. */
            ALOHA_EVENT_RING                = 4,   /* Ring detected */
            /// <summary>
            /// Communication errors use 255, apart from the small numbers 0 to 4 that the other
            /// events take.
            /// </summary>
            ALOHA_EVENT_COMM_ERROR          = 255, /* Communication I/O error */

        }

        #region イベント

        /// <summary>
        /// コールバック関数
        /// </summary>
        /// <param name="terminalNo">ターミナルNo</param>
        /// <param name="eventID">イベントID</param>
        /// <param name="buffer">バッファのポインタ</param>
        /// <param name="messageLength">バッファのサイズ</param>
        /// <param name="append">登録関数でセットされた追加データ</param>
        public delegate void AlohaDLLCallback(Int32 terminalNo, UInt32 eventID, StringBuilder buffer, UInt32 messageLength, IntPtr append);

        #endregion

        #region DLL呼び出し

        /// <summary>
        /// 接続ポートのセットアップ及び着信コールバック関数のセット
        /// </summary>
        /// <param name="callback">コールバック関数のポインタ</param>
        /// <param name="append">コールバック関数の第６パラメータにセットされるポインタ</param>
        /// <returns>ポート番号</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_Hotplug(IntPtr wparam, object lparam, AlohaDLLCallback callback, IntPtr append);

        /// <summary>
        /// ローカル設定Port0～3の取得及び着信コールバック関数のセット
        /// </summary>
        /// <param name="callback">コールバック関数のポインタ</param>
        /// <param name="append">コールバック関数の第６パラメータにセットされるポインタ</param>
        /// <returns>ポート番号</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_SetupPort(string portName, AlohaDLLCallback callback, IntPtr append);

        /// <summary>
        /// 指定ポートの通信の切断
        /// </summary>
        /// <param name="terminalNo">ターミナルNo</param>
        /// <returns>エラーコード</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_TearDown(int terminalNo);

        /// <summary>
        /// カレンダ時刻の設定
        /// </summary>
        /// <param name="terminalNo">ターミナルNo</param>
        /// <returns>エラーコード</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_SyncCalendar(int terminalNo);

        /// <summary>
        /// デバイスIDの設定
        /// </summary>
        /// <param name="terminalNo">ターミナルNo</param>
        /// <param name="deviceID">アロハid</param>
        /// <returns>エラーコード</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_SetDeviceID(int terminalNo, StringBuilder deviceID);

        /// <summary>
        /// デバイスIDの取得
        /// </summary>
        /// <param name="terminalNo">ターミナルNo</param>
        /// <param name="deviceID">バッファ</param>
        /// <returns>エラーコード</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_GetDeviceID(int terminalNo, StringBuilder deviceID);

        /// <summary>
        /// 接続状況取得
        /// </summary>
        /// <param name="terminalNo">ターミナルNo</param>
        /// <param name="comName">COMポート名のバッファ</param>
        /// <param name="length">バッファの大きさ</param>
        /// <returns>エラーコード</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_GetConnStatus(int terminalNo, StringBuilder comName, uint length);

        /// <summary>
        /// ファームウェアバージョンの取得を取得する
        /// </summary>
        /// <param name="terminalNo">ターミナルNo</param>
        /// <param name="msg">バージョン</param>
        /// <returns>エラーコード</returns>
        [DllImport("AlohaDLL.dll")]
        internal static extern int Aloha_PingAloha(int terminalNo, StringBuilder msg);

        #endregion
    }
}
