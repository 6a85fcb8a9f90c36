/*
 * Shows modal WPF message boxes with a single OK button, using the information (Asterisk) icon for
 * messages and the error (Hand) icon for errors.
 */
using System.Windows;

namespace ValtaLor.T4RDock.Services
{
    public class MessageService : IMessageService
    {
        public void ShowMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void ShowError(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
