// スタブ：プロダクトキー判定（ライセンス確認）の代替クラスです。
// 本来の判定方式はこのソース群に含まれないため、どのキーも無効なプロダクトキー（InvalidKey、残日数0）として拒否します。
using System;

namespace regpkey
{
    /// <summary>
    /// プロダクトキー判定クラス（スタブ）
    /// </summary>
    public class Decryption
    {
        /// <summary>
        /// プロダクトキーを判定する（常に無効なプロダクトキーを返す）
        /// </summary>
        /// <param name="pkey">プロダクトキー</param>
        /// <param name="date">基準日</param>
        /// <param name="days">利用可能残日数</param>
        /// <returns>判定結果</returns>
        public PkeyResults.ResultCode ValidatPkey(string pkey, DateTime date, out int days)
        {
            days = 0;
            return PkeyResults.ResultCode.InvalidKey;
        }
    }
}
