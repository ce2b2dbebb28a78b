namespace Nexus.Controls
{
    /// <summary>
    /// Text box that accepts only decimal values or empty text.
    /// </summary>
    public class DecimalTextBox : ValidatingTextBox
    {
        /// <summary>
        /// Cancels the change when the new text is neither empty nor a valid decimal.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnTextValidating(object sender, TextValidatingEventArgs e)
        {
            // Starts as refused; only empty text or a successful decimal parse accepts the change.
            var cancel = true;

            if (string.IsNullOrEmpty(e.NewText) == false)
            {
                if (decimal.TryParse( e.NewText, out decimal _))
                {
                    cancel = false;
                }
            }
            else
            {
                // Empty text is accepted so the user can clear the box.
                cancel = false;
            }

            e.Cancel = cancel;
        }
    }
}
