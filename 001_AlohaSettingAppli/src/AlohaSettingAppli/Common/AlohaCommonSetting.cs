/*
 * Keeps one shared AlohaSettingModel in the static Settings property and moves it to and from the
 * XML file at R.SettingFilePath with XmlSerializer. LoadSetting is the entry point. When the file
 * is missing, it builds defaults through CreateSettings and writes them with SaveSetting;
 * otherwise it deserializes the file. Settings stays null until one of these succeeds, and both
 * methods log failures and return false instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using log4net;

namespace AlohaSettingAppli.Common
{
    /// <summary>
    /// Alohaのグローバルで扱うプロパティのクラス
    /// </summary>
    public static class AlohaCommonSetting
    {
        /// <summary>
        /// Aloha共通の設定クラスプロパティ
        /// </summary>
        public static AlohaSettingModel Settings { get; private set; }

        // ロガー
        private static ILog logger = LogManager.GetLogger("Default");

        /// <summary>
        /// 新規で設定情報を作成しプロパティにセットする
        /// </summary>
        public static void CreateSettings()
        {
            Settings = new AlohaSettingModel();
        }

        /// <summary>
        /// 設定情報を読み込む
        /// </summary>
        public static bool LoadSetting()
        {
            var filePath = R.SettingFilePath;

            // 設定ファイルが存在しなかったとき新しい設定で登録
            if (!File.Exists(R.SettingFilePath))
            {
                logger.Debug("設定ファイルが存在しない為新規作成します。");

                // The defaults come from AlohaSettingModel's field initializers; for example,
                // every PortNComNum starts at -1.
                CreateSettings();
                SaveSetting();

                // True is returned whatever SaveSetting reports, since Settings already holds the
                // defaults in memory.
                return true;
            }

            try
            {
                var s = new XmlSerializer(typeof(AlohaSettingModel));
                AlohaSettingModel setting;
                // CheckCharacters = false lets the reader accept characters that XML 1.0 disallows
                // instead of throwing on them.
                var set = new XmlReaderSettings
                {
                    CheckCharacters = false
                };

                // XMLファイルを読込デシリアライズ
                logger.Debug("設定ファイルの読込・復号を開始します。");
                using (var sr = new StreamReader(filePath, Encoding.UTF8))
                using (var reader = XmlReader.Create(sr, set))
                {
                    setting = (AlohaSettingModel)(s.Deserialize(reader));
                }
                logger.Debug("設定ファイルの読込を終了します。");

                // Settings is replaced only after deserialization completes, so on any exception
                // it keeps its previous value, which is null on a first load.
                Settings = setting;

                return true;
            }
            catch (Exception ex)
            {
                // 読込中に失敗したときログを出力する
                logger.Error("設定ファイルの読み込みに失敗しました。", ex);
                return false;
            }
        }

        /// <summary>
        /// 設定情報を書き込む
        /// </summary>
        public static bool SaveSetting()
        {
            try
            {
                logger.Debug("設定ファイルの出力を開始します。");

                // XMLファイルの出力
                var filePath = R.SettingFilePath;
                var s = new XmlSerializer(typeof(AlohaSettingModel));
                // false omits the UTF-8 byte order mark; the reader above opens the file as UTF-8
                // either way.
                UTF8Encoding utf8N = new UTF8Encoding(false);
                // With append set to false, the whole file is truncated and rewritten on every
                // save.
                using (var sw = new StreamWriter(filePath, false, utf8N))
                {
                    s.Serialize(sw, Settings);
                    sw.Flush();
                    sw.Close();
                }

                logger.Debug("設定ファイルの出力を終了します。");

                return true;
            }
            catch (Exception ex)
            {
                logger.Error("設定ファイルの出力に失敗しました。", ex);
                return false;
            }
        }
    }
}
