/*
 * Tests RoboService against an automation session that treats the host as installed when two
 * environment variables name a folder and a version. The constructor points them at a fresh
 * temporary folder and version 3.9, then ends any shared session so that the next call starts a
 * new one. Dispose deletes that folder along with the settings, services and debug log files the
 * session wrote there. Serial runs keep one test's environment and session away from another's.
 */
using System;
using System.IO;
using System.Linq;
using RoboServiceWizard;
using Xunit;

// The tests share RoboService's static session and the process's environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoboServiceWizard.Tests
{
    /// <summary>
    /// RoboService as MainWindow calls it, with the host's automation stand-in installed in a temporary folder.
    /// </summary>
    public class RoboServiceTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps its settings, services and log apart from those
        /// of other tests.
        /// </summary>
        string m_strInstallFolder = Path.Combine(Path.GetTempPath(), "RoboServiceTests-" + Guid.NewGuid().ToString("N"));

        public RoboServiceTests()
        {
            Environment.SetEnvironmentVariable("ROBOFTPAUTOMATION_INSTALLFOLDER", m_strInstallFolder);
            Environment.SetEnvironmentVariable("ROBOFTPAUTOMATION_VERSION", "3.9");
            // Session only creates a session when none is held, so without this a test would reuse
            // one bound to an earlier folder and version.
            RoboService.RoboEndSession();
        }

        public void Dispose()
        {
            RoboService.RoboEndSession();
            if (Directory.Exists(m_strInstallFolder))
            {
                Directory.Delete(m_strInstallFolder, true);
            }
        }

        [Fact]
        public void NoHostInstalledGivesEmptyValues()
        {
            // With both variables cleared, the AutomationSession constructor throws a COMException
            // and SessionIfInstalled returns null, so each getter gives "".
            Environment.SetEnvironmentVariable("ROBOFTPAUTOMATION_INSTALLFOLDER", null);
            Environment.SetEnvironmentVariable("ROBOFTPAUTOMATION_VERSION", null);

            Assert.Equal("", RoboService.InstallFolder);
            Assert.Equal("", RoboService.InstallVersion);
            Assert.Equal("", RoboService.GetProperty("Logon Username"));
        }

        [Fact]
        public void SettingOutlivesTheSession()
        {
            // The value holds an '=', but ReadSettings splits each line only at its first '=', so
            // the value reads back whole.
            RoboService.SetProperty("Upload Folder", "C:\\outbox=1");
            Assert.Equal("3.9", RoboService.InstallVersion);

            // Another version installed meanwhile is seen once the session ends, as RoboVersionOK expects
            Environment.SetEnvironmentVariable("ROBOFTPAUTOMATION_VERSION", "4.0");
            // The held session keeps the Version it read when it was constructed, so only a new
            // session sees 4.0.
            RoboService.RoboEndSession();
            Assert.Equal("4.0", RoboService.InstallVersion);
            Assert.Equal("C:\\outbox=1", RoboService.GetProperty("Upload Folder"));
            Assert.Equal("", RoboService.GetProperty("Archive Folder"));
        }

        [Fact]
        public void RefusedCommandThrowsOnlyWhenAsked()
        {
            // Nothing has logged on yet, so FTPLOGOFF is refused and the thrown message is
            // LastError, which names the command.
            Exception ex = Assert.Throws<Exception>(() => RoboService.RoboRunCommand("FTPLOGOFF", true));
            Assert.Contains("FTPLOGOFF", ex.Message);

            // The same refusal with bThrow false returns without throwing.
            RoboService.RoboRunCommand("FTPLOGOFF", false);
        }

        [Fact]
        public void LoopbackCommandsRunAndAreLogged()
        {
            // The commands of RoboTestLoopback, in its order
            string strFile = Path.GetTempFileName();
            // The refused FTPLOGOFF is still logged, which gives log[0] its failure line.
            RoboService.RoboRunCommand("FTPLOGOFF", false);
            RoboService.RoboRunCommand("FTPLOGON '127.0.0.1' /servertype=FTPSIMP /timeout=30 /savehost /user='u' /pw='p' ", true);
            RoboService.RoboRunCommand("FTPCD '/send'", true);
            // SENDFILE fails when the quoted path doesn't exist, so the file is deleted only after
            // this line.
            RoboService.RoboRunCommand("SENDFILE '" + strFile + "' /nostatus", true);
            File.Delete(strFile);
            RoboService.RoboRunCommand("FTPCD '/receive'", true);
            RoboService.RoboRunCommand("GETSITEFILE '*' /timeout=60", true);
            RoboService.RoboRunCommand("RCVFILE '*' /nostatus", true);
            RoboService.RoboRunCommand("FTPLOGOFF", false);

            string[] log = File.ReadAllLines(Path.Combine(m_strInstallFolder, "ProgramData", "Debug", "Debug"));
            // Each command appends one line whether it succeeds or fails, so the 8 commands give 8
            // lines.
            Assert.Equal(8, log.Length);
            Assert.Contains("FTPLOGOFF failed", log[0]);
            Assert.EndsWith("RCVFILE: OK", log[6]);
            // FTPLOGOFF succeeds here because FTPLOGON set the logged-on state and every command
            // in between left it set.
            Assert.EndsWith("FTPLOGOFF: OK", log[7]);
        }

        [Fact]
        public void InstallRoboServiceOrderLeavesTheService()
        {
            string strScriptDir = Path.Combine(m_strInstallFolder, "ProgramData", "Scripts");
            Directory.CreateDirectory(strScriptDir);
            // InstallService throws unless the script exists under ProgramData\Scripts.
            File.WriteAllText(Path.Combine(strScriptDir, "service.s"), "; script");

            // Install twice, as the wizard does when it is run again: first as a user, then as Local System
            foreach (string strUser in new string[] { "svcuser", "" })
            {
                RoboService roboService = new RoboService("Robo-FTP");
                // The second pass can only install because of this call, since InstallService
                // throws when a service of that name is already listed.
                roboService.RemoveService();
                roboService.Description = "Robo-FTP for automatic file transfers.";
                roboService.Password = "secret";
                roboService.ScriptFile = "service.s";
                roboService.UserName = strUser;
                roboService.InstallService();

                string[] services = File.ReadAllLines(Path.Combine(m_strInstallFolder, "Services.txt"));
                string[] service = Assert.Single(services).Split('\t');
                Assert.Equal("Robo-FTP", service[0]);
                // An empty user name is stored as LocalSystem.
                Assert.Equal(strUser.Length > 0 ? strUser : "LocalSystem", service[2]);
                Assert.Equal(Path.Combine(strScriptDir, "service.s"), service[4]);
            }
        }

        [Fact]
        public void ExeHoldsTheServiceScript()
        {
            // A manifest resource name is the default namespace plus the file name, so this checks
            // that service.s is embedded in the assembly.
            Assert.Contains("RoboServiceWizard.service.s", typeof(RoboService).Assembly.GetManifestResourceNames());
        }
    }
}
