/*
 * Tests for the settings application's classes run in-process: saving and loading the settings
 * file, pruning and appending per-port output files, launching link commands, reading and writing
 * the product key, the self-closing message dialog and the ClassFileInfo event. WorkDirTest gives
 * each test a fresh temporary folder as current directory and resets AlohaCommonSetting to
 * defaults, then restores the directory and deletes the folder in Dispose. The settings are static
 * and shared, so each test sets the fields it relies on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AlohaSettingAppli;
using AlohaSettingAppli.Common;
using AlohaSettingAppli.FormAndWindow;
using RemoteTranceObject;
using Xunit;

namespace Aloha.Tests
{
    /// <summary>
    /// テストごとに作業フォルダを作ってカレントディレクトリにし、既定の設定から始める
    /// </summary>
    public abstract class WorkDirTest : IDisposable
    {
        /// <summary>
        /// A random name gives each test instance its own folder.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory
        /// before it is changed.
        /// </summary>
        private readonly string previous = Environment.CurrentDirectory;

        protected WorkDirTest()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
            // Resetting after the directory change keeps values left in the static settings by an
            // earlier test from leaking in.
            AlohaCommonSetting.CreateSettings();
        }

        public void Dispose()
        {
            // The current directory is moved back first so the process no longer points into the
            // folder being deleted.
            Environment.CurrentDirectory = previous;
            Directory.Delete(Dir, true);
        }
    }

    public class SettingTests : WorkDirTest
    {
        [Fact]
        public void LoadSetting_NoFile_CreatesFileWithDefaults()
        {
            // A non-default value is set first so the assertion proves LoadSetting replaced it
            // with the default -1 when it created the file.
            AlohaCommonSetting.Settings.Port0ComNum = 5;
            Assert.True(AlohaCommonSetting.LoadSetting());
            Assert.True(File.Exists(Path.Combine(Dir, "AlohaSetting.xml")));
            Assert.Equal(-1, AlohaCommonSetting.Settings.Port0ComNum);
            Assert.True(AlohaCommonSetting.Settings.AutoConnectFlag);
        }

        [Fact]
        public void SavedValue_ComesBackAfterLoad()
        {
            AlohaCommonSetting.Settings.Port2LinkURL = "http://localhost/?tel=${phone_number}";
            Assert.True(AlohaCommonSetting.SaveSetting());
            // CreateSettings resets the in-memory values, so the URL can only come back through
            // the saved file.
            AlohaCommonSetting.CreateSettings();
            Assert.True(AlohaCommonSetting.LoadSetting());
            Assert.Equal("http://localhost/?tel=${phone_number}", AlohaCommonSetting.Settings.Port2LinkURL);
        }

        [Fact]
        public void UnreadableFile_False()
        {
            // The XML is cut off and holds a non-numeric value, so LoadSetting must return false
            // instead of throwing.
            File.WriteAllText(Path.Combine(Dir, "AlohaSetting.xml"), "<AlohaSettingModel><Port0ComNum>abc");
            Assert.False(AlohaCommonSetting.LoadSetting());
        }
    }

    public class OutputFileTests : WorkDirTest
    {
        private string Port0File()
        {
            // Points the static port-0 output path into the temp folder and returns it in one
            // assignment expression.
            return AlohaCommonSetting.Settings.Port0FileName = Path.Combine(Dir, "port0.txt");
        }

        private static string Day(int offset)
        {
            // Records start with a yyyyMMdd date, so offsets from today build lines of known age.
            return DateTime.Now.AddDays(offset).ToString("yyyyMMdd");
        }

        [Fact]
        public void Clean_KeepsRecordsFromCutoffDay()
        {
            string path = Port0File();
            // Example: lines dated 8, 7 and 6 days ago and today; the cleanup keeps the 6-day-old
            // line and today's, so anything at least 7 days old is dropped.
            File.WriteAllLines(path, new[] { Day(-8) + " 0311112222", Day(-7) + " 0322223333", Day(-6) + " 0333334444", Day(0) + " 0344445555" });
            Assert.Equal(0, new FileControl().CleanOutputFiles());
            Assert.Equal(new[] { Day(-6) + " 0333334444", Day(0) + " 0344445555" }, File.ReadAllLines(path));
            Assert.Single(Directory.GetFiles(Dir));     // 一時ファイル・バックアップは残らない
        }

        [Fact]
        public void Clean_FileLastWrittenOverAWeekAgo_Emptied()
        {
            string path = Port0File();
            File.WriteAllLines(path, new[] { Day(0) + " 0311112222" });
            // The only record is dated today, yet the old last-write time empties the whole file,
            // so file age alone decides here.
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-8));
            Assert.Equal(0, new FileControl().CleanOutputFiles());
            Assert.Equal(0, new FileInfo(path).Length);
        }

        [Fact]
        public void Clean_MalformedRecord_OneAndFileKept()
        {
            string path = Port0File();
            // Month 13 makes the date unreadable; the cleanup returns 1 and leaves the file
            // untouched instead of dropping the line.
            File.WriteAllLines(path, new[] { "20261301 0311112222" });
            Assert.Equal(1, new FileControl().CleanOutputFiles());
            Assert.Equal(new[] { "20261301 0311112222" }, File.ReadAllLines(path));
        }

        [Fact]
        public void OutputForFile_AppendsDatedRecord()
        {
            AlohaCommonSetting.Settings.HideTextWindow = true;
            string path = AlohaCommonSetting.Settings.Port1FileName = Path.Combine(Dir, "port1.txt");
            File.WriteAllLines(path, new[] { "20260101 0311112222" });
            // Port 1 selects Port1FileName; the existing line stays and a line with today's date
            // and the number is appended.
            new FileControl().OutputForFile(1, "0312345678");
            Assert.Equal(new[] { "20260101 0311112222", Day(0) + " 0312345678" }, File.ReadAllLines(path));
        }
    }

    /// <summary>
    /// ブラウザ・コマンド連動：起動されたものを記録スクリプトで受け取る
    /// </summary>
    public class BrowserLinkTests : WorkDirTest
    {
        private readonly string record;

        public BrowserLinkTests()
        {
            record = Path.Combine(Dir, "record.txt");
            string script = Path.Combine(Dir, R.BatchNameC);
            // The script, named by R.BatchNameC and set as ComSpec, appends its arguments to
            // record.txt, so the test sees what would have been launched.
            File.WriteAllText(script, "#!/bin/sh\necho \"$*\" >> \"" + record + "\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("ComSpec", script);
            R.BatchFileDirectory = Dir;
            R.Port0WithheldNumber = false;
            AlohaCommonSetting.Settings.HideCmd = true;
            AlohaCommonSetting.Settings.Port0ManageCode = "ID01";
        }

        private string Recorded()
        {
            // Polls up to 100 times at 100 ms, about ten seconds, because the script runs in
            // another process and may write after ShowBrowser returns.
            for (int i = 0; i < 100 && !(File.Exists(record) && new FileInfo(record).Length > 0); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(record).Trim();
        }

        [Fact]
        public void Http_FillsPlaceholdersAndStripsCommandChars()
        {
            AlohaCommonSetting.Settings.Port0LinkURL = "http://localhost/?t=${phone_number}&i=${id_number}&f=${off_hook}&n=${on_hook}&u=${un_res}";
            new BrowserControl().ShowBrowser(0, "03&1234|5678", "O>F", "O\"N", "U%R", "TELL");
            // The characters &, |, >, " and % are removed before filling placeholders, so
            // 03&1234|5678 becomes 0312345678 and O>F becomes OF.
            Assert.Contains("http://localhost/?t=0312345678&i=ID01&f=OF&n=ON&u=UR", Recorded());
        }

        [Fact]
        public void Command_RunsBatchWithFilledTemplate()
        {
            AlohaCommonSetting.Settings.Port0LinkURL = "notify ${phone_number} ${id_number}";
            // A template that is not an http link goes through the batch route, and the script
            // receives the filled text as its arguments.
            new BrowserControl().ShowBrowser(0, "0312345678", "", "", "", "TELL");
            Assert.Equal("notify 0312345678 ID01", Recorded());
        }

        [Fact]
        public void TemplateWithoutEventPlaceholder_StartsNothing()
        {
            AlohaCommonSetting.Settings.Port0LinkURL = "notify ${phone_number}";
            int started = R.processIDList.Count;
            // The event is OF but the template has no off-hook placeholder, so nothing may start.
            new BrowserControl().ShowBrowser(0, "", "OF", "", "", "OF");
            Assert.Equal(started, R.processIDList.Count);
        }

        [Fact]
        public void WithheldNumber_StartsNothingAndBlocksHookEventsUntilNextCall()
        {
            AlohaCommonSetting.Settings.WithoutInsertForURL = true;
            AlohaCommonSetting.Settings.Port0LinkURL = "notify ${phone_number}${off_hook}";
            int started = R.processIDList.Count;
            // With WithoutInsertForURL on, a call whose number is P starts nothing and also blocks
            // the following off-hook event; the next call with a real number launches normally.
            new BrowserControl().ShowBrowser(0, "P", "", "", "", "TELL");
            new BrowserControl().ShowBrowser(0, "", "OF", "", "", "OF");
            Assert.Equal(started, R.processIDList.Count);
            new BrowserControl().ShowBrowser(0, "0312345678", "", "", "", "TELL");
            // The off-hook placeholder fills as empty because this call passes an empty off-hook
            // value.
            Assert.Equal("notify 0312345678", Recorded());
        }
    }

    public class ProductKeyTests : IDisposable
    {
        public ProductKeyTests() { RegpkeyTests.Clear(); }

        public void Dispose() { RegpkeyTests.Clear(); }

        [Fact]
        public void Read_NothingStored_Blankkey()
        {
            Assert.Equal(R.ResultCode.Blankkey, new RegKeyManager().ReadProductKey(out _, out _));
        }

        [Fact]
        public void Read_UnparsableDate_Blankkey()
        {
            // A PDAY that is not a date still gives Blankkey, but the stored key text comes back
            // through pkey.
            RegpkeyTests.Store("ABCDE", "not a date");
            Assert.Equal(R.ResultCode.Blankkey, new RegKeyManager().ReadProductKey(out string pkey, out _));
            Assert.Equal("ABCDE", pkey);
        }

        [Fact]
        public void Read_StoredKey_GivesCheckAnswer()
        {
            RegpkeyTests.Store("ABCDE", "2026/12/01");
            // With a key and a readable date, the result comes from the key check, which these
            // tests expect to reject it as InvalidKey with 0 days left.
            Assert.Equal(R.ResultCode.InvalidKey, new RegKeyManager().ReadProductKey(out string pkey, out int days));
            Assert.Equal("ABCDE", pkey);        // 読込失敗の場合は空になる
            Assert.Equal(0, days);
        }

        [Fact]
        public void Write_RunsRegpkeyAndListenerGetsResult()
        {
            string previous = Environment.CurrentDirectory;
            // The current directory is moved to the output folder holding regpkey.exe for the
            // write and restored in finally, since it is process-wide and other tests depend on
            // it.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                Task<string> received = RegpkeyTests.Listen();
                // The listener was started first; the write must report Complete while regpkey
                // delivers 6 to the port.
                Assert.Equal(R.ResultCode.Complete, new RegKeyManager().WriteProductKey("ABCDEFGHIJKLMNOPQRST"));
                Assert.Equal("6", received.Result);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }

    public class MessageDialogWindowTests
    {
        [Fact]
        public void ShowMessage_ClosesByItselfAfterTwoSeconds()
        {
            Stopwatch watch = Stopwatch.StartNew();
            using (MessageDialogWindow dialog = new MessageDialogWindow("テスト"))
            {
                dialog.ShowMessage();
            }
            // Getting here at all means the dialog closed itself; the range allows for the
            // two-second timer plus slow window startup.
            Assert.InRange(watch.Elapsed.TotalSeconds, 1.8, 6);
        }
    }

    public class ClassFileInfoTests
    {
        [Fact]
        public void DataTrance_HandsModeAndNumberToSubscribers()
        {
            ClassFileInfo info = new ClassFileInfo();
            ClassFileInfo.ClassFileInfoEventArg received = null;
            info.OnTrance += e => received = e;
            // The subscriber is checked right after DataTrance returns, so the event must be
            // raised before the call returns.
            info.DataTrance(2, "0312345678");
            Assert.Equal(2, received.Mode);
            Assert.Equal("0312345678", received.TelNum);
        }
    }
}
