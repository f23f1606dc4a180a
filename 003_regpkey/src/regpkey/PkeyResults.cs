using System.Resources;

namespace regpkey
{
    /// <summary>
    /// このシステムの汎用ライブラリクラス
    /// </summary>
    public class PkeyResults
    {
        #region "定数情報"
        /// <summary>
        /// ステータスナンバーの定義
        /// </summary>
        public enum ResultCode
        {
            /// <summary>正常終了</summary>
            Complete = 0000,

            /// <summary>通常利用可能なプロダクトキーが設定されている</summary>
            RegularVersion = 0001,

            /// <summary>試用版として設定されている</summary>
            TrialVersion = 0002,

            /// <summary>試用版の期限が切れている</summary>
            TrialExpired = 0003,

            /// <summary>正規プロダクトキーの使用期限が切れている</summary>
            ExpiredKey = 0004,

            /// <summary>プロダクトキーが設定されていない</summary>
            Blankkey = 0005,

            /// <summary>プロダクトキーの形式として不正</summary>
            InvalidKey = 0006,

            /// <summary>試用版の延長申請／往復送信／往復受信が出来ていない</summary>
            BeforActivate = 0007,

            /// <summary>試用版キーを入力しようとした（試用版のプロダクトキーは期限更新出来ない）</summary>
            TrialAgain = 0008,

            /// <summary>プログラムに引き渡す第一引数の入力値エラー</summary>
            FirstArgError = 0091,

            /// <summary>プログラムに引き渡す第二引数の入力値エラー</summary>
            SecondArgError = 0092,

            /// <summary>レジストリ書込み失敗エラー</summary>
            RegWriteError = 0095,

            /// <summary>予期しないエラー</summary>
            UnexpectedError = 0099,
        }
        #endregion
    }
}
