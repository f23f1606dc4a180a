using System;

namespace regpkey
{
    /// <summary>
    /// バッチプログラム向けの結果文字列返却用クラス
    /// </summary>
    class ReturnConsoleManager
    {
        /// <summary>
        /// 標準出力に返答用メッセージを返す
        /// </summary>
        /// <param name="resultCode">プログラム実行のステータスナンバー</param>
        /// <param name="pkey">プロダクトキー</param>
        /// <param name="days">利用可能残日数</param>
        /// <param name="e">エラーメッセージ</param>
        public static void ReturnReadResult(PkeyResults.ResultCode resultCode, string pkey, int days, Exception e)
        {
            // Int32
            Console.WriteLine((int)resultCode);

            // String
            Console.WriteLine(pkey);

            // The remaining days, 0 when no validation ran.
            Console.WriteLine(days);

            // Password（ダミー）
            Console.WriteLine(string.Empty);

            // (ダミー)
            Console.WriteLine(string.Empty);

            // exceptoin文字列
            //  （プログラム実行で例外が起こっていない場合は空文字を出力する）
            if (e == null)
                Console.WriteLine(string.Empty);
            else
                Console.WriteLine(e.Message);
        }
    }
}
