using System;
using ROBOFTPAUTOMATIONLib;

namespace RoboServiceWizard
{
    /// <summary>
    /// The wizard's link to the host FTP client through its automation library: one shared session, the settings that the host
    /// keeps for the wizard and the service's script, and the host's Windows service of one name.
    /// </summary>
    public class RoboService
    {
        #region Private Data Members

        static AutomationSession s_Session = null;
        string m_strServiceName;

        #endregion

        public RoboService(string strServiceName)
        {
            m_strServiceName = strServiceName;
            Description = "";
            UserName = "";
            Password = "";
            ScriptFile = "";
        }

        public string Description { get; set; }

        /// <summary>
        /// The account the service runs as; "" for Local System.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The script's file name under InstallFolder\ProgramData\Scripts\.
        /// </summary>
        public string ScriptFile { get; set; }

        /// <summary>
        /// The host's install folder, or "" when it is not installed.
        /// </summary>
        public static string InstallFolder
        {
            get
            {
                AutomationSession session = SessionIfInstalled();
                return session == null ? "" : session.InstallFolder;
            }
        }

        /// <summary>
        /// The host's version, such as 3.9, or "" when it is not installed.
        /// </summary>
        public static string InstallVersion
        {
            get
            {
                AutomationSession session = SessionIfInstalled();
                return session == null ? "" : session.Version;
            }
        }

        /// <summary>
        /// Ends the shared session, if one is open; the next call starts a fresh one.
        /// </summary>
        public static void RoboEndSession()
        {
            s_Session = null;
        }

        /// <summary>
        /// Runs one script command.  A failure throws the host's error text when bThrow is true and is passed over otherwise.
        /// </summary>
        public static void RoboRunCommand(string strCommand, bool bThrow)
        {
            AutomationSession session = Session();
            if (session.RunCommand(strCommand) != 0 && bThrow)
            {
                throw new Exception(session.LastError);
            }
        }

        /// <summary>
        /// A saved setting, or "" when it was never set or the host is not installed.
        /// </summary>
        public static string GetProperty(string strName)
        {
            AutomationSession session = SessionIfInstalled();
            return session == null ? "" : session.GetSetting(strName);
        }

        public static void SetProperty(string strName, string strValue)
        {
            Session().SetSetting(strName, strValue);
        }

        /// <summary>
        /// Removes the service, if it is installed.
        /// </summary>
        public void RemoveService()
        {
            Session().RemoveService(m_strServiceName);
        }

        /// <summary>
        /// Installs the service to run ScriptFile as UserName, or as Local System when UserName is "".
        /// </summary>
        public void InstallService()
        {
            Session().InstallService(m_strServiceName, Description, UserName, Password, ScriptFile);
        }

        // The shared session, started on first use.
        private static AutomationSession Session()
        {
            if (s_Session == null)
            {
                s_Session = new AutomationSession();
            }
            return s_Session;
        }

        // The shared session, or null when the host is not installed.
        private static AutomationSession SessionIfInstalled()
        {
            try
            {
                return Session();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
