namespace Nexus.Controls
{
    /// <summary>
    /// Text box that accepts only 32-bit integer values.
    /// </summary>
    public class Int32TextBox : ValidatingTextBox
    {
        /// <summary>
        /// Cancels the change when the new text is not a valid integer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnTextValidating(object sender, TextValidatingEventArgs e)
        {
            // Empty text and a lone minus sign fail to parse, so both are refused.
            e.Cancel = !(int.TryParse(e.NewText, out int _));
        }
    }
}
