/*
 * Runs the settings window that edits a shared settings object for four serial ports, each shown
 * as one row, and writes it back to storage. A top tab switch reloads the stored settings through
 * AlohaCommonSetting.LoadSetting and refills that tab's controls. Each OK button copies control
 * values into AlohaCommonSetting.Settings and calls SaveSetting, so edits stay in the controls
 * until OK is pressed. The connection tab also works through the NotifyIconController given by
 * SetCaller to disconnect, reconnect and redraw the tray icon, so SetCaller has to run before
 * those buttons are used. Cancel buttons refill their tab and then close the window, which passes
 * through the confirmation in Window_Closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using log4net;
using AlohaSettingAppli.Common;
using AlohaSettingAppli.FormAndWindow;
using MessageBox = System.Windows.MessageBox;


namespace AlohaSettingAppli
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region ［フィールド定義］

        /// <summary>
        /// 呼び出し元
        /// </summary>
        private NotifyIconController nic;

        /// <summary>
        /// ログ
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("Default");

        /// <summary>
        /// GDIオブジェクトの解放
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #endregion


        #region コンストラクタ
        /// <summary>
        /// Loads the XAML layout, sets the window icon and puts two controls into their starting
        /// state; no settings are read here, because each tab reads them when it is selected.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The embedded icon is converted in steps: first to a GDI+ Bitmap, then GetHbitmap
            // yields an unmanaged GDI bitmap handle, and CreateBitmapSourceFromHBitmap turns that
            // handle into the WPF image source that Window.Icon needs. The handle from GetHbitmap
            // belongs to the caller and the garbage collector does not reclaim it, which is why
            // DeleteObject is called on it below.
            var icon = Properties.Resources.AlohaPC1_PATN2_16;
            System.Drawing.Bitmap iconBitmap = icon.ToBitmap();
            IntPtr Hicon = iconBitmap.GetHbitmap();
            this.Icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        Hicon,
                        IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            // 読み込んだ後はGDIハンドルと一時ビットマップを解放する
            DeleteObject(Hicon);
            // The Bitmap is needed only to produce the handle, so it is disposed once the image
            // source exists.
            iconBitmap.Dispose();
            // Checking the default-browser radio button fires rbnDefault_Checked, which disables
            // the browser path box and its reference button until the designated option is chosen.
            rbnDefault.IsChecked = true;

            // InitializeConnectTab later clears this list and refills it with a blank entry at
            // index 0, so index 0 there means no port.
            cbxPort0.SelectedIndex = 0;
              
        }
        #endregion

        #region コンテキストメニューから呼び出される場合の処理
        /// <summary>
        /// Stores the tray controller that the connection tab's buttons call into;
        /// btnManageCode_Click and btnConnectOK_Click use nic directly, so this must be set before
        /// those buttons are pressed.
        /// </summary>
        public void SetCaller(NotifyIconController caller)
        {
            this.nic = caller;
        }
        #endregion

        #region window_Closing

        /// <summary>
        /// Asks for confirmation on every close, including the Close calls made by the Cancel
        /// buttons. If the user picks Cancel in the dialog, e.Cancel keeps the window open, and any
        /// tab that a Cancel button already refilled stays refilled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MessageBox.Show("画面を閉じますがよろしいですか？", "確認",
                     System.Windows.MessageBoxButton.OKCancel,
                     System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.OK)
            {
                e.Cancel = true;
                return;
            }
            // Only after the close is confirmed does the window mark its position as fixed and
            // store its current Left and Top, so a cancelled close leaves the stored position
            // untouched.
            R.IsFixSettingWindow = true;
            R.SettingWindowPositionX = this.Left;
            R.SettingWindowPositionY = this.Top;
            // Drops the controller reference as the window goes away.
            this.nic = null;
        }

        #endregion

        #region メニューバー

        /// <summary>
        /// Refreshes the newly selected top tab from storage each time the selection changes.
        /// </summary>
        private void mainTabPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from nested selectors such as the
            // port combo boxes and the inner link tab control. Only events raised by mainTabPanel
            // itself are handled; without this check, picking a COM port in a combo would reload
            // the settings and reset the connection tab under the user.
            if (e.OriginalSource == mainTabPanel)
            {
                // Iniファイル読込
                AlohaCommonSetting.LoadSetting();
                logger.Debug("タブ変更Event開始");
                if (tabConnect.IsSelected)
                {
                    logger.Debug("接続タブフォーカス変更");
                    // Focus goes to the first management-code box, with the caret at position 0
                    // and no selection, before the fields are refilled.
                    tbxPort0Managecode.Focus();
                    tbxPort0Managecode.Select(0, 0);

                    logger.Debug("接続タブ初期化呼び出し");
                    // InitializeConnectTab reloads the settings a second time. Its return value is
                    // not checked here, so if the load fails the controls keep their previous
                    // contents.
                    InitializeConnectTab();
                }
                else if (tabLink.IsSelected)
                {
                    logger.Debug("ブラウザタブ初期化呼び出し");
                    // The link tab holds three sub-tabs, and all three are refilled together
                    // whichever sub-tab is showing.
                    InitializeBrowserTab();
                    logger.Debug("テキストタブ初期化呼び出し");
                    InitializeTextTab();
                    logger.Debug("クリップボードタブ初期化呼び出し");
                    InitializeClipboardTab();
                }
                else if (tabWake.IsSelected)
                {
                    logger.Debug("自動接続タブ初期化呼び出し");
                    InitializeAutoStartUpTab();
                }
            }
        }

        #endregion

        #region ［接続設定タブ］

        /// <summary>
        /// 接続タブの初期化
        /// </summary>
        public bool InitializeConnectTab()
        {
            // Rebuilds the four port rows from freshly loaded settings, and returns false without
            // touching any control if the load fails. Every control access goes through
            // Dispatcher.Invoke, which runs the lambda synchronously on the UI thread. The method
            // can therefore be called from a non-UI thread as well as from the window's own
            // handlers, and each step is finished before the next one starts.
            logger.Debug("接続タブの表示初期化を開始します。");
            if (!AlohaCommonSetting.LoadSetting())
            {
                logger.Debug("設定ファイル読込失敗の為接続タブの表示初期化を中断します。");
                return false;
            }

            // 接続ACK選択初期化
            cbxPort0.Dispatcher.Invoke(() =>
            {
                // Each combo is emptied and then given a blank string as item 0, so list index k+1
                // corresponds to R.ComList[k] and index 0 stands for no port.
                cbxPort0.Items.Clear();
            });
            cbxPort1.Dispatcher.Invoke(() =>
            {
                cbxPort1.Items.Clear();
            });
            cbxPort2.Dispatcher.Invoke(() =>
            {
                cbxPort2.Items.Clear();
            });
            cbxPort3.Dispatcher.Invoke(() =>
            {
                cbxPort3.Items.Clear();
            });
            cbxPort0.Dispatcher.Invoke(() =>
            {
                cbxPort0.Items.Add(string.Empty);
            });
            cbxPort1.Dispatcher.Invoke(() =>
            {
                cbxPort1.Items.Add(string.Empty);
            });
            cbxPort2.Dispatcher.Invoke(() =>
            {
                cbxPort2.Items.Add(string.Empty);
            });
            cbxPort3.Dispatcher.Invoke(() =>
            {
                cbxPort3.Items.Add(string.Empty);
            });

            // Every name in R.ComList is appended to all four combos in the same order, which
            // keeps the index mapping identical across the four ports.
            foreach (string portName in R.ComList)
            {
                string temp = portName;
                cbxPort0.Dispatcher.Invoke(() =>
                {
                    cbxPort0.Items.Add(temp);
                });
                cbxPort1.Dispatcher.Invoke(() =>
                {
                    cbxPort1.Items.Add(temp);
                });
                cbxPort2.Dispatcher.Invoke(() =>
                {
                    cbxPort2.Items.Add(temp);
                });
                cbxPort3.Dispatcher.Invoke(() =>
                {
                    cbxPort3.Items.Add(temp);
                });
            }
            // Only port 0's combo gets a TEST item. It sits after the last COM entry, at index
            // R.ComList.Length + 1; ports 1 to 3 show TEST through their Text property instead.
            cbxPort0.Dispatcher.Invoke(() =>
            {
                cbxPort0.Items.Add("TEST");
            });

            // The selection depends on the stored connected flag and the stored COM number. A
            // positive number selects the matching COM entry, zero selects TEST and a negative
            // number selects the blank entry. The exception is the connected branch, where any
            // number not above zero selects TEST.
            if (AlohaCommonSetting.Settings.Port0IsConnect)
            {
                if (AlohaCommonSetting.Settings.Port0ComNum > 0)
                {
                    cbxPort0.Dispatcher.Invoke(() =>
                    {
                        // FindIndex looks for the exact string COM followed by the number, and the
                        // +1 skips the blank entry. Example: with R.ComList {COM1, COM3} and
                        // Port0ComNum 3, FindIndex gives 1 and index 2 is selected. With
                        // Port0ComNum 5 the search gives -1, so index 0, the blank entry, is
                        // selected.
                        cbxPort0.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port0ComNum) + 1;
                    });
                }
                else
                {
                    // TEST指定
                    cbxPort0.Dispatcher.Invoke(() =>
                    {
                        // With two COM entries this is index 3, the TEST item added above.
                        cbxPort0.SelectedIndex = R.ComList.Length + 1;
                    });
                }

                lblPort0Connectint.Dispatcher.Invoke(() =>
                {
                    // Connected rows show their status text in blue, and unconnected rows show it
                    // in red in the other branch.
                    lblPort0Connectint.Content = "接続中";
                });
                lblPort0Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort0Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                            System.Windows.Media.Colors.Blue);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート0を接続COM番号を{0}で『接続中』に設定しました。",
                                AlohaCommonSetting.Settings.Port0ComNum));
            }
            else
            {
                // The unconnected branch keeps three cases apart. Example: Port0ComNum 2 selects
                // COM2 if it is listed, 0 selects TEST, and -1 selects the blank entry.
                if (AlohaCommonSetting.Settings.Port0ComNum > 0)
                {
                    cbxPort0.Dispatcher.Invoke(() =>
                    {
                        cbxPort0.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port0ComNum) + 1;
                    });
                }
                else if (AlohaCommonSetting.Settings.Port0ComNum == 0)
                {
                    // TEST指定
                    cbxPort0.Dispatcher.Invoke(() =>
                    {
                        cbxPort0.SelectedIndex = R.ComList.Length + 1;
                    });
                }
                else
                {
                    cbxPort0.Dispatcher.Invoke(() =>
                    {
                        // A negative COM number is the value btnConnectOK_Click stores for an
                        // empty selection, so it maps back to the blank entry.
                        cbxPort0.SelectedIndex = 0;
                    });
                }
                lblPort0Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort0Connectint.Content = "未";
                });
                lblPort0Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort0Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                          System.Windows.Media.Colors.Red);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート0を接続COM番号を{0}で『未接続』に設定しました。",
                                AlohaCommonSetting.Settings.Port0ComNum));
            }
            tbxPort0Managecode.Dispatcher.Invoke(() =>
            {
                // The management code and the auto-connect check box are filled for every port,
                // whether or not it is connected.
                tbxPort0Managecode.Text = AlohaCommonSetting.Settings.Port0ManageCode;
            });
            chxPort0.Dispatcher.Invoke(() =>
            {
                chxPort0.IsChecked = AlohaCommonSetting.Settings.Port0AutoConnect;
            });

            if (AlohaCommonSetting.Settings.Port1IsConnect)
            {
                if (AlohaCommonSetting.Settings.Port1ComNum > 0)
                {
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        cbxPort1.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port1ComNum) + 1;
                    });
                }
                else
                {
                    // TEST指定
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        // cbxPort1 has no TEST item, so the selection is cleared and the text is
                        // set directly. btnConnectOK_Click reads Text, so a combo showing TEST is
                        // saved as COM number 0 again.
                        cbxPort1.SelectedIndex = -1;
                    });
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        cbxPort1.Text = "TEST";
                    });
                }

                lblPort1Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort1Connectint.Content = "接続中";
                });
                lblPort1Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort1Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                            System.Windows.Media.Colors.Blue);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート1を接続COM番号を{0}で『接続中』に設定しました。",
                                AlohaCommonSetting.Settings.Port1ComNum));
            }
            else
            {
                if (AlohaCommonSetting.Settings.Port1ComNum > 0)
                {
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        // Same lookup as port 0: a COM number that is missing from R.ComList gives
                        // -1 + 1 = 0, the blank entry.
                        cbxPort1.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port1ComNum) + 1;
                    });
                }
                else if (AlohaCommonSetting.Settings.Port1ComNum == 0)
                {
                    // TEST指定
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        cbxPort1.SelectedIndex = -1;
                    });
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        cbxPort1.Text = "TEST";
                    });
                }
                else
                {
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        cbxPort1.SelectedIndex = 0;
                    });
                }
                lblPort1Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort1Connectint.Content = "未";
                });
                lblPort1Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort1Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                          System.Windows.Media.Colors.Red);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート1を接続COM番号を{0}で『未接続』に設定しました。",
                                AlohaCommonSetting.Settings.Port1ComNum));
            }
            tbxPort1Managecode.Dispatcher.Invoke(() =>
            {
                tbxPort1Managecode.Text = AlohaCommonSetting.Settings.Port1ManageCode;
            });
            chxPort1.Dispatcher.Invoke(() =>
            {
                chxPort1.IsChecked = AlohaCommonSetting.Settings.Port1AutoConnect;
            });

            if (AlohaCommonSetting.Settings.Port2IsConnect)
            {
                if (AlohaCommonSetting.Settings.Port2ComNum > 0)
                {
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port2ComNum) + 1;
                    });
                }
                else
                {
                    // TEST指定
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.SelectedIndex = -1;
                    });
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.Text = "TEST";
                    });
                }

                lblPort2Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort2Connectint.Content = "接続中";
                });
                lblPort2Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort2Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                            System.Windows.Media.Colors.Blue);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート2を接続COM番号を{0}で『接続中』に設定しました。",
                                AlohaCommonSetting.Settings.Port2ComNum));
            }
            else
            {
                if (AlohaCommonSetting.Settings.Port2ComNum > 0)
                {
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port2ComNum) + 1;
                    });
                }
                else if (AlohaCommonSetting.Settings.Port2ComNum == 0)
                {
                    // TEST指定
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.SelectedIndex = -1;
                    });
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.Text = "TEST";
                    });
                }
                else
                {
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.SelectedIndex = 0;
                    });
                }
                lblPort2Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort2Connectint.Content = "未";
                });
                lblPort2Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort2Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                          System.Windows.Media.Colors.Red);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート2を接続COM番号を{0}で『未接続』に設定しました。",
                                AlohaCommonSetting.Settings.Port2ComNum));
            }
            tbxPort2Managecode.Dispatcher.Invoke(() =>
            {
                tbxPort2Managecode.Text = AlohaCommonSetting.Settings.Port2ManageCode;
            });
            chxPort2.Dispatcher.Invoke(() =>
            {
                chxPort2.IsChecked = AlohaCommonSetting.Settings.Port2AutoConnect;
            });

            if (AlohaCommonSetting.Settings.Port3IsConnect)
            {
                if (AlohaCommonSetting.Settings.Port3ComNum > 0)
                {
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port3ComNum) + 1;
                    });
                }
                else
                {
                    // TEST指定
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.SelectedIndex = -1;
                    });
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.Text = "TEST";
                    });
                }
                lblPort3Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort3Connectint.Content = "接続中";
                });
                lblPort3Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort3Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                            System.Windows.Media.Colors.Blue);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート3を接続COM番号を{0}で『接続中』に設定しました。",
                                AlohaCommonSetting.Settings.Port3ComNum));
            }
            else
            {

                if (AlohaCommonSetting.Settings.Port3ComNum > 0)
                {
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.SelectedIndex = R.ComList.ToList().FindIndex(x => x == "COM" + AlohaCommonSetting.Settings.Port3ComNum) + 1;
                    });
                }
                else if (AlohaCommonSetting.Settings.Port3ComNum == 0)
                {
                    // TEST指定
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.SelectedIndex = -1;
                    });
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.Text = "TEST";
                    });
                }
                else
                {
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.SelectedIndex = 0;
                    });
                }
                lblPort3Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort3Connectint.Content = "未";
                });
                lblPort3Connectint.Dispatcher.Invoke(() =>
                {
                    lblPort3Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                         System.Windows.Media.Colors.Red);
                });
                logger.Debug(string.Format("接続タブの表示初期化：ポート3を接続COM番号を{0}で『未接続』に設定しました。",
                                AlohaCommonSetting.Settings.Port3ComNum));
            }
            tbxPort3Managecode.Dispatcher.Invoke(() =>
            {
                tbxPort3Managecode.Text = AlohaCommonSetting.Settings.Port3ManageCode;
            });
            chxPort3.Dispatcher.Invoke(() =>
            {
                chxPort3.IsChecked = AlohaCommonSetting.Settings.Port3AutoConnect;
            });
            logger.Debug("接続タブの表示初期化を終了します。");
            // True means the settings loaded and every control was refilled.
            return true;
        }

        /// <summary>
        /// ポート処理結果による画面初期化
        /// </summary>
        /// <param name="port"></param>
        public void PortViewDisc(int port)
        {
            // Resets one port's row to the unconnected state: blank combo entry, red unconnected
            // label and empty management code. A port number outside 0 to 3 matches no case and
            // changes nothing. The stored settings and the auto-connect box are not touched, so
            // the next refill from settings can bring the old values back.
            switch (port)
            {
                case 0:
                    cbxPort0.Dispatcher.Invoke(() =>
                    {
                        cbxPort0.SelectedIndex = 0;
                    });
                    lblPort0Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort0Connectint.Content = "未";
                    });
                    lblPort0Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort0Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                              System.Windows.Media.Colors.Red);
                    });
                    tbxPort0Managecode.Dispatcher.Invoke(() =>
                    {
                        tbxPort0Managecode.Text = "";
                    });
                    break;
                case 1:
                    cbxPort1.Dispatcher.Invoke(() =>
                    {
                        cbxPort1.SelectedIndex = 0;
                    });
                    lblPort1Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort1Connectint.Content = "未";
                    });
                    lblPort1Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort1Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                              System.Windows.Media.Colors.Red);
                    });
                    tbxPort1Managecode.Dispatcher.Invoke(() =>
                    {
                        tbxPort1Managecode.Text = "";
                    });
                    break;
                case 2:
                    cbxPort2.Dispatcher.Invoke(() =>
                    {
                        cbxPort2.SelectedIndex = 0;
                    });
                    lblPort2Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort2Connectint.Content = "未";
                    });
                    lblPort2Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort2Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                              System.Windows.Media.Colors.Red);
                    });
                    tbxPort2Managecode.Dispatcher.Invoke(() =>
                    {
                        tbxPort2Managecode.Text = "";
                    });
                    break;
                case 3:
                    cbxPort3.Dispatcher.Invoke(() =>
                    {
                        cbxPort3.SelectedIndex = 0;
                    });
                    lblPort3Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort3Connectint.Content = "未";
                    });
                    lblPort3Connectint.Dispatcher.Invoke(() =>
                    {
                        lblPort3Connectint.Foreground = new System.Windows.Media.SolidColorBrush(
                                                              System.Windows.Media.Colors.Red);
                    });
                    tbxPort3Managecode.Dispatcher.Invoke(() =>
                    {
                        tbxPort3Managecode.Text = "";
                    });
                    break;
            }
        }

        /// <summary>
        /// チェック変更ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chxPort0_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort0.IsEnabled = true;
        }
        private void chxPort0_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort0.IsEnabled = true;
        }
        private void chxPort1_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort1.IsEnabled = true;
        }
        private void chxPort1_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort1.IsEnabled = true;
        }
        private void chxPort2_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort2.IsEnabled = true;
        }
        private void chxPort2_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort2.IsEnabled = true;
        }
        private void chxPort3_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort3.IsEnabled = true;
        }
        private void chxPort3_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            cbxPort3.IsEnabled = true;
        }

        /// <summary>
        /// Checks a port number and a management code, sends the code through the controller to the
        /// port, and only on success stores it in the settings, mirrors it into the port's row and
        /// saves.
        /// </summary>
        private void btnManageCode_Click(object sender, RoutedEventArgs e)
        {
            // ポート指定がなければ警告
            int port;
            try
            {
                // The port number is read from cbxSettingMgtCode's text. Any text that int.Parse
                // rejects, including an empty one, ends the handler with a prompt to choose a
                // port.
                port = int.Parse(cbxSettingMgtCode.Text);
            }
            catch
            {
                MessageBox.Show("ポートを選択してください。");
                return;
            }

            // 未接続ポートを指定した場合は処理を中断
            switch (port)
            {
                // A port whose connected flag in the in-memory settings is false is refused before
                // anything is sent to the controller.
                case 0:
                    if (!AlohaCommonSetting.Settings.Port0IsConnect)
                    {
                        MessageBox.Show("未接続のポートは設定できません。");
                        return;
                    }
                    break;
                case 1:
                    if (!AlohaCommonSetting.Settings.Port1IsConnect)
                    {
                        MessageBox.Show("未接続のポートは設定できません。");
                        return;
                    }
                    break;
                case 2:
                    if (!AlohaCommonSetting.Settings.Port2IsConnect)
                    {
                        MessageBox.Show("未接続のポートは設定できません。");
                        return;
                    }
                    break;
                case 3:
                    if (!AlohaCommonSetting.Settings.Port3IsConnect)
                    {
                        MessageBox.Show("未接続のポートは設定できません。");
                        return;
                    }
                    break;
            }
            // The code itself comes from tbxSettingPort's text and must not be empty.
            if (string.IsNullOrEmpty(tbxSettingPort.Text))
            {
                MessageBox.Show("管理コードが記載されていませんので実行できません。");
                return;
            }
            // The pattern accepts up to 16 ASCII letters or digits. Example: abc123 passes, while
            // a 17-character code, or one with a hyphen or space, is refused. The pattern also
            // matches an empty string, which is why emptiness is checked separately above.
            if (tbxSettingPort.Text.Length > 16 || !Regex.IsMatch(tbxSettingPort.Text, @"^[0-9a-zA-Z]*$"))
            {
                MessageBox.Show("管理コードは16桁以内の英数字で設定してください。");
                return;
            }
            // 管理コード設定処理
            if (!nic.SetManageCode(port, tbxSettingPort.Text))
            {
                // When SetManageCode returns false, nothing is stored, and both the settings and
                // the row keep their old code.
                MessageBox.Show("管理コードの設定に失敗しました。");
                return;
            }
            // Once the controller reports success, the in-memory setting and the port's row get
            // the same text, and then the settings are saved.
            switch (port)
            {
                case 0:
                    AlohaCommonSetting.Settings.Port0ManageCode = tbxSettingPort.Text;
                    tbxPort0Managecode.Text = tbxSettingPort.Text;
                    break;
                case 1:
                    AlohaCommonSetting.Settings.Port1ManageCode = tbxSettingPort.Text;
                    tbxPort1Managecode.Text = tbxSettingPort.Text;
                    break;
                case 2:
                    AlohaCommonSetting.Settings.Port2ManageCode = tbxSettingPort.Text;
                    tbxPort2Managecode.Text = tbxSettingPort.Text;
                    break;
                case 3:
                    AlohaCommonSetting.Settings.Port3ManageCode = tbxSettingPort.Text;
                    tbxPort3Managecode.Text = tbxSettingPort.Text;
                    break;
            }
            AlohaCommonSetting.SaveSetting();
            MessageBox.Show(string.Format("ポート{0}の管理コードを設定しました。", port));
        }

        /// <summary>
        /// Checks the four port selections, stores them, disconnects every port, saves, reconnects,
        /// refreshes the tab and tray icon, and reports connection failures per port.
        /// </summary>
        private void btnConnectOK_Click(object sender, RoutedEventArgs e)
        {
            logger.Debug("接続タブOKボタン押下時処理を開始します。");
            // Starts from freshly loaded settings, so only the COM numbers, and for emptied ports
            // the management codes, differ from the stored values.
            AlohaCommonSetting.LoadSetting();

            logger.Debug("接続タブOKボタン押下時処理：重複チェックを開始します。");
            // 重複チェック
            bool FlgTest = false;
            // CheckBus collects the COM names already claimed by earlier ports, and FlgTest
            // records whether TEST was already used. Ports are checked in order 0 to 3, so a
            // duplicate is always reported on the later port.
            List<string> CheckBus = new List<string>();
            // An empty selection stores -1 and clears the management code. Example: port 0 blank,
            // port 1 COM3 and port 2 COM3 gives Port0ComNum -1 and Port1ComNum 3, and port 2 is
            // then refused as a duplicate COM number.
            if (string.IsNullOrEmpty(cbxPort0.Text))
            {
                AlohaCommonSetting.Settings.Port0ComNum = -1;
                AlohaCommonSetting.Settings.Port0ManageCode = string.Empty;
            }
            else if (cbxPort0.Text == "TEST")
            {
                // TEST stores COM number 0, and only one port may use it.
                AlohaCommonSetting.Settings.Port0ComNum = 0;
                // By this point the earlier ports' values are already written into the in-memory
                // settings. The reload on refusal discards them, and nothing is saved or
                // disconnected.
                if (FlgTest)
                {
                    MessageBox.Show("TESTの指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                FlgTest = true;
            }
            else
            {
                if (CheckBus.Contains(cbxPort0.Text))
                {
                    MessageBox.Show("COM番号の指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                // Any other text is read as COM followed by a number. Substring(3) drops the first
                // three characters, so COM12 gives 12; text shorter than three characters, or with
                // a non-numeric tail, would make Substring or int.Parse throw.
                AlohaCommonSetting.Settings.Port0ComNum = int.Parse(cbxPort0.Text.Substring(3));
                CheckBus.Add(cbxPort0.Text);
            }

            // Ports 1 to 3 repeat the same three-way rule against the shared CheckBus and FlgTest.
            if (string.IsNullOrEmpty(cbxPort1.Text))
            {
                AlohaCommonSetting.Settings.Port1ComNum = -1;
                AlohaCommonSetting.Settings.Port1ManageCode = string.Empty;
            }
            else if (cbxPort1.Text == "TEST")
            {
                AlohaCommonSetting.Settings.Port1ComNum = 0;
                if (FlgTest)
                {
                    MessageBox.Show("TESTの指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                FlgTest = true;
            }
            else
            {
                if (CheckBus.Contains(cbxPort1.Text))
                {
                    MessageBox.Show("COM番号の指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                AlohaCommonSetting.Settings.Port1ComNum = int.Parse(cbxPort1.Text.Substring(3));
                CheckBus.Add(cbxPort1.Text);
            }
            if (string.IsNullOrEmpty(cbxPort2.Text))
            {
                AlohaCommonSetting.Settings.Port2ComNum = -1;
                AlohaCommonSetting.Settings.Port2ManageCode = string.Empty;
            }
            else if (cbxPort2.Text == "TEST")
            {
                AlohaCommonSetting.Settings.Port2ComNum = 0;
                if (FlgTest)
                {
                    MessageBox.Show("TESTの指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                FlgTest = true;
            }
            else
            {
                if (CheckBus.Contains(cbxPort2.Text))
                {
                    MessageBox.Show("COM番号の指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                AlohaCommonSetting.Settings.Port2ComNum = int.Parse(cbxPort2.Text.Substring(3));
                CheckBus.Add(cbxPort2.Text);
            }
            if (string.IsNullOrEmpty(cbxPort3.Text))
            {
                AlohaCommonSetting.Settings.Port3ComNum = -1;
                AlohaCommonSetting.Settings.Port3ManageCode = string.Empty;
            }
            else if (cbxPort3.Text == "TEST")
            {
                AlohaCommonSetting.Settings.Port3ComNum = 0;
                if (FlgTest)
                {
                    MessageBox.Show("TESTの指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                FlgTest = true;
            }
            else
            {
                if (CheckBus.Contains(cbxPort3.Text))
                {
                    MessageBox.Show("COM番号の指定が重複しています。");
                    // 例外処理や終了処理ではない（単なる入力ミス）為設定ファイル再読込のみ
                    AlohaCommonSetting.LoadSetting();
                    logger.Debug("接続タブOKボタン押下時処理を中断します。");
                    return;
                }
                AlohaCommonSetting.Settings.Port3ComNum = int.Parse(cbxPort3.Text.Substring(3));
                CheckBus.Add(cbxPort3.Text);
            }
            logger.Debug("接続タブOKボタン押下時処理：全接続を一時切断します。");
            // Ports are disconnected only after all four selections pass the checks, so a refused
            // input leaves the existing connections as they were.
            nic.DisConnectAllPort();
            // Saving comes after the disconnect and before the connect call.
            AlohaCommonSetting.SaveSetting();

            logger.Debug("接続タブOKボタン押下時処理：接続処理を実行します。");
            NotifyIconController.ConnectionResult connRes;
            // ConnectByFileForStartUp fills connRes with a result code and a COM number for each
            // port, which are read below.
            nic.ConnectByFileForStartUp(out connRes);

            logger.Debug("接続タブOKボタン押下時処理：画面更新処理を実行します。");
            // Refilling the tab reloads the settings and redraws each row's combo and status label
            // from the connected flags.
            InitializeConnectTab();
            // The tray icon is redrawn from the value CountConUnit returns.
            nic.ChangeIcon(nic.CountConUnit());

            // Failure lines for all four ports are collected into one message.
            StringBuilder msg = new StringBuilder();
            // Result code 2 is reported as a failed connection to the port's COM number, and 1 as
            // a COM port the PC does not recognise; any other code adds nothing. Example:
            // port0result 1 with port0ErrorCom 4 adds a line naming COM4 as unrecognised, followed
            // by a line asking the user to check the device connection and press OK again.
            if (connRes.port0result == 2)
            {
                msg.Append(string.Format("COM{0}との接続に失敗しました。" + "\r\n", connRes.port0ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            else if (connRes.port0result == 1)
            {
                msg.Append(string.Format("COM{0}がPCに認識されていない為接続に失敗しました。" + "\r\n", connRes.port0ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            if (connRes.port1result == 2)
            {
                msg.Append(string.Format("COM{0}との接続に失敗しました。" + "\r\n", connRes.port1ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            else if (connRes.port1result == 1)
            {
                msg.Append(string.Format("COM{0}がPCに認識されていない為接続に失敗しました。" + "\r\n", connRes.port1ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            if (connRes.port2result == 2)
            {
                msg.Append(string.Format("COM{0}との接続に失敗しました。" + "\r\n", connRes.port2ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            else if (connRes.port2result == 1)
            {
                msg.Append(string.Format("COM{0}がPCに認識されていない為接続に失敗しました。" + "\r\n", connRes.port2ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            if (connRes.port3result == 2)
            {
                msg.Append(string.Format("COM{0}との接続に失敗しました。" + "\r\n", connRes.port3ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            else if (connRes.port3result == 1)
            {
                msg.Append(string.Format("COM{0}がPCに認識されていない為接続に失敗しました。" + "\r\n", connRes.port3ErrorCom));
                msg.Append("アロハND6との接続を確認の上、再度OKボタンをクリックしてください。" + "\r\n");
            }
            // The closing line is appended, and the message is shown, only when at least one port
            // failed.
            if (!string.IsNullOrEmpty(msg.ToString())) 
            {
                msg.Append("※このメッセージが繰り返し表示されえる場合は、マニュアルに記載のお問い合わせ先までご連絡ください。");
                MessageBox.Show(msg.ToString());
            }

            // The saved confirmation appears on every path that gets this far, including after
            // failure messages, because the settings were saved before the connect attempt.
            MessageBox.Show("接続設定を保存しました。");
            logger.Debug("接続タブOKボタン押下時処理を終了します。");
        }

        /// <summary>
        /// Reloading before refilling makes the tab show the stored values, discarding unsaved
        /// edits. Close then goes through the confirmation in Window_Closing.
        /// </summary>
        private void btnConnectCancel_Click(object sender, RoutedEventArgs e)
        {
            // 設定ファイル再読込
            AlohaCommonSetting.LoadSetting();

            // 画面再表示
            InitializeConnectTab();

            this.Close();
        }
        #endregion

        #region ［連動設定-リンクサブタブ］
        /// <summary>
        /// 連動設定-リンクタブ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkTabPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the main tab, only a SelectionChanged raised by linkTabPanel itself is
            // handled, since the event also bubbles up from controls inside the sub-tabs.
            if (e.OriginalSource == linkTabPanel)
            {
                // Iniファイル読込
                AlohaCommonSetting.LoadSetting();
                if (tabBrowser.IsSelected)
                {
                    InitializeBrowserTab();
                }
                else if (tabText.IsSelected)
                {
                    InitializeTextTab();
                }
                else if (tabClipboard.IsSelected)
                {
                    InitializeClipboardTab();
                }
                // InitializeBrowserTab also runs after the per-tab branch, so the browser fields
                // are refilled on every sub-tab change.
                InitializeBrowserTab();
            }
        }

        #endregion

        #region ［連動設定-リンク-ブラウザタブ］
        /// <summary>
        /// 連動設定-リンク-ブラウザ初期化処理
        /// </summary>
        private void InitializeBrowserTab()
        {
            // Copies the four link URLs and the browser options from the in-memory settings into
            // the controls. Nothing is reloaded here, so callers that need the stored values load
            // them first.
            tbxPort0Link.Text = AlohaCommonSetting.Settings.Port0LinkURL;
            tbxPort1Link.Text = AlohaCommonSetting.Settings.Port1LinkURL;
            tbxPort2Link.Text = AlohaCommonSetting.Settings.Port2LinkURL;
            tbxPort3Link.Text = AlohaCommonSetting.Settings.Port3LinkURL;
            // Setting IsChecked fires the radio button's Checked handler, which sets the path
            // box's enabled state; btnRef is set directly as well. If the button is already
            // checked, Checked does not fire again.
            if (AlohaCommonSetting.Settings.UseSpecifyBrowser)
            {
                rbnDesignation.IsChecked = true;
                btnRef.IsEnabled = true;
            }
            else
            {
                rbnDefault.IsChecked = true;
                btnRef.IsEnabled = false;
            }
            tbxUseBrowser.Text = AlohaCommonSetting.Settings.SpecifyBrowser;
            cbxWithoutInsertForURL.IsChecked = AlohaCommonSetting.Settings.WithoutInsertForURL;
            cbxHideCmd.IsChecked = AlohaCommonSetting.Settings.HideCmd;
            tbxPort0Link.Focus();
            tbxPort0Link.Select(0, 0);
        }
        /// <summary>
        /// 連動設定-リンク-ブラウザ既定ブラウザ選択時処理
        /// </summary>
        private void rbnDefault_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // In default-browser mode the path box and reference button are disabled. Their text
            // stays, and it is cleared from the settings only when OK is pressed.
            tbxUseBrowser.IsEnabled = false;
            btnRef.IsEnabled = false;
        }

        /// <summary>
        /// 連動設定-リンク-ブラウザ指定選択時処理
        /// </summary>
        private void rbnDesignation_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // In designated mode both controls are enabled, and OK then requires an existing .exe
            // path.
            tbxUseBrowser.IsEnabled = true;
            btnRef.IsEnabled = true;
        }

        /// <summary>
        /// 連動設定-リンク-ブラウザ参照ボタン押下
        /// </summary>
        private void btnRef_Click(object sender, RoutedEventArgs e)
        {
            // The file dialog opens only in designated mode. It starts from the current path text,
            // shows .exe files first, and writes back the chosen path only when the user confirms
            // with OK.
            if (rbnDesignation.IsChecked == true)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.FileName = tbxUseBrowser.Text;
                ofd.Filter = "EXEファイル(*.exe)|*.exe|すべてのファイル(*.*)|*.*";
                ofd.FilterIndex = 1;
                ofd.Title = "開くファイルを選択してください";
                ofd.RestoreDirectory = true;
                ofd.CheckFileExists = true;
                ofd.CheckPathExists = true;

                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.tbxUseBrowser.Text = ofd.FileName;
                }

                // The dialog is a Windows Forms component, so it is disposed explicitly once its
                // result is read.
                ofd.Dispose();
            }

        }
        /// <summary>
        /// 連動設定-リンク-ブラウザOKボタン押下
        /// </summary>
        private void btnBrowserOK_Click(object sender, RoutedEventArgs e)
        {
            // In designated mode the cleaned path must name an existing file that ends in .exe.
            // The check is case-sensitive, so a name ending in .EXE is refused. FileInfo throws on
            // an empty or malformed path, and the catch turns that into the same not-found
            // message.
            if (rbnDefault.IsChecked == false)
            {
                try
                {
                    FileInfo specifyBrowser = new FileInfo(CleanFilePath(tbxUseBrowser.Text));
                    if (specifyBrowser.Exists)
                    {
                        if (!specifyBrowser.FullName.EndsWith(".exe", false, null))
                        {
                            MessageBox.Show("使用ブラウザが存在しません。");
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("使用ブラウザが存在しません。");
                        return;
                    }
                }
                catch
                {
                    MessageBox.Show("使用ブラウザが存在しません。");
                    return;
                }
            }
            // These lines run only if the browser check passed or default mode is selected. Format
            // characters are stripped from the URLs before they are stored.
            AlohaCommonSetting.Settings.Port0LinkURL = CleanFilePath(tbxPort0Link.Text);  //書式制御文字を除去
            AlohaCommonSetting.Settings.Port1LinkURL = CleanFilePath(tbxPort1Link.Text);
            AlohaCommonSetting.Settings.Port2LinkURL = CleanFilePath(tbxPort2Link.Text);
            AlohaCommonSetting.Settings.Port3LinkURL = CleanFilePath(tbxPort3Link.Text);
            // Default mode stores an empty browser path, so an earlier designated path does not
            // stay in the settings.
            if (rbnDefault.IsChecked == true)
            {
                AlohaCommonSetting.Settings.UseSpecifyBrowser = false;
                AlohaCommonSetting.Settings.SpecifyBrowser = string.Empty;
            }
            else
            {
                AlohaCommonSetting.Settings.UseSpecifyBrowser = true;
                // The same cleaning used for the existence check is applied here, so the stored
                // path is the one that was checked.
                AlohaCommonSetting.Settings.SpecifyBrowser = CleanFilePath(tbxUseBrowser.Text);   //書式制御文字を除去
            }
            // The two check boxes are three-state values; anything other than true, including
            // null, stores false.
            if (cbxWithoutInsertForURL.IsChecked == true)
            {
                AlohaCommonSetting.Settings.WithoutInsertForURL = true;
            }
            else
            {
                AlohaCommonSetting.Settings.WithoutInsertForURL = false;
            }

            if (cbxHideCmd.IsChecked == true)
            {
                AlohaCommonSetting.Settings.HideCmd = true;
            }
            else
            {
                AlohaCommonSetting.Settings.HideCmd = false;
            }
            // All the browser-tab fields are written in one SaveSetting call.
            AlohaCommonSetting.SaveSetting();
            MessageBox.Show("連動設定-ブラウザを保存しました。");
        }

        /// <summary>
        /// 連動設定-リンク-ブラウザキャンセルボタン押下
        /// </summary>
        private void btnBrowserCancel_Click(object sender, RoutedEventArgs e)
        {
            // Refills from the in-memory settings, which this window changes only through OK
            // buttons, and then closes through the confirmation.
            InitializeBrowserTab();
            this.Close();
        }
        #endregion

        #region ［連動設定-リンク-テキストタブ］
        /// <summary>
        /// 連動設定-リンク-テキスト初期化処理
        /// </summary>
        private void InitializeTextTab()
        {
            // Fills the four linked text file paths and the three text options from the in-memory
            // settings, then focuses the first path with the caret at its start.
            tbxPort0FileName.Text = AlohaCommonSetting.Settings.Port0FileName;
            tbxPort1FileName.Text = AlohaCommonSetting.Settings.Port1FileName;
            tbxPort2FileName.Text = AlohaCommonSetting.Settings.Port2FileName;
            tbxPort3FileName.Text = AlohaCommonSetting.Settings.Port3FileName;
            cbxInsertPhoneNum.IsChecked = AlohaCommonSetting.Settings.InsertPhoneNum;
            cbxInsertAllInformation.IsChecked = AlohaCommonSetting.Settings.InsertAllInformation;
            cbxHideTextWindow.IsChecked = AlohaCommonSetting.Settings.HideTextWindow;
            tbxPort0FileName.Focus();
            tbxPort0FileName.Select(0, 0);
        }

        /// <summary>
        /// 連動設定-リンク-テキスト参照ボタン押下
        /// </summary>
        private void btnPort0Res_Click(object sender, RoutedEventArgs e)
        {
            //連動ファイルを指定するダイアログを開く
            OpenFileDialog iniOPFileDialog = new OpenFileDialog();
            // Each reference button opens a single-file dialog for .txt files that must already
            // exist, starting with an empty name.
            iniOPFileDialog.FileName = string.Empty;
            iniOPFileDialog.Filter = "テキストファイル(*.txt)|*.txt";
            iniOPFileDialog.FilterIndex = 0;
            iniOPFileDialog.Title = "ポート0の連動ファイルを選択してください";
            iniOPFileDialog.RestoreDirectory = true;    //カレントフォルダを復元
            iniOPFileDialog.CheckFileExists = true;     //存在するファイル名
            iniOPFileDialog.CheckPathExists = true;     //存在するパスしか指定できない
            iniOPFileDialog.Multiselect = false;        //複数のファイルを選択できるか

            //連動ファイルのダイアログを表示する
            if (iniOPFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The filter does not stop a typed name with another extension, so the name is
                // checked again, ignoring case. Example: notes.TXT is accepted, while notes.csv is
                // refused and the box keeps its old value.
                if (iniOPFileDialog.FileName.EndsWith(".txt", true, null))
                {
                    tbxPort0FileName.Text = iniOPFileDialog.FileName;
                }
                else
                {
                    MessageBox.Show("テキスト形式(.txt)のファイルを選択してください");
                }
            }
            iniOPFileDialog.Dispose();
        }
        /// <summary>
        /// 連動設定-リンク-テキスト参照ボタン押下
        /// </summary>
        private void btnPort1Res_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as for port 0, writing into port 1's path box.
            OpenFileDialog iniOPFileDialog = new OpenFileDialog();
            iniOPFileDialog.FileName = string.Empty;
            iniOPFileDialog.Filter = "テキストファイル(*.txt)|*.txt";
            iniOPFileDialog.FilterIndex = 0;
            iniOPFileDialog.Title = "ポート1の連動ファイルを選択してください";
            iniOPFileDialog.RestoreDirectory = true;    //カレントフォルダを復元
            iniOPFileDialog.CheckFileExists = true;     //存在するファイル名
            iniOPFileDialog.CheckPathExists = true;     //存在するパスしか指定できない
            iniOPFileDialog.Multiselect = false;        //複数のファイルを選択できるか

            //連動ファイルのダイアログを表示する
            if (iniOPFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (iniOPFileDialog.FileName.EndsWith(".txt", true, null))
                {
                    tbxPort1FileName.Text = iniOPFileDialog.FileName;
                }
                else
                {
                    MessageBox.Show("テキスト形式(.txt)のファイルを選択してください");
                }
            }
            iniOPFileDialog.Dispose();
        }

        /// <summary>
        /// 連動設定-リンク-テキスト参照ボタン押下
        /// </summary>
        private void btnPort2Res_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as for port 0, writing into port 2's path box.
            OpenFileDialog iniOPFileDialog = new OpenFileDialog();
            iniOPFileDialog.FileName = string.Empty;
            iniOPFileDialog.Filter = "テキストファイル(*.txt)|*.txt";
            iniOPFileDialog.FilterIndex = 0;
            iniOPFileDialog.Title = "ポート2の連動ファイルを選択してください";
            iniOPFileDialog.RestoreDirectory = true;    //カレントフォルダを復元
            iniOPFileDialog.CheckFileExists = true;     //存在するファイル名
            iniOPFileDialog.CheckPathExists = true;     //存在するパスしか指定できない
            iniOPFileDialog.Multiselect = false;        //複数のファイルを選択できるか

            //連動ファイルのダイアログを表示する
            if (iniOPFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (iniOPFileDialog.FileName.EndsWith(".txt", true, null))
                {
                    tbxPort2FileName.Text = iniOPFileDialog.FileName;
                }
                else
                {
                    MessageBox.Show("テキスト形式(.txt)のファイルを選択してください");
                }
            }
            iniOPFileDialog.Dispose();
        }

        /// <summary>
        /// 連動設定-リンク-テキスト参照ボタン押下
        /// </summary>
        private void btnPort3Res_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as for port 0, writing into port 3's path box.
            OpenFileDialog iniOPFileDialog = new OpenFileDialog();
            iniOPFileDialog.FileName = string.Empty;
            iniOPFileDialog.Filter = "テキストファイル(*.txt)|*.txt";
            iniOPFileDialog.FilterIndex = 0;
            iniOPFileDialog.Title = "ポート3の連動ファイルを選択してください";
            iniOPFileDialog.RestoreDirectory = true;    //カレントフォルダを復元
            iniOPFileDialog.CheckFileExists = true;     //存在するファイル名
            iniOPFileDialog.CheckPathExists = true;     //存在するパスしか指定できない
            iniOPFileDialog.Multiselect = false;        //複数のファイルを選択できるか

            //連動ファイルのダイアログを表示する
            if (iniOPFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (iniOPFileDialog.FileName.EndsWith(".txt", true, null))
                {
                    tbxPort3FileName.Text = iniOPFileDialog.FileName;
                }
                else
                {
                    MessageBox.Show("テキスト形式(.txt)のファイルを選択してください");
                }
            }
            iniOPFileDialog.Dispose();
        }

        /// <summary>
        /// 連動設定-リンク-テキストクリアボタン押下
        /// </summary>
        private void btnPort0Clear_Click(object sender, RoutedEventArgs e)
        {
            // Clear buttons empty only the box; the stored path becomes empty when OK saves the
            // empty text.
            tbxPort0FileName.Text = string.Empty;
        }
        private void btnPort1Clear_Click(object sender, RoutedEventArgs e)
        {
            tbxPort1FileName.Text = string.Empty;
        }
        private void btnPort2Clear_Click(object sender, RoutedEventArgs e)
        {
            tbxPort2FileName.Text = string.Empty;
        }
        private void btnPort3Clear_Click(object sender, RoutedEventArgs e)
        {
            tbxPort3FileName.Text = string.Empty;
        }

        /// <summary>
        /// ファイルパスの整理
        /// 書式制御文字を除外する（起動エラー対策）
        /// </summary>
        /// <returns></returns>
        private string CleanFilePath(string path)
        {
            // Trims surrounding white space, then drops every character in the Unicode Format
            // category, such as zero-width and direction marks, and keeps all the others in order.
            // Example: a path with a leading U+200E mark and a trailing space comes back as the
            // bare path. An input that is empty, or made only of such characters, returns an empty
            // string.
            path = path.Trim();  //前後の空白を除外
            var retbuf = new StringBuilder();
            for (int i = 0; i < path.Length; i++)
            {
                // GetUnicodeCategory is checked per UTF-16 code unit; the halves of a surrogate
                // pair fall in the Surrogate category, so such characters are kept whole.
                if (char.GetUnicodeCategory(path[i]) != System.Globalization.UnicodeCategory.Format)
                    retbuf.Append(path[i]);
            }
            return retbuf.ToString();
        }

        /// <summary>
        /// 連動設定-リンク-テキストOKボタン押下
        /// </summary>
        private void btnTextOK_Click(object sender, RoutedEventArgs e)
        {
            // The four paths are cleaned and stored before the option flags, and everything is
            // written by one SaveSetting call below.
            AlohaCommonSetting.Settings.Port0FileName = CleanFilePath(tbxPort0FileName.Text);
            AlohaCommonSetting.Settings.Port1FileName = CleanFilePath(tbxPort1FileName.Text);
            AlohaCommonSetting.Settings.Port2FileName = CleanFilePath(tbxPort2FileName.Text);
            AlohaCommonSetting.Settings.Port3FileName = CleanFilePath(tbxPort3FileName.Text);
            if (cbxInsertPhoneNum.IsChecked == true)
            {
                AlohaCommonSetting.Settings.InsertPhoneNum = true;
            }
            else
            {
                AlohaCommonSetting.Settings.InsertPhoneNum = false;
            }
            if (cbxInsertAllInformation.IsChecked == true)
            {
                AlohaCommonSetting.Settings.InsertAllInformation = true;
            }
            else
            {
                AlohaCommonSetting.Settings.InsertAllInformation = false;
            }
            if (cbxHideTextWindow.IsChecked == true)
            {
                AlohaCommonSetting.Settings.HideTextWindow = true;
            }
            else
            {
                AlohaCommonSetting.Settings.HideTextWindow = false;
            }
            // The settings are saved before FileControl cleans the output files.
            AlohaCommonSetting.SaveSetting();

            // テキストフォルダのクリーニング
            FileControl fcon = new FileControl();
            // A return of -1 from CleanOutputFiles is reported as a general failure, and 1 as a
            // format error inside an output file. In either case the settings stay saved and the
            // saved confirmation still follows.
            if (fcon.CleanOutputFiles() == -1)
            {
                MessageBox.Show("出力ファイルのクリーニング処理に失敗しました。",
                                "警告", System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Exclamation);
                logger.Error("出力ファイルのクリーニング処理に失敗しました。");
            }
            else if (fcon.CleanOutputFiles() == 1)
            {
                MessageBox.Show("出力ファイルのクリーニング処理に失敗しました。" + "\r\n" +
                                "出力ファイル内に書式違反の記述が存在します。",
                                "警告", System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Exclamation);
                logger.Error("出力ファイルのクリーニング処理に失敗しました。[書式エラー]");
            }
            MessageBox.Show("連動設定-テキストを保存しました。");
        }

        /// <summary>
        /// 連動設定-リンク-テキストキャンセルボタン押下
        /// </summary>
        private void btnTextCancel_Click(object sender, RoutedEventArgs e)
        {
            // Refills the text tab from the in-memory settings and closes through the
            // confirmation.
            InitializeTextTab();
            this.Close();
        }
        #endregion

        #region ［連動設定-リンク-クリップボードタブ］
        /// <summary>
        /// 連動設定-リンク-クリップボード-初期化処理
        /// </summary>
        private void InitializeClipboardTab()
        {
            // The clipboard flag is the only setting on this tab.
            cbxUseClipboard.IsChecked = AlohaCommonSetting.Settings.UseClipboard;
        }

        /// <summary>
        /// 連動設定-リンク-クリップボードOK処理
        /// </summary>
        private void btnClipboardOK_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked or null check box state stores false.
            if (cbxUseClipboard.IsChecked == true)
            {
                AlohaCommonSetting.Settings.UseClipboard = true;
            }
            else
            {
                AlohaCommonSetting.Settings.UseClipboard = false;
            }
            AlohaCommonSetting.SaveSetting();
            MessageBox.Show("連動設定-クリップボードを保存しました。");
        }

        /// <summary>
        /// 連動設定-リンク-クリップボードキャンセル処理
        /// </summary>
        private void btnClipboardCancel_Click(object sender, RoutedEventArgs e)
        {
            // Refills the clipboard tab from the in-memory settings and closes through the
            // confirmation.
            InitializeClipboardTab();
            this.Close();
        }
        #endregion

        #region ［起動設定タブ：起動］
        /// <summary>
        /// 起動設定-自動起動-初期化処理
        /// </summary>
        private void InitializeAutoStartUpTab()
        {
            // The check box mirrors the stored auto-start flag; OK writes it back and saves.
            cbxAutoStartUp.IsChecked = AlohaCommonSetting.Settings.AutoStartUp;
        }

        /// <summary>
        /// 起動設定-自動起動-OK処理
        /// </summary>
        private void btnAutoStartUpOK_Click(object sender, RoutedEventArgs e)
        {
            // Only a checked state of true turns auto-start on; unchecked or null stores false
            // before saving.
            if (cbxAutoStartUp.IsChecked == true)
            {
                AlohaCommonSetting.Settings.AutoStartUp = true;
            }
            else
            {
                AlohaCommonSetting.Settings.AutoStartUp = false;
            }
            AlohaCommonSetting.SaveSetting();
            MessageBox.Show("起動設定を保存しました。");
        }

        /// <summary>
        /// 起動設定-自動起動-キャンセル処理
        /// </summary>
        private void btnAutoStartUpCancel_Click(object sender, RoutedEventArgs e)
        {
            // Refills the auto-start box from the in-memory settings and closes through the
            // confirmation.
            InitializeAutoStartUpTab();
            this.Close();
        }

        #endregion


    }
}
