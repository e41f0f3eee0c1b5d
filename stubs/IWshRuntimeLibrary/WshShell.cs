// Stand-in for the shortcut part of the Windows shell's COM library IWshRuntimeLibrary, which a Linux build can't
// reference: CreateShortcut and Save write a plain text file that holds the shortcut's target, description and icon.
using System.IO;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A shortcut file.
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    /// <summary>
    /// The shell, which makes shortcuts.
    /// </summary>
    public class WshShellClass
    {
        /// <summary>
        /// Gives a shortcut that Save writes at strPathLink.
        /// </summary>
        public object CreateShortcut(string strPathLink)
        {
            return new WshShortcut(strPathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        string m_strPathLink;

        public WshShortcut(string strPathLink)
        {
            m_strPathLink = strPathLink;
        }

        public string TargetPath { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(m_strPathLink, new string[] { "[Shortcut]", "TargetPath=" + TargetPath,
                "Description=" + Description, "IconLocation=" + IconLocation });
        }
    }
}
