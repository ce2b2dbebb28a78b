namespace Nexus
{
    partial class OPCVarInternalModbusRelationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.tvModbusMap = new System.Windows.Forms.TreeView();
            this.pnlModbusMap = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.txtBlockAddress = new System.Windows.Forms.TextBox();
            this.lblModbusBlockAddress = new System.Windows.Forms.Label();
            this.lblModbusMap = new System.Windows.Forms.Label();
            this.btnDeleteNode = new System.Windows.Forms.Button();
            this.btnAddModbusBlock = new System.Windows.Forms.Button();
            this.pnlOPC = new System.Windows.Forms.Panel();
            this.btnClearFilter = new System.Windows.Forms.Button();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lbOPCVars = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlModbusBlock = new System.Windows.Forms.Panel();
            this.tvSelectedBlock = new System.Windows.Forms.TreeView();
            this.pnlCentral = new System.Windows.Forms.Panel();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAssign = new System.Windows.Forms.Button();
            this.pnlAssign = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.pnlModbusMap.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pnlOPC.SuspendLayout();
            this.pnlModbusBlock.SuspendLayout();
            this.pnlCentral.SuspendLayout();
            this.pnlAssign.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tvModbusMap);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 96);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(10);
            this.panel1.Size = new System.Drawing.Size(247, 344);
            this.panel1.TabIndex = 0;
            // 
            // tvModbusMap
            // 
            this.tvModbusMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvModbusMap.Location = new System.Drawing.Point(10, 10);
            this.tvModbusMap.Name = "tvModbusMap";
            this.tvModbusMap.Size = new System.Drawing.Size(227, 324);
            this.tvModbusMap.TabIndex = 1;
            this.tvModbusMap.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvModbusMap_AfterSelect);
            this.tvModbusMap.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvModbusMap_NodeMouseDoubleClick);
            // 
            // pnlModbusMap
            // 
            this.pnlModbusMap.Controls.Add(this.panel1);
            this.pnlModbusMap.Controls.Add(this.panel2);
            this.pnlModbusMap.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlModbusMap.Location = new System.Drawing.Point(0, 0);
            this.pnlModbusMap.Name = "pnlModbusMap";
            this.pnlModbusMap.Padding = new System.Windows.Forms.Padding(10);
            this.pnlModbusMap.Size = new System.Drawing.Size(267, 450);
            this.pnlModbusMap.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.txtBlockAddress);
            this.panel2.Controls.Add(this.lblModbusBlockAddress);
            this.panel2.Controls.Add(this.lblModbusMap);
            this.panel2.Controls.Add(this.btnDeleteNode);
            this.panel2.Controls.Add(this.btnAddModbusBlock);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(10, 10);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(247, 86);
            this.panel2.TabIndex = 0;
            // 
            // txtBlockAddress
            // 
            this.txtBlockAddress.Location = new System.Drawing.Point(138, 32);
            this.txtBlockAddress.Name = "txtBlockAddress";
            this.txtBlockAddress.Size = new System.Drawing.Size(100, 20);
            this.txtBlockAddress.TabIndex = 2;
            // 
            // lblModbusBlockAddress
            // 
            this.lblModbusBlockAddress.AutoSize = true;
            this.lblModbusBlockAddress.Location = new System.Drawing.Point(13, 35);
            this.lblModbusBlockAddress.Name = "lblModbusBlockAddress";
            this.lblModbusBlockAddress.Size = new System.Drawing.Size(119, 13);
            this.lblModbusBlockAddress.TabIndex = 1;
            this.lblModbusBlockAddress.Text = "Modbus Block Address:";
            // 
            // lblModbusMap
            // 
            this.lblModbusMap.AutoSize = true;
            this.lblModbusMap.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblModbusMap.Location = new System.Drawing.Point(12, 9);
            this.lblModbusMap.Name = "lblModbusMap";
            this.lblModbusMap.Size = new System.Drawing.Size(101, 20);
            this.lblModbusMap.TabIndex = 0;
            this.lblModbusMap.Text = "Modbus Map";
            // 
            // btnDeleteNode
            // 
            this.btnDeleteNode.Enabled = false;
            this.btnDeleteNode.Location = new System.Drawing.Point(31, 57);
            this.btnDeleteNode.Name = "btnDeleteNode";
            this.btnDeleteNode.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteNode.TabIndex = 4;
            this.btnDeleteNode.Text = "Delete Node";
            this.btnDeleteNode.UseVisualStyleBackColor = true;
            this.btnDeleteNode.Click += new System.EventHandler(this.btnDeleteNode_Click);
            // 
            // btnAddModbusBlock
            // 
            this.btnAddModbusBlock.Location = new System.Drawing.Point(141, 57);
            this.btnAddModbusBlock.Name = "btnAddModbusBlock";
            this.btnAddModbusBlock.Size = new System.Drawing.Size(75, 23);
            this.btnAddModbusBlock.TabIndex = 3;
            this.btnAddModbusBlock.Text = "Add Block";
            this.btnAddModbusBlock.UseVisualStyleBackColor = true;
            this.btnAddModbusBlock.Click += new System.EventHandler(this.btnAddModbusBlock_Click);
            // 
            // pnlOPC
            // 
            this.pnlOPC.Controls.Add(this.btnClearFilter);
            this.pnlOPC.Controls.Add(this.txtFilter);
            this.pnlOPC.Controls.Add(this.label2);
            this.pnlOPC.Controls.Add(this.lbOPCVars);
            this.pnlOPC.Controls.Add(this.label1);
            this.pnlOPC.Location = new System.Drawing.Point(3, 0);
            this.pnlOPC.Name = "pnlOPC";
            this.pnlOPC.Padding = new System.Windows.Forms.Padding(10, 0, 10, 10);
            this.pnlOPC.Size = new System.Drawing.Size(242, 398);
            this.pnlOPC.TabIndex = 3;
            // 
            // btnClearFilter
            // 
            this.btnClearFilter.Location = new System.Drawing.Point(154, 28);
            this.btnClearFilter.Name = "btnClearFilter";
            this.btnClearFilter.Size = new System.Drawing.Size(75, 23);
            this.btnClearFilter.TabIndex = 5;
            this.btnClearFilter.Text = "Clear Filter";
            this.btnClearFilter.UseVisualStyleBackColor = true;
            this.btnClearFilter.Click += new System.EventHandler(this.btnClearFilter_Click);
            // 
            // txtFilter
            // 
            this.txtFilter.Location = new System.Drawing.Point(46, 30);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(100, 20);
            this.txtFilter.TabIndex = 4;
            this.txtFilter.TextChanged += new System.EventHandler(this.txtFilter_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "filter";
            // 
            // lbOPCVars
            // 
            this.lbOPCVars.DisplayMember = "LocalDescription";
            this.lbOPCVars.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lbOPCVars.FormattingEnabled = true;
            this.lbOPCVars.Location = new System.Drawing.Point(10, 59);
            this.lbOPCVars.Name = "lbOPCVars";
            this.lbOPCVars.Size = new System.Drawing.Size(222, 329);
            this.lbOPCVars.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Available OPC Vars";
            // 
            // pnlModbusBlock
            // 
            this.pnlModbusBlock.Controls.Add(this.tvSelectedBlock);
            this.pnlModbusBlock.Location = new System.Drawing.Point(342, 0);
            this.pnlModbusBlock.Name = "pnlModbusBlock";
            this.pnlModbusBlock.Padding = new System.Windows.Forms.Padding(10, 0, 10, 10);
            this.pnlModbusBlock.Size = new System.Drawing.Size(228, 398);
            this.pnlModbusBlock.TabIndex = 4;
            // 
            // tvSelectedBlock
            // 
            this.tvSelectedBlock.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tvSelectedBlock.Location = new System.Drawing.Point(10, 59);
            this.tvSelectedBlock.Name = "tvSelectedBlock";
            this.tvSelectedBlock.Size = new System.Drawing.Size(208, 329);
            this.tvSelectedBlock.TabIndex = 3;
            this.tvSelectedBlock.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvSelectedBlock_NodeMouseDoubleClick);
            // 
            // pnlCentral
            // 
            this.pnlCentral.Controls.Add(this.btnRemove);
            this.pnlCentral.Controls.Add(this.btnAssign);
            this.pnlCentral.Location = new System.Drawing.Point(242, 0);
            this.pnlCentral.Name = "pnlCentral";
            this.pnlCentral.Size = new System.Drawing.Size(102, 398);
            this.pnlCentral.TabIndex = 5;
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.btnRemove.Enabled = false;
            this.btnRemove.Location = new System.Drawing.Point(20, 195);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(63, 23);
            this.btnRemove.TabIndex = 5;
            this.btnRemove.Text = "<<";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAssign
            // 
            this.btnAssign.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.btnAssign.Enabled = false;
            this.btnAssign.Location = new System.Drawing.Point(20, 166);
            this.btnAssign.Name = "btnAssign";
            this.btnAssign.Size = new System.Drawing.Size(63, 23);
            this.btnAssign.TabIndex = 4;
            this.btnAssign.Text = ">>";
            this.btnAssign.UseVisualStyleBackColor = true;
            this.btnAssign.Click += new System.EventHandler(this.btnAssign_Click);
            // 
            // pnlAssign
            // 
            this.pnlAssign.Controls.Add(this.pnlCentral);
            this.pnlAssign.Controls.Add(this.pnlModbusBlock);
            this.pnlAssign.Controls.Add(this.pnlOPC);
            this.pnlAssign.Controls.Add(this.panel3);
            this.pnlAssign.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlAssign.Location = new System.Drawing.Point(267, 0);
            this.pnlAssign.Name = "pnlAssign";
            this.pnlAssign.Size = new System.Drawing.Size(570, 450);
            this.pnlAssign.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnCancel);
            this.panel3.Controls.Add(this.btnOk);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 398);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(570, 52);
            this.panel3.TabIndex = 6;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(460, 17);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(367, 17);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // OPCVarInternalModbusRelationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(837, 450);
            this.Controls.Add(this.pnlModbusMap);
            this.Controls.Add(this.pnlAssign);
            this.Name = "OPCVarInternalModbusRelationForm";
            this.Text = "OPC Vars To Internal Modbus";
            this.panel1.ResumeLayout(false);
            this.pnlModbusMap.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pnlOPC.ResumeLayout(false);
            this.pnlOPC.PerformLayout();
            this.pnlModbusBlock.ResumeLayout(false);
            this.pnlCentral.ResumeLayout(false);
            this.pnlAssign.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblModbusMap;
        private System.Windows.Forms.TreeView tvModbusMap;
        private System.Windows.Forms.Panel pnlModbusMap;
        private System.Windows.Forms.Button btnAddModbusBlock;
        private System.Windows.Forms.TextBox txtBlockAddress;
        private System.Windows.Forms.Label lblModbusBlockAddress;
        private System.Windows.Forms.Panel pnlOPC;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlModbusBlock;
        private System.Windows.Forms.TreeView tvSelectedBlock;
        private System.Windows.Forms.Panel pnlCentral;
        private System.Windows.Forms.Panel pnlAssign;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAssign;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ListBox lbOPCVars;
        private System.Windows.Forms.Button btnDeleteNode;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnClearFilter;
    }
}
