/*
 * Shows a modal, always-on-top message form that sizes itself to its text and closes itself when a
 * Windows Forms timer fires after two seconds. The constructor builds the form and wires the
 * timer, ShowMessage starts the timer just before the blocking ShowDialog call, and Dispose
 * releases the timer with the form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlohaSettingAppli.FormAndWindow
{
    /// <summary>
    /// 一定時間で自動的に閉じるメッセージ表示フォーム
    /// </summary>
    public class MessageDialogWindow : Form
    {
        /// <summary>
        /// 表示時間（呼び出し側で3秒待機した後、残り2秒表示して計5秒で閉じる）
        /// </summary>
        private const int ShowMilliseconds = 2000;

        /// <summary>
        /// 自動クローズ用タイマー
        /// </summary>
        private Timer closeTimer = new Timer();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="text">表示するメッセージ</param>
        public MessageDialogWindow(string text)
        {
            Text = "アロハCTIエンジンⅡ";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            // GrowAndShrink with a 20-pixel padding and the label placed at (20,20) fits the form
            // around the message with a margin on every side, so a long message widens the dialog
            // instead of being cut off.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);
            Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(20, 20) });

            closeTimer.Interval = ShowMilliseconds;
            closeTimer.Tick += (sender, e) =>
            {
                // Stopping first keeps the timer from ticking again; Close then ends the modal
                // loop so that ShowDialog in ShowMessage returns.
                closeTimer.Stop();
                Close();
            };
        }

        /// <summary>
        /// メッセージを表示し、表示時間が過ぎたら閉じる
        /// </summary>
        public void ShowMessage()
        {
            // The timer must start before ShowDialog, because that call blocks until the form
            // closes and its message loop is what delivers the Tick.
            closeTimer.Start();
            ShowDialog();
        }

        /// <summary>
        /// リソース解放
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is held only in this field and not in a components container, so it
                // has to be released here.
                closeTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
