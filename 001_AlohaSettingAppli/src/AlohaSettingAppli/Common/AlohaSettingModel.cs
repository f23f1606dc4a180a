using System;

namespace AlohaSettingAppli.Common
{
    /// <summary>
    /// アロハ共通の設定モデル
    /// </summary>
    public class AlohaSettingModel
    {
        /// <summary>
        /// 登録・解除ボタン有効チェックボックスフラグ
        /// </summary>
        public bool RegCancelFlag;

        /// <summary>
        /// 各ポートの電話帳のバックアップ作成日時
        /// </summary>
        public DateTime BackupDate;

        #region ポート最終接続日時（起動時の強制再接続判定に使用）

        /// <summary>
        /// Port0の最終接続日時
        /// </summary>
        public int Port0LastTimeConnect = -1;

        /// <summary>
        /// Port1の最終接続日時
        /// </summary>
        public int Port1LastTimeConnect = -1;

        /// <summary>
        /// Port2の最終接続日時
        /// </summary>
        public int Port2LastTimeConnect = -1;

        /// <summary>
        /// Port3の最終接続日時
        /// </summary>
        public int Port3LastTimeConnect = -1;

        #endregion

        /// <summary>
        /// 時刻合わせの実施間隔
        /// </summary>
        public int syncCount = 86400000;

        /// <summary>
        /// 起動時に自動接続する
        /// </summary>
        public bool AutoConnectFlag = true;

        #region 各ポートを起動時に自動接続する

        /// <summary>
        /// Port0の接続状況
        /// </summary>
        public bool Port0IsConnect;

        /// <summary>
        /// Port1の接続状況
        /// </summary>
        public bool Port1IsConnect;

        /// <summary>
        /// Port2の接続状況
        /// </summary>
        public bool Port2IsConnect;

        /// <summary>
        /// Port3の接続状況
        /// </summary>
        public bool Port3IsConnect;

        #endregion

        #region 各ポート毎の使用するCOMポート規定値は-1
        /// <summary>
        /// Port0で紐づくCOM
        /// </summary>
        public int Port0ComNum = -1;
        /// <summary>
        /// Port1で紐づくCOM
        /// </summary>
        public int Port1ComNum = -1;
        /// <summary>
        /// Port2で紐づくCOM
        /// </summary>
        public int Port2ComNum = -1;
        /// <summary>
        /// Port3で紐づくCOM
        /// </summary>
        public int Port3ComNum = -1;

        #endregion

        #region 各ポートの管理コードを記憶
        /// <summary>
        /// Port0に紐づく管理コードを記憶
        /// </summary>
        public string Port0ManageCode = string.Empty;
        /// <summary>
        /// Port1に紐づく管理コードを記憶
        /// </summary>
        public string Port1ManageCode = string.Empty;

        /// <summary>
        /// Port2に紐づく管理コード
        /// </summary>
        public string Port2ManageCode = string.Empty;
        /// <summary>
        /// Port3に紐づく管理コード
        /// </summary>
        public string Port3ManageCode = string.Empty;

        #endregion

        #region 各ポートで自動接続するか判定

        /// <summary>
        /// Port0の自動接続設定
        /// </summary>
        public bool Port0AutoConnect = true;
        /// <summary>
        /// Port1の自動接続設定
        /// </summary>
        public bool Port1AutoConnect = true;
        /// <summary>
        /// Port2の自動接続設定
        /// </summary>
        public bool Port2AutoConnect = true;
        /// <summary>
        /// Port3の自動接続設定
        /// </summary>
        public bool Port3AutoConnect = true;

        #endregion

        #region 各ポートでセットアップを行う際に使用するUNIT限定No
        /// <summary>
        /// Port0のセットアップで使用するUNIT番号
        /// </summary>
        public int Port0UnitNum = -1;
        /// <summary>
        /// Port1のセットアップで使用するUNIT番号
        /// </summary>
        public int Port1UnitNum = -1;
        /// <summary>
        /// Port2のセットアップで使用するUNIT番号
        /// </summary>
        public int Port2UnitNum = -1;
        /// <summary>
        /// Port3のセットアップで使用するUNIT番号
        /// </summary>
        public int Port3UnitNum = -1;

        #endregion

        #region 各ポートで起動する際に使用するURL
        /// <summary>
        /// Port0のスタートURL
        /// </summary>
        public string Port0LinkURL = string.Empty;
        /// <summary>
        /// Port1のスタートURL
        /// </summary>
        public string Port1LinkURL = string.Empty;
        /// <summary>
        /// Port2のスタートURL
        /// </summary>
        public string Port2LinkURL = string.Empty;
        /// <summary>
        /// Port3のスタートURL
        /// </summary>
        public string Port3LinkURL = string.Empty;

        #endregion

        #region 使用するブラウザのパス
        /// <summary>
        /// 使用するブラウザ
        /// </summary>
        public string SpecifyBrowser = string.Empty;

        #endregion

        #region 各ポートの起動コマンドで使用するファイル
        /// <summary>
        /// Port0で使用するファイル
        /// </summary>
        public string Port0FileName = string.Empty;
        /// <summary>
        /// Port1で使用するファイル
        /// </summary>
        public string Port1FileName = string.Empty;
        /// <summary>
        /// Port2で使用するファイル
        /// </summary>
        public string Port2FileName = string.Empty;
        /// <summary>
        /// Port3で使用するファイル
        /// </summary>
        public string Port3FileName = string.Empty;

        #endregion

        #region 各ポートでクリップボードを使用するか
        /// <summary>
        /// URLにクリップボードを挿入するフラグ
        /// </summary>
        public bool UseClipboard;

        #endregion

        #region 各ポートで電話番号を挿入する
        /// <summary>
        /// 発信者の電話番号を挿入するフラグ
        /// </summary>
        public bool InsertPhoneNum = true;

        /// <summary>
        /// テスト時の発信者電話番号
        /// </summary>
        public string TestPhoneNum = string.Empty;

        #endregion

        /// <summary>
        /// 指定ブラウザを使用する
        /// </summary>
        public bool UseSpecifyBrowser;

        /// <summary>
        /// 着信情報をURLに挿入しない
        /// </summary>
        public bool WithoutInsertForURL;

        /// <summary>
        /// コマンドプロンプトを表示しない
        /// </summary>
        public bool HideCmd;

        /// <summary>
        /// 全情報をセット
        /// </summary>
        public bool InsertAllInformation;

        /// <summary>
        /// 通知テキストウィンドウを表示しない
        /// </summary>
        public bool HideTextWindow;

        /// <summary>
        /// スタートアップに登録
        /// </summary>
        public bool AutoStartUp;
    }
}
