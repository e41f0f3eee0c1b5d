// Stand-in for the host FTP client's automation library, since the host program can't be had here: written from
// what RoboService needs of it. The host counts as installed when the environment variables
// ROBOFTPAUTOMATION_INSTALLFOLDER and ROBOFTPAUTOMATION_VERSION name its install folder and version. It keeps the
// settings and services in plain text files there, checks each script command and logs it, and makes no connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ROBOFTPAUTOMATIONLib
{
    /// <summary>
    /// One automation session with the host.
    /// </summary>
    public class AutomationSession
    {
        #region Private Data Members

        bool m_bLoggedOn = false;
        bool m_bMailCreated = false;

        #endregion

        /// <summary>
        /// Starts a session; throws, as an unregistered COM class does, when the host is not installed.
        /// </summary>
        public AutomationSession()
        {
            InstallFolder = Environment.GetEnvironmentVariable("ROBOFTPAUTOMATION_INSTALLFOLDER") ?? "";
            Version = Environment.GetEnvironmentVariable("ROBOFTPAUTOMATION_VERSION") ?? "";
            if (InstallFolder.Length == 0 || Version.Length == 0)
            {
                throw new COMException("Class not registered", unchecked((int)0x80040154));
            }
            Directory.CreateDirectory(InstallFolder);
        }

        public string InstallFolder { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// The error text of the last command that failed.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Runs one script command; returns 0 on success, else 1 with the error text in LastError.
        /// </summary>
        public int RunCommand(string strCommand)
        {
            string[] parts = strCommand.Trim().Split(new char[] { ' ' }, 2);
            string strWord = parts[0].ToUpperInvariant();
            string strError = Refusal(strWord, parts.Length > 1 ? parts[1].Trim() : "");

            string strLog = Path.Combine(InstallFolder, "ProgramData", "Debug");
            Directory.CreateDirectory(strLog);
            File.AppendAllText(Path.Combine(strLog, "Debug"),
                DateTime.Now.ToString("s") + " " + strWord + ": " + (strError ?? "OK") + Environment.NewLine);

            LastError = strError ?? "";
            return strError == null ? 0 : 1;
        }

        /// <summary>
        /// A setting, or "" when it was never set.
        /// </summary>
        public string GetSetting(string strName)
        {
            string strValue;
            return ReadSettings().TryGetValue(strName, out strValue) ? strValue : "";
        }

        public void SetSetting(string strName, string strValue)
        {
            Dictionary<string, string> settings = ReadSettings();
            settings[strName] = strValue;
            File.WriteAllLines(SettingsFile, settings.Select(s => s.Key + "=" + s.Value));
        }

        /// <summary>
        /// Installs a service that runs strScriptFile from ProgramData\Scripts, as strUserName or, when that is "",
        /// as LocalSystem.
        /// </summary>
        public void InstallService(string strName, string strDescription, string strUserName, string strPassword, string strScriptFile)
        {
            string strScript = Path.Combine(InstallFolder, "ProgramData", "Scripts", strScriptFile);
            if (!File.Exists(strScript))
            {
                throw new COMException("Script file not found: " + strScript);
            }
            if (ReadServices().Any(s => s[0] == strName))
            {
                throw new COMException("The service " + strName + " already exists.");
            }
            string strAccount = strUserName.Length > 0 ? strUserName : "LocalSystem";
            File.AppendAllText(ServicesFile,
                string.Join("\t", strName, strDescription, strAccount, strPassword, strScript) + Environment.NewLine);
        }

        /// <summary>
        /// Removes the service of that name, if one is installed.
        /// </summary>
        public void RemoveService(string strName)
        {
            File.WriteAllLines(ServicesFile, ReadServices().Where(s => s[0] != strName).Select(s => string.Join("\t", s)));
        }

        private string SettingsFile
        {
            get { return Path.Combine(InstallFolder, "Settings.txt"); }
        }

        private string ServicesFile
        {
            get { return Path.Combine(InstallFolder, "Services.txt"); }
        }

        private Dictionary<string, string> ReadSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            if (File.Exists(SettingsFile))
            {
                foreach (string strLine in File.ReadAllLines(SettingsFile))
                {
                    int nEquals = strLine.IndexOf('=');
                    settings[strLine.Substring(0, nEquals)] = strLine.Substring(nEquals + 1);
                }
            }
            return settings;
        }

        private List<string[]> ReadServices()
        {
            if (!File.Exists(ServicesFile))
            {
                return new List<string[]>();
            }
            return File.ReadAllLines(ServicesFile).Select(s => s.Split('\t')).ToList();
        }

        // Checks a command against the session's state and carries it out; returns the error text, or null.
        private string Refusal(string strWord, string strArgs)
        {
            switch (strWord)
            {
                case "FTPLOGON":
                    m_bLoggedOn = true;
                    return null;
                case "FTPLOGOFF":
                case "FTPCD":
                case "FTPLIST":
                case "GETSITEFILE":
                case "RCVFILE":
                case "SENDFILE":
                    if (!m_bLoggedOn)
                    {
                        return strWord + " failed: not logged on to a site.";
                    }
                    m_bLoggedOn = strWord != "FTPLOGOFF";
                    string strFile = FirstArgument(strArgs);
                    if (strWord == "SENDFILE" && !File.Exists(strFile))
                    {
                        return "SENDFILE failed: local file not found: " + strFile;
                    }
                    return null;
                case "CREATEMAIL":
                    m_bMailCreated = true;
                    return null;
                case "SENDMAIL":
                    return m_bMailCreated ? null : "SENDMAIL failed: no CREATEMAIL before it.";
                default:
                    return "Unknown command: " + strWord;
            }
        }

        // The first argument, without the quotes around it.
        private static string FirstArgument(string strArgs)
        {
            if (strArgs.StartsWith("'") || strArgs.StartsWith("\""))
            {
                int nEnd = strArgs.IndexOf(strArgs[0], 1);
                return nEnd < 0 ? strArgs.Substring(1) : strArgs.Substring(1, nEnd - 1);
            }
            return strArgs.Split(' ')[0];
        }
    }
}
