/*
 * Lets the user enter a product key in a masked text box hosted in a WindowsFormsHost and register
 * it. The constructor shows the current authentication state from R. The OK button checks the key
 * and starts registration through RegKeyManager. The result arrives later through
 * CallBackWriteProductKey, which updates R's authentication fields and refreshes the window.
 * Closing always asks for confirmation, then stores the window position in R.
 */
using System;
using System.Windows;
using AlohaSettingAppli.Common;
using R = AlohaSettingAppli.Common.R;
using System.Windows.Media;
using System.ServiceModel;

namespace AlohaSettingAppli.FormAndWindow
{
    /// <summary>
    /// プロダクトキー入力フォームクラスです。
    /// </summary>
    public partial class InputProductKey : Window
    {
        private string Registredkey = string.Empty;
        /// <summary>
        /// コンストレクタです。
        /// </summary>
        public InputProductKey()
        {
            // フォーム初期化処理
            InitializeComponent();

            // フォームイベント初期化処理
            System.Drawing.Icon icon = AlohaSettingAppli.Properties.Resources.AlohaPC1_PATN2_16;
            // Converts the GDI+ icon resource into a WPF ImageSource through an HBITMAP, because
            // Window.Icon cannot take a System.Drawing.Icon.
            Icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                icon.ToBitmap().GetHbitmap(),
                IntPtr.Zero, Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // Runs before the window is shown, so the label and the key box already reflect
            // R.AuthState and R.UsingPkey when Loaded fires.
            InitializeWindow();
            Loaded += InputProductKey_Loaded;
            Closing += InputProductKey_Closing;
        }
        /// <summary>
        /// ロード時処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputProductKey_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the hosted control keyboard focus so the user can type right away.
            wfh.Child.Focus();
            // Selects the whole text only when the box holds key characters beyond the mask's
            // hyphens, so a new key overwrites the one filled in by InitializeWindow.
            if (0 < ((System.Windows.Forms.MaskedTextBox)(wfh.Child)).Text.Replace("-", string.Empty).Trim().Length)
            {
                ((System.Windows.Forms.MaskedTextBox)(wfh.Child)).SelectAll();
            }
        }
        /// <summary>
        /// 終了時処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputProductKey_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close path asks first, including btnClose_Click, because Close raises this
            // event; anything other than OK cancels the close.
            if (MessageBox.Show("画面を閉じますがよろしいですか？", "確認", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                e.Cancel = true;
                // Returns focus to the key box after the dialog, since the window stays open.
                wfh.Child.Focus();
                return;
            }
            // Records the flag and the last position in R's static members; this runs only after
            // the close is confirmed.
            R.IsFixPkeyWindow = true;
            R.PkeyWindowPositionX = Left;
            R.PkeyWindowPositionY = Top;
            // Disposes the hosted WinForms control once the close is certain, never on a cancelled
            // close.
            wfh.Child.Dispose();
        }
        /// <summary>
        /// OKボタンクリック時処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Asks for confirmation only when a registered key is already active; in any other
            // state the key is checked without asking.
            if (R.AuthState == R.Authtype.Auth &&  
                MessageBox.Show(R.PkeyConfirmation, "確認", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
            {
                return;
            }
            string key = this.wfh.Child.Text;
            key = key.Replace("-", string.Empty);
            // Hyphens are removed first, so "ABCDE-FGHIJ-KLMNO-PQRST" counts as 20 characters and
            // passes, while 19 or 21 characters are rejected with a warning.
            if (key.Length != 20)
            {
                MessageBox.Show(R.PkeyErrorDigitFormat, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Refuses to register the key that is already in use, compared without hyphens.
            if (R.UsingPkey == key)
            {
                MessageBox.Show(R.PkeyErrorUsingRegpkey, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }
            RegKeyManager regKeyManager = new RegKeyManager();
            R.ResultCode resultCode = regKeyManager.WriteProductKey(key);
            // regpkey.exeが起動・終了できればComplete。判定結果はソケット経由でCallBackWriteProductKeyに届く。
            if (resultCode != R.ResultCode.Complete)
            {
                // A good start shows nothing here; only a failure to run the registration step
                // shows an error.
                MessageBox.Show(R.PkeyErrorRegpkey, "エラー", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        /// <summary>
        /// プロダクトキー登録結果の受取りコールバックです。
        /// </summary>
        /// <param name="res"></param>
        public void CallBackWriteProductKey(R.ResultCode res)
        {
            // Used only to read back the stored key after a successful registration.
            RegKeyManager regKeyManager = new RegKeyManager();
            switch (res)
            {
                case R.ResultCode.RegularVersion:
                    MessageBox.Show("正規版のプロダクトキーを登録しました。", "通知", MessageBoxButton.OK, MessageBoxImage.Information);
                    R.AuthState = R.Authtype.Auth;
                    string regkey;
                    int daysLeft;
                    // Reloads the key from storage instead of reusing the typed text; daysLeft is
                    // read but not kept for a regular key.
                    regKeyManager.ReadProductKey(out regkey, out daysLeft);
                    R.UsingPkey = regkey;
                    InvokeInitializeWindow();
                    break;

                case R.ResultCode.TrialVersion:
                    MessageBox.Show("試用版のプロダクトキーを登録しました。", "通知", MessageBoxButton.OK, MessageBoxImage.Information);
                    R.AuthState = R.Authtype.Trial;
                    regKeyManager.ReadProductKey(out regkey, out daysLeft);
                    R.UsingPkey = regkey;
                    // Stored before the refresh, because the trial description formats
                    // R.TrialDaysLeft into its text.
                    R.TrialDaysLeft = daysLeft;
                    InvokeInitializeWindow();
                    break;

                // The failure cases below only show a message; R.AuthState, R.UsingPkey and the
                // key box stay as they were.
                case R.ResultCode.TrialExpired:
                    MessageBox.Show("試用期限切れの試用版プロダクトキーです。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case R.ResultCode.ExpiredKey:
                    MessageBox.Show("有効期限切れの正規版プロダクトキーです。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case R.ResultCode.InvalidKey:
                    MessageBox.Show("無効なプロダクトキーです。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case R.ResultCode.BeforActivate:
                    MessageBox.Show("有効開始日が未来日のプロダクトキーです。有効なプロダクトキーを入力してください。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case R.ResultCode.TrialAgain:
                    MessageBox.Show("試用版プロダクトキーは延長して利用できません。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;

                case R.ResultCode.RegWriteError:
                    MessageBox.Show("プロダクトキーの登録でエラーが発生しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Stop);
                    break;

                case R.ResultCode.UnexpectedError:
                    MessageBox.Show("想定外のエラーが発生しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Stop);
                    break;

                case R.ResultCode.Blankkey:
                    // 発生ケースなし
                    break;
            }
            // Focus returns to the key box on every result, so another key can be entered.
            wfh.Child.Focus();

        }
        /// <summary>
        /// キャンセルボタンクリック時処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 認証状況に応じた画面初期化処理です。
        /// </summary>
        private void InitializeWindow()
        {
            // Yellow text marks Auth and Blank, red marks Trial and Expired; any other state
            // leaves the label as the XAML defines it.
            switch (R.AuthState)
            {
                case R.Authtype.Auth:
                    lblDescription.Content = R.PkeyDescriptionAuth;
                    lblDescription.Foreground = new SolidColorBrush(Colors.Yellow);
                    break;
                case R.Authtype.Trial:
                    // For example, with R.TrialDaysLeft at 12, the format placeholder in
                    // R.PkeyDescriptionTrial becomes 12.
                    lblDescription.Content = string.Format(R.PkeyDescriptionTrial, R.TrialDaysLeft);
                    lblDescription.Foreground = new SolidColorBrush(Colors.Red);
                    break;
                case R.Authtype.Expired:
                    lblDescription.Content = R.PkeyDescriptionExpired;
                    lblDescription.Foreground = new SolidColorBrush(Colors.Red);
                    break;
                case R.Authtype.Blank:
                    lblDescription.Content = R.PkeyDescriptionBlank;
                    lblDescription.Foreground = new SolidColorBrush(Colors.Yellow);
                    break;
            }
            // Shows the key in use, or the blank key, in the box; InputProductKey_Loaded then
            // decides whether to select it.
            wfh.Child.Text = R.UsingPkey;
        }
        /// <summary>
        /// 認証状況に応じた画面初期化処理デリゲート型です。
        /// </summary>
        private delegate void InitializeWindowDelegate();
        /// <summary>
        /// 認証状況に応じた画面初期化処理デリゲートです。
        /// </summary>
        private void InvokeInitializeWindow()
        {
            // The Func casts choose the Invoke overload that takes a delegate, and each lambda
            // returns the value it assigns.
            lblDescription.Dispatcher.Invoke((Func<object>)(() => { return lblDescription.Content = R.PkeyDescriptionAuth; }));

            switch (R.AuthState)
            {
                case R.Authtype.Auth:
                    lblDescription.Dispatcher.Invoke((Func<object>)(() => { return lblDescription.Content = R.PkeyDescriptionAuth; }));
                    lblDescription.Dispatcher.Invoke((Func<Brush>)(() => { return lblDescription.Foreground = new SolidColorBrush(Colors.Yellow); }));
                    break;
                case R.Authtype.Trial:
                    lblDescription.Dispatcher.Invoke((Func<object>)(() => { return lblDescription.Content = string.Format(R.PkeyDescriptionTrial, R.TrialDaysLeft); }));
                    lblDescription.Dispatcher.Invoke((Func<Brush>)(() => { return lblDescription.Foreground = new SolidColorBrush(Colors.Red); }));
                    break;
                case R.Authtype.Expired:
                    lblDescription.Dispatcher.Invoke((Func<object>)(() => { return lblDescription.Content = R.PkeyDescriptionExpired; }));
                    lblDescription.Dispatcher.Invoke((Func<Brush>)(() => { return lblDescription.Foreground = new SolidColorBrush(Colors.Red); }));
                    break;
                case R.Authtype.Blank:
                    lblDescription.Dispatcher.Invoke((Func<object>)(() => { return lblDescription.Content = R.PkeyDescriptionBlank; }));
                    lblDescription.Dispatcher.Invoke((Func<Brush>)(() => { return lblDescription.Foreground = new SolidColorBrush(Colors.Yellow); }));
                    break;
            }
            // Updates the key box with the newly read key, also through the dispatcher.
            lblDescription.Dispatcher.Invoke((Func<string>)(() => { return wfh.Child.Text = R.UsingPkey; }));
        }
    }
}
