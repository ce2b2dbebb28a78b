using System;
using System.Windows.Forms;

namespace Nexus.Controls
{
    /// <summary>
    /// Text box that asks OnTextValidating about every change of its text (typing, pasting,
    /// deleting or setting Text) and puts the last accepted text back when the change is
    /// cancelled. TextChanged is raised only for accepted changes.
    /// </summary>
    public abstract class ValidatingTextBox : TextBox
    {
        private string _acceptedText = string.Empty;
        private bool _restoring;

        /// <summary>
        /// Set e.Cancel to refuse e.NewText.
        /// </summary>
        protected virtual void OnTextValidating(object sender, TextValidatingEventArgs e)
        {
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (_restoring)
                return;

            var args = new TextValidatingEventArgs(Text);
            OnTextValidating(this, args);
            if (args.Cancel)
            {
                // Puts the caret back where it was before the refused edit.
                int caret = SelectionStart - (Text.Length - _acceptedText.Length);
                _restoring = true;
                Text = _acceptedText;
                _restoring = false;
                SelectionStart = Math.Max(0, Math.Min(caret, Text.Length));
                return;
            }

            _acceptedText = Text;
            base.OnTextChanged(e);
        }
    }
}
