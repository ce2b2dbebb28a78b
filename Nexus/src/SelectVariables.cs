/*
 * Lets a user link each local variable of a SelectVariablesModel to a variable browsed from an OPC
 * server, and filter the list by description text and category check boxes. The caller sets Model
 * before the form loads, and can also set InternalModbusModel, ServerName and
 * OpcServerComputerName. Load then copies the model's elements, builds the category boxes, fills
 * the list and browses the server into the tree. Links are made by double-click, the Connect menu
 * item, a label edit or dragging a tree node onto a row, and removed by Reset, Clear All
 * Connections or dragging a row back onto the tree. Each list row's Tag is the same MatcherTag
 * object held in _elements, so link changes land in these working copies and only OK writes them
 * into the model, while category check states reach the model as they change. Any search, filter
 * or sort change rebuilds the rows through GetElements and InitializeListView.
 */
using static Nexus.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Nexus
{

	public class SelectVariables : Form
	{
        private TreeView browseTreeCtrl;
        private ListView listViewCtl;
        private ColumnHeader remoteVariableCol;
        private ColumnHeader localVariableCol;
        private Button browse;
        private TextBox serverNameEditBox;
        private Button refreshBtn;
        private Button okBtn;
        private Button cancelBtn;
        private ColumnHeader localCol;
        private ColumnHeader remoteCol;
        private ContextMenu ListViewContextMenu;
        private System.Windows.Forms.MenuItem resetMenuItem;
	    private System.Windows.Forms.MenuItem linkMenuItem;
        private Button resetBtn;
        private System.Windows.Forms.Label labelServerName;
        private System.Windows.Forms.Label labelOpcServerComputer;
        private TextBox opcServerComputerNameEditBox;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Null until Model is set; Initialize dereferences it on Load, so Model must be assigned
		/// before the form is shown.
		/// </summary>
		private SelectVariablesModel _model = null;
        /// <summary>
        /// Deep clones of the model's elements, filled by Initialize; list rows reference these
        /// objects, and okBtn_Click compares them with the model by LocalName.
        /// </summary>
        private System.Collections.ArrayList _elements;
        /// <summary>
        /// Distinct category names from all elements, in first-seen order; a name's index in this
        /// list sets its check box's position on the panel.
        /// </summary>
        private List<string> _categories;
        /// <summary>
        /// Entries from InternalModbusModel, each read as a TagMetaData; it stays empty unless that
        /// property is set, and then no row is green.
        /// </summary>
        private ArrayList _tagMetadatas = new ArrayList();
        /// <summary>
        /// Created by PopulateTreeCtrl when null and reused afterwards; PopulateTreeCtrl,
        /// browse_Click and the Closed handler dispose it.
        /// </summary>
        private BrowseVariables _browseVariables;
        private TextBox txtSelectVariablesSearch;
        private Label lblSelectVariablesSearch;
        private Panel pnlCategories;
        private Button btnClearSearchBox;
        private Label lblCategories;
        /// <summary>
        /// True while SelectAllCategoryCheckBoxChanged sets the category boxes;
        /// CategoryCheckBoxChanged skips its work while it is set.
        /// </summary>
        private bool IsSelectAllChecked { get; set; }
        /// <summary>
        /// True while CategoryCheckBoxChanged updates the "Select all" box;
        /// SelectAllCategoryCheckBoxChanged skips its work while it is set.
        /// </summary>
        private bool IsCategoryChecked { get; set; }
        private Label label1;
        /// <summary>
        /// Null until the first column click, and until then GetElements keeps the _elements order;
        /// afterwards it alternates between the ascending and descending MatcherTag comparers.
        /// </summary>
        private IComparer _comparerForSort;

        public SelectVariables()
		{
			_model = null;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}



	    /// <summary>
	    /// Works on deep clones of the model's elements, so edits made in the dialog reach the
	    /// model only when OK copies them back. Categories are gathered in first-seen order, and a
	    /// category shared by several tags is added once.
	    /// </summary>
	    private void Initialize()
		{
            _elements = new ArrayList();
            _categories = new List<string>();

			foreach (MatcherTag tag in _model.Elements)
			{
                MatcherTag newMatcherTag = tag.DeepClone();
                _elements.Add(newMatcherTag);
			    if (newMatcherTag.TagMetaData.Categories != null && newMatcherTag.TagMetaData.Categories.Any())
			    {
			        foreach (var cat in newMatcherTag.TagMetaData.Categories)
			        {
			            if (!_categories.Contains(cat))
			            {
			                _categories.Add(cat);
			            }
			        }
			    }
			}

		    // InitCategories must run before GetElements, which reads the checked boxes; with no
		    // boxes yet, every tag that has a category list would be filtered out.
		    InitCategories();
		    var el = GetElements();
            InitializeListView(listViewCtl, el);
	    }

	    /// <summary>
	    /// Builds one check box per category, plus a "Select all" box. With no categories the panel
	    /// stays empty, and GetElements then shows only tags whose category list is null.
	    /// </summary>
	    private void InitCategories()
	    {
	        int paddingLeft = 0;
            int paddingTop = 20;
	        int xSeperator = 75;
	        int ySeperator = 30;
	        if (_categories.Any())
	        {
	            // "Select all" takes the top row at y = 0, and the category boxes start below it
	            // at paddingTop.
	            CheckBox selectAllCheck = new CheckBox() { Name = "SelectAll", Text = "Select all", Tag = "SelectAll", AutoSize = true, Location = new System.Drawing.Point(paddingLeft, 0) };
	            selectAllCheck.CheckedChanged += SelectAllCategoryCheckBoxChanged;
                pnlCategories.Controls.Add(selectAllCheck);

	            var checkedCount = 0;

                for (var i = 0; i < _categories.Count; i++)
                {
                    var item = _categories[i];
                    bool isChecked = false;
                    // A category the model does not know yet is recorded as unchecked, so every
                    // category on the panel has an entry in OpcVariablesCategories.
                    if (_model.OpcVariablesCategories.ContainsKey(item))
                    {
                        isChecked = _model.OpcVariablesCategories[item];
                        if (isChecked)
                        {
                            checkedCount++;
                        }
                    }
                    else
                    {
                        // This writes into the model's dictionary at once, even if the dialog is
                        // later cancelled.
                        _model.OpcVariablesCategories.Add(item, false);
                    }
	                // Lays out three boxes per row. For example, i = 4 gives x = 0 + 1 * 75 = 75
	                // and y = 20 + 1 * 30 = 50.
	                CheckBox check = new CheckBox() { Name = item, Text = item, Tag = item, AutoSize = true, Location = new System.Drawing.Point(paddingLeft + (i % 3) * xSeperator, paddingTop + (i / 3) * ySeperator), Checked = isChecked};
                    // The handler is attached after Checked is set in the initializer, so
                    // restoring the saved states raises no change event.
                    check.CheckedChanged += CategoryCheckBoxChanged;
                    pnlCategories.Controls.Add(check);
	            }

	            // "Select all" starts checked only when every category was already checked in the
	            // model.
	            if (_categories.Count == checkedCount)
	            {
	                // Find searches nested controls, since the box sits inside pnlCategories.
	                // Checking it raises SelectAllCategoryCheckBoxChanged, which rebuilds the list
	                // once before Initialize rebuilds it again.
	                var x = this.Controls.Find("SelectAll", true);
	                if (x.Any())
	                {
	                    ((CheckBox)x.FirstOrDefault()).Checked = true;
	                }
	            }
	        }
	    }

		/// <summary>
		/// Does nothing while no ProgID is entered.
		/// </summary>
		private void PopulateTreeCtrl()
		{
			if(StringHelper.IsNullOrEmpty(serverNameEditBox.Text))
			{
				return;
			}

			try
			{
				if(_browseVariables == null)
				{
					// Both text boxes are read at this moment, so a changed computer name takes
					// effect only on the next Refresh or browse.
					_browseVariables = new BrowseVariables(serverNameEditBox.Text, opcServerComputerNameEditBox.Text);
				} 
				else
				{
					// The existing browser is disposed and then reinitialised with the current
					// computer and ProgID, not replaced.
					_browseVariables.Dispose();
					_browseVariables.Initialize(serverNameEditBox.Text, opcServerComputerNameEditBox.Text);
				}
				// The link handlers read a tree node's Tag as the variable name string and treat
				// nodes without a Tag as not linkable.
				_browseVariables.GetTree(browseTreeCtrl.Nodes);
			}
			catch(NexusException ex)
			{
				// After a failure the tree is cleared and the browser dropped, so the next call
				// builds a fresh one.
				browseTreeCtrl.Nodes.Clear();
				if(_browseVariables != null)
				{
					_browseVariables.Dispose();
					_browseVariables = null;
				}
				// The browser's message is shown with an added hint, and the dialog stays open so
				// another server can be chosen.
				MessageBox.Show(this,ex.Message + ", select another server.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The list's columns are remoteCol then localCol, matching InitializeListView, where an
		/// item's text is the OPC variable and its first sub-item the description. The Connect menu
		/// item reuses listViewCtl_DoubleClick, the tree's PathSeparator "." shapes the FullPath
		/// used by drag-and-drop, Enter triggers okBtn through AcceptButton, and cancelBtn closes
		/// with Cancel.
		/// </summary>
		private void InitializeComponent()
		{
            this.browseTreeCtrl = new System.Windows.Forms.TreeView();
            this.listViewCtl = new System.Windows.Forms.ListView();
            this.localCol = new System.Windows.Forms.ColumnHeader();
            this.remoteCol = new System.Windows.Forms.ColumnHeader();
            this.ListViewContextMenu = new System.Windows.Forms.ContextMenu();
            this.linkMenuItem = new System.Windows.Forms.MenuItem();
            this.resetMenuItem = new System.Windows.Forms.MenuItem();
            this.remoteVariableCol = new System.Windows.Forms.ColumnHeader();
            this.localVariableCol = new System.Windows.Forms.ColumnHeader();
            this.browse = new System.Windows.Forms.Button();
            this.serverNameEditBox = new System.Windows.Forms.TextBox();
            this.refreshBtn = new System.Windows.Forms.Button();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.resetBtn = new System.Windows.Forms.Button();
            this.labelServerName = new System.Windows.Forms.Label();
            this.labelOpcServerComputer = new System.Windows.Forms.Label();
            this.opcServerComputerNameEditBox = new System.Windows.Forms.TextBox();
            this.txtSelectVariablesSearch = new System.Windows.Forms.TextBox();
            this.lblSelectVariablesSearch = new System.Windows.Forms.Label();
            this.pnlCategories = new System.Windows.Forms.Panel();
            this.btnClearSearchBox = new System.Windows.Forms.Button();
            this.lblCategories = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // browseTreeCtrl
            // 
            this.browseTreeCtrl.AllowDrop = true;
            this.browseTreeCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.browseTreeCtrl.HideSelection = false;
            this.browseTreeCtrl.Location = new System.Drawing.Point(8, 108);
            this.browseTreeCtrl.Name = "browseTreeCtrl";
            this.browseTreeCtrl.PathSeparator = ".";
            this.browseTreeCtrl.Size = new System.Drawing.Size(288, 582);
            this.browseTreeCtrl.TabIndex = 3;
            this.browseTreeCtrl.DragDrop += new System.Windows.Forms.DragEventHandler(this.browseTreeCtrl_DragDrop);
            this.browseTreeCtrl.DragEnter += new System.Windows.Forms.DragEventHandler(this.browseTreeCtrl_DragEnter);
            this.browseTreeCtrl.DoubleClick += new System.EventHandler(this.browseTreeCtrl_DoubleClick);
            this.browseTreeCtrl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.browseTreeCtrl_MouseDown);
            // 
            // listViewCtl
            // 
            this.listViewCtl.AllowDrop = true;
            this.listViewCtl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewCtl.AutoArrange = false;
            this.listViewCtl.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.remoteCol,
            this.localCol});
            this.listViewCtl.ContextMenu = this.ListViewContextMenu;
            this.listViewCtl.FullRowSelect = true;
            this.listViewCtl.GridLines = true;
            this.listViewCtl.HideSelection = false;
            this.listViewCtl.LabelEdit = true;
            this.listViewCtl.Location = new System.Drawing.Point(302, 108);
            this.listViewCtl.MultiSelect = false;
            this.listViewCtl.Name = "listViewCtl";
            this.listViewCtl.Size = new System.Drawing.Size(851, 582);
            this.listViewCtl.TabIndex = 4;
            this.listViewCtl.UseCompatibleStateImageBehavior = false;
            this.listViewCtl.View = System.Windows.Forms.View.Details;
            this.listViewCtl.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewCtl_AfterLabelEdit);
            this.listViewCtl.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewCtl_ColumnClick);
            this.listViewCtl.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewCtl_DragDrop);
            this.listViewCtl.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewCtl_DragEnter);
            this.listViewCtl.DoubleClick += new System.EventHandler(this.listViewCtl_DoubleClick);
            this.listViewCtl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewCtl_MouseDown);
            // 
            // localCol
            // 
            this.localCol.Text = "Local Variables";
            this.localCol.Width = 390;
            // 
            // remoteCol
            // 
            this.remoteCol.Text = "Opc Variables";
            this.remoteCol.Width = 440;
            // 
            // ListViewContextMenu
            // 
            this.ListViewContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.linkMenuItem,
            this.resetMenuItem});
            // 
            // linkMenuItem
            // 
            this.linkMenuItem.Index = 0;
            this.linkMenuItem.Text = "Connect";
            this.linkMenuItem.Click += new System.EventHandler(this.listViewCtl_DoubleClick);
            // 
            // resetMenuItem
            // 
            this.resetMenuItem.Index = 1;
            this.resetMenuItem.Text = "Reset";
            this.resetMenuItem.Click += new System.EventHandler(this.resetMenuItem_Click);
            // 
            // remoteVariableCol
            // 
            this.remoteVariableCol.Text = "Local Variable";
            this.remoteVariableCol.Width = 390;
            // 
            // localVariableCol
            // 
            this.localVariableCol.Text = "OPC Variable";
            this.localVariableCol.Width = 440;
            // 
            // browse
            // 
            this.browse.Location = new System.Drawing.Point(272, 40);
            this.browse.Name = "browse";
            this.browse.Size = new System.Drawing.Size(24, 20);
            this.browse.TabIndex = 2;
            this.browse.Text = "...";
            this.browse.Click += new System.EventHandler(this.browse_Click);
            // 
            // serverNameEditBox
            // 
            this.serverNameEditBox.Location = new System.Drawing.Point(64, 40);
            this.serverNameEditBox.MaxLength = 1024;
            this.serverNameEditBox.Name = "serverNameEditBox";
            this.serverNameEditBox.Size = new System.Drawing.Size(202, 20);
            this.serverNameEditBox.TabIndex = 1;
            // 
            // refreshBtn
            // 
            this.refreshBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.refreshBtn.Location = new System.Drawing.Point(8, 698);
            this.refreshBtn.Name = "refreshBtn";
            this.refreshBtn.Size = new System.Drawing.Size(136, 23);
            this.refreshBtn.TabIndex = 5;
            this.refreshBtn.Text = "&Refresh OPC Variables";
            this.refreshBtn.Click += new System.EventHandler(this.refreshBtn_Click);
            // 
            // okBtn
            // 
            this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okBtn.Location = new System.Drawing.Point(969, 698);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 7;
            this.okBtn.Text = "&OK";
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(1057, 698);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.TabIndex = 8;
            this.cancelBtn.Text = "&Cancel";
            // 
            // resetBtn
            // 
            this.resetBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.resetBtn.Location = new System.Drawing.Point(302, 698);
            this.resetBtn.Name = "resetBtn";
            this.resetBtn.Size = new System.Drawing.Size(128, 23);
            this.resetBtn.TabIndex = 6;
            this.resetBtn.Text = "C&lear All Connections";
            this.resetBtn.Click += new System.EventHandler(this.resetBtn_Click);
            // 
            // labelServerName
            // 
            this.labelServerName.AutoSize = true;
            this.labelServerName.Location = new System.Drawing.Point(8, 42);
            this.labelServerName.Name = "labelServerName";
            this.labelServerName.Size = new System.Drawing.Size(43, 13);
            this.labelServerName.TabIndex = 9;
            this.labelServerName.Text = "ProgID:";
            // 
            // labelOpcServerComputer
            // 
            this.labelOpcServerComputer.AutoSize = true;
            this.labelOpcServerComputer.Location = new System.Drawing.Point(8, 10);
            this.labelOpcServerComputer.Name = "labelOpcServerComputer";
            this.labelOpcServerComputer.Size = new System.Drawing.Size(55, 13);
            this.labelOpcServerComputer.TabIndex = 11;
            this.labelOpcServerComputer.Text = "Computer:";
            // 
            // opcServerComputerNameEditBox
            // 
            this.opcServerComputerNameEditBox.Location = new System.Drawing.Point(64, 8);
            this.opcServerComputerNameEditBox.MaxLength = 1024;
            this.opcServerComputerNameEditBox.Name = "opcServerComputerNameEditBox";
            this.opcServerComputerNameEditBox.Size = new System.Drawing.Size(202, 20);
            this.opcServerComputerNameEditBox.TabIndex = 0;
            // 
            // txtSelectVariablesSearch
            // 
            this.txtSelectVariablesSearch.Location = new System.Drawing.Point(368, 7);
            this.txtSelectVariablesSearch.Name = "txtSelectVariablesSearch";
            this.txtSelectVariablesSearch.Size = new System.Drawing.Size(165, 20);
            this.txtSelectVariablesSearch.TabIndex = 12;
            this.txtSelectVariablesSearch.TextChanged += new System.EventHandler(this.txtSelectVariablesSearch_TextChanged);
            // 
            // lblSelectVariablesSearch
            // 
            this.lblSelectVariablesSearch.AutoSize = true;
            this.lblSelectVariablesSearch.Location = new System.Drawing.Point(299, 10);
            this.lblSelectVariablesSearch.Name = "lblSelectVariablesSearch";
            this.lblSelectVariablesSearch.Size = new System.Drawing.Size(44, 13);
            this.lblSelectVariablesSearch.TabIndex = 13;
            this.lblSelectVariablesSearch.Text = "Search:";
            // 
            // pnlCategories
            // 
            this.pnlCategories.Location = new System.Drawing.Point(368, 40);
            this.pnlCategories.Name = "pnlCategories";
            this.pnlCategories.Size = new System.Drawing.Size(275, 62);
            this.pnlCategories.TabIndex = 21;
            // 
            // btnClearSearchBox
            // 
            this.btnClearSearchBox.Location = new System.Drawing.Point(539, 6);
            this.btnClearSearchBox.Name = "btnClearSearchBox";
            this.btnClearSearchBox.Size = new System.Drawing.Size(43, 22);
            this.btnClearSearchBox.TabIndex = 22;
            this.btnClearSearchBox.Text = "Clear";
            this.btnClearSearchBox.UseVisualStyleBackColor = true;
            this.btnClearSearchBox.Click += new System.EventHandler(this.btnClearSearchBox_Click);
            // 
            // lblCategories
            // 
            this.lblCategories.AutoSize = true;
            this.lblCategories.Location = new System.Drawing.Point(299, 44);
            this.lblCategories.Name = "lblCategories";
            this.lblCategories.Size = new System.Drawing.Size(60, 13);
            this.lblCategories.TabIndex = 23;
            this.lblCategories.Text = "Categories:";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.GreenYellow;
            this.label1.Location = new System.Drawing.Point(697, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(305, 32);
            this.label1.TabIndex = 24;
            this.label1.Text = "Lines with green background are mapped also with modbus and that value will take" +
    " precedence over OPC";
            // 
            // SelectVariables
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelBtn;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(1169, 727);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblCategories);
            this.Controls.Add(this.btnClearSearchBox);
            this.Controls.Add(this.pnlCategories);
            this.Controls.Add(this.lblSelectVariablesSearch);
            this.Controls.Add(this.txtSelectVariablesSearch);
            this.Controls.Add(this.labelOpcServerComputer);
            this.Controls.Add(this.opcServerComputerNameEditBox);
            this.Controls.Add(this.labelServerName);
            this.Controls.Add(this.resetBtn);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.refreshBtn);
            this.Controls.Add(this.browse);
            this.Controls.Add(this.serverNameEditBox);
            this.Controls.Add(this.listViewCtl);
            this.Controls.Add(this.browseTreeCtrl);
            this.Controls.Add(this.okBtn);
            this.MinimumSize = new System.Drawing.Size(656, 400);
            this.Name = "SelectVariables";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SelectVariables";
            this.Closed += new System.EventHandler(this.SelectVariables_Closed);
            this.Load += new System.EventHandler(this.SelectVariables_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private void browse_Click(object sender, System.EventArgs e)
		{
			using (SelectServer dialog = new SelectServer())
			{
				// The server list is loaded for whatever is typed in the Computer box.
				dialog.LoadListView(opcServerComputerNameEditBox.Text);
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					serverNameEditBox.Text = dialog.SelectedServer;
					// The browser is discarded so PopulateTreeCtrl constructs a new one for the
					// newly chosen server.
					if (_browseVariables != null)
						_browseVariables.Dispose();
					_browseVariables = null;
					PopulateTreeCtrl();
				}
			}
		}
		private void refreshBtn_Click(object sender, System.EventArgs e)
		{
			PopulateTreeCtrl();
		}

		/// <summary>
		/// Links the row selected in the list to the node selected in the tree; it also runs for
		/// the Connect context menu item.
		/// </summary>
		private void listViewCtl_DoubleClick(object sender, System.EventArgs e)
		{
			if (browseTreeCtrl.SelectedNode == null)
			{
				MessageBox.Show("Please Select a node from the tree beside this control.", "Invalid Selection Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// Only nodes with a Tag, the variable name, can be linked; nodes without a Tag cannot.
			if (browseTreeCtrl.SelectedNode.Tag != null && listViewCtl.SelectedItems.Count > 0)
			{
				// The link is the node's Tag string, not its FullPath, which listViewCtl_DragDrop
				// uses instead.
				listViewCtl.SelectedItems[0].Text = ((string)browseTreeCtrl.SelectedNode.Tag);
                MatcherTag tag = (MatcherTag)listViewCtl.SelectedItems[0].Tag;
                // The row's tag is the same object as its entry in _elements, so okBtn_Click sees
                // the new link.
                tag.RemoteVariable = ((string)browseTreeCtrl.SelectedNode.Tag);
                listViewCtl.SelectedItems[0].Tag = tag;
			}
		}

		/// <summary>
		/// Same linking as listViewCtl_DoubleClick, checked from the tree's side: a selected row is
		/// required first, and a node without a Tag is ignored without a message.
		/// </summary>
		private void browseTreeCtrl_DoubleClick(object sender, System.EventArgs e)
		{
			if (listViewCtl.SelectedItems.Count <= 0)
			{
				MessageBox.Show("Please Select a node from the list control beside this control.", "Invalid Selection Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (browseTreeCtrl.SelectedNode != null && browseTreeCtrl.SelectedNode.Tag != null)
			{
				listViewCtl.SelectedItems[0].Text = ((string)browseTreeCtrl.SelectedNode.Tag);
                MatcherTag tag = (MatcherTag)listViewCtl.SelectedItems[0].Tag;
                tag.RemoteVariable = ((string)browseTreeCtrl.SelectedNode.Tag);
                listViewCtl.SelectedItems[0].Tag = tag;
            }
		}

		private void resetMenuItem_Click(object sender, System.EventArgs e)
		{
			// Rows built by InitializeListView always have two columns: the link text and the
			// description.
			if(listViewCtl.SelectedItems.Count > 0 && listViewCtl.SelectedItems[0].SubItems.Count > 1)
			{
				// A null text empties the row's link column.
				listViewCtl.SelectedItems[0].Text = null;
				MatcherTag tag = (MatcherTag)listViewCtl.SelectedItems[0].Tag;
				tag.RemoteVariable = null;
                listViewCtl.SelectedItems[0].Tag = tag;
			}
		}

		private void resetBtn_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<listViewCtl.Items.Count; i++)
			{
				// Only rows currently shown are cleared; elements hidden by the search or category
				// filter keep their links.
				if(listViewCtl.Items[i].SubItems.Count > 1)
				{
					listViewCtl.Items[i].Text = null;
					MatcherTag tag = (MatcherTag)listViewCtl.Items[i].Tag;
					tag.RemoteVariable = null;
				    listViewCtl.Items[i].Tag = tag;

				    // The row's tag is looked up in _elements by LocalName, so the link is also
				    // cleared in the list that OK copies back.
				    foreach (MatcherTag t in _elements)
				    {
				        if (t.LocalName == tag.LocalName)
				        {
				            t.RemoteVariable = null;
				            break;
				        }
				    }
				}
			}
		}

		/// <summary>
		/// Copies each link back to the model element with the same LocalName. The dialog closes
		/// when at least one link is set or any link changed, so clearing every link still counts
		/// as a selection.
		/// </summary>
		private void okBtn_Click(object sender, System.EventArgs e)
		{
			bool variableSelected = false;
            // Example: model element "A" linked to "x" with its working copy unlinked fails the
            // first check, but the inner loop sees the change, copies null and the dialog still
            // closes.
            foreach (MatcherTag t in _elements)
            {
                if (!StringHelper.IsNullOrEmpty(t.RemoteVariable))
				{
					variableSelected = true;
				}

                // Matching is by LocalName; the first model element with that name and a different
                // link takes the value, then the search stops.
                foreach (MatcherTag tag in _model.Elements)
                {
                    if (tag.LocalName == t.LocalName && tag.RemoteVariable != t.RemoteVariable)
                    {
                        tag.RemoteVariable = t.RemoteVariable;
                        variableSelected = true;
                        break;
                    }
                }
			}

            // The ProgID and computer are written to the model even when the dialog stays open for
            // the error message.
            _model.ServerId = serverNameEditBox.Text;
            _model.OPCServerComputerName = opcServerComputerNameEditBox.Text;

			if (variableSelected)
            {
                // The working copies are dropped once the model holds the result.
                _elements.Clear();
                DialogResult = DialogResult.OK;
            }
			else
            {
                MessageBox.Show(this, "Please select at least one variable", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
		}


		/// <summary>
		/// Elements must be loaded before the tree, since Initialize reads the model and builds the
		/// category panel.
		/// </summary>
		private void SelectVariables_Load(object sender, System.EventArgs e)
		{
			Initialize();
			PopulateTreeCtrl();
		}




        /// <summary>
        /// Must be set before the form loads; the dialog writes links back into this object's
        /// elements only on OK, while category states go to it as they change.
        /// </summary>
        public SelectVariablesModel Model
		{
			get { return _model; }
			set { _model = value;}
		}

		public DriverModel InternalModbusModel
		{
			set
			{
				// Copies the entries into a fresh list. These names decide which rows are
				// highlighted green.
				_tagMetadatas = new ArrayList();
				// The value is only enumerated, but InitializeListView later casts each entry to
				// TagMetaData; setting this after Load takes effect at the next list rebuild.
				foreach (object metadata in value)
				{
					_tagMetadatas.Add(metadata);
				}		
			}
		}

		/// <summary>
		/// Setting this before the dialog is shown makes Load browse that server; PopulateTreeCtrl
		/// and okBtn_Click read the box directly.
		/// </summary>
		public string ServerName
		{
			get { return serverNameEditBox.Text; }
			set { serverNameEditBox.Text = value; }
		}

        /// <summary>
        /// Read by PopulateTreeCtrl and by the SelectServer dialog, and stored in the model on OK.
        /// </summary>
        public string OpcServerComputerName
		{
			get { return opcServerComputerNameEditBox.Text; }
			set { opcServerComputerNameEditBox.Text = value; }
		}

		/// <summary>
		/// Disposes the OPC browser when the dialog closes.
		/// </summary>
		private void SelectVariables_Closed(object sender, System.EventArgs e)
		{
			if(_browseVariables != null)
			{
				_browseVariables.Dispose();
			}
		}

		private void listViewCtl_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A null label is an edit that gave no new text; the row keeps its text, so the link stays.
			if (e.Label == null)
			{
				return;
			}
			// LabelEdit is on, so the user can type an OPC variable name straight into the first
			// column; the typed text becomes the link without being checked against the tree.
			MatcherTag tag = (MatcherTag)listViewCtl.Items[e.Item].Tag;
			tag.RemoteVariable = e.Label;
            listViewCtl.SelectedItems[0].Tag = tag;
		}
        private void listViewCtl_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The first click sorts ascending, and later clicks toggle the direction. Every column
            // uses the same comparer.
            if (_comparerForSort == null || _comparerForSort.GetType() == typeof(MatcherTagDescendingComparer))
            {
                _comparerForSort = new MatcherTagAscendingComparer();
            }
            else
            {
                _comparerForSort = new MatcherTagDescendingComparer();
            }
            // The rebuild keeps the current search and category filters and applies the new order.
            var el = GetElements();
            InitializeListView(listViewCtl, el);
        }
        /// <summary>
        /// Filters in this order: search text, then category, then sort. The search is a
        /// case-insensitive substring match on LocalDescription. A tag with a null category list
        /// always passes. A tag with a non-null list needs at least one checked category, so an
        /// empty list never passes.
        /// </summary>
        private ArrayList GetElements()
        {
            ArrayList localElements = new ArrayList();
	        var selectedCategories = GetSelectedCategories();
	        var searchString = txtSelectVariablesSearch.Text.ToLowerInvariant();
	        ArrayList listViewElements;
	        if (!string.IsNullOrEmpty(searchString))
	        {
	            // Builds a new list of the matching elements; with no search text, _elements
	            // itself is walked but not changed.
	            listViewElements = new ArrayList(_elements.Cast<MatcherTag>().Where(element => element.LocalDescription.ToLowerInvariant().Contains(searchString)).ToList());
	        }
	        else
	        {
	            listViewElements = _elements;
	        }
	        foreach (var element in listViewElements)
            {
                if (((MatcherTag)element).TagMetaData.Categories != null)
                {
                    
                    // Intersect uses the default string comparison, so names must match exactly,
                    // including case. Example: a tag in "Pumps" and "Fans" passes when either box
                    // is checked.
                    if (((MatcherTag)element).TagMetaData.Categories.Select(x => x).Intersect(selectedCategories).Any())
                    {
                        localElements.Add(element);
                    }
                }
                else
                {
                    localElements.Add(element);
                }
            }

            if (_comparerForSort != null)
            {
                // ArrayList.Sort is not stable, so rows that compare equal can change order
                // between rebuilds.
                localElements.Sort(_comparerForSort);
            }
            return localElements;
        }
        /// <summary>
        /// Rebuilds every row. The first column shows the linked OPC variable and the second shows
        /// the local description.
        /// </summary>
        private void InitializeListView(ListView listControl, ArrayList localElements)
        {
            // Rows are rebuilt from scratch, so the selection is not kept across rebuilds; links
            // survive because they live in the MatcherTag objects.
            listControl.Items.Clear();
            foreach (MatcherTag tag in localElements)
            {
                // A null RemoteVariable gives an empty first column.
                ListViewItem item = new ListViewItem(tag.RemoteVariable) { Tag = tag };
                item.SubItems.Add(tag.LocalDescription);
                ListViewItem lvi = listControl.Items.Add(item);

                // Green marks a local variable that is also in the Modbus metadata, matched by
                // exact LocalName.
                if (Array.Exists(_tagMetadatas.ToArray(), i => ((TagMetaData)i).Name.Equals(tag.LocalName)))
                {
                    lvi.BackColor = Color.GreenYellow;
                }
            }
            // Selects the first row, so the link handlers have a selected item after each refresh.
            if (listControl.Items.Count >= 1)
            {
                listControl.Items[0].Selected = true;
            }
        }

	    /// <summary>
	    /// Returns the names of checked category boxes, which equal their category text; "Select
	    /// all" is left out by its name.
	    /// </summary>
	    private List<string> GetSelectedCategories()
	    {
	        var selectedCategories = new List<string>();
	        foreach (var control in pnlCategories.Controls)
	        {
	            var check = control as CheckBox;
	            if (check != null && check.Name != "SelectAll" && check.Checked)
	            {
	                selectedCategories.Add(check.Name);
	            }
	        }

	        return selectedCategories;
	    }

	    /// <summary>
	    /// Each keystroke rebuilds the whole list.
	    /// </summary>
	    private void txtSelectVariablesSearch_TextChanged(object sender, EventArgs e)
	    {
            var el = GetElements();
            InitializeListView(listViewCtl, el);
        }

	    /// <summary>
	    /// Left-dragging a node that has no Tag starts with no allowed effect, so only variable
	    /// nodes can be dropped on the list.
	    /// </summary>
	    private void browseTreeCtrl_MouseDown(object sender, MouseEventArgs e)
	    {
	        var tree = (TreeView)sender;
            // Get the node at the current mouse pointer location.
            TreeNode theNode = tree.GetNodeAt(e.X, e.Y);

            // Set the node as the selected node.
            tree.SelectedNode = theNode;

            if (theNode != null)
            {
                // Selecting the node first lets the double-click and Connect handlers use it even
                // if no drag completes.
                if (e.Button == MouseButtons.Left)
                {
                    if (theNode.Tag == null)
                    {
                        // DoDragDrop runs until the drag ends; with None allowed, no drop target
                        // can accept it.
                        tree.DoDragDrop(theNode, DragDropEffects.None);
                    }
                    else
                    {
                        tree.DoDragDrop(theNode, DragDropEffects.Move);
                    }
                }
            }
        }

	    private void listViewCtl_DragEnter(object sender, DragEventArgs e)
	    {
	        // Any TreeNode is accepted here; whether it can be linked is decided by its Tag in
	        // listViewCtl_DragDrop.
	        if (e.Data.GetDataPresent(typeof(TreeNode)))
	        {
	            e.Effect = DragDropEffects.Move;
	        }
	        else
	        {
	            e.Effect = DragDropEffects.None;
	        }
	    }

	    /// <summary>
	    /// Links using the node's FullPath, joined with the "." PathSeparator. A drop on empty
	    /// space or on a node without a Tag changes nothing.
	    /// </summary>
	    private void listViewCtl_DragDrop(object sender, DragEventArgs e)
	    {
	        var list = (ListView)sender;
	        var pickedNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
	        // e.X and e.Y are screen coordinates, so they are converted to the list's client space
	        // before the hit test.
	        var point = list.PointToClient(new Point(e.X, e.Y));
	        var droppedListViewItem = list.GetItemAt(point.X, point.Y);
            if (pickedNode.Tag != null)
            {
                // With PathSeparator ".", a node "Temp" under "Boiler" gives "Boiler.Temp".
                var tagName = pickedNode.FullPath;
                if (droppedListViewItem != null)
                {
                    droppedListViewItem.Text = tagName;

                    // The link is set on the row's own tag only if its LocalName is found in
                    // _elements; that tag is an element of _elements, so OK picks it up.
                    foreach (MatcherTag matcher in _elements)
                    {
                        var selectedMatcherTag = (MatcherTag) droppedListViewItem.Tag;
                        if (matcher.LocalName == selectedMatcherTag.LocalName)
                        {
                            selectedMatcherTag.RemoteVariable = tagName;
                            break;
                        }
                    }
                }
            }
        }         

	    /// <summary>
	    /// IsSelectAllChecked stops CategoryCheckBoxChanged from reacting while each box is set
	    /// here. Without it, every box would rebuild the list and recount. IsCategoryChecked guards
	    /// this handler the same way in reverse.
	    /// </summary>
	    private void SelectAllCategoryCheckBoxChanged(object sender, EventArgs e)
	    {
	        if (!IsCategoryChecked)
	        {
                var selectAllCheckbox = (CheckBox)sender;
                IsSelectAllChecked = true;
	            foreach (var control in pnlCategories.Controls)
	            {
	                var category = control as CheckBox;
	                if (category != null && category.Name != selectAllCheckbox.Name)
	                {
	                    // Each change raises CategoryCheckBoxChanged, which returns at once
	                    // because IsSelectAllChecked is set.
	                    category.Checked = selectAllCheckbox.Checked;
                        // InitCategories adds a model entry for every category box, so each box's
                        // new state is stored.
                        if (_model.OpcVariablesCategories.ContainsKey(category.Name))
                        {
                            _model.OpcVariablesCategories[category.Name] = selectAllCheckbox.Checked;
                        }
	                }
	            }
	            var el = GetElements();
                InitializeListView(listViewCtl, el);
                IsSelectAllChecked = false;
            }
	    }

	    /// <summary>
	    /// Syncs the model with every box and keeps "Select all" checked exactly when all
	    /// categories are checked. Setting it here would otherwise fire
	    /// SelectAllCategoryCheckBoxChanged and overwrite the user's choices, which
	    /// IsCategoryChecked prevents.
	    /// </summary>
	    private void CategoryCheckBoxChanged(object sender, EventArgs e)
	    {
	        if (!IsSelectAllChecked)
	        {
	            IsCategoryChecked = true;
	            var total = 0;
                var checkedCount = 0;
                foreach (var control in pnlCategories.Controls)
                {
                    var category = control as CheckBox;
                    if (category != null && category.Name != "SelectAll")
                    {
                        total++;

                        if (category.Checked)
                        {
                            checkedCount++;
                        }
                        
                        if (_model.OpcVariablesCategories.ContainsKey(category.Name))
                        {
                            _model.OpcVariablesCategories[category.Name] = category.Checked;
                        }
                    }
                }

	            // Example: with three categories and two checked, checking the third gives total =
	            // 3 and checkedCount = 3, so "Select all" is checked; its handler then returns
	            // because IsCategoryChecked is set.
	            var selectAllCheck = this.Controls.Find("SelectAll", true);
	            if (selectAllCheck != null && selectAllCheck.Any())
	            {
	                var selectAll = (CheckBox)selectAllCheck.FirstOrDefault();
	                if (total == checkedCount)
	                {
	                    if (!selectAll.Checked)
	                    {
	                        selectAll.Checked = true;
	                    }
	                }
	                else
	                {
	                    if (selectAll.Checked)
	                    {
	                        selectAll.Checked = false;
	                    }
	                }
	            }

	            var el = GetElements();
	            InitializeListView(listViewCtl, el);
	            IsCategoryChecked = false;
	        }
	    }

	    /// <summary>
	    /// Clearing the text already fires TextChanged. The explicit refresh runs only when there
	    /// was text.
	    /// </summary>
	    private void btnClearSearchBox_Click(object sender, EventArgs e)
	    {
	        if (!string.IsNullOrEmpty(txtSelectVariablesSearch.Text))
	        {
	            txtSelectVariablesSearch.Text = "";
                var el = GetElements();
                InitializeListView(listViewCtl, el);
	        }
	    }

	    /// <summary>
	    /// Selects the row under the pointer before a drag starts, so the drop and double-click
	    /// handlers act on that row.
	    /// </summary>
	    private void listViewCtl_MouseDown(object sender, MouseEventArgs e)
	    {
            var list = (ListView)sender;
	        var itemInfo = list.GetItemAt(e.X, e.Y);
	        if (itemInfo != null)
	        {
	            itemInfo.Selected = true;
	            if (e.Button == MouseButtons.Left)
	            {
	                // Rows from InitializeListView always carry a MatcherTag, so their drags start
	                // with Move; browseTreeCtrl_DragEnter then decides whether the tree accepts
	                // it.
	                list.DoDragDrop(itemInfo, itemInfo.Tag == null ? DragDropEffects.None : DragDropEffects.Move);
	            }
	        }
	    }

	    /// <summary>
	    /// Dropping a row back on the tree removes its link.
	    /// </summary>
	    private void browseTreeCtrl_DragDrop(object sender, DragEventArgs e)
	    {
	        var item = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
	        if (item.Tag != null)
	        {
                // The tag is the same object as in _elements, so the cleared link reaches the
                // model on OK.
                item.Text = null;
                ((MatcherTag)item.Tag).RemoteVariable = null;
            }
	    }

	    /// <summary>
	    /// Only rows that already have a link can be dropped on the tree.
	    /// </summary>
	    private void browseTreeCtrl_DragEnter(object sender, DragEventArgs e)
	    {
	        if (e.Data.GetDataPresent(typeof(ListViewItem)))
	        {
	            // Example: a row linked to "Boiler.Temp" gets Move over the tree, while an
	            // unlinked row, with a null or empty link, gets None.
	            if (!string.IsNullOrEmpty(((MatcherTag)((ListViewItem) e.Data.GetData(typeof(ListViewItem))).Tag).RemoteVariable))
	            {
	                e.Effect = DragDropEffects.Move;
	            }
	            else
	            {
	                e.Effect = DragDropEffects.None;
	            }
	        }
	        else
	        {
	            e.Effect = DragDropEffects.None;
	        }
	    }
    }
}
