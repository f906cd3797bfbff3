/*
 * Window shown while a server connection is lost, displaying the server address and a status
 * message that switches between the reconnecting text and the timeout text. The owner creates it
 * with a close callback and can set IsTimeout later to change the message. The button closes the
 * window and then runs the callback.
 */
using System;
using System.Windows;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// Interaction logic for ConnectionErrorDialog.xaml
    /// </summary>
    public partial class ConnectionErrorDialog : Window
    {
        private bool isTimeout = false;
        private string serverAddress = "";
        private readonly Action close;

        public string ServerAddress => serverAddress;

        public bool IsTimeout
        {
            get => isTimeout;
            set
            {
                isTimeout = value;
                // Clearing and resetting DataContext forces every binding to reread Message, since
                // the shown code raises no property change notification.
                this.DataContext = null;
                this.DataContext = this;
            }
        }

        public string Message => isTimeout ? Properties.Resources.ConnectionErrorDialog_TimeoutDetected : Properties.Resources.ConnectionErrorDialog_TryingToReconnect;

        public ConnectionErrorDialog(string serverAddress, Action closeAction)
        {
            this.DataContext = this;

            this.serverAddress = serverAddress;
            close = closeAction;
            InitializeComponent();
        }

        /// <summary>
        /// closeAction is called without a null check, so it must be supplied.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            close();
        }
    }
}
