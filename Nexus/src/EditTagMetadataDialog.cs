/*
 * A modal dialog that edits a clone of a TagMetaData. Initialize copies the clone into the
 * read-only fields, the scale box and the transformation list. OK parses the scale and writes it,
 * with the chosen transformation, into the clone, which TagMetadata returns. The caller's own tag
 * is never changed here, so the caller must read TagMetadata after OK to get the edits.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Nexus.Controls;

namespace Nexus
{
    /// <summary>
    /// Dialog that edits the scale and the read transformation of a variable mapped to an internal
    /// Modbus block; name, description and type are shown read-only (the callers match tags by name).
    /// </summary>
    public class EditTagMetadataDialog : Form
    {
        /// <summary>
        /// Null until Initialize runs. okBtn_Click writes to it, so Initialize has to be called
        /// before the dialog is shown.
        /// </summary>
        private TagMetaData _tag;
        private TextBox txtName;
        private TextBox txtDescription;
        private TextBox txtType;
        private DecimalTextBox txtScale;
        private ComboBox cboTransform;
        private Button okBtn;
        private Button cancelBtn;

        public EditTagMetadataDialog()
        {
            InitializeComponent();
        }

        /// <summary>Shows a copy of the tag, so Cancel leaves the caller's tag as it was.</summary>
        public void Initialize(TagMetaData tag)
        {
            _tag = (TagMetaData)tag.Clone();
            txtName.Text = _tag.Name;
            txtDescription.Text = _tag.Description;
            txtType.Text = _tag.Type;
            // The format keeps up to ten decimals and never uses exponent form. For example, 0.5
            // shows as "0.5" and 1E-05 as "0.00001".
            txtScale.Text = _tag.Scale.ToString("0.##########", CultureInfo.CurrentCulture);
            cboTransform.SelectedItem = _tag.Transform;
        }

        /// <summary>The edited copy of the tag given to Initialize.</summary>
        public TagMetaData TagMetadata
        {
            get { return _tag; }
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            if (!float.TryParse(txtScale.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float scale))
            {
                MessageBox.Show(this, "Please type a number for the scale.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.None;
                return;
            }
            _tag.Scale = scale;
            // The list is filled from every Transformation value, so the selected item unboxes to
            // one of them.
            _tag.Transform = (Transformation)cboTransform.SelectedItem;
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            txtName = new TextBox { ReadOnly = true };
            txtDescription = new TextBox { ReadOnly = true };
            txtType = new TextBox { ReadOnly = true };
            txtScale = new DecimalTextBox();
            cboTransform = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            cboTransform.Items.AddRange(Array.ConvertAll((Transformation[])Enum.GetValues(typeof(Transformation)), t => (object)t));
            okBtn = new Button { Text = "&OK", Location = new Point(196, 160), Size = new Size(75, 23) };
            cancelBtn = new Button { Text = "&Cancel", Location = new Point(277, 160), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            okBtn.Click += new EventHandler(okBtn_Click);

            string[] captions = { "Name:", "Description:", "Type:", "Scale:", "Transformation:" };
            Control[] fields = { txtName, txtDescription, txtType, txtScale, cboTransform };
            for (int i = 0; i < fields.Length; i++)
            {
                Controls.Add(new Label { Text = captions[i], AutoSize = true, Location = new Point(12, 15 + 28 * i) });
                fields[i].Location = new Point(100, 12 + 28 * i);
                fields[i].Width = i < 3 ? 252 : 120;
                Controls.Add(fields[i]);
            }

            AcceptButton = okBtn;
            CancelButton = cancelBtn;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(364, 195);
            Controls.Add(okBtn);
            Controls.Add(cancelBtn);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit Variable";
            ResumeLayout(false);
        }
    }
}
