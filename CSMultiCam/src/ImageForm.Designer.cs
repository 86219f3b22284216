namespace CSMultiCam
{
    partial class ImageForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnGrab = new System.Windows.Forms.ToolStripButton();
            this.btnGrabberProperties = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsddCameraPort = new System.Windows.Forms.ToolStripDropDownButton();
            this.axCVGrabber = new AxCVGRABBERLib.AxCVgrabber();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.btnToggleGenApiGrid = new System.Windows.Forms.Button();
            this.btnToggleDebugInfo = new System.Windows.Forms.Button();
            this.axCVDisp = new AxCVDISPLAYLib.AxCVdisplay();
            this.lblDebug = new System.Windows.Forms.TextBox();
            this.cbNodeMap = new System.Windows.Forms.ComboBox();
            this.cvGrid = new AxCVGenApiGridLib.AxCVGenApiGrid();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axCVGrabber)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axCVDisp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cvGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSave,
            this.btnCopy,
            this.toolStripSeparator1,
            this.btnGrab,
            this.btnGrabberProperties,
            this.toolStripSeparator2,
            this.tsddCameraPort});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(633, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(23, 22);
            this.btnSave.Text = "Save";
            this.btnSave.ToolTipText = "Save image";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(23, 22);
            this.btnCopy.Text = "Copy";
            this.btnCopy.ToolTipText = "Copy image";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnGrab
            // 
            this.btnGrab.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGrab.Image = ((System.Drawing.Image)(resources.GetObject("btnGrab.Image")));
            this.btnGrab.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGrab.Name = "btnGrab";
            this.btnGrab.Size = new System.Drawing.Size(23, 22);
            this.btnGrab.Text = "Toggle grab";
            this.btnGrab.Click += new System.EventHandler(this.btnGrab_Click);
            // 
            // btnGrabberProperties
            // 
            this.btnGrabberProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGrabberProperties.Image = ((System.Drawing.Image)(resources.GetObject("btnGrabberProperties.Image")));
            this.btnGrabberProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGrabberProperties.Name = "btnGrabberProperties";
            this.btnGrabberProperties.Size = new System.Drawing.Size(23, 22);
            this.btnGrabberProperties.Text = "Grabber properties";
            this.btnGrabberProperties.ToolTipText = "Display the grabber properties";
            this.btnGrabberProperties.Click += new System.EventHandler(this.btnGrabberProperties_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsddCameraPort
            // 
            this.tsddCameraPort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsddCameraPort.Image = ((System.Drawing.Image)(resources.GetObject("tsddCameraPort.Image")));
            this.tsddCameraPort.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsddCameraPort.Name = "tsddCameraPort";
            this.tsddCameraPort.Size = new System.Drawing.Size(118, 22);
            this.tsddCameraPort.Text = "Select camera port";
            // 
            // axCVGrabber
            // 
            this.axCVGrabber.Enabled = true;
            this.axCVGrabber.Location = new System.Drawing.Point(409, 0);
            this.axCVGrabber.Name = "axCVGrabber";
            this.axCVGrabber.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axCVGrabber.OcxState")));
            this.axCVGrabber.Size = new System.Drawing.Size(32, 32);
            this.axCVGrabber.TabIndex = 2;
            this.axCVGrabber.ImageUpdated += new System.EventHandler(this.axCVGrabber_ImageUpdated);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 457);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(633, 22);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(79, 17);
            this.lblStatus.Text = "Image loaded";
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 25);
            this.splitContainerMain.Name = "splitContainerMain";
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.Controls.Add(this.splitContainer);
            this.splitContainerMain.Panel1MinSize = 92;
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.cbNodeMap);
            this.splitContainerMain.Panel2.Controls.Add(this.cvGrid);
            this.splitContainerMain.Panel2MinSize = 28;
            this.splitContainerMain.Size = new System.Drawing.Size(633, 432);
            this.splitContainerMain.SplitterDistance = 433;
            this.splitContainerMain.TabIndex = 5;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.btnToggleGenApiGrid);
            this.splitContainer.Panel1.Controls.Add(this.btnToggleDebugInfo);
            this.splitContainer.Panel1.Controls.Add(this.axCVDisp);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.lblDebug);
            this.splitContainer.Size = new System.Drawing.Size(433, 432);
            this.splitContainer.SplitterDistance = 386;
            this.splitContainer.TabIndex = 5;
            // 
            // btnToggleGenApiGrid
            // 
            this.btnToggleGenApiGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnToggleGenApiGrid.Image = global::CSMultiCam.Properties.Resources.ArrowRight;
            this.btnToggleGenApiGrid.Location = new System.Drawing.Point(416, 0);
            this.btnToggleGenApiGrid.Name = "btnToggleGenApiGrid";
            this.btnToggleGenApiGrid.Size = new System.Drawing.Size(18, 19);
            this.btnToggleGenApiGrid.TabIndex = 3;
            this.btnToggleGenApiGrid.UseVisualStyleBackColor = true;
            this.btnToggleGenApiGrid.Click += new System.EventHandler(this.btnToggleGenApiGrid_Click);
            // 
            // btnToggleDebugInfo
            // 
            this.btnToggleDebugInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnToggleDebugInfo.Image = global::CSMultiCam.Properties.Resources.ArrowDown;
            this.btnToggleDebugInfo.Location = new System.Drawing.Point(415, 364);
            this.btnToggleDebugInfo.Name = "btnToggleDebugInfo";
            this.btnToggleDebugInfo.Size = new System.Drawing.Size(18, 19);
            this.btnToggleDebugInfo.TabIndex = 2;
            this.btnToggleDebugInfo.UseVisualStyleBackColor = true;
            this.btnToggleDebugInfo.Click += new System.EventHandler(this.btnToggleDebugInfo_Click);
            // 
            // axCVDisp
            // 
            this.axCVDisp.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.axCVDisp.Location = new System.Drawing.Point(12, 0);
            this.axCVDisp.Name = "axCVDisp";
            this.axCVDisp.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axCVDisp.OcxState")));
            this.axCVDisp.Size = new System.Drawing.Size(421, 386);
            this.axCVDisp.TabIndex = 1;
            // 
            // lblDebug
            // 
            this.lblDebug.AcceptsReturn = true;
            this.lblDebug.AcceptsTab = true;
            this.lblDebug.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDebug.Location = new System.Drawing.Point(12, 0);
            this.lblDebug.Multiline = true;
            this.lblDebug.Name = "lblDebug";
            this.lblDebug.ReadOnly = true;
            this.lblDebug.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.lblDebug.Size = new System.Drawing.Size(421, 42);
            this.lblDebug.TabIndex = 0;
            // 
            // cbNodeMap
            // 
            this.cbNodeMap.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbNodeMap.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNodeMap.FormattingEnabled = true;
            this.cbNodeMap.Location = new System.Drawing.Point(3, 0);
            this.cbNodeMap.Name = "cbNodeMap";
            this.cbNodeMap.Size = new System.Drawing.Size(181, 21);
            this.cbNodeMap.TabIndex = 2;
            this.cbNodeMap.SelectedIndexChanged += new System.EventHandler(this.cbNodeMap_SelectedIndexChanged);
            // 
            // cvGrid
            // 
            this.cvGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cvGrid.Enabled = true;
            this.cvGrid.Location = new System.Drawing.Point(3, 27);
            this.cvGrid.Name = "cvGrid";
            this.cvGrid.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("cvGrid.OcxState")));
            this.cvGrid.Size = new System.Drawing.Size(181, 402);
            this.cvGrid.TabIndex = 1;
            // 
            // ImageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(633, 479);
            this.Controls.Add(this.splitContainerMain);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.axCVGrabber);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ImageForm";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageForm_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axCVGrabber)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            this.splitContainerMain.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axCVDisp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cvGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnGrab;
        private System.Windows.Forms.ToolStripButton btnGrabberProperties;
        private AxCVGRABBERLib.AxCVgrabber axCVGrabber;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripDropDownButton tsddCameraPort;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.Button btnToggleDebugInfo;
        private AxCVDISPLAYLib.AxCVdisplay axCVDisp;
        private System.Windows.Forms.TextBox lblDebug;
        private System.Windows.Forms.ComboBox cbNodeMap;
        private AxCVGenApiGridLib.AxCVGenApiGrid cvGrid;
        private System.Windows.Forms.Button btnToggleGenApiGrid;
    }
}
