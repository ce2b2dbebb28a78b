using System.Windows.Forms;

namespace Nexus
{
    /// <summary>
    /// Sets control properties from worker threads.
    /// </summary>
    public static class ThreadHelper
    {
        /// <summary>
        /// Sets control.Text, through form.Invoke when called off the UI thread.
        /// </summary>
        public static void SetText(Form form, Control control, string text)
        {
            if (control.InvokeRequired)
            {
                form.Invoke(new MethodInvoker(() => control.Text = text));
            }
            else
            {
                control.Text = text;
            }
        }
    }
}
