/*
 * Lets the user build a map of internal Modbus blocks and assign unassigned OPC matcher tags to
 * one editable block. Initialize fills tvModbusMap from a list of DriverModel blocks and stores
 * both models. SetMatcherTags then fills lbOPCVars with tags that have no remote variable and are
 * not yet in any block. Double-clicking an editable block moves it into tvSelectedBlock, where
 * assign and remove move tags between the list and that block. Ok rebuilds InternalModbusModel
 * from the trees and clears all three controls. Initialize must run before the handlers, since
 * they index tvModbusMap.Nodes[0] as the root.
 */
using static Nexus.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Nexus
{
    public partial class OPCVarInternalModbusRelationForm : Form
    {

        /// <summary>
        /// Kept so txtFilter_TextChanged can recompute the unassigned list against the current tree
        /// state.
        /// </summary>
        private SelectVariablesModel _opcModel;
        private ArrayList _immodel;

        /// <summary>
        /// Constructor
        /// </summary>
        public OPCVarInternalModbusRelationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initlize data on the form using the data models
        /// </summary>
        /// <param name="iModbusModel"></param>
        /// <param name="opcModel"></param>
        public void Initialize(ArrayList iModbusModel, SelectVariablesModel opcModel)
        {
            tvModbusMap.Nodes.Clear();
            // Each block node is added under this single root, and other methods reach the blocks
            // through Nodes[0].
            TreeNode rootNode = tvModbusMap.Nodes.Add("Internal Modbus Map");
            foreach(DriverModel block in iModbusModel)
            {
                TreeNode blockNode = rootNode.Nodes.Add( string.Format("Block: {0}", block.Reference ) );
                // The node Name is the reference text, so btnAddModbusBlock_Click can detect
                // duplicates with Nodes.Find on the typed address; for example, block 40 gets the
                // Name "40".
                blockNode.Name = block.Reference.ToString();
                blockNode.Tag = block;

                // Each DriverModel is enumerated as its TagMetaData items, giving one child node
                // per tag.
                foreach(TagMetaData tagMetaData in block)
                {
                    TreeNode tagNode = blockNode.Nodes.Add(tagMetaData.Name);
                    tagNode.Tag = tagMetaData;
                    tagNode.Name = tagMetaData.Name;
                }
            }
            tvModbusMap.Nodes[0].Expand();

            _opcModel = opcModel;
            _immodel = iModbusModel;

            SetMatcherTags( iModbusModel, opcModel );
        }

        /// <summary>
        /// Verify the OPCTags that are not attached to anything and add it to the form.
        /// </summary>
        /// <param name="iModbusModel"></param>
        /// <param name="opcModel"></param>
        private void SetMatcherTags(ArrayList iModbusModel, SelectVariablesModel opcModel, string filter = "")
        {
            ArrayList lista = new ArrayList();
            // Keeps only matcher tags whose RemoteVariable is null or empty; MatcherTags is copied
            // to an object array so Array.FindAll can filter it.
            object[] listaFound = Array.FindAll(opcModel.MatcherTags.ToArray(), (object i) => { return ((MatcherTag)i).RemoteVariable == null || ((MatcherTag)i).RemoteVariable == String.Empty; });
            foreach (MatcherTag mtag in listaFound)
            {
                // Drops any tag whose LocalName matches, ignoring case, a tag Name already held by
                // any block.
                if (!FindVariable(iModbusModel, mtag.LocalName))
                {
                    // The filter is a case-insensitive substring match on LocalDescription, so
                    // "temp" keeps "Boiler Temp". A blank or whitespace filter keeps every tag.
                    if (!string.IsNullOrWhiteSpace(filter) && mtag.LocalDescription.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        lista.Add(mtag);
                    }
                    else if (string.IsNullOrWhiteSpace(filter))
                    {
                        lista.Add(mtag);
                    }
                }
            }

            // The list is sorted before lbOPCVars is repopulated, so the box shows tags in
            // comparer order.
            lista.Sort( new MatcherTagAscendingByNameComparer() );

            lbOPCVars.Items.Clear();
            foreach (object tag in lista)
            {
                lbOPCVars.Items.Add(tag);
            }
        }

        /// <summary>
        /// Add a Modbus Block to the Model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddModbusBlock_Click(object sender, EventArgs e)
        {
            bool added = false;
            uint blockRef;
            // Text such as "12" parses and is checked further. "-1" or "abc" fails, and the
            // message below is shown.
            if( uint.TryParse(this.txtBlockAddress.Text, out blockRef ) )
            {
                TreeNode modbusMap = this.tvModbusMap.Nodes[0];
                // The search covers every level under the root, including tag nodes, by node Name.
                // tvSelectedBlock is checked too, because a selected block is no longer in the
                // map.
                TreeNode[] lista = modbusMap.Nodes.Find(this.txtBlockAddress.Text, true);
                if( lista.Length == 0 && this.tvSelectedBlock.Nodes.Find(this.txtBlockAddress.Text, false).Length == 0 )
                {
                    DriverModel block = new DriverModel();
                    block.Reference = blockRef;
                    // Editable lets the new block be moved by double-click and removed with Delete
                    // Node.
                    block.Editable = true;
                    // The new DriverModel lives only in this node's Tag until btnOk_Click collects
                    // it.
                    TreeNode blockNode = modbusMap.Nodes.Add("Block: " + this.txtBlockAddress.Text);
                    blockNode.Tag = block;
                    blockNode.Name = this.txtBlockAddress.Text;
                    added = true;
                }
            }
            if( !added )
                MessageBox.Show("Block not added, already exists or its reference is not a number");
        }

        /// <summary>
        /// Assign an selected OpcTags to a Modbus Block
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAssign_Click(object sender, EventArgs e)
        {
            // Each selected tag opens its own modal dialog. Tags whose dialog is cancelled stay in
            // the list.
            ListBox.SelectedObjectCollection selectedTags = this.lbOPCVars.SelectedItems;

            List< MatcherTag > selectedNodes4Remove = new List<MatcherTag>();

            foreach (object s in selectedTags)
            {

                MatcherTag matcherTag = s as MatcherTag;

                if (matcherTag != null)
                {
                    EditTagMetadataDialog dialog = new EditTagMetadataDialog();
                    dialog.Initialize( matcherTag.TagMetaData );
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // Relies on a block already sitting in tvSelectedBlock, which is the only
                        // state in which btnAssign has been enabled.
                        TreeNode tgtNode = this.tvSelectedBlock.Nodes[0];

                        DriverModel block = tgtNode.Tag as DriverModel;

                        // The block gets its own deep copy of the edited metadata, separate from
                        // the TagMetaData the MatcherTag holds.
                        TagMetaData tgtTag = dialog.TagMetadata.DeepClone();
                        block.AddTag( tgtTag );

                        // The node text comes from the matcher tag's name, while the node Name
                        // comes from the edited copy.
                        TreeNode tgtTagNode = tgtNode.Nodes.Add( matcherTag.TagMetaData.Name);
                        tgtTagNode.Tag = tgtTag;
                        tgtTagNode.Name = tgtTag.Name;

                        // Removals are collected and applied after the loop, because removing list
                        // items during the loop would change the SelectedItems being enumerated.
                        selectedNodes4Remove.Add( s as MatcherTag);
                    }
                }
            }

            tvSelectedBlock.ExpandAll();

            foreach (MatcherTag item in selectedNodes4Remove)
            {
                this.lbOPCVars.Items.Remove(item);
            }
        }

        /// <summary>
        /// Delete the mapping of an OPC tag from a Modbus Block
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            TreeNode tvnode = this.tvSelectedBlock.SelectedNode;
            // Requiring a parent excludes the block root itself, so only tag nodes are removed.
            if (tvnode != null && tvnode.Parent != null)
            {
                DriverModel block = ( tvnode.Parent.Tag as DriverModel );
                block.RemoveTag( tvnode.Tag as TagMetaData );

                tvnode.Remove();
                // The tag reappears in the list wrapped in a new MatcherTag, appended without
                // re-sorting or re-applying the filter.
                this.lbOPCVars.Items.Add(new MatcherTag(tvnode.Tag as TagMetaData));
            }
        }

        /// <summary>
        /// Check if a specific variable is mapped in the models
        /// </summary>
        /// <param name="allModels"></param>
        /// <param name="varName"></param>
        /// <returns></returns>
        public static bool FindVariable(ArrayList allModels, string varName)
        {
            // Scans every tag of every block and returns on the first case-insensitive name match.
            // An empty list gives false.
            foreach (DriverModel model in allModels)
            {
                foreach (TagMetaData tagMeta in model)
                {
                    if (tagMeta.Name.Equals(varName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Save the Assocation Configuration found
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, EventArgs e)
        {
            this.InternalModbusModel = new ArrayList();

            foreach ( TreeNode tvnode in tvModbusMap.Nodes[0].Nodes) 
            {
                DriverModel model = tvnode.Tag as DriverModel;
                // Each model's tags are rebuilt from its child nodes, so the result matches the
                // tree's order and contents.
                model.ClearTags();

                foreach (TreeNode tn in tvnode.Nodes)
                {
                    model.AddTag( tn.Tag as TagMetaData );
                }
                InternalModbusModel.Add( model );
            }

            // The selected block was removed from the map when it was chosen, so it is added here,
            // but only when it holds at least one tag.
            if (tvSelectedBlock.Nodes.Count > 0)
            {
                DriverModel model = tvSelectedBlock.Nodes[0].Tag as DriverModel;
                if (model.Count > 0)
                    InternalModbusModel.Add(model);
            }

            // After clearing, Initialize must be called again before the form is reused.
            this.tvModbusMap.Nodes.Clear();
            this.lbOPCVars.Items.Clear();
            this.tvSelectedBlock.Nodes.Clear();

            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Generate the association configuration found.
        /// </summary>
        public ArrayList InternalModbusModel
        {
            get;
            private set;
        } = null;

        #region Auxiliar Methods

        /// <summary>
        /// Select a block on the Modbus Map to element of the association model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvModbusMap_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The root node has a null Tag. Tag nodes hold TagMetaData, so the cast below yields
            // null for them.
            if( e.Node.Tag != null )
            {
                DriverModel block = e.Node.Tag as DriverModel;

                if( block != null && block.Editable )
                {

                    if ( tvSelectedBlock.Nodes.Count > 0 )
                    {
                        TreeNode prevNode = tvSelectedBlock.Nodes[0];

                        // Before the previous selected block returns to the map as a clone
                        // appended after the other blocks, the first map node found by its text is
                        // removed.
                        TreeNode[] lista = tvModbusMap.Nodes.Find(prevNode.Text, true);
                        if (lista != null && lista.Length > 0)
                        {
                            lista[0].Remove();
                        }

                        tvModbusMap.Nodes[0].Nodes.Add(prevNode.Clone() as TreeNode);
                    }

                    this.tvSelectedBlock.Nodes.Clear();
                    // TreeNode.Clone copies the subtree and the Tag reference, so the selected
                    // node shares the same DriverModel object as the original, which is then
                    // removed from the map.
                    this.tvSelectedBlock.Nodes.Add( e.Node.Clone() as TreeNode );
                    this.tvSelectedBlock.ExpandAll();

                    e.Node.Remove();

                    // These buttons are enabled once a block is selected, and nothing here
                    // disables them again.
                    this.btnAssign.Enabled = true;
                    this.btnRemove.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Verify if we can delete the selected note
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvModbusMap_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only editable block nodes enable deletion. The root and tag nodes cast to null,
            // which yields false.
            this.btnDeleteNode.Enabled = ( e.Node.Tag as DriverModel )?.Editable ?? false;
        }

        /// <summary>
        /// Delete a node from the modbus map model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteNode_Click(object sender, EventArgs e)
        {
            if (this.tvModbusMap.SelectedNode != null)
            {
                // A direct cast is used here; AfterSelect enables the button only when the
                // selected node holds an editable DriverModel.
                DriverModel tag = (DriverModel)this.tvModbusMap.SelectedNode.Tag;
                if (tag != null && tag.Editable)
                {
                    this.tvModbusMap.SelectedNode.Remove();
                }
            }
        }

        /// <summary>
        /// Edit a tag of the selected Modbus Map
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvSelectedBlock_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if( e.Node.Tag is TagMetaData )
            {
                EditTagMetadataDialog dialog = new EditTagMetadataDialog();
                dialog.Initialize( e.Node.Tag as TagMetaData );
                if( dialog.ShowDialog() == DialogResult.OK )
                {
                    // The node takes the edited copy. In the parent block, only the tag whose Name
                    // matches exactly, with case, has its Transform and Scale updated.
                    TagMetaData tgtTag = dialog.TagMetadata.DeepClone();

                    e.Node.Tag = tgtTag;

                    foreach( var block in ( e.Node.Parent.Tag as DriverModel ) )
                    {
                        if (((TagMetaData)block).Name.Equals( tgtTag.Name ) )
                        {
                            ((TagMetaData)block).Transform = tgtTag.Transform;
                            ((TagMetaData)block).Scale = tgtTag.Scale;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the list of Opcs Tags not assigned to any Modbus Map Block with the value of the given filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            // Uses the live tree models rather than the stored list, so assignments and removals
            // since Initialize affect which tags are shown.
            SetMatcherTags(CurrentModbusModel(), _opcModel, this.txtFilter.Text);
        }

        /// <summary>
        /// Gathers the blocks in the map plus the selected block, since a selected block is no
        /// longer under the map root.
        /// </summary>
        private ArrayList CurrentModbusModel()
        {
            ArrayList models = new ArrayList();
            foreach (TreeNode node in tvModbusMap.Nodes[0].Nodes)
                if (node.Tag is DriverModel) models.Add(node.Tag);
            foreach (TreeNode node in tvSelectedBlock.Nodes)
                if (node.Tag is DriverModel) models.Add(node.Tag);
            return models;
        }

        /// <summary>
        /// Clean the filter textbox, that will update the Opcs Tags list of unassigned
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearFilter_Click(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which reruns SetMatcherTags with an empty
            // filter.
            this.txtFilter.Clear();
        }
        #endregion

    }
}
