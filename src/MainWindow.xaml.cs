/*
 * Runs a paged setup wizard that installs the FTP client and its automation DLL when the required
 * version is missing, copies this program into the client's install folder, then collects transfer
 * settings and installs a Windows service that runs an embedded script. Page Loaded or Initialized
 * handlers fill controls from properties saved through RoboService, and Commit handlers validate
 * the input, set e.Cancel on errors and write the values back. Connection, mail, loopback and
 * service steps move to the processing page, run client commands one at a time and return with
 * PreviousPage. The shared m_WorkaroundBugFlag lets a commit jump to a later page and makes the
 * next commit handler that sees it return without doing anything.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

using AvalonWizard;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace RoboServiceWizard
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Data Members

        /// <summary>
        /// Fills lpszPath with the folder path for the given CSIDL value; the call site passes a
        /// 260-character buffer and does not check the bool result.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
        private const int CSIDL_COMMON_STARTMENU = 0x16; //All Users\Start Menu

        /// <summary>
        /// Caption for the install-page message boxes; the other message boxes use the window's
        /// Title instead.
        /// </summary>
        const string strTitle = "Robo-FTP Setup Wizard for Ralrotra";
        /// <summary>
        /// Host passed to the production connection and loopback tests and saved as the logon
        /// server by the credentials commit.
        /// </summary>
        string m_strProd = "203.0.113.13";
        string m_strPreProd = "203.0.113.122";
        /// <summary>
        /// Major.minor version that RoboVersionOK compares against. It is also built into the
        /// registry key name, the Start Menu folder name and the user messages, so changing it
        /// moves all of those together.
        /// </summary>
        string m_strRequiredVersion = "3.9";
        /// <summary>
        /// Stays null until Wizard_Initialized finds the status TextBlock; RoboReportCommand checks
        /// for null so that commands run earlier still work.
        /// </summary>
        TextBlock m_txtCurrentStatus = null;
        AvalonWizard.Wizard m_Wizard = null;
        /// <summary>
        /// Set by a commit handler just before it jumps or shows the processing page. Any
        /// flag-checking commit handler that runs while it is set clears it and returns without
        /// saving, so a nested commit does nothing.
        /// </summary>
        bool m_WorkaroundBugFlag = false;
        /// <summary>
        /// Set by RoboVersionOK when a two-part version other than the required one is found. It is
        /// never reset, so it selects the restart message for the rest of the run.
        /// </summary>
        bool m_bRestartRequired = false;
        /// <summary>
        /// Set once msiexec has exited, whatever its exit code. Together with m_bRestartRequired it
        /// chooses between the two error messages in the install page's commit.
        /// </summary>
        bool m_bDidInstall = false;

        #endregion


        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Publishes this window through a static field on App so that other code can reach it.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            App.s_MainWindow = sender as MainWindow;
        }

        /// <summary>
        /// Ends the client session whenever the window closes. This includes the Close calls from
        /// Cancel and Finish, which have already ended it once inside their own try blocks.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            RoboService.RoboEndSession();
        }

        /// <summary>
        /// Runs when the wizard control is built. It caches the wizard and the status TextBlock
        /// that later handlers use, then moves to the welcome page.
        /// </summary>
        private void Wizard_Initialized(object sender, EventArgs e)
        {
            m_Wizard = sender as AvalonWizard.Wizard;
            m_Wizard.WizardStyle = AvalonWizard.WizardStyle.RightStyle1;
            m_txtCurrentStatus = this.FindName("txtProcessing_CurrentStatus") as TextBlock;
            m_Wizard.NextPageByName("wizardPageWelcome");
        }

        /// <summary>
        /// Any error from ending the session is swallowed so that Cancel always closes the window;
        /// Close then raises Closed, which ends the session again outside a try block.
        /// </summary>
        private void Wizard_Cancelled(object sender, RoutedEventArgs e)
        {
            try
            {
                RoboService.RoboEndSession();
            }
            catch
            {
            }
            Close();
        }

        /// <summary>
        /// Same sequence as Cancel: end the session, ignore any error, close.
        /// </summary>
        private void Wizard_Finished(object sender, RoutedEventArgs e)
        {
            try
            {
                RoboService.RoboEndSession();
            }
            catch
            {
            }
            Close();
        }

        /// <summary>
        /// Two independent try blocks, so a failed DLL registration still lets the version check
        /// run.
        /// </summary>
        private void wizardPageWelcome_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ensure the Automation DLL is registered (this should be unnecessary)
                string strInstallDir = RegistryInstallDir();
                // RegistryInstallDir returns null rather than an empty string on failure, so both
                // checks guard the same case.
                if (strInstallDir != null && strInstallDir.Length > 0)
                {
                    // The session is ended before regsvr32 runs, and the code waits for regsvr32
                    // to exit before the version check starts a new query.
                    RoboService.RoboEndSession();

                    string strArgs = "/s \"" + strInstallDir + "\\RoboFTPAutomation.dll\"";
                    Process processRegSvr32 = Process.Start("regsvr32.exe", strArgs);
                    processRegSvr32.WaitForExit();
                }
            }
            catch (Exception)
            {
            }

            // When the installed version matches, the wizard jumps past the install page straight
            // to credentials; any exception leaves the user on the welcome page.
            try
            {
                // See if the right version is installed.  If so, skip this page.
                if (RoboVersionOK())
                {
                    m_Wizard.NextPageByName("wizardPageCredentials");
                }
            }
            catch (Exception)
            {
            }
        }

        // Entering the Robo-FTP Install page (because Robo is not installed or is the wrong version).
        private void wizardPageInstallRoboFTP_Loaded(object sender, RoutedEventArgs e)
        {
            // Ends any open session when the install page appears, so the version queries in the
            // commit start fresh.
            try
            {
                RoboService.RoboEndSession();
            }
            catch (Exception)
            {
            }
        }

        // Required Install -> Next
        private void wizardPageInstallRoboFTP_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Install dir must be set and the right version must be installed for us to continue.
            if (RoboService.InstallFolder.Length == 0)
            {
                // An empty InstallFolder means nothing is installed, so the version check is
                // skipped. Either failure cancels the move and falls through to the shared
                // message.
                e.Cancel = true;
            }
            else if (!RoboVersionOK())
            {
                e.Cancel = true;
            }

            // The restart message appears only when a different two-part version was seen and an
            // install ran in this session. Every other failure gets the generic "required"
            // message.
            if (e.Cancel)
            {
                if (m_bRestartRequired && m_bDidInstall)
                {
                    MessageBox.Show(this, "Another version of Robo-FTP is installed on this computer.\r\nPlease close and restart this wizard so it can use Robo-FTP " + m_strRequiredVersion + " to connect.", strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(this, "Robo-FTP " + m_strRequiredVersion + " is required to continue.  Please close and restart this wizard.", strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // Install Robo-FTP button on Install page
        private void buttonInstallRoboFTP_Click(object sender, RoutedEventArgs e)
        {
            // Collapses all four status panels first, so only the one chosen below is visible
            // whatever state an earlier click left behind.
            wpRoboInstall.Visibility = Visibility.Collapsed;
            wpRoboRequired.Visibility = Visibility.Collapsed;
            wpDone.Visibility = Visibility.Collapsed;
            wpWait.Visibility = Visibility.Collapsed;

            try
            {
                // The install and self-copy run on the UI thread and block it until msiexec exits.
                // An exception from either step switches to the "required" panel instead of
                // "done".
                wpWait.Visibility = Visibility.Visible;
                InstallRoboFTP();
                InstallSelf();
                wpWait.Visibility = Visibility.Collapsed;
                wpDone.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                wpWait.Visibility = Visibility.Collapsed;
                wpRoboRequired.Visibility = Visibility.Visible;
                MessageBox.Show(this, "An error occurred during installation:\n\n" + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Next is enabled whether or not the install succeeded; the page's commit handler
            // decides whether the wizard may move on.
            m_Wizard.CurrentPage.AllowNext = true;
        }

        /// <summary>
        /// Looks for the .msi next to this executable and throws at once if it is absent, so
        /// msiexec is never started without a package.
        /// </summary>
        private void InstallRoboFTP()
        {
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            strPath += "\\Robo-FTP.msi";

            if (System.IO.File.Exists(strPath) == false)
            {
                throw new Exception("The Robo-FTP.msi installer file is missing.");
            }

            try
            {
                // /passive shows progress without prompts; ALLUSERS="1" asks for a per-machine
                // install. The path is quoted so that folders with spaces work.
                string strArgs = "/passive /i \"" + strPath + "\" ALLUSERS=\"1\"";
                string strExe = System.Environment.SystemDirectory + "\\msiexec.exe";
                Process processMsi = Process.Start(strExe, strArgs);
                // Waits for msiexec so that InstallFolder reflects the new installation when it is
                // read below.
                processMsi.WaitForExit();

                // Set even if msiexec failed or was cancelled, because its exit code is not
                // examined.
                m_bDidInstall = true;

                string strInstallFolder = RoboService.InstallFolder;
                if (strInstallFolder.Length > 0)
                {
                    // Register the Automation interface
                    string strRegSvr32Args = "/s \"" + strInstallFolder + "\\RoboFTPAutomation.dll\"";
                    // Silent registration of the automation DLL from the new install folder.
                    // Unlike the welcome page, this call does not wait for regsvr32 to exit.
                    Process.Start("regsvr32.exe", strRegSvr32Args);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads InstallFolder again and, if it is not empty, copies the wizard and its three DLLs
        /// there. It then creates a shortcut in that folder and copies the shortcut to the Start
        /// Menu.
        /// </summary>
        private void InstallSelf()
        {
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Don't assume Robo-FTP was using its current install folder.  Query it again.
            string strInstallFolder = RoboService.InstallFolder;
            if (strInstallFolder.Length > 0)
            {
                // Copy this EXE and its prerequisites to Robo-FTP's install folder so we can use the latest version of
                // this EXE and its RFA interface.
                string strSrc = System.IO.Path.Combine(strPath, "AvalonWizard.dll");
                string strDst = System.IO.Path.Combine(strInstallFolder, "AvalonWizard.dll");
                // Each copy overwrites an existing file. A failure here happens outside the inner
                // try, so it propagates to the install button's catch and shows the install error.
                System.IO.File.Copy(strSrc, strDst, true);

                strSrc = System.IO.Path.Combine(strPath, "Interop.IWshRuntimeLibrary.dll");
                strDst = System.IO.Path.Combine(strInstallFolder, "Interop.IWshRuntimeLibrary.dll");
                System.IO.File.Copy(strSrc, strDst, true);

                strSrc = System.IO.Path.Combine(strPath, "Interop.ROBOFTPAUTOMATIONLib.dll");
                strDst = System.IO.Path.Combine(strInstallFolder, "Interop.ROBOFTPAUTOMATIONLib.dll");
                System.IO.File.Copy(strSrc, strDst, true);

                strSrc = System.IO.Path.Combine(strPath, "RoboServiceWizard.exe");
                strDst = System.IO.Path.Combine(strInstallFolder, "RoboServiceWizard.exe");
                System.IO.File.Copy(strSrc, strDst, true);

                // Shortcut errors are reported but not rethrown, so the files copied above remain
                // and the install still counts as done.
                try
                {
                    // Create start menu shortcut
                    IWshRuntimeLibrary.WshShellClass wshShell = new IWshRuntimeLibrary.WshShellClass();
                    IWshRuntimeLibrary.IWshShortcut MyShortcut;

                    string strShortcutNameProgramFolder = System.IO.Path.Combine(strInstallFolder, "Ralrotra Setup Wizard.lnk");
                    // The shortcut is saved in the install folder first; the Start Menu entry is a
                    // file copy of that .lnk rather than a second CreateShortcut call.
                    MyShortcut = (IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(strShortcutNameProgramFolder);
                    MyShortcut.TargetPath = System.IO.Path.Combine(strInstallFolder, "RoboServiceWizard.exe");
                    MyShortcut.Description = "Ralrotra setup";
                    MyShortcut.IconLocation = strInstallFolder + "\\ScriptWiz.exe";
                    MyShortcut.Save();

                    // Copy program folder shortcut to Start Menu
                    string strProgramsFolder;

                    StringBuilder pszPath = new StringBuilder(260);
                    // Asks for the all-users Start Menu. If the call fails, the buffer stays empty
                    // and the path built below becomes a relative "\Programs\…" that does not
                    // exist, which triggers the fallback.
                    SHGetSpecialFolderPath(IntPtr.Zero, pszPath, CSIDL_COMMON_STARTMENU, false);

                    strProgramsFolder = pszPath.ToString();
                    strProgramsFolder += "\\Programs\\Robo-FTP " + m_strRequiredVersion;
                    // Falls back to the current user's Start Menu with the same subfolder name. If
                    // that folder is also missing, File.Copy throws and the catch shows the
                    // shortcut error.
                    if (!System.IO.Directory.Exists(strProgramsFolder))
                    {
                        // Try the older way the folder was determined
                        strProgramsFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                        strProgramsFolder += "\\Programs\\Robo-FTP " + m_strRequiredVersion;
                    }         

                    strDst = System.IO.Path.Combine(strProgramsFolder, "Ralrotra Setup Wizard.lnk");
                    // Overwrites any shortcut of the same name left by an earlier run.
                    System.IO.File.Copy(strShortcutNameProgramFolder, strDst, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Unable to create Start Menu shortcut for Wizard\n\n" + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Writes one line into a new temp file and returns its path; the caller is responsible for
        /// deleting it.
        /// </summary>
        private string CreateEDILoopbackFile(string sIDQualifier, string sID)
        {
            string strTempFile = System.IO.Path.GetTempFileName();
            System.IO.FileStream stream = new System.IO.FileStream(strTempFile, System.IO.FileMode.Create);
            System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);

            // Placeholders {0} and {1} appear twice, so the sender and receiver fields are
            // identical. The qualifier is zero-padded to two characters ("1" becomes "01"), and
            // the ID is upper-cased and left-aligned in 15 characters ("abc" becomes "ABC" plus 12
            // spaces). An alignment only pads, so an ID longer than 15 characters widens the
            // field. {2} and {3} are the local date as yyMMdd and the time as HHmm.
            writer.WriteLine("ISA*00*          *00*          *{0}*{1,-15}*{0}*{1,-15}*{2}*{3}*U*00200*000010733*0*P*>~GS*FA*12*J0990H0*110506*1501*4475*X*003020~ST*997*000004475~AK1*SH*000000007~AK2*856*0001~AK5*A~AK9*A*1*1*1~SE*6*000004475~GE*1*4475~IEA*1*000010733~",
                sIDQualifier.PadLeft(2, '0'),
                sID.ToUpper(),
                DateTime.Now.ToString("yyMMdd"),
                DateTime.Now.ToString("HHmm"));
            writer.Close();

            return strTempFile;
        }

        /// <summary>
        /// Builds a multi-line test file from an address written as ID:qualifier.
        /// </summary>
        private string CreateEDIFile(string strEDIAddress)
        {
            string strTempFile = System.IO.Path.GetTempFileName();
            System.IO.FileStream stream = new System.IO.FileStream(strTempFile, System.IO.FileMode.Create);
            System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);

            // The address must split into exactly two parts. "abc:01" gives an ID of "ABC" and a
            // qualifier of "01"; "abc" or "a:b:c" throws after the temp file has been created.
            string[] parts = strEDIAddress.Split(':');
            if (parts.Length != 2)
            {
                throw new Exception("Unexpected EDI address format.\n\nExpected: xxx:yy");
            }
            // Unlike the loopback file, the qualifier is written as typed without zero-padding,
            // and the ID is upper-cased and padded to 15 characters.
            writer.WriteLine("ISA*00*          *00*          *{0}*{1,-15}*{0}*{1,-15}*{2}*{3}*U*00307*000000179*0*T*^",
                parts[1],
                parts[0].ToUpper(),
                DateTime.Now.ToString("yyMMdd"),
                DateTime.Now.ToString("HHmm"));
            writer.WriteLine("GS*FA*AAAAAAAAAAAAAAA*ZZZZZZZZZZZZ*20030415*1506*4277*X*004010");
            writer.WriteLine("ST*997*42770001");
            writer.WriteLine("AK1*CA*200");
            writer.WriteLine("AK1*CA*200");
            writer.WriteLine("AK1*CA*200");
            writer.WriteLine("AK1*CA*200");
            writer.WriteLine("AK2*865*000000681");
            writer.WriteLine("AK5*A");
            writer.WriteLine("AK9*A*1*1*1");
            writer.WriteLine("AK2*865*000000681");
            writer.WriteLine("AK2*865*000000681");
            writer.WriteLine("AK5*A");
            writer.WriteLine("AK9*A*1*1*1");
            writer.WriteLine("AK2*865*000000681");
            writer.WriteLine("AK5*A");
            writer.WriteLine("AK9*A*1*1*1");
            writer.WriteLine("AK2*865*000000681");
            writer.WriteLine("AK5*A");
            writer.WriteLine("AK9*A*1*1*1");
            writer.WriteLine("AK9*A*1*1*1");
            writer.WriteLine("AK9*A*1*1*1");
            writer.WriteLine("AK9*A*1*1*1");
            writer.WriteLine("SE*22*42780001");
            writer.WriteLine("GE*1*4277");
            writer.WriteLine("IEA*1*000000179");
            writer.WriteLine("ISA*00*          *00*          *09*MAPTESTSENDERID*ZZ*MAPTESTRECERVID*130208*1501*U*00200*000010733*0*P*>~GS*FA*12*J0990H0*110506*1501*4475*X*003020~ST*997*000004475~AK1*SH*000000007~AK2*856*0001~AK5*A~AK9*A*1*1*1~SE*6*000004475~GE*1*4475~IEA*1*000010733~");
            writer.Close();

            return strTempFile;
        }

        /// <summary>
        /// Copies an embedded resource to a file in 32 KB blocks. The output file is created before
        /// the resource is looked up, so a missing resource yields a null stream, and reading it
        /// throws after an empty file already exists.
        /// </summary>
        public static void DumpResourceToFile(string resource, string file)
        {
            FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write);
            Assembly assem = Assembly.GetExecutingAssembly();
            // The name is the resource's file name prefixed with "RoboServiceWizard." (for example
            // "service.s" becomes "RoboServiceWizard.service.s"), so both must match how the
            // resource was embedded.
            Stream readStream = assem.GetManifestResourceStream("RoboServiceWizard." + resource);

            byte[] block = new byte[32 * 1024]; // allocate a 32K buffer
            int nRead;

            // read blocks out of assembly and save them to our output file
            while ((nRead = readStream.Read(block, 0, block.Length)) > 0)
            {
                // Writes only the nRead bytes actually returned, because the last block is usually
                // shorter than the buffer.
                fs.Write(block, 0, nRead);
            }

            fs.Close();
            readStream.Close();
        }

        /// <summary>
        /// Reads InstallDir from the version-specific key under HKEY_LOCAL_MACHINE and returns null
        /// when the value is empty, missing, or could not be read.
        /// </summary>
        private string RegistryInstallDir()
        {
            try
            {
                string strKeyName = "Software\\Robo-FTP " + m_strRequiredVersion;
                // OpenSubKey returns null when the key does not exist. The GetValue call on the
                // next line then throws, the catch swallows it, and the method returns null.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strKeyName);
                string strInstallDir = (string)key.GetValue("InstallDir", "");
                key.Close();
                // A missing value yields the "" default, which is also treated as not found.
                if (strInstallDir.Length > 0)
                {
                    return strInstallDir;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        // Returns true if we have the correct version of Robo-FTP installed so we can continue.
        private bool RoboVersionOK()
        {
            // Ends the session first so that InstallVersion is read from a fresh session after an
            // install or a registration.
            string strVersion = "";
            try
            {
                RoboService.RoboEndSession();
                strVersion = RoboService.InstallVersion;
                if (strVersion.Length == 0)
                {
                    return false;
                }

                // The version must consist of exactly a major and a minor version, such as 3.9.
                string[] part = strVersion.Split('.');
                // Requires exactly two dot-separated parts. "3.9" passes, "3.9.1" returns false
                // without setting m_bRestartRequired, and "4.0" passes this check but fails the
                // comparison below.
                if (part.Length != 2)
                {
                    return false;
                }
                strVersion = part[0] + "." + part[1];

                // Ordinal comparison of the rebuilt string: "3.9" matches, while "3.09" or "03.9"
                // do not, even though the numbers are equal.
                if (strVersion.Equals(m_strRequiredVersion))
                {
                    return true;
                }

                // Reached only for a well-formed version that differs from the required one; this
                // is what later selects the restart message.
                m_bRestartRequired = true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Replaces any existing service with a fresh one that runs the embedded script under the
        /// given account. An empty user and password come from the Local System choice.
        /// </summary>
        private void InstallRoboService(string strUser, string strPassword)
        {
            // Remove the service if it already exists
            RoboService roboService = new RoboService("Robo-FTP");
            // The old service is removed before any settings are written, so a failure later in
            // this method leaves no service installed.
            roboService.RemoveService();

            // Create script folder if it doesn't already exist
            string strInstallDir = RoboService.InstallFolder;
            // The scripts folder sits under the install folder. An empty InstallFolder gives a
            // relative "\ProgramData\Scripts\" path.
            string strScriptDir = strInstallDir + "\\ProgramData\\Scripts\\";
            try
            {
                // Errors are ignored here; if the folder still does not exist, the resource dump
                // below throws and the service install is skipped.
                System.IO.Directory.CreateDirectory(strScriptDir);
            }
            catch (Exception)
            {
            }

            // Copy script file from our assembly to a folder that the new service will be able to access.
            DumpResourceToFile("service.s", strScriptDir + "service.s");

            // Set up and install the service
            roboService.Description = "Robo-FTP for automatic file transfers.";
            // The password goes both to the service object and into the saved properties, which
            // the install-service page reloads on its next visit.
            roboService.Password = strPassword;
            RoboService.SetProperty("Service Detail", strPassword);
            // Only the script's file name is passed; it refers to the service.s copied into the
            // scripts folder above.
            roboService.ScriptFile = "service.s";
            roboService.UserName = strUser;
            RoboService.SetProperty("Service Login", strUser);
            roboService.InstallService();
        }

        // Run a Robo-FTP command and also display it in the status area.
        private void RoboReportCommand(string strCommand)
        {
            // The status text is set before the command runs, so after a failure it still shows
            // the command that failed.
            if (m_txtCurrentStatus != null)
            {
                m_txtCurrentStatus.Text = strCommand;
            }
            // The true flag is passed for every reported command. The bare FTPLOGOFF calls
            // elsewhere use false and do not touch the status text.
            RoboService.RoboRunCommand(strCommand, true);
        }

        /// <summary>
        /// Creates a mail item and then tries to send it with progressively weaker transport
        /// settings. The settings that worked are saved together with the server, credentials and
        /// addresses. It either returns true or throws.
        /// </summary>
        private bool RoboSendMail(string strServer, string strUser, string strPassword, string strFrom, string strTo)
        {
            try
            {
                // Create an email notify item
                string strCommand = string.Format("CREATEMAIL 'Robo-FTP Notifications' '{0}' 'Message from Robo-FTP' 'Sample notification.' ''", strFrom);
                RoboReportCommand(strCommand);

                // Authentication switches are added only when both user and password are
                // non-empty; a user with an empty password sends without credentials.
                string strAuth = "";
                if (strUser.Length > 0 && strPassword.Length > 0)
                {
                    strAuth = string.Format(" /user='{0}' /pw='{1}'", strUser, strPassword);
                }

                // Each fallback below runs only if the previous send threw. For example, a server
                // that accepts only implicit TLS fails the first attempt, succeeds on the second,
                // and stores "/sslimp" and "465".
                strCommand = string.Format("SENDMAIL '{0}' '' '{1}'", strServer, strTo);
                try
                {
                    // Send via SMTP SSL
                    RoboReportCommand(strCommand + " /ssl /port=587" + strAuth);
                    // These properties are written only after the send returns, so the stored SSL
                    // mode and port always describe the attempt that succeeded.
                    RoboService.SetProperty("SMTP SSL", "/ssl");
                    RoboService.SetProperty("SMTP Port", "587");
                }
                catch
                {
                    try
                    {
                        // Send via SMTP SSL Implicit
                        RoboReportCommand(strCommand + " /sslimp /port=465" + strAuth);
                        RoboService.SetProperty("SMTP SSL", "/sslimp");
                        RoboService.SetProperty("SMTP Port", "465");
                    }
                    catch
                    {
                        // Third attempt: explicit SSL without a port switch. Port 25 is recorded
                        // for it.
                        try
                        {
                            // Send via SMTP SSL
                            RoboReportCommand(strCommand + " /ssl" + strAuth);
                            RoboService.SetProperty("SMTP SSL", "/ssl");
                            RoboService.SetProperty("SMTP Port", "25");
                        }
                        catch
                        {
                            // Send via SMTP with no SSL
                            RoboReportCommand(strCommand + strAuth);
                            // The last attempt has no catch of its own. If it throws, the
                            // exception leaves through the outer catch, and none of the SMTP
                            // properties below are written.
                            RoboService.SetProperty("SMTP SSL", "");
                            RoboService.SetProperty("SMTP Port", "25");
                        }
                    }
                }

                // Written only after some send succeeded, so a failed test keeps the previously
                // saved mail settings.
                RoboService.SetProperty("SMTP Server", strServer);
                RoboService.SetProperty("SMTP Username", strUser);
                RoboService.SetProperty("SMTP Password", strPassword);
                RoboService.SetProperty("SMTP To", strTo);
                RoboService.SetProperty("SMTP From", strFrom);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Logs off first so that the logon starts from no connection, reports and runs the logon,
        /// then logs off again; a logon failure throws before the final log-off.
        /// </summary>
        private void RoboTestLogonCredentials(string strServer, string strUser, string strPassword)
        {
            // Log onto FTP server
            string strCommand = string.Format("FTPLOGON '{0}' /servertype=FTPSIMP /timeout=30 /savehost", strServer);
            strCommand += string.Format(" /user='{0}' /pw='{1}' ", strUser, strPassword);
            // The user and password are embedded in single quotes inside the command text, so a
            // quote inside either value changes how the command is split.
            RoboService.RoboRunCommand("FTPLOGOFF", false);
            RoboReportCommand(strCommand);
            RoboService.RoboRunCommand("FTPLOGOFF", false);
        }

        /// <summary>
        /// Same logon pattern as the credentials test, followed by a change into /receive and a
        /// listing. Any failing command throws to the caller with the session possibly still logged
        /// on.
        /// </summary>
        private void RoboTestDirectoryListing(string strServer, string strUser, string strPassword)
        {
            // Log onto FTP server
            string strCommand = string.Format("FTPLOGON '{0}' /servertype=FTPSIMP /timeout=30 /savehost", strServer);
            strCommand += string.Format(" /user='{0}' /pw='{1}' ", strUser, strPassword);
            RoboService.RoboRunCommand("FTPLOGOFF", false);
            RoboReportCommand(strCommand);

            // Get directory listing
            RoboReportCommand("FTPCD '/receive'");
            // The listing result is not read back; the test passes as long as no command throws.
            RoboReportCommand("FTPLIST");

            RoboService.RoboRunCommand("FTPLOGOFF", false);
        }

        /// <summary>
        /// Writes a self-addressed file, uploads it to /send, then waits for a file to appear in
        /// /receive and downloads it. It either returns true or throws.
        /// </summary>
        private bool RoboTestLoopback(string strServer, string strUser, string strPassword, string strIDQualifier, string strEDIAddress)
        {
            // The temp file is created before the try block, so the finally below deletes it
            // whether the logon or upload succeeds or fails.
            string strEDITemp = CreateEDILoopbackFile(strIDQualifier, strEDIAddress);

            try
            {
                // Log onto FTP server
                string strCommand = string.Format("FTPLOGON '{0}' /servertype=FTPSIMP /timeout=30 /savehost", strServer);
                strCommand += string.Format(" /user='{0}' /pw='{1}' ", strUser, strPassword);
                // Logs off any earlier connection so that the logon below opens a new one.
                RoboService.RoboRunCommand("FTPLOGOFF", false);
                RoboReportCommand(strCommand);

                // Upload the EDI file to the /send folder
                RoboReportCommand("FTPCD '/send'");
                RoboReportCommand("SENDFILE '" + strEDITemp + "' /nostatus");
            }
            finally
            {
                // Delete it from source, also when the logon or upload failed
                System.IO.File.Delete(strEDITemp);
            }

            // Download the file from the /receive folder and then delete it from the server.
            RoboReportCommand("FTPCD '/receive'");
            // Waits up to the 60-second timeout for any file to appear in /receive before RCVFILE
            // downloads it; a timeout throws to the caller.
            RoboReportCommand("GETSITEFILE '*' /timeout=60");
            RoboReportCommand("RCVFILE '*' /nostatus");

            // Skipped if the receive steps throw; the next test's leading FTPLOGOFF then runs
            // against that leftover connection.
            RoboService.RoboRunCommand("FTPLOGOFF", false);

            return true;
        }

        /// <summary>
        /// Long-running steps call this before working; the callers return with
        /// m_Wizard.PreviousPage afterwards.
        /// </summary>
        private void ShowProcessingPage()
        {
            m_Wizard.NextPageByName("wizardPageProcessing");
        }


        // Credentials -> Next
        private void wizardPageCredentials_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Both fields are required; the password is saved in plain form through SetProperty
            // below.
            if (textBoxCredentials_Username.Text.Length == 0 || textBoxCredentials_Password.Password.Length == 0)
            {
                MessageBox.Show(this, "Required field missing.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
                return;
            }
            // Once the user passes this page, these saved values are the credentials the loopback
            // tests read back, rather than the text boxes.
            RoboService.SetProperty("Logon Username", textBoxCredentials_Username.Text);
            RoboService.SetProperty("Logon Detail", textBoxCredentials_Password.Password);

            // The old pre-prod server is retired.  Only use production.
            RoboService.SetProperty("Logon Server", m_strProd);
        }

        // Entering Credentials page
        private void wizardPageCredentials_Initialized(object sender, EventArgs e)
        {
            // Loads the saved logon into the controls and hides the log button and the result text
            // until a test has run. Hidden keeps their layout space, so the page does not shift
            // when they appear.
            TextBox textBoxLogonUser = this.FindName("textBoxCredentials_Username") as TextBox;
            PasswordBox passwordBoxLogonDetail = this.FindName("textBoxCredentials_Password") as PasswordBox;
            Button buttonShowLog = this.FindName("buttonCredentials_ShowLog") as Button;
            TextBlock textBlockTestResults = this.FindName("TestConnectionResults") as TextBlock;
            textBoxLogonUser.Text = RoboService.GetProperty("Logon Username");
            passwordBoxLogonDetail.Password = RoboService.GetProperty("Logon Detail");
            buttonShowLog.Visibility = Visibility.Hidden;
            textBlockTestResults.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Same checks and flow as the production test, but against m_strPreProd.
        /// </summary>
        private void buttonCredentials_TestPreConnection_Click(object sender, RoutedEventArgs e)
        {
            if (textBoxCredentials_Username.Text.Length == 0 || textBoxCredentials_Password.Password.Length == 0)
            {
                MessageBox.Show(this, "Required field missing.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Moves to the processing page so that the status text shows each command while the
            // test runs, then PreviousPage returns to the credentials page.
            ShowProcessingPage();
            try
            {
                RoboTestDirectoryListing(m_strPreProd, textBoxCredentials_Username.Text, textBoxCredentials_Password.Password);
                TestConnectionResults.Text = "Success!  Robo-FTP was able to connect and retrieve a directory listing from the Ralrotra server.";
            }
            catch (Exception ex)
            {
                TestConnectionResults.Text = "Error: " + ex.Message;
            }
            // Runs after both success and failure; the result text is shown in either case.
            m_Wizard.PreviousPage();
            TestConnectionScroll.Visibility = Visibility.Visible;
            TestConnectionResults.Visibility = Visibility.Visible;
            buttonCredentials_ShowLog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Validates the fields, runs the listing test against m_strProd, and shows the result on
        /// the credentials page.
        /// </summary>
        private void buttonCredentials_TestProdConnection_Click(object sender, RoutedEventArgs e)
        {
            if (textBoxCredentials_Username.Text.Length == 0 || textBoxCredentials_Password.Password.Length == 0)
            {
                MessageBox.Show(this, "Required field missing.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ShowProcessingPage();
            try
            {
                this.RoboTestDirectoryListing(m_strProd, textBoxCredentials_Username.Text, textBoxCredentials_Password.Password);
                TestConnectionResults.Text = "Success!  Robo-FTP was able to connect and retrieve a directory listing from the Ralrotra server.";
            }
            catch (Exception ex)
            {
                TestConnectionResults.Text = "Error: " + ex.Message;
                TestConnectionResults.Visibility = Visibility.Visible;
            }
            m_Wizard.PreviousPage();
            TestConnectionScroll.Visibility = Visibility.Visible;
            TestConnectionResults.Visibility = Visibility.Visible;
            buttonCredentials_ShowLog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the client's debug log in Notepad if the file exists; otherwise nothing happens
        /// and no message is shown.
        /// </summary>
        private void buttonCredentials_ShowLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strInstallFolder = RoboService.InstallFolder;
                if (strInstallFolder.Length > 0)
                {
                    // The log's full path is fixed relative to the install folder; the final
                    // "Debug" is the file name itself.
                    string strPath = strInstallFolder + "\\ProgramData\\Debug\\Debug";
                    if (System.IO.File.Exists(strPath))
                    {
                        string strExe = "notepad.exe";
                        string strArgs = "\"" + strPath + "\"";
                        Process.Start(strExe, strArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Entering Folders page
        private void wizardPageFolders_Loaded(object sender, EventArgs e)
        {
            // Each folder prefers the saved value and otherwise uses a default under the install
            // folder, creating it if needed.
            string strInstallFolder = RoboService.InstallFolder;

            textBoxUploadFolder.Text = RoboService.GetProperty("Upload Folder");
            // An empty or stale saved path fails this check. If the install folder is also
            // unknown, the invalid text is left in place and the commit rejects it.
            if (System.IO.Directory.Exists(textBoxUploadFolder.Text) == false)
            {
                // Invalid folder, use default folder
                if (strInstallFolder.Length > 0)
                {
                    string strPath = strInstallFolder + "\\ProgramData\\Ralrotra\\outbox";
                    if (!System.IO.Directory.Exists(strPath))
                    {
                        // CreateDirectory is not wrapped in a try, so a failure here propagates
                        // out of the Loaded handler.
                        System.IO.Directory.CreateDirectory(strPath);
                    }
                    textBoxUploadFolder.Text = strPath;
                }
            }

            // Same fallback as the upload folder, with an inbox folder as the default.
            textBoxDownloadFolder.Text = RoboService.GetProperty("Download Folder");
            if (System.IO.Directory.Exists(textBoxDownloadFolder.Text) == false)
            {
                // Invalid folder, use default folder
                if (strInstallFolder.Length > 0)
                {
                    string strPath = strInstallFolder + "\\ProgramData\\Ralrotra\\inbox";
                    if (!System.IO.Directory.Exists(strPath))
                    {
                        System.IO.Directory.CreateDirectory(strPath);
                    }
                    textBoxDownloadFolder.Text = strPath;
                }
            }
        }

        // Folders -> Next
        private void wizardPageFolders_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Both folders must already exist; nothing is saved unless both pass.
            if (!System.IO.Directory.Exists(textBoxUploadFolder.Text))
            {
                MessageBox.Show(this, "Invalid upload path.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
                return;
            }
            if (!System.IO.Directory.Exists(textBoxDownloadFolder.Text))
            {
                MessageBox.Show(this, "Invalid download path.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
                return;
            }
            // Download Folder saved here is what the archive page later uses to build its default
            // "sent" folder.
            RoboService.SetProperty("Upload Folder", textBoxUploadFolder.Text);
            RoboService.SetProperty("Download Folder", textBoxDownloadFolder.Text);
        }

        /// <summary>
        /// Opens the WinForms folder dialog starting at the current path when that path exists. It
        /// returns the chosen folder, or the unchanged currentPath when the user cancels.
        /// </summary>
        private string browseFolder(string currentPath)
        {
            System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
            fb.RootFolder = System.Environment.SpecialFolder.MyComputer;
            if (System.IO.Directory.Exists(currentPath))
            {
                fb.SelectedPath = currentPath;
            }
            if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return fb.SelectedPath;
            }

            return currentPath;
        }

        private void buttonFolders_BrowseUpload_Click(object sender, RoutedEventArgs e)
        {
            textBoxUploadFolder.Text = browseFolder(textBoxUploadFolder.Text);
        }

        private void buttonFolders_BrowseDownload_Click(object sender, RoutedEventArgs e)
        {
            textBoxDownloadFolder.Text = browseFolder(textBoxDownloadFolder.Text);
        }

        // Entering Archive Uploads page
        private void wizardPageArchiveUploads_Loaded(object sender, EventArgs e)
        {
            // Yes is selected when the saved archive path is non-blank after trimming. An empty
            // saved path, as written by choosing No, selects No.
            this.textBoxArchiveFolder.Text = RoboService.GetProperty("Archive Folder");
            if (this.textBoxArchiveFolder.Text.Trim().Length > 0)
            {
                ArchiveYes.IsChecked = true;
                ArchiveNo.IsChecked = false;
            }
            else
            {
                ArchiveYes.IsChecked = false;
                ArchiveNo.IsChecked = true;
            }
        }

        // Archive Uploads -> Next
        private void wizardPageArchiveUploads_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // With Yes the folder must already exist; with No the text is cleared so that an empty
            // path is saved, which Loaded reads back as No.
            if (ArchiveYes.IsChecked == true)
            {
                if (!System.IO.Directory.Exists(this.textBoxArchiveFolder.Text))
                {
                    MessageBox.Show(this, "Invalid archive path.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                this.textBoxArchiveFolder.Text = "";
            }

            RoboService.SetProperty("Archive Folder", this.textBoxArchiveFolder.Text);
        }

        private void buttonArchiveUploads_BrowseArchive_Click(object sender, RoutedEventArgs e)
        {
            this.textBoxArchiveFolder.Text = this.browseFolder(this.textBoxArchiveFolder.Text);
        }

        /// <summary>
        /// Choosing Yes fills in a default folder straight away if none has been saved.
        /// </summary>
        private void rdoArchiveUploads_ArchiveYes_Click(object sender, RoutedEventArgs e)
        {
            this.setArchiveUploads_ArchiveFolder();
        }

        /// <summary>
        /// Uses the saved archive folder if there is one. Otherwise it builds and creates a "sent"
        /// subfolder of the saved download folder; for example "C:\data\inbox" becomes
        /// "C:\data\inbox\sent".
        /// </summary>
        private void setArchiveUploads_ArchiveFolder()
        {
            this.textBoxArchiveFolder.Text = RoboService.GetProperty("Archive Folder");
            if (this.textBoxArchiveFolder.Text.Length == 0)
            {
                // Reads the saved property rather than the folder text box, so this default
                // depends on the Folders page having been committed first.
                string strFolder = RoboService.GetProperty("Download Folder");
                if (System.IO.Directory.Exists(strFolder))
                {
                    // If the download folder does not exist, the text box is left empty and the
                    // commit rejects Yes until a folder is chosen.
                    strFolder += "\\sent";
                    if (!System.IO.Directory.Exists(strFolder))
                    {
                        System.IO.Directory.CreateDirectory(strFolder);
                    }
                    this.textBoxArchiveFolder.Text = strFolder;
                }
            }
        }

        // Entering Use Routing page
        private void wizardPageUseQuoteRouting_Loaded(object sender, EventArgs e)
        {
            // Only "true", in any letter case, selects Yes; any other saved value, including
            // empty, selects No.
            RadioButton rdoYes = this.FindName("QuoteRoutingYes") as RadioButton;
            RadioButton rdoNo = this.FindName("QuoteRoutingNo") as RadioButton;
            string strEnabled = RoboService.GetProperty("Use Routing");
            if (strEnabled.Equals("true", StringComparison.CurrentCultureIgnoreCase))
            {
                rdoYes.IsChecked = true;
                rdoNo.IsChecked = false;
            }
            else
            {
                rdoYes.IsChecked = false;
                rdoNo.IsChecked = true;
            }
        }

        // Use Routing -> Next
        private void wizardPageUseQuoteRouting_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Skips this commit while another handler's jump or processing step is under way; the
            // flag is cleared so the next commit runs normally.
            if (m_WorkaroundBugFlag)
            {
                m_WorkaroundBugFlag = false;
                return;
            }
            // Yes saves the flag and lets the wizard continue to the routing page as usual.
            RadioButton rdoUse = this.FindName("QuoteRoutingYes") as RadioButton;
            if (rdoUse.IsChecked == true)
            {
                RoboService.SetProperty("Use Routing", "true");
            }
            else
            {
                RoboService.SetProperty("Use Routing", "false");

                // No saves the flag, sets the shared flag, jumps straight to the Use Email page,
                // and cancels this commit so the wizard does not also advance to the routing page.
                m_WorkaroundBugFlag = true;
                m_Wizard.NextPageByName("wizardPageUseEmail");
                e.Cancel = true;
            }
        }

        // Entering Routing page
        private void wizardPageQuoteRouting_Loaded(object sender, EventArgs e)
        {
            // Fills the five routing fields from their saved properties.
            TextBox textBoxRoutingFrom = this.FindName("textboxRoutingFrom") as TextBox;
            TextBox textBoxRoutingTo = this.FindName("textboxRoutingTo") as TextBox;
            TextBox textBoxRoutingDocType = this.FindName("textboxRoutingDocType") as TextBox;
            TextBox textBoxRoutingFormat = this.FindName("textboxRoutingFormat") as TextBox;
            TextBox textBoxRoutingStdVersion = this.FindName("textboxRoutingStdVersion") as TextBox;
            textBoxRoutingFrom.Text = RoboService.GetProperty("Routing From");
            textBoxRoutingTo.Text = RoboService.GetProperty("Routing To");
            textBoxRoutingDocType.Text = RoboService.GetProperty("Routing DocType");
            textBoxRoutingFormat.Text = RoboService.GetProperty("Routing Format");
            textBoxRoutingStdVersion.Text = RoboService.GetProperty("Routing StdVersion");
        }

        // Routing -> Next
        private void wizardPageQuoteRouting_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            TextBox textBoxRoutingFrom = this.FindName("textboxRoutingFrom") as TextBox;
            TextBox textBoxRoutingTo = this.FindName("textboxRoutingTo") as TextBox;
            TextBox textBoxRoutingDocType = this.FindName("textboxRoutingDocType") as TextBox;
            TextBox textBoxRoutingFormat = this.FindName("textboxRoutingFormat") as TextBox;
            TextBox textBoxRoutingStdVersion = this.FindName("textboxRoutingStdVersion") as TextBox;
            // Trimmed values are written back to the boxes, so the user sees exactly what is
            // saved.
            textBoxRoutingFrom.Text = textBoxRoutingFrom.Text.Trim();
            textBoxRoutingTo.Text = textBoxRoutingTo.Text.Trim();
            textBoxRoutingDocType.Text = textBoxRoutingDocType.Text.Trim();
            textBoxRoutingFormat.Text = textBoxRoutingFormat.Text.Trim();
            textBoxRoutingStdVersion.Text = textBoxRoutingStdVersion.Text.Trim();
            // All five fields are required after trimming; a field holding only spaces counts as
            // missing.
            if (textBoxRoutingFrom.Text.Length == 0 || textBoxRoutingTo.Text.Length == 0 || textBoxRoutingDocType.Text.Length == 0
                || textBoxRoutingFormat.Text.Length == 0 || textBoxRoutingStdVersion.Text.Length == 0)
            {
                MessageBox.Show(this, "Required field missing.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
                return;
            }
            // Saved only after every field has passed validation, so a failed commit leaves all
            // five earlier values untouched.
            RoboService.SetProperty("Routing From", textBoxRoutingFrom.Text);
            RoboService.SetProperty("Routing To", textBoxRoutingTo.Text);
            RoboService.SetProperty("Routing DocType", textBoxRoutingDocType.Text);
            RoboService.SetProperty("Routing Format", textBoxRoutingFormat.Text);
            RoboService.SetProperty("Routing StdVersion", textBoxRoutingStdVersion.Text);
        }


        // Entering Use Email page
        private void wizardPageUseEmail_Loaded(object sender, EventArgs e)
        {
            // Same rule as the routing question: only a case-insensitive "true" selects Yes.
            string strEnabled = RoboService.GetProperty("Use Email");
            if (strEnabled.Equals("true", StringComparison.CurrentCultureIgnoreCase))
            {
                this.UseEmailYes.IsChecked = true;
                this.UseEmailNo.IsChecked = false;
            }
            else
            {
                this.UseEmailYes.IsChecked = false;
                this.UseEmailNo.IsChecked = true;
            }
        }

        // Use Email -> Next
        private void wizardPageUseEmail_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Skips this commit when it runs while the shared flag is set, and clears the flag.
            if (this.m_WorkaroundBugFlag)
            {
                this.m_WorkaroundBugFlag = false;
                return;
            }
            if (this.UseEmailYes.IsChecked == true)
            {
                RoboService.SetProperty("Use Email", "true");
            }
            else
            {
                // No skips the mail settings page: it sets the flag, jumps to the loopback page
                // and cancels the normal advance.
                RoboService.SetProperty("Use Email", "false");

                m_WorkaroundBugFlag = true;
                this.m_Wizard.NextPageByName("wizardPageLoopBack");
                e.Cancel = true;
            }
        }

        // Entering Email page
        private void wizardPageEmail_Initialized(object sender, EventArgs e)
        {
            // Both password boxes get the saved password, so Verify matches until the user edits
            // one of them.
            TextBox textBoxSMTPTo = this.FindName("textBoxSMTPTo") as TextBox;
            TextBox textBoxSMTPFrom = this.FindName("textBoxSMTPFrom") as TextBox;
            TextBox textBoxSMTPServer = this.FindName("textBoxSMTPServer") as TextBox;
            TextBox textBoxSMTPUsername = this.FindName("textBoxSMTPUsername") as TextBox;
            PasswordBox passwordBoxSMTPPassword = this.FindName("textBoxSMTPPassword") as PasswordBox;
            PasswordBox passwordBoxSMTPPasswordVerify = this.FindName("textBoxSMTPVerify") as PasswordBox;
            textBoxSMTPTo.Text = RoboService.GetProperty("SMTP To");
            textBoxSMTPFrom.Text = RoboService.GetProperty("SMTP From");
            textBoxSMTPServer.Text = RoboService.GetProperty("SMTP Server");
            textBoxSMTPUsername.Text = RoboService.GetProperty("SMTP Username");
            string strSMTPPassword = RoboService.GetProperty("SMTP Password");
            passwordBoxSMTPPassword.Password = strSMTPPassword;
            passwordBoxSMTPPasswordVerify.Password = strSMTPPassword;
        }

        // Email -> Next
        private void wizardPageEmail_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Returns early while the flag is set, which happens when this handler runs during its
            // own processing step or after the Use Email page's jump.
            if (this.m_WorkaroundBugFlag)
            {
                this.m_WorkaroundBugFlag = false;
                return;
            }
            // Passwords are not trimmed, because leading or trailing spaces may be part of them.
            this.textBoxSMTPTo.Text = this.textBoxSMTPTo.Text.Trim();
            this.textBoxSMTPFrom.Text = this.textBoxSMTPFrom.Text.Trim();
            this.textBoxSMTPServer.Text = this.textBoxSMTPServer.Text.Trim();
            this.textBoxSMTPUsername.Text = this.textBoxSMTPUsername.Text.Trim();
            // To, From and Server are required; the SMTP username is optional, and RoboSendMail
            // sends without credentials when it or the password is empty.
            if (this.textBoxSMTPTo.Text.Length == 0 || this.textBoxSMTPFrom.Text.Length == 0 || this.textBoxSMTPServer.Text.Length == 0)
            {
                MessageBox.Show(this, "Required field missing.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
                return;
            }
            // An empty password and an empty Verify also count as a match.
            if (this.textBoxSMTPPassword.Password != this.textBoxSMTPVerify.Password)
            {
                MessageBox.Show(this, "Password and Verify must match.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
                return;
            }
            // Set before leaving the page, so any commit raised during the move to the processing
            // page and back returns early.
            m_WorkaroundBugFlag = true;

            ShowProcessingPage();
            try
            {
                // A successful send saves all the mail settings inside RoboSendMail; a failure
                // leaves the previously saved ones in place.
                RoboSendMail(this.textBoxSMTPServer.Text, this.textBoxSMTPUsername.Text, this.textBoxSMTPPassword.Password,
                    this.textBoxSMTPFrom.Text, this.textBoxSMTPTo.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Email setup failed\r\n" + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                // Keeps the user on the mail page after a failed test mail.
                e.Cancel = true;
            }
            // Returns to the mail page in both cases, and the flag is cleared only after that
            // return so the next commit runs normally.
            m_Wizard.PreviousPage();
            m_WorkaroundBugFlag = false;
        }


        // Entering Loopback page
        private void wizardPageLoopBack_Initialized(object sender, EventArgs e)
        {
            // Loads the saved address and qualifier into the loopback page's boxes.
            TextBox textBoxEDIAddress = this.FindName("textBoxEDIAddress") as TextBox;
            textBoxEDIAddress.Text = RoboService.GetProperty("EDI Address");
            TextBox textBoxIDQualifier = this.FindName("textBoxIDQualifier") as TextBox;
            textBoxIDQualifier.Text = RoboService.GetProperty("ID Qualifier");
        }

        // Loopback -> Next
        private void wizardPageLoopBack_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Saved without validation; format problems show up only when a loopback test runs.
            RoboService.SetProperty("EDI Address", textBoxEDIAddress.Text);
            RoboService.SetProperty("ID Qualifier", textBoxIDQualifier.Text);
        }

        /// <summary>
        /// Saves the current address and qualifier first, so they are kept even if the user never
        /// commits the page, then runs the loopback test against m_strPreProd.
        /// </summary>
        private void buttonLoopBack_TestPreLoopBack_Click(object sender, RoutedEventArgs e)
        {
            // The logon comes from the values saved by the credentials commit, not from that
            // page's text boxes.
            string strUser = RoboService.GetProperty("Logon Username");
            string strPassword = RoboService.GetProperty("Logon Detail");
            RoboService.SetProperty("EDI Address", textBoxEDIAddress.Text);
            RoboService.SetProperty("ID Qualifier", textBoxIDQualifier.Text);

            ShowProcessingPage();
            try
            {
                // The typed address is used as the ID and padded into the 15-character field by
                // CreateEDILoopbackFile.
                RoboTestLoopback(m_strPreProd, strUser, strPassword, textBoxIDQualifier.Text, textBoxEDIAddress.Text);
                MessageBox.Show(this, "Success!", "PreProd Loopback Test", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Loopback test failed\r\n" + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            m_Wizard.PreviousPage();
        }

        /// <summary>
        /// Same as the pre-production test, but against m_strProd and with a different message
        /// caption.
        /// </summary>
        private void buttonLoopBack_TestProdLoopBack_Click(object sender, RoutedEventArgs e)
        {
            string strUser = RoboService.GetProperty("Logon Username");
            string strPassword = RoboService.GetProperty("Logon Detail");
            RoboService.SetProperty("EDI Address", textBoxEDIAddress.Text);
            RoboService.SetProperty("ID Qualifier", textBoxIDQualifier.Text);

            ShowProcessingPage();
            try
            {
                RoboTestLoopback(m_strProd, strUser, strPassword, textBoxIDQualifier.Text, textBoxEDIAddress.Text);
                MessageBox.Show(this, "Success!", "Production Loopback Test", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Loopback test failed\r\n" + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            m_Wizard.PreviousPage();
        }


        /// <summary>
        /// A saved service login selects the named-account option and fills both password boxes.
        /// Otherwise Local System is selected, and its Checked handler hides the account fields.
        /// </summary>
        private void wizardPageInstallService_Initialized(object sender, EventArgs e)
        {
            RadioButton rdoAuthLocalSystem = this.FindName("rbInstallService_AuthLocalSystem") as RadioButton;
            RadioButton rdoAuthUsername = this.FindName("rbInstallService_AuthUsername") as RadioButton;
            TextBox textServiceUser = this.FindName("textBoxServiceUser") as TextBox;
            PasswordBox passwordServicePassword = this.FindName("passwordBoxService") as PasswordBox;
            PasswordBox passwordServiceVerify = this.FindName("passwordBoxServiceVerify") as PasswordBox;
            textServiceUser.Text = RoboService.GetProperty("Service Login");
            if (textServiceUser.Text.Length > 0)
            {
                rdoAuthUsername.IsChecked = true;
                passwordServicePassword.Password = RoboService.GetProperty("Service Detail");
                passwordServiceVerify.Password = passwordServicePassword.Password;
            }
            else
            {
                rdoAuthLocalSystem.IsChecked = true;
            }
        }

        // Install Service -> Next
        private void wizardPageInstallService_Commit(object sender, WizardPageConfirmEventArgs e)
        {
            // Returns early while the shared flag is set, including when this handler runs during
            // its own processing step.
            if (m_WorkaroundBugFlag)
            {
                m_WorkaroundBugFlag = false;
                return;
            }
            // Empty values stand for Local System and are passed through unchanged when that
            // option is chosen.
            string strUser = "";
            string strPassword = "";
            // The account, password and match checks apply only to the named-account option.
            if (this.rbInstallService_AuthUsername.IsChecked == true)
            {
                if (this.textBoxServiceUser.Text.Length == 0 || this.passwordBoxService.Password.Length == 0)
                {
                    MessageBox.Show(this, "Required field missing.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                    return;
                }
                if (this.passwordBoxService.Password != this.passwordBoxServiceVerify.Password)
                {
                    MessageBox.Show(this, "Password and Verify must match.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                    return;
                }
                strUser = this.textBoxServiceUser.Text;
                strPassword = this.passwordBoxService.Password;
            }
            // Set before moving to the processing page and cleared after returning, so any nested
            // commit in between does nothing.
            m_WorkaroundBugFlag = true;

            ShowProcessingPage();
            try
            {
                // A failure here can happen after the old service has already been removed.
                InstallRoboService(strUser, strPassword);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Service installation failed\r\n" + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
            }

            // Returns to this page whether or not the install succeeded; a failure also sets
            // e.Cancel.
            m_Wizard.PreviousPage();
            m_WorkaroundBugFlag = false;
        }

        /// <summary>
        /// Hidden keeps the account fields' layout space, so switching options does not move the
        /// rest of the page.
        /// </summary>
        private void rbInstallService_AuthLocalSystem_Checked(object sender, RoutedEventArgs e)
        {
            wrapPanelAuthUser.Visibility = Visibility.Hidden;
        }

        private void rbInstallService_AuthUsername_Checked(object sender, RoutedEventArgs e)
        {
            wrapPanelAuthUser.Visibility = Visibility.Visible;
        }
    }
}
