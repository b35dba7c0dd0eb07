using System.Windows.Forms;

namespace FindFsMainForm
{
    // Message boxes of the window. Declared in this namespace, so that it is found before
    // System.Windows.Forms.Message.
    static class Message
    {
        public static void Error(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
