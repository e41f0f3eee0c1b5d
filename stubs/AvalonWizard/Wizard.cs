// Stand-in for the AvalonWizard control library, which no package registry serves: a small working WPF wizard
// with only the members that the setup wizard's MainWindow uses, written from those callers.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace AvalonWizard
{
    /// <summary>
    /// Looks of the wizard; the stand-in keeps the value and has one look.
    /// </summary>
    public enum WizardStyle
    {
        RightStyle1
    }

    /// <summary>
    /// Arguments of a page's Commit: set Cancel to stay on the page.
    /// </summary>
    public class WizardPageConfirmEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// One page of the wizard.
    /// </summary>
    public class WizardPage : ContentControl
    {
        /// <summary>
        /// Whether the Next button is enabled while this page shows.
        /// </summary>
        public static readonly DependencyProperty AllowNextProperty =
            DependencyProperty.Register("AllowNext", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));

        public bool AllowNext
        {
            get { return (bool)GetValue(AllowNextProperty); }
            set { SetValue(AllowNextProperty, value); }
        }

        /// <summary>
        /// Raised when the wizard leaves this page by Next or NextPageByName.
        /// </summary>
        public event System.EventHandler<WizardPageConfirmEventArgs> Commit;

        /// <summary>
        /// Raises Commit; returns false when a handler cancelled it.
        /// </summary>
        internal bool RaiseCommit()
        {
            WizardPageConfirmEventArgs args = new WizardPageConfirmEventArgs();
            if (Commit != null)
            {
                Commit(this, args);
            }
            return !args.Cancel;
        }
    }

    /// <summary>
    /// Shows its pages one at a time, in XAML order, above Back, Next and Cancel buttons.
    /// </summary>
    [ContentProperty("Pages")]
    public class Wizard : ContentControl
    {
        #region Private Data Members

        List<WizardPage> m_Pages = new List<WizardPage>();
        Stack<WizardPage> m_History = new Stack<WizardPage>();
        ContentControl m_PageHost = new ContentControl();
        Button m_BackButton = new Button();
        Button m_NextButton = new Button();

        #endregion

        public static readonly RoutedEvent CancelledEvent =
            EventManager.RegisterRoutedEvent("Cancelled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));
        public static readonly RoutedEvent FinishedEvent =
            EventManager.RegisterRoutedEvent("Finished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        public Wizard()
        {
            // Build the look: the page above a row of buttons
            Button buttonCancel = new Button();
            buttonCancel.Content = "Cancel";
            buttonCancel.Click += delegate { RaiseEvent(new RoutedEventArgs(CancelledEvent, this)); };
            m_BackButton.Content = "< Back";
            m_BackButton.Click += delegate { PreviousPage(); };
            m_NextButton.Click += delegate { Next(); };

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            foreach (Button button in new Button[] { m_BackButton, m_NextButton, buttonCancel })
            {
                button.MinWidth = 75;
                button.Margin = new Thickness(4, 8, 4, 8);
                buttons.Children.Add(button);
            }

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(m_PageHost);
            Content = panel;
        }

        /// <summary>
        /// The pages, in XAML order.
        /// </summary>
        public List<WizardPage> Pages
        {
            get { return m_Pages; }
        }

        public WizardPage CurrentPage { get; private set; }

        public WizardStyle WizardStyle { get; set; }

        public event RoutedEventHandler Cancelled
        {
            add { AddHandler(CancelledEvent, value); }
            remove { RemoveHandler(CancelledEvent, value); }
        }

        public event RoutedEventHandler Finished
        {
            add { AddHandler(FinishedEvent, value); }
            remove { RemoveHandler(FinishedEvent, value); }
        }

        /// <summary>
        /// Commits the current page and, unless cancelled, shows the named page.  Before any page is shown it only
        /// picks the first page to show.
        /// </summary>
        public void NextPageByName(string strName)
        {
            WizardPage page = m_Pages.Find(p => p.Name == strName);
            if (CurrentPage == null)
            {
                ShowPage(page, false);
            }
            else if (CurrentPage.RaiseCommit())
            {
                ShowPage(page, true);
            }
        }

        /// <summary>
        /// Shows the page that was left last, with no Commit.
        /// </summary>
        public void PreviousPage()
        {
            if (m_History.Count > 0)
            {
                ShowPage(m_History.Pop(), false);
            }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // Show the first page unless an Initialized handler picked one
            if (CurrentPage == null && m_Pages.Count > 0)
            {
                ShowPage(m_Pages[0], false);
            }
        }

        // Next (or Finish on the last page): commits the current page, then moves on from the page current afterwards.
        private void Next()
        {
            if (!CurrentPage.RaiseCommit())
            {
                return;
            }
            int nIndex = m_Pages.IndexOf(CurrentPage);
            if (nIndex == m_Pages.Count - 1)
            {
                RaiseEvent(new RoutedEventArgs(FinishedEvent, this));
            }
            else
            {
                ShowPage(m_Pages[nIndex + 1], true);
            }
        }

        private void ShowPage(WizardPage page, bool bRemember)
        {
            if (bRemember)
            {
                m_History.Push(CurrentPage);
            }
            CurrentPage = page;
            m_PageHost.Content = page;

            // The buttons follow the page shown
            m_BackButton.IsEnabled = m_History.Count > 0;
            m_NextButton.Content = m_Pages.IndexOf(page) == m_Pages.Count - 1 ? "Finish" : "Next >";
            m_NextButton.SetBinding(UIElement.IsEnabledProperty, new Binding("AllowNext") { Source = page });
        }
    }
}
