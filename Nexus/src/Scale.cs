/*
 * A dialog that shows a working copy of the caller's tags with their scale values, lets the user
 * change one scale by double-clicking it, and filters the list by a search text and by category
 * checkboxes. The caller sets TagMetaData and ModelCategories before showing it. On Load,
 * Initialize deep-clones every tag, gathers the categories, builds the checkboxes and fills the
 * list. Every search, checkbox or column change rebuilds the list through GetElements and
 * InitializeListView. OK writes the scales shown in the list back to the caller's tags, matched by
 * Name.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Nexus
{
	/// <summary>
	/// Dialog for editing the scale of variables.
	/// </summary>
	public class Scale : Form
	{
		private ColumnHeader variableColHeader;
		private ColumnHeader scaleColHeader;
		private Button okBtn;
		private Button cancelBtn;
		private ListView listViewCtrl;
		private System.ComponentModel.Container components = null;
		private Label lblCategories;
		private Button btnClearSearchBox;
		private Panel pnlCategories;
		private Label lblSelectVariablesSearch;
		private TextBox txtSelectVariablesSearch;
		/// <summary>
		/// The caller's list; it is only written to in okBtn_Click.
		/// </summary>
		private ArrayList _tagMetaData;
		/// <summary>
		/// Deep clones of _tagMetaData. Edits made in the list go to these clones, so they survive
		/// each rebuild of the list.
		/// </summary>
		private ArrayList _elements;
		/// <summary>
		/// Distinct category names in the order they are first seen across the tags; each name
		/// becomes one checkbox.
		/// </summary>
		private System.Collections.Generic.List<string> _categories;
		/// <summary>
		/// Stays null until the first column click, and until then the list keeps the order of
		/// _elements.
		/// </summary>
		private IComparer comparerForSort;
		/// <summary>
		/// Shared with the caller and updated in place as boxes change. It must be non-null when
		/// any tag has categories, since InitCategories reads it and adds to it.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, bool> _modelCategories;

		/// <summary>
		/// Set while the Select all handler changes the individual boxes, so
		/// CategoryCheckBoxChanged ignores the CheckedChanged events this raises.
		/// </summary>
		private bool IsSelectAllChecked { get; set; }
		/// <summary>
		/// Set while the category handler changes Select all, so SelectAllCategoryCheckBoxChanged
		/// does not push that state back onto every box.
		/// </summary>
		private bool IsCategoryChecked { get; set; }

		public Scale()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.listViewCtrl = new System.Windows.Forms.ListView();
            this.variableColHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.scaleColHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.lblCategories = new System.Windows.Forms.Label();
            this.btnClearSearchBox = new System.Windows.Forms.Button();
            this.pnlCategories = new System.Windows.Forms.Panel();
            this.lblSelectVariablesSearch = new System.Windows.Forms.Label();
            this.txtSelectVariablesSearch = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // listViewCtrl
            // 
            this.listViewCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewCtrl.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.variableColHeader,
            this.scaleColHeader});
            this.listViewCtrl.FullRowSelect = true;
            this.listViewCtrl.GridLines = true;
            this.listViewCtrl.HideSelection = false;
            this.listViewCtrl.Location = new System.Drawing.Point(8, 86);
            this.listViewCtrl.MultiSelect = false;
            this.listViewCtrl.Name = "listViewCtrl";
            this.listViewCtrl.Size = new System.Drawing.Size(636, 534);
            this.listViewCtrl.TabIndex = 0;
            this.listViewCtrl.UseCompatibleStateImageBehavior = false;
            this.listViewCtrl.View = System.Windows.Forms.View.Details;
            this.listViewCtrl.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewCtrl_ColumnClick);
            this.listViewCtrl.DoubleClick += new System.EventHandler(this.listViewCtrl_DoubleClick);
            // 
            // variableColHeader
            // 
            this.variableColHeader.Text = "Variable";
            this.variableColHeader.Width = 435;
            // 
            // scaleColHeader
            // 
            this.scaleColHeader.Text = "Scale";
            this.scaleColHeader.Width = 178;
            // 
            // okBtn
            // 
            this.okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.okBtn.Location = new System.Drawing.Point(240, 634);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 1;
            this.okBtn.Text = "&OK";
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(337, 634);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.TabIndex = 2;
            this.cancelBtn.Text = "&Cancel";
            // 
            // lblCategories
            // 
            this.lblCategories.AutoSize = true;
            this.lblCategories.Location = new System.Drawing.Point(295, 10);
            this.lblCategories.Name = "lblCategories";
            this.lblCategories.Size = new System.Drawing.Size(60, 13);
            this.lblCategories.TabIndex = 28;
            this.lblCategories.Text = "Categories:";
            // 
            // btnClearSearchBox
            // 
            this.btnClearSearchBox.Location = new System.Drawing.Point(245, 5);
            this.btnClearSearchBox.Name = "btnClearSearchBox";
            this.btnClearSearchBox.Size = new System.Drawing.Size(43, 22);
            this.btnClearSearchBox.TabIndex = 27;
            this.btnClearSearchBox.Text = "Clear";
            this.btnClearSearchBox.UseVisualStyleBackColor = true;
            this.btnClearSearchBox.Click += new System.EventHandler(this.btnClearSearchBox_Click);
            // 
            // pnlCategories
            // 
            this.pnlCategories.Location = new System.Drawing.Point(363, 6);
            this.pnlCategories.Name = "pnlCategories";
            this.pnlCategories.Size = new System.Drawing.Size(275, 62);
            this.pnlCategories.TabIndex = 26;
            // 
            // lblSelectVariablesSearch
            // 
            this.lblSelectVariablesSearch.AutoSize = true;
            this.lblSelectVariablesSearch.Location = new System.Drawing.Point(5, 9);
            this.lblSelectVariablesSearch.Name = "lblSelectVariablesSearch";
            this.lblSelectVariablesSearch.Size = new System.Drawing.Size(44, 13);
            this.lblSelectVariablesSearch.TabIndex = 25;
            this.lblSelectVariablesSearch.Text = "Search:";
            // 
            // txtSelectVariablesSearch
            // 
            this.txtSelectVariablesSearch.Location = new System.Drawing.Point(74, 6);
            this.txtSelectVariablesSearch.Name = "txtSelectVariablesSearch";
            this.txtSelectVariablesSearch.Size = new System.Drawing.Size(165, 20);
            this.txtSelectVariablesSearch.TabIndex = 24;
            this.txtSelectVariablesSearch.TextChanged += new System.EventHandler(this.txtSelectVariablesSearch_TextChanged);
            // 
            // Scale
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new System.Drawing.Size(652, 663);
            this.Controls.Add(this.lblCategories);
            this.Controls.Add(this.btnClearSearchBox);
            this.Controls.Add(this.pnlCategories);
            this.Controls.Add(this.lblSelectVariablesSearch);
            this.Controls.Add(this.txtSelectVariablesSearch);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.listViewCtrl);
            this.MinimumSize = new System.Drawing.Size(456, 328);
            this.Name = "Scale";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Scale";
            this.Load += new System.EventHandler(this.Scale_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private void listViewCtrl_DoubleClick(object sender, EventArgs e)
		{
			if (listViewCtrl.SelectedItems.Count == 1)
			{
				ListViewItem item = listViewCtrl.SelectedItems[0];
				using (Edit dlg = new Edit())
				{
					dlg.SetNameValue(item.Text);
					// The text was written with CurrentCulture in InitializeListView, so parsing
					// with the same culture reads it back.
					dlg.ScaleValue = float.Parse(item.SubItems[1].Text, CultureInfo.CurrentCulture);
					
					if (dlg.ShowDialog(this) == DialogResult.OK)
					{
						item.SubItems[1].Text = dlg.ScaleValue.ToString(CultureInfo.CurrentCulture);
						((TagMetaData)item.Tag).Scale = dlg.ScaleValue;
					}
				}
			}
		}

		public ArrayList TagMetaData
		{
			get { return _tagMetaData; }
			set { _tagMetaData = value; }
		}

		public System.Collections.Generic.Dictionary<string, bool> ModelCategories
		{
			get
			{
				return _modelCategories;
			}
			set
			{
				_modelCategories = value;
			}
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			// Update the original list with the scale values.
			foreach (ListViewItem item in listViewCtrl.Items)
			{
				// Only the items in the list at this moment are written back, so a tag hidden by
				// the search or the category filter keeps its old scale in _tagMetaData.
				TagMetaData tag1 = (TagMetaData)item.Tag;
				float scale = float.Parse(item.SubItems[1].Text, CultureInfo.CurrentCulture);
				foreach (TagMetaData tag2 in _tagMetaData)
				{
					if (tag2.Name == tag1.Name)
					{
						tag2.Scale = scale;
						break;
					}
				}
				tag1.Scale = scale;
			}
			DialogResult = DialogResult.OK;
		}

		private void Scale_Load(object sender, EventArgs e)
		{
			Initialize();
		}

		private void InitializeListView(ListView listControl, ArrayList localElements)
		{
			listControl.Items.Clear();
			foreach (TagMetaData metaData in localElements)
			{
				var item = new ListViewItem(metaData.Description) { Tag = metaData };
				item.SubItems.Add(metaData.Scale.ToString(CultureInfo.CurrentCulture));
				listControl.Items.Add(item);
			}

			if (listControl.Items.Count >= 1)
			{
				// Selects the first row after every rebuild, which also replaces any earlier
				// selection.
				listControl.Items[0].Selected = true;
			}
		}

		private void Initialize()
		{
			_elements = new ArrayList();
			_categories = new System.Collections.Generic.List<string>();

			foreach (TagMetaData metaData in _tagMetaData)
			{
				// The dialog edits clones, so Cancel leaves the caller's tags unchanged.
				var dataType = metaData.DeepClone<TagMetaData>();
				_elements.Add(dataType);

				if (dataType.Categories != null && dataType.Categories.Any())
				{
					foreach (string cat in dataType.Categories)
					{
						if (_categories.Contains(cat) == false)
						{
							_categories.Add(cat);
						}
					}
				}
			}

			InitCategories();

			ArrayList localElements = GetElements();

			InitializeListView(listViewCtrl, localElements);
		}

		private System.Collections.ArrayList GetElements()
		{
			System.Collections.ArrayList elements = new ArrayList();

			var categories = GetSelectedCategories();
			var searchString = txtSelectVariablesSearch.Text.ToLowerInvariant();

			ArrayList localElements;
			if (string.IsNullOrEmpty(searchString) == false)
			{
				// The search is a case-insensitive substring match on Description.
				localElements = new ArrayList(_elements.Cast<TagMetaData>().Where(element => element.Description.ToLowerInvariant().Contains(searchString)).ToList());
			}
			else
			{
				localElements = _elements;
			}

			foreach (TagMetaData element in localElements)
			{
				// A tag with null Categories is always shown. A tag with an empty list is never
				// shown, because its intersection is empty. For example, a tag in {"A","B"} is
				// shown while only "B" is checked; with no box checked, only tags with null
				// Categories remain.
				if (element.Categories != null)
				{
					if (element.Categories.Select(x => x).Intersect(categories).Any())
					{
						elements.Add(element);
					}
				}
				else
				{
					elements.Add(element);
				}
			}

			if (comparerForSort != null)
			{
				// The same comparer applies whichever column was clicked.
				elements.Sort(comparerForSort);
			}
			return elements;
		}

		private void InitCategories()
		{
			const int xstart = 0;
			const int ystart = 20;
			const int xstep = 75;
			const int ystep = 30;

			// With no categories, the panel gets no checkboxes at all.
			if (_categories.Any())
			{
				CheckBox newBox = new CheckBox
				{
					Name = "SelectAll",
					Text = "Select all",
					Tag = "SelectAll",
					AutoSize = true,
					Location = new System.Drawing.Point(xstart, 0),
				};
				newBox.CheckedChanged += new EventHandler(SelectAllCategoryCheckBoxChanged);
				pnlCategories.Controls.Add(newBox);

				int checkedCategories = 0;
				for (int i = 0; i < _categories.Count; i++)
				{
					var cat = _categories[i];

					bool isChecked = false;
					if (_modelCategories.ContainsKey(cat))
					{
						isChecked = _modelCategories[cat];

						if (isChecked)
						{
							checkedCategories++;
						}
					}
					else
					{
						// A category the caller has not seen before is added to the shared
						// dictionary as unchecked.
						_modelCategories.Add(cat, false);
					}

					newBox = new System.Windows.Forms.CheckBox()
					{
						Name = cat,
						Text = cat,
						Tag = cat,
						AutoSize = true,
						Location = new System.Drawing.Point(xstart + (i % 3) * xstep, ystart + (i / 3) * ystep),
						Checked = isChecked,
					};
					newBox.CheckedChanged += new EventHandler(CategoryCheckBoxChanged);
					pnlCategories.Controls.Add(newBox);

				}

				// Checking Select all here raises its handler, which rebuilds the list once before
				// Initialize fills it again.
				if (_categories.Count == checkedCategories)
				{
					var boxes = this.Controls.Find("SelectAll", true);
					if (boxes != null && boxes.Length > 0)
					{
						((CheckBox)(boxes[0])).Checked = true;
					}
				}
			}
		}

		private void SelectAllCategoryCheckBoxChanged(object sender, EventArgs e)
		{
			// For example, when the user unchecks one of three categories, the category handler
			// unchecks Select all, and this guard keeps the other two boxes checked.
			if (IsCategoryChecked == false)
			{
				var selectAllBox = (CheckBox)sender;

				IsSelectAllChecked = true;

				foreach (var control in pnlCategories.Controls)
				{
					var cb = control as CheckBox;
					if (cb != null && cb.Name != selectAllBox.Name)
					{
						// Each assignment raises CategoryCheckBoxChanged, which returns at once
						// because IsSelectAllChecked is set.
						cb.Checked = selectAllBox.Checked;

						if (_modelCategories.ContainsKey(cb.Name))
						{
							_modelCategories[cb.Name] = selectAllBox.Checked;
						}
					}
				}

				ArrayList localElements = GetElements();

				InitializeListView(listViewCtrl, localElements);

				IsSelectAllChecked = false;
			}
		}

		private void CategoryCheckBoxChanged(object sender, EventArgs e)
		{
			if (IsSelectAllChecked == false)
			{
				IsCategoryChecked = true;

				int numberCheckBoxes = 0;
				int numberCheckBoxesChecked = 0;
				// Counts the category boxes and copies each one's state into _modelCategories.
				foreach (var control in pnlCategories.Controls)
				{
					var cb = control as CheckBox;
					if (cb != null && cb.Name != "SelectAll")
					{
						numberCheckBoxes++;

						if (cb.Checked)
						{
							numberCheckBoxesChecked++;
						}

						if (_modelCategories.ContainsKey(cb.Name))
						{
							_modelCategories[cb.Name] = cb.Checked;
						}
					}
				}

				var boxes = this.Controls.Find("SelectAll", true);
				if (boxes != null && boxes.Length > 0)
				{
					var box = (CheckBox)(boxes[0]);

					// If number of checkboxes now checked is equal to the total number
					// of checkboxes then check Select All else deselect it
					if (numberCheckBoxes == numberCheckBoxesChecked)
					{
						if (box.Checked == false)
						{
							box.Checked = true;
						}
					}
					else
					{
						if (box.Checked == true)
						{
							box.Checked = false;
						}
					}
				}
				
				ArrayList localElements = GetElements();

				InitializeListView(listViewCtrl, localElements);

				IsCategoryChecked = false;
			}
		}

		private System.Collections.Generic.List<string> GetSelectedCategories()
		{
			System.Collections.Generic.List<string> selectedCategories = new System.Collections.Generic.List<string>();

			foreach (var control in pnlCategories.Controls)
			{
				var cb = control as CheckBox;

				// The name of each box is its category string, so the returned names match the
				// Categories of the tags.
				if (cb != null && cb.Name != "SelectAll"
					&& cb.Checked)
				{
					selectedCategories.Add(cb.Name);
				}
			}

			return selectedCategories;
		}

		private void txtSelectVariablesSearch_TextChanged(object sender, EventArgs e)
		{
			var localElements = GetElements();
			
			InitializeListView(listViewCtrl, localElements);
		}

		private void btnClearSearchBox_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(txtSelectVariablesSearch.Text) == false)
			{
				// Setting Text raises TextChanged, which also rebuilds the list, so the list is
				// rebuilt twice here.
				txtSelectVariablesSearch.Text = "";

				var localElements = GetElements();

				InitializeListView(listViewCtrl, localElements);
			}
		}

		private void listViewCtrl_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Any column click toggles the order, and the first click sorts ascending.
			if (comparerForSort == null ||
				comparerForSort.GetType() == typeof(Helper.TagMetaDataDescendingComparer))
			{
				comparerForSort = new Helper.TagMetaDataAscendingComparer();
			}
			else
			{
				comparerForSort = new Helper.TagMetaDataDescendingComparer();
			}

			var localElements = GetElements();

			InitializeListView(listViewCtrl, localElements);
		}
	}
}
