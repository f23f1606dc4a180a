using AlohaSettingAppli.FormAndWindow;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace AlohaSettingAppli.Common
{
    /// <summary>
    /// Process-wide static state and constants shared by every window; nothing here is synchronized
    /// across threads.
    /// </summary>
    public class R
    {
        /// <summary>
        /// プロダクトキー状態フラグ
        /// </summary>
        public enum Authtype
        {
            /// <summary>
            /// Auth is the starting value of AuthState until a product-key read sets something
            /// else.
            /// </summary>
            Auth,
            Trial,
            Expired,
            Blank
        }

        /// <summary>
        /// 設定ファイルのパス
        /// </summary>
        public static readonly string SettingFilePath = ".\\AlohaSetting.xml";

        /// <summary>
        /// バッチファイル名
        /// </summary>
        public static readonly string BatchNameC = "exCommC.bat";

        /// <summary>
        /// バッチファイル名2
        /// </summary>
        public static readonly string BatchNameK = "exCommK.bat";

        /// <summary>
        /// バッチファイルの場所
        /// </summary>
        public static string BatchFileDirectory;

        /// <summary>
        /// プロダクトキーの状態
        /// </summary>
        public static Authtype AuthState = Authtype.Auth;

        /// <summary>
        /// プロダクトキー
        /// </summary>
        public static String UsingPkey = String.Empty;

        /// <summary>
        /// 試用実行の期間
        /// </summary>
        public static int TrialPeriod = 0;

        /// <summary>
        /// 試用が開始された日時
        /// </summary>
        public static DateTime StartDate;

        /// <summary>
        /// 試用残日数
        /// </summary>
        public static int TrialDaysLeft = 0;

        /// <summary>
        /// 起動前の設定かどうか
        /// </summary>
        public static bool BeforStartUpSetting = true;

        /// <summary>
        /// 設定ウィンドウを常時表示するフラグ
        /// </summary>
        public static bool IsFixSettingWindow = false;

        /// <summary>
        /// 設定ウィンドウの位置X
        /// </summary>
        public static double SettingWindowPositionX = 0.0;

        /// <summary>
        /// 設定ウィンドウの位置Y
        /// </summary>
        public static double SettingWindowPositionY = 0.0;

        /// <summary>
        /// プロダクトキーウィンドウを常時表示するフラグ
        /// </summary>
        public static bool IsFixPkeyWindow = false;

        /// <summary>
        /// プロダクトキーウィンドウの位置X
        /// </summary>
        public static double PkeyWindowPositionX = 0.0;

        /// <summary>
        /// プロダクトキーウィンドウの位置Y
        /// </summary>
        public static double PkeyWindowPositionY = 0.0;

        /// <summary>
        /// 端末接続状態取得用com配列
        /// </summary>
        public static string[] ComList = null;

        /// <summary>
        /// シミュレータ(TESTポート)の端末番号（アロハ端末は0～7）
        /// </summary>
        public const int CUSTOM_COMNUM = 8;

        /// <summary>
        /// コールバックイベントID（AlohaDllWrapper.CallbackEventNoに合わせる）
        /// </summary>
        public enum NofityCallbackEventID
        {
            EVENT_RECEIVE_TELNO   = 1,    // 外線相手番号受信
            EVENT_RECEIVE_OFFHOOK = 2,    // 親機オフフック
            EVENT_RECEIVE_ONHOOK  = 3     // 親機オンフック
        }

        /// <summary>
        /// REQコマンド用
        /// </summary>
        public enum CustomCommandID
        {
            /// <summary>
            /// Numbered from 1, and Unset is -99, so 0 never names a command.
            /// </summary>
            TestSetUp       = 1,    // テスト(セットアップ)
            TestCallStart   = 2,    // テスト(コールスタート)
            TestCallEnd     = 3,    // テスト(コールエンド)
            TestOffHook     = 4,    // テスト(オフフック)
            TestOnHook      = 5,    // テスト(オンフック)
            TestDisConnect  = 6,    // テスト(ディスコネクト)
            TestConnectEst  = 7,    // テスト(コネクトエスト)
            Unset           = -99   // 未設定
        }

        /// <summary>
        /// バージョン管理リストボックスの処理結果
        /// </summary>
        public enum ResultCode
        {
            /// <summary>
            /// Ties AuthState to the result of reading the product key; ExecuteError and higher
            /// mean the operation failed, not the key.
            /// </summary>
            Complete = 0,
            RegularVersion = 1,
            TrialVersion = 2,
            TrialExpired = 3,
            ExpiredKey = 4,
            Blankkey = 5,
            InvalidKey = 6,
            BeforActivate = 7,
            TrialAgain = 8,
            /// <summary>
            /// Codes from 90 up are error results, separate from the key states 0 to 8.
            /// </summary>
            ExecuteError = 90,
            FirstArgError = 91,
            SecondArgError = 92,
            RegWriteError = 95,
            UnexpectedError = 99,
        }
        
        /// <summary>
        /// NotifyIcon操作コントローラーのクラス
        /// </summary>
        public static NotifyIconController cont;

        #region ポート毎で発信者電話番号の記録

        /// <summary>
        /// Port0の発信者電話番号の記録
        /// </summary>
        public static bool Port0WithheldNumber = false;
        /// <summary>
        /// Port1の発信者電話番号の記録
        /// </summary>
        public static bool Port1WithheldNumber = false;
        /// <summary>
        /// Port2の発信者電話番号の記録
        /// </summary>
        public static bool Port2WithheldNumber = false;
        /// <summary>
        /// Port3の発信者電話番号の記録
        /// </summary>
        public static bool Port3WithheldNumber = false;

        #endregion

        #region 二重起動防止で使用

        /// <summary>
        /// ソケット通信
        /// </summary>
        public static Socket socketObj = null;
        /// <summary>
        /// ソケット通信
        /// </summary>
        public static Thread socketThread = null;
        /// <summary>
        /// A plain List with no locking; when the socket thread uses it, access has to be
        /// synchronized outside this class.
        /// </summary>
        public static List<int> processIDList = new List<int>();

        #endregion

        #region プロダクトキーの説明

        /// <summary>
        /// 試用・正規の説明
        /// </summary>
        public static string PkeyDescriptionAuth = "正規版のプロダクトキーです。";

        /// <summary>
        /// 試用・正規の説明
        /// </summary>
        public static string PkeyDescriptionTrial = "あと{0}日試用可能です。";

        /// <summary>
        /// 試用・正規の説明
        /// </summary>
        public static string PkeyDescriptionExpired = "試用期限切れです、正規版のプロダクトキーを入力してください。";

        /// <summary>
        /// 試用・正規の説明
        /// </summary>
        public static string PkeyDescriptionBlank = "プロダクトキーを入力してください。";

        #endregion

        #region プロダクトキー書込み、読込み
        /// <summary>
        /// プロダクトキー書込み時確認メッセージ内容
        /// </summary>
        public static string PkeyConfirmation = "現在正規版のプロダクトキーを使用中です。\r\nプロダクトキーの入れ替えを行いますか？";

        // プロダクトキー読み込み・書込み共通のエラーメッセージ
        /// <summary>
        /// 入力されたプロダクトキー桁数が不足しているときのエラーメッセージ
        /// </summary>
        public static string PkeyErrorDigitFormat = "入力されたプロダクトキーの桁数が不足しています。";

        /// <summary>
        /// プロダクトキーの書込みが起動時確認ダイアログでキャンセルされたときのエラーメッセージ
        /// </summary>
        public static string PkeyErrorRegpkeyStartupCancel = "プロダクトキーの書込みがキャンセルされました。";

        /// <summary>
        /// プロダクトキー書込み時、上書きを拒否した場合のエラー
        /// </summary>
        public static string PkeyErrorUsingRegpkey = "現在使用中のプロダクトキーです。";

        /// <summary>
        /// プロダクトキー書込み、レジストリアクセス等で想定外の事態が発生時のエラー
        /// </summary>
        public static string PkeyErrorRegpkey = "プロダクトキーの登録に失敗しました。";

        #endregion
    }
}
