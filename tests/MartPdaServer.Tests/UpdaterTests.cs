/*
 * Runs the updater executable against files placed in the FTP server's folder. Publish writes the
 * update list, and StartUpdater writes the config and an old goods.dat into a fresh ProgramRun
 * folder before starting the updater. The tests then read window texts, running processes and
 * files. Every case, successful or failed, must end with the server executable running and the
 * updater gone.
 */
using System;
using System.IO;
using Xunit;

namespace MartPdaServer.Tests
{
    /// <summary>
    /// UPDATER_SERVER.exe against the update FTP server that tools/start-ftp.sh runs on 127.0.0.1.
    /// </summary>
    public class UpdaterTests
    {
        /// <summary>
        /// FTP_ROOT selects the served root, with a fixed default; the update files sit in a
        /// subfolder beneath it.
        /// </summary>
        static readonly string FtpFolder = Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT") ?? "/srv/mart-ftp", "Update/Mart/Pda/MART_PDA_SERVER");

        static void Publish(string password, params string[] entries)
        {
            // The list is a SHEET element whose PASSWORD attribute is either empty or the password
            // to type, holding the given FILE and UPDATE_FILE entries unchanged.
            File.WriteAllText(Path.Combine(FtpFolder, "UpdateFiles.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<SHEET DATE_COMPARE=\"false\" PASSWORD=\"" + password + "\">" + string.Concat(entries) + "</SHEET>");
        }

        static bool Shows(string text)
        {
            // Window texts are listed in double quotes, so quoting the text demands an exact
            // match; the wait lasts up to 30.
            return ProgramRun.WaitFor(() => ProgramRun.Windows().Contains("\"" + text + "\""), 30);
        }

        static ProgramRun StartUpdater(string updateUrl)
        {
            ProgramRun run = new ProgramRun("[공통]\nUPDATE_URL=" + updateUrl + "\n");
            // The old goods.dat is written before the start, so a replaced file and its backup can
            // be told apart.
            File.WriteAllText(Path.Combine(run.Folder, "goods.dat"), "old goods");
            run.Start("UPDATER_SERVER.exe");
            return run;
        }

        static void AssertServerStartedAndUpdaterClosed(ProgramRun run)
        {
            Assert.True(ProgramRun.WaitFor(() => run.IsRunning("MART_PDA_SERVER.exe")));
            Assert.True(ProgramRun.WaitFor(() => !run.IsRunning("UPDATER_SERVER.exe")));
        }

        [Fact]
        public void UpdateReplacesFilesKeepsBackupAndStartsServer()
        {
            // 300000 bytes from a fixed seed give repeatable content, which is compared byte for
            // byte.
            byte[] goods = new byte[300000];
            new Random(7).NextBytes(goods);
            File.WriteAllBytes(Path.Combine(FtpFolder, "goods.dat"), goods);
            File.WriteAllText(Path.Combine(FtpFolder, "updater.dat"), "new updater");
            Publish("", "<FILE>goods.dat</FILE>", "<UPDATE_FILE>updater.dat</UPDATE_FILE>");
            using (ProgramRun run = StartUpdater("127.0.0.1"))
            {
                Assert.True(Shows("업데이트 성공!"));
                AssertServerStartedAndUpdaterClosed(run);
                // A FILE entry replaces the file and leaves the old copy in LastBackup. An
                // UPDATE_FILE entry lands in Update02, Update01 must end empty, and the list file
                // must not be left in the folder.
                Assert.Equal(goods, File.ReadAllBytes(Path.Combine(run.Folder, "goods.dat")));
                Assert.Equal("old goods", File.ReadAllText(Path.Combine(run.Folder, "LastBackup", "goods.dat")));
                Assert.Empty(Directory.GetFiles(Path.Combine(run.Folder, "Update01")));
                Assert.Equal("new updater", File.ReadAllText(Path.Combine(run.Folder, "Update02", "updater.dat")));
                Assert.False(File.Exists(Path.Combine(run.Folder, "UpdateFiles.xml")));
            }
        }

        [Fact]
        public void PasswordPanelRefusesWrongPasswordThenUpdates()
        {
            File.WriteAllText(Path.Combine(FtpFolder, "goods.dat"), "new goods");
            Publish("Secret", "<FILE>goods.dat</FILE>");
            using (ProgramRun run = StartUpdater("127.0.0.1"))
            {
                // A non-empty PASSWORD brings up the password panel before anything is downloaded.
                Assert.True(Shows("비밀번호"));
                // A wrong password brings up an OK message; Enter closes it, and goods.dat must
                // still hold the old text.
                ProgramRun.Type("라이브 업데이트", "wrong");
                Assert.True(Shows("OK"));
                ProgramRun.PressEnter();
                Assert.True(ProgramRun.WaitFor(() => !ProgramRun.Windows().Contains("\"OK\"")));
                Assert.Equal("old goods", File.ReadAllText(Path.Combine(run.Folder, "goods.dat")));
                // The right password lets the update run and then hands over to the server.
                ProgramRun.Type("라이브 업데이트", "Secret");
                AssertServerStartedAndUpdaterClosed(run);
                Assert.Equal("new goods", File.ReadAllText(Path.Combine(run.Folder, "goods.dat")));
            }
        }

        /// <summary>
        /// Covers three failures: an address the FTP server does not run on, a missing list file,
        /// and a name that climbs out of the folder with ../. Each must still leave goods.dat old.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.2", "<FILE>goods.dat</FILE>", "FTP세팅 실패!!")]
        [InlineData("127.0.0.1", null, "파일목록 다운로드 실패!!")]
        [InlineData("127.0.0.1", "<FILE>../goods.dat</FILE>", "다운로드 에러!잘못된 파일 이름: ../goods.dat")]
        public void FailureShowsMessageThenStartsServer(string updateUrl, string entry, string message)
        {
            File.WriteAllText(Path.Combine(FtpFolder, "goods.dat"), "new goods");
            // With no entry given, the list file is deleted rather than published.
            if (entry == null) File.Delete(Path.Combine(FtpFolder, "UpdateFiles.xml"));
            else Publish("", entry);
            using (ProgramRun run = StartUpdater(updateUrl))
            {
                Assert.True(Shows(message));
                AssertServerStartedAndUpdaterClosed(run);
                Assert.Equal("old goods", File.ReadAllText(Path.Combine(run.Folder, "goods.dat")));
            }
        }
    }
}
