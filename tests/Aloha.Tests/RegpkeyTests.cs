/*
 * Runs regpkey.exe under mono as a separate process and checks its standard output lines and exit
 * code for reading a stored key, writing a key, cleaning old logs and rejecting bad arguments. The
 * constructor and Dispose both clear the PKEY and PDAY values under a fixed HKLM key, so each test
 * starts and ends with nothing stored; Store writes them for tests that need a key. Listen accepts
 * one TCP connection on the loopback port and returns what arrives in its first read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

// カレントディレクトリ、レジストリ、ポート60005、静的な設定を共有するため順に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Aloha.Tests
{
    /// <summary>
    /// regpkey.exe を利用者と同じくプロセスとして起動し、標準出力と終了コードを見る
    /// </summary>
    public class RegpkeyTests : IDisposable
    {
        private const string KeyPath = @"Software\CLASSES\CLSID\{59979f7b-554d-4c0b-b3c5-7b0daa35a737}\Information";

        internal static void Store(string pkey, string pday)
        {
            // CreateSubKey opens the key if it exists or creates it, so Store also works on a
            // machine where it was never written.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                key.SetValue("PKEY", pkey);
                key.SetValue("PDAY", pday);
            }
        }

        internal static void Clear()
        {
            // OpenSubKey gives null when the key is absent, hence the null-conditional calls;
            // false keeps DeleteValue from throwing when a value is already gone.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath, true))
            {
                key?.DeleteValue("PKEY", false);
                key?.DeleteValue("PDAY", false);
            }
        }

        /// <summary>
        /// 設定アプリと同じく 127.0.0.1:60005 で待ち受け、届いた文字列を返す
        /// </summary>
        internal static Task<string> Listen()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 60005);
            // ReuseAddress lets a later test bind the same port right after an earlier listener
            // stopped.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            // The listener is already started when the task is returned, so the port is open
            // before the caller launches the process; Stop in finally frees it after one
            // connection.
            return Task.Run(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        byte[] buffer = new byte[1024];
                        // One read of up to 1024 bytes is taken as the whole message.
                        int size = client.GetStream().Read(buffer, 0, buffer.Length);
                        return Encoding.UTF8.GetString(buffer, 0, size);
                    }
                }
                finally
                {
                    listener.Stop();
                }
            });
        }

        public RegpkeyTests() { Clear(); }

        public void Dispose() { Clear(); }

        private static (string[] lines, int code) Run(string args)
        {
            // The exe is expected next to the test assembly and is started through mono, with its
            // path quoted in case it contains spaces.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "regpkey.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child while the test waits for it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Dropping carriage returns makes the split give the same lines for CRLF and LF
                // output.
                return (output.Replace("\r", string.Empty).Split('\n'), process.ExitCode);
            }
        }

        [Fact]
        public void Read_NothingStored_BlankkeyAndUnexpectedError()
        {
            var (lines, code) = Run("-r");
            Assert.Equal(7, lines.Length);      // 6行 + 末尾の改行
            Assert.Equal("5", lines[0]);
            Assert.Equal(99, code);
        }

        [Fact]
        public void Read_StoredKey_GivesCheckAnswerAndKey()
        {
            Store("ABCDE-FGHIJ", "2026/12/01");
            var (lines, code) = Run("-r");
            Assert.Equal(new[] { "6", "ABCDE-FGHIJ", "0" }, lines.Take(3));
            Assert.Equal(0, code);
        }

        [Fact]
        public void Write_SendsCheckResultToListener()
        {
            // The listener must be up before regpkey runs; received.Result blocks until the
            // process has connected and written.
            Task<string> received = Listen();
            var (_, code) = Run("-w ABCDEFGHIJKLMNOPQRST");
            Assert.Equal("6", received.Result);
            Assert.Equal(0, code);
        }

        [Fact]
        public void Write_NothingListening_UnexpectedError()
        {
            var (_, code) = Run("-w ABCDEFGHIJKLMNOPQRST");
            Assert.Equal(99, code);
        }

        [Fact]
        public void LogCleanup_DeletesOnlyOwnOldLogs()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            Directory.CreateDirectory(log);
            // Both files are equally old, so only the name can decide that the regpkey log goes
            // and other.txt stays; the test deletes other.txt itself afterward.
            string own = Path.Combine(log, "regpkey.log20260101"), other = Path.Combine(log, "other.txt");
            foreach (string file in new[] { own, other })
            {
                File.WriteAllText(file, "old");
                // Linux の Mono では更新日時を古くすると作成日時も古くなる
                File.SetLastWriteTime(file, DateTime.Now.AddDays(-30));
            }
            // The theory below expects -x to be refused with 91 and exit code 99, so this run also
            // shows that log cleanup happens even when the argument is refused.
            Run("-x");
            Assert.False(File.Exists(own));
            Assert.True(File.Exists(other));
            File.Delete(other);
        }

        [Theory]
        [InlineData("-x")]
        [InlineData("")]
        public void UnknownOrMissingFirstArgument_FirstArgError(string args)
        {
            var (lines, code) = Run(args);
            Assert.Equal("91", lines[0]);
            Assert.Equal(99, code);
        }
    }
}
