/*
 * Maintains up to four per-port text log files whose paths come from the shared AlohaCommonSetting
 * settings, where each line starts with an eight-digit date and a space. OutputForFile appends
 * such dated lines and can open the file in Notepad, while the CleanOutputFile overloads remove
 * old records so a file keeps roughly the last week. The port-number and all-port entry points
 * look up the port paths and pass them to the string-path overload. That overload returns 0 for
 * success or nothing to do, 1 for a malformed file and -1 for an I/O failure. All file access uses
 * Shift-JIS encoding.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;

using log4net;

namespace AlohaSettingAppli {
    class FileControl {
        public FileControl() {
            // The flag is read once here, so a setting changed later does not affect an existing
            // instance.
            this.hideTextWindow = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.HideTextWindow;
        }
        /// <summary>
        /// 全ポートの出力ファイルに対してクリーニング処理を行う
        /// </summary>
        public bool CleanOutputFile() {

            // The single & evaluates all four calls, so every port is cleaned even after one
            // fails; the result is true only when each returns 0, so a format error (1) also
            // counts as failure.
            if (CleanOutputFile(Common.AlohaCommonSetting.Settings.Port0FileName) == 0
             & CleanOutputFile(Common.AlohaCommonSetting.Settings.Port1FileName) == 0
             & CleanOutputFile(Common.AlohaCommonSetting.Settings.Port2FileName) == 0
             & CleanOutputFile(Common.AlohaCommonSetting.Settings.Port3FileName) == 0 ) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 全ポートの出力ファイルに対してクリーニング処理を行う
        /// </summary>
        public int CleanOutputFiles() {
            // Unlike CleanOutputFile(), this stops at the first nonzero result and returns it, so
            // later ports are left uncleaned.
            int iResult = -1;

            iResult = CleanOutputFile(Common.AlohaCommonSetting.Settings.Port0FileName);
            if (iResult != 0) return iResult;
            iResult = CleanOutputFile(Common.AlohaCommonSetting.Settings.Port1FileName);
            if (iResult != 0) return iResult;
            iResult = CleanOutputFile(Common.AlohaCommonSetting.Settings.Port2FileName);
            if (iResult != 0) return iResult;
            iResult = CleanOutputFile(Common.AlohaCommonSetting.Settings.Port3FileName);

            return iResult;
        }

        /// <summary>
        /// ポート番号を指定して、出力ファイルのクリーニングを行う
        /// </summary>
        public int CleanOutputFile(int portNum){
            switch (portNum) {
                case 0:
                    return CleanOutputFile(AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port0FileName);
                case 1:
                    return CleanOutputFile(AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port1FileName);
                case 2:
                    return CleanOutputFile(AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port2FileName);
                case 3:
                    return CleanOutputFile(AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port3FileName);
                // Port numbers outside 0 to 3 return -1 without touching any file.
                default:
                    return -1;
            }
                   
        }

        /// <summary>
        /// 出力ファイルのクリーニング処理を行う
        /// </summary>
        public int CleanOutputFile(string path) {
            logger.Info("出力ファイルクリーニング処理を開始します。ファイルパス：" + path);
            //出力ファイルの書式が不正かどうか判定するフラグ
            bool fileHasError = false;

            //出力ファイルが設定されていない時は何もしない
            if (string.IsNullOrEmpty(path)) {
                logger.Info("ファイルパス未設定の為出力ファイルクリーニング処理を終了します。");
                return 0;
            }

            //出力ファイルの存在チェック
            try {
                if (!File.Exists(path)) { 
                    //出力ファイルが存在しないときは何もしない
                    logger.Info("出力ファイル未存の為出力ファイルクリーニング処理を終了します。");
                    return 0;
                }
            } catch (Exception ex) {//ファイルのアクセス権限がない等でExistsで情報が取れないとき
                logger.Error("出力ファイルのクリーニング処理に失敗しました。ファイルパス：" + path, ex);
                return -1;
            }

            //削除基準日の作成(システム日付の7日前以前のレコードを削除）
            string cleanGoodDate = DateTime.Now.AddDays(-6).ToString("yyyyMMdd");
            // Both generated names sit in the output file's directory and are stamped with the
            // 12-hour hh field and hundredths of a second; keeping them in the same directory is
            // what File.Replace needs later.
            string tmpPath = Path.Combine(Path.GetDirectoryName(path),"temp" + DateTime.Now.ToString("yyyyMMddhhmmssff") + ".txt");
            string backupPath = Path.Combine(Path.GetDirectoryName(path), "back" + DateTime.Now.ToString("yyyyMMddhhmmssff") + ".txt");

            //出力ファイルの最終更新日を確認してファイルの中身を空にするかの判定
            try {
                // If the file was last written before the cutoff, every record in it must be older
                // too, so the file is emptied by opening it with append set to false.
                if (cleanGoodDate.CompareTo(File.GetLastWriteTime(path).ToString("yyyyMMdd")) > 0) {
                    using (StreamWriter deleter = new StreamWriter(path, false, Encoding.GetEncoding("Shift-jis"))) {
                        deleter.Close();
                    }
                    logger.Info("出力ファイルの最終更新日が一週間以前の為全レコードを削除します。");
                    return 0;
                }
            } catch(Exception ex) {
                logger.Error("出力ファイルのクリーニング処理に失敗しました。ファイルパス：" + path, ex);
                return -1;
            }
            
            //出力ファイルを展開
            try {
                using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding("Shift-jis"))) {
                    using (StreamWriter sw = new StreamWriter(tmpPath, false, Encoding.GetEncoding("Shift-jis"))) {

                        //レコードを一項目ずつ読み込む
                        string line = string.Empty;
                        // Records are assumed to be in ascending date order. Once a record on or
                        // after the cutoff is seen, this flag makes every later line get copied
                        // with no format or date check.
                        bool later = false;
                        while ((line = sr.ReadLine()) != null) {
                            //日付チェックは基準日以降のレコードが見つかるまで行う
                            if(!later){
                                //出力ファイルの書式が不正かどうか判定する
                                if (string.IsNullOrEmpty(line) || line.Length < 9 || !System.Text.RegularExpressions.Regex.IsMatch(line, @"^\d{4}(0[1-9]|1[0-2])(0[1-9]|[12][0-9]|3[01]) .*") ){
                                    logger.Error("出力ファイルのクリーニング処理に失敗しました。\r\n出力ファイルの書式が不正です。\r\nファイルパス：" + path);
                                    fileHasError = true;
                                    throw new Exception("出力ファイルのクリーニング処理に失敗しました。出力ファイルの書式が不正です。");
                                }
                            }

                            //後半の日付のレコードを取得したらそれ以降のレコードは日付チェックをしない
                            if (later || cleanGoodDate.CompareTo(line.Substring(0, 8)) <= 0) {
                                logger.Debug("一時ファイルにレコードを出力します。\r\nレコード内容：" + line);
                                sw.WriteLine(line);
                                later = true;
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                logger.Error(string.Format("出力ファイルのクリーニング処理に失敗しました。\r\n読込ファイルパス：{0}\r\n書込ファイルパス：{1}\r\n",path,tmpPath), ex);
                // The temp file is removed on any failure so a partial copy is not left beside the
                // output file; a failure to delete it is only logged.
                try {
                    if (File.Exists(tmpPath)) {
                        File.Delete(tmpPath);
                    }
                } catch {
                    logger.Error("一時ファイルの削除に失敗しました。");
                }

                if (fileHasError) {
                    return 1;
                }
                return -1;
            }

            //出力ファイルをバックアップして一時ファイルを出力ファイルにコピー
            try {
                // Replace puts the temp file's contents in place of the output file and keeps the
                // original as backupPath. After that tmpPath no longer exists, so deleting it does
                // nothing.
                File.Replace(tmpPath, path, backupPath);

                //一時ファイルとバックアップファイルを削除
                try {
                    File.Delete(tmpPath);
                    File.Delete(backupPath);
                } catch (Exception ex) {
                    logger.Error(string.Format("出力ファイルのクリーニング処理に失敗しました。\r\n出力ファイルクリーニング後の一時ファイル削除に失敗しました。一時ファイルパス：{0}\r\n：{1}\r\n",tmpPath,backupPath), ex);
                    // By this point the output file has already been cleaned, yet a failed delete
                    // still reports -1.
                    return -1;
                }


            } catch (Exception ex){
                logger.Error("出力ファイルのクリーニング処理に失敗しました。", ex);
                return -1;
            }

            logger.Info("出力ファイルクリーニング処理を終了します。");
            return 0;
        }

        /// <summary>
        /// 指定したポートの出力先ファイルに指定した内容をを追記する
        /// </summary>
        public void OutputForFile(int comNo, string information) {

            string path = string.Empty;
            switch (comNo) {
                case 0:
                    path = Common.AlohaCommonSetting.Settings.Port0FileName;
                    break;
                case 1:
                    path = Common.AlohaCommonSetting.Settings.Port1FileName;
                    break;
                case 2:
                    path = Common.AlohaCommonSetting.Settings.Port2FileName;
                    break;
                case 3:
                    path = Common.AlohaCommonSetting.Settings.Port3FileName;
                    break;
                // An unknown port leaves path empty, so the method returns below without writing
                // anything.
                default:
                    break;
            }

            path = path.Trim();

            // ファイルパスの存在確認
            if (string.IsNullOrEmpty(path)) {
                logger.Debug("ファイルパス未設定の為出力を中止します。");
                return;
            }

            // ファイルに出力する
            try {
                using (StreamWriter sw = new StreamWriter(path, true, Encoding.GetEncoding("Shift-jis"))) {
                    // The date-and-space prefix matches the format that CleanOutputFile validates
                    // and compares on.
                    sw.WriteLine(DateTime.Now.ToString("yyyyMMdd")+" "+information);
                    sw.Close();
                }
            } catch (Exception ex) {
                logger.Error("ファイル出力に失敗しました。", ex);
                return;
            }

            //テキストを開く
            try {
                // Notepad opens after each successful append unless hiding is configured. A launch
                // failure is only logged and does not undo the write.
                if (!this.hideTextWindow) {
                    Process.Start("notepad.exe", "\"" + path + "\"");
                }
            } catch (Exception ex) {
                logger.Error("ファイルオープンに失敗しました。", ex);
            }

        }

        private static ILog logger = LogManager.GetLogger("Default");

        private bool insertPhoneNum = false, insertAll = false, hideTextWindow;
    }
}
