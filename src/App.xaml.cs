using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RoboServiceWizard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Handles UI exceptions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so WPF still treats the exception as unhandled once the box
            // closes; ToString includes the stack trace.
            MessageBox.Show(e.Exception.ToString());
        }

        /// <summary>
        /// MainWindow
        /// </summary>
        public static global::RoboServiceWizard.MainWindow s_MainWindow;
    }

}
