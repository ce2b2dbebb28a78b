/*
 * Lists servers for a computer name and lets the user pick one. LoadListView asks BrowseServers
 * for the list and hands it to Populate, which adds one row per ServerItem and preselects the
 * first row. Select, Enter or a double-click runs selectBtn_Click, which stores the chosen row's
 * second cell and closes with DialogResult.OK. Callers fill the list before showing the form, then
 * read SelectedServer once the result is OK.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Nexus
{
    /// <summary>
    /// Summary description for SelectServer.
    /// </summary>
    public class SelectServer : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ColumnHeader nameCol;
        private System.Windows.Forms.Button selectBtn;
        private System.Windows.Forms.ListView listViewCtl;
        private System.Windows.Forms.ColumnHeader clasIDCol;
        private System.Windows.Forms.Button cancelBtn;

        /// <summary>
        /// Set only by selectBtn_Click, so it stays null if the dialog is cancelled or closed
        /// without a valid selection.
        /// </summary>
        private string _selectedServer;


        /// <summary>
        /// Initialized an instance of the SelectServer type.
        /// </summary>
        public SelectServer()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Loads teh items on the list view
        /// </summary>
        public void LoadListView(string opcServerComputerName)
        {
            BrowseServers brServers = new BrowseServers();
            ArrayList servers = null;

            try
            {
                // Only NexusException is caught here; any other exception from GetServers reaches
                // the caller.
                servers = brServers.GetServers(opcServerComputerName);
            }
            catch (NexusException e)
            {
                MessageBox.Show(this, e.Message, "OPC Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Populate adds nothing when servers is null.
            Populate(servers);
        }

        /// <summary>
        /// Populates the list view with available servers.
        /// </summary>
        /// <param name="servers"></param>
        public void Populate(ArrayList servers)
        {
            if (servers != null)
            {
                //populate list
                foreach (ServerItem server in servers)
                {
                    // The array from GetArray becomes the row's cells in order, so its second
                    // entry is what selectBtn_Click later returns.
                    listViewCtl.Items.Add(new ListViewItem(server.GetArray()));
                }
                // select first item
                if (listViewCtl.Items.Count > 0)
                {
                    // Preselecting means Enter, through AcceptButton, confirms the first server
                    // without a click.
                    listViewCtl.Items[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Initialized the form controls.
        /// </summary>
        private void InitializeComponent()
        {
            listViewCtl = new System.Windows.Forms.ListView();
            nameCol = new System.Windows.Forms.ColumnHeader();
            clasIDCol = new System.Windows.Forms.ColumnHeader();
            selectBtn = new System.Windows.Forms.Button();
            cancelBtn = new System.Windows.Forms.Button();
            SuspendLayout();

            //listViewCtl
            listViewCtl.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            listViewCtl.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { nameCol, clasIDCol });
            listViewCtl.FullRowSelect = true;
            listViewCtl.GridLines = true;
            listViewCtl.Location = new Point(8, 8);
            listViewCtl.MultiSelect = false;
            listViewCtl.Name = "listViewCtl";
            listViewCtl.Size = new System.Drawing.Size(608, 224);
            listViewCtl.TabIndex = 0;
            listViewCtl.View = System.Windows.Forms.View.Details;
            listViewCtl.DoubleClick += new EventHandler(selectBtn_Click);

            // nameCol
            nameCol.Text = "Name";
            nameCol.Width = 350;

            // clasIDCol
            clasIDCol.Text = "Type";
            clasIDCol.Width = 254;

            // selectBtn
            selectBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            selectBtn.Location = new Point(200 + 8, 240);
            selectBtn.Name = "selectBtn";
            selectBtn.TabIndex = 1;
            selectBtn.Text = "&Select";
            selectBtn.Click += new System.EventHandler(selectBtn_Click);

            // cancelBtn
            cancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelBtn.Location = new Point(312 + 8, 240);
            cancelBtn.Name = "cancelBtn";
            cancelBtn.TabIndex = 2;
            cancelBtn.Text = "&Cancel";

            // SelectServer
            AcceptButton = selectBtn;
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            CancelButton = cancelBtn;
            ClientSize = new System.Drawing.Size(624, 269);
            Controls.AddRange(new System.Windows.Forms.Control[] { cancelBtn, selectBtn, listViewCtl });
            MinimumSize = new System.Drawing.Size(632, 296);
            Name = "SelectServer";
            ShowInTaskbar = false;
            Text = "OPC Data Access 2.0 Server Select";
            ResumeLayout(false);

        }

        /// <summary>
        /// Get the value of the selected server.
        /// </summary>
        public string SelectedServer
        {
            get { return _selectedServer; }
        }

        /// <summary>
        /// Validates the input when the select button is clicked.
        /// </summary>
        private void selectBtn_Click(object sender, System.EventArgs e)
        {
            // Get the server the user selected.
            if (listViewCtl.SelectedItems.Count == 1)
            {
                ListViewItem item = listViewCtl.SelectedItems[0];

                // Reads the cell under the Type column, not the Name cell.
                _selectedServer = item.SubItems[1].Text;

                //validated and made the selection close
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // Reached only with nothing selected, since MultiSelect is false and more than one
                // item cannot be selected.
                MessageBox.Show("Please Select a Server", "Invalid Selection Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }
    }
}
