/*
 * Turns a phone event on one of four ports into a launched browser or command. ShowBrowser takes
 * that port's URL/command template and management code from AlohaCommonSetting, and stops unless
 * the template contains the placeholder for the given mode. It fills placeholders with values
 * stripped of shell-significant characters and applies the withheld-number option through per-port
 * flags on R that persist between calls. Templates starting with http are run through cmd /c,
 * either with a chosen browser executable or with the default URL handler. Any other template
 * becomes the arguments of a batch file.
 */
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using log4net;
using log4net.Config;
using System.Security.Principal;

using AlohaSettingAppli.Common;

namespace AlohaSettingAppli
{
    public class BrowserControl
    {
        private static readonly ILog logger = LogManager.GetLogger("Default");
        /// <summary>
        /// Created in the constructor, and its window and shell settings are set again in each
        /// launch branch of ShowBrowser.
        /// </summary>
        private ProcessStartInfo psi;

        /// <summary>
        /// Both options are read once at construction, so setting changes made after the instance
        /// exists do not affect it. SpecifyBrowser and HideCmd, by contrast, are read on each call.
        /// </summary>
        private bool useSpecifyBrowser;
        private bool withoutInsert;


        public BrowserControl()
        {
            this.psi = new ProcessStartInfo();
            useSpecifyBrowser = AlohaCommonSetting.Settings.UseSpecifyBrowser;
            withoutInsert = AlohaCommonSetting.Settings.WithoutInsertForURL;

            if (AlohaCommonSetting.Settings.HideCmd)
            {
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
            }
            else
            {
                psi.CreateNoWindow = false;
                psi.UseShellExecute = true;
            }
        }

        //コマンドラインで特別な意味を持つ文字を取り除く
        private static string RemoveCommandChars(string value)
        {
            // Null and empty values are returned unchanged. A null value later passed to Replace
            // removes the placeholder entirely.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Deletes, rather than escapes, & | < > ^ " % ( ) ! and every control character. For
            // example, 03(1234)&x becomes 031234x.
            return Regex.Replace(value, "[&|<>^\"%()!\\p{Cc}]", string.Empty);
        }

        /// <summary>
        /// comNo is expected to be 0 to 3. Any other value leaves both the template and the code
        /// empty, so the call ends at a placeholder check or at the empty-URL check.
        /// </summary>
        public void ShowBrowser(int comNo, string phoneNumber, string offHook ,string onHook, string unRess,string mode)
        {
            string forwordURI = string.Empty;
            string managecode = string.Empty;
            //ポート番号に応じたアドレスを取得
            switch (comNo)
            {
                case 0://0番
                    forwordURI = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port0LinkURL;
                    managecode = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port0ManageCode;
                    break;
                case 1://1番
                    forwordURI = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port1LinkURL;
                    managecode = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port1ManageCode;
                    break;
                case 2://2番
                    forwordURI = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port2LinkURL;
                    managecode = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port2ManageCode;
                    break;
                case 3://3番
                    forwordURI = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port3LinkURL;
                    managecode = AlohaSettingAppli.Common.AlohaCommonSetting.Settings.Port3ManageCode;
                    break;
            }

            const string TELL = "TELL";
            const string UR   = "UR";
            const string OF   = "OF";
            const string ON   = "ON";

            managecode = managecode.Trim();

            // Each mode requires its own placeholder in the template. For example, mode OF with a
            // template that holds only ${phone_number} returns here with nothing launched. A mode
            // other than the four constants skips this check and is still filled in.
            switch (mode)
            {
                case TELL://通常モード
                    if (!forwordURI.Contains(@"${phone_number}"))
                    {
                        logger.Debug("URL/コマンド上に電話番号連動設定が存在しない為ブラウザ連動処理を終了します。");
                        return;
                    }
                    break;
                case UR:
                    if (!forwordURI.Contains(@"${un_res}"))
                    {
                        logger.Debug("URL/コマンド上に未応答連動設定が存在しない為ブラウザ連動処理を終了します。");
                        return;
                    }
                    break;
                case OF:
                    if (!forwordURI.Contains(@"${off_hook}"))
                    {
                        logger.Debug("URL/コマンド上にオフフック連動設定が存在しない為ブラウザ連動処理を終了します。");
                        return;
                    }
                    break;
                case ON:
                    if (!forwordURI.Contains(@"${on_hook}"))
                    {
                        logger.Debug("URL/コマンド上にオンフック連動設定が存在しない為ブラウザ連動処理を終了します。");
                        return;
                    }
                    break;
            }

            //置換文字列変換
            forwordURI = forwordURI.Replace(@"${id_number}", managecode);
            // These three placeholders are filled before the withheld-number decision.
            // ${phone_number} is filled later, and only on the paths that continue to a launch.
            forwordURI = forwordURI.Replace(@"${off_hook}", RemoveCommandChars(offHook));
            forwordURI = forwordURI.Replace(@"${on_hook}",  RemoveCommandChars(onHook));
            forwordURI = forwordURI.Replace(@"${un_res}",   RemoveCommandChars(unRess));

            //非通知理由等の項目が存在し、非通知理由等と埋め込むオプションが設定されている場合は設定処理を終了
            if (withoutInsert)
            {
                // With withoutInsert set, a number that is exactly one of the letters P, O, S, C
                // or E marks that port's flag on R and ends the call. The flag then affects later
                // calls on the same port.
                if (phoneNumber == "P" || phoneNumber == "O" || phoneNumber == "S" || phoneNumber == "C" || phoneNumber == "E")
                {
                    switch (comNo)
                    {
                        case 0:
                            R.Port0WithheldNumber = true;
                            break;
                        case 1:
                            R.Port1WithheldNumber = true;
                            break;
                        case 2:
                            R.Port2WithheldNumber = true;
                            break;
                        case 3:
                            R.Port3WithheldNumber = true;
                            break;
                    }

                    logger.Info("『非通知理由等は埋め込まない』設定の為ブラウザ/コマンド連動処理を終了します。非通知理由等：" + phoneNumber);
                    return;
                }
                else
                {
                    // While a port's flag is set, a later call on it that carries any off-hook,
                    // on-hook or no-answer value ends without launching and leaves the flag set.
                    // Only a call where all three are empty clears it. For example, reason P on
                    // port 1 followed by an off-hook event with a value on port 1 launches
                    // nothing.
                    switch (comNo)
                    {
                        case 0:
                            if (R.Port0WithheldNumber)
                            {
                                if (!string.IsNullOrEmpty(offHook) || !string.IsNullOrEmpty(onHook) || !string.IsNullOrEmpty(unRess))
                                {
                                    logger.Info("『非通知理由等は埋め込まない』設定の為ブラウザ/コマンド連動処理を終了します。");
                                    return;
                                }
                            }
                            R.Port0WithheldNumber = false;
                            break;
                        case 1:
                            if (R.Port1WithheldNumber)
                            {
                                if (!string.IsNullOrEmpty(offHook) || !string.IsNullOrEmpty(onHook) || !string.IsNullOrEmpty(unRess))
                                {
                                    logger.Info("『非通知理由等は埋め込まない』設定の為ブラウザ/コマンド連動処理を終了します。");
                                    return;
                                }
                            }
                            R.Port1WithheldNumber = false;
                            break;
                        case 2:
                            if (R.Port2WithheldNumber)
                            {
                                if (!string.IsNullOrEmpty(offHook) || !string.IsNullOrEmpty(onHook) || !string.IsNullOrEmpty(unRess))
                                {
                                    logger.Info("『非通知理由等は埋め込まない』設定の為ブラウザ/コマンド連動処理を終了します。");
                                    return;
                                }
                            }
                            R.Port2WithheldNumber = false;
                            break;
                        case 3:
                            if (R.Port3WithheldNumber)
                            {
                                if (!string.IsNullOrEmpty(offHook) || !string.IsNullOrEmpty(onHook) || !string.IsNullOrEmpty(unRess))
                                {
                                    logger.Info("『非通知理由等は埋め込まない』設定の為ブラウザ/コマンド連動処理を終了します。");
                                    return;
                                }
                            }
                            R.Port3WithheldNumber = false;
                            break;
                    }

                    forwordURI = forwordURI.Replace("${phone_number}", RemoveCommandChars(phoneNumber));
                }
            }
            else
            {
                // Without the option, every call clears the port's flag before the number is
                // filled in.
                switch (comNo)
                {
                    case 0:
                        R.Port0WithheldNumber = false;
                        break;
                    case 1:
                        R.Port1WithheldNumber = false;
                        break;
                    case 2:
                        R.Port2WithheldNumber = false;
                        break;
                    case 3:
                        R.Port3WithheldNumber = false;
                        break;
                }

                forwordURI = forwordURI.Replace("${phone_number}", RemoveCommandChars(phoneNumber));
            }

            // Reached after all replacements. A template that was empty or unset for the port, or
            // one that held only placeholders filled with empty values, stops here.
            if (string.IsNullOrEmpty(forwordURI))
            {
                logger.Debug("URL/コマンドが空白となる為ブラウザ/コマンド連動処理を終了します。");
                return;
            }
            
            if(forwordURI.StartsWith("http",true,null))
            {
                string browserPath = "";
                if (useSpecifyBrowser)
                {
                    // A chosen browser path that is empty, does not exist or does not end in .exe
                    // ends the call without logging. The .exe test is case-sensitive, so a path
                    // ending in .EXE is rejected.
                    if (string.IsNullOrEmpty(AlohaCommonSetting.Settings.SpecifyBrowser))
                    {
                        return;
                    }
                    try
                    {
                        System.IO.FileInfo file = new System.IO.FileInfo(AlohaCommonSetting.Settings.SpecifyBrowser);
                        if (file.Exists == false)
                        {
                            return;
                        }

                        if (file.FullName.EndsWith(".exe", false, null) == false)
                        {
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }
                    // Quoted so that spaces in the browser path survive cmd parsing.
                    browserPath = "\"" + AlohaCommonSetting.Settings.SpecifyBrowser + "\"";

                }
                else
                {
                    // Without a chosen browser, rundll32 passes the URL to the system's default
                    // handler for its protocol.
                    browserPath = "rundll32.exe url.dll,FileProtocolHandler";
                }

                forwordURI = "\"" + forwordURI + "\"";
                psi.FileName = System.Environment.GetEnvironmentVariable("ComSpec");
                try
                {
                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = false;
                    psi.Arguments = "/c \"" + browserPath + " " + forwordURI + "\"";
                    logger.Info("ブラウザ連携を実行します。実行コマンド:" + psi.Arguments);
                    // 起動後はプロセスの参照を残さないので破棄する
                    Process.Start(psi)?.Dispose();
                }
                catch (System.Exception ex)
                {
                    logger.Error("ブラウザの起動に失敗しました。",ex);
                }
            }
            else
            {
                try
                {
                    //cmdを隠す
                    if (AlohaCommonSetting.Settings.HideCmd)
                    {
                        // Hidden runs start batch R.BatchNameC directly without a window. Visible
                        // runs start R.BatchNameK through the shell. In both cases the filled
                        // template becomes the batch arguments.
                        psi.FileName = Path.Combine(R.BatchFileDirectory, R.BatchNameC);
                        psi.Arguments = forwordURI;
                        psi.CreateNoWindow = true;
                        psi.UseShellExecute = false;

                        logger.Info("非表示でコマンド連携を実行します。実行コマンド:" + psi.Arguments);
                    }
                    else
                    {
                        psi.FileName = Path.Combine(R.BatchFileDirectory, R.BatchNameK);
                        psi.Arguments = forwordURI;
                        psi.CreateNoWindow = false;
                        psi.UseShellExecute = true;

                        logger.Info("コマンド連携を実行します。実行コマンド:" + psi.Arguments);
                    }

                    // The using block disposes only this Process handle and does not stop the
                    // process. p.Id is read only on the hidden path, where UseShellExecute is
                    // false and Start returns a process or throws. With the shell, Start may
                    // return null, and using accepts that.
                    using (Process p = Process.Start(psi))
                    {
                        if (AlohaCommonSetting.Settings.HideCmd)
                        {
                            R.processIDList.Add(p.Id);
                        }
                    }
                    psi = null;
                }
                catch (System.Exception ex)
                {

                    logger.Error("コマンド連携に失敗しました。", ex);
                }
            }
            
        }

    }
}
