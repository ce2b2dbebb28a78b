/*
 * Event data carrying proposed text; handlers such as the decimal and integer text boxes reject it
 * by setting the inherited Cancel flag.
 */
using System.ComponentModel;

namespace Nexus.Controls
{
    public class TextValidatingEventArgs : CancelEventArgs
    {
        public TextValidatingEventArgs(string newText)
        {
            NewText = newText;
        }
        public string NewText { get; }
    }
}
