using System.Windows;

namespace Quavoria.Project
{
    /// <summary>
    /// Shows a message to the user; used where no error handler is attached.
    /// </summary>
    public static class UiMessage
    {
        public enum eType { ERROR, Alert = 3 };

        /// <summary>
        /// Shows the message in a message box, with the type as its caption.
        /// </summary>
        public static void Display(string message, eType type)
        {
            MessageBox.Show(message, type.ToString());
        }
    }
}
