namespace VBCore3D
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class Form1 : System.Windows.Forms.Form
    {

        // Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is object)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer

        private System.ComponentModel.IContainer components;
        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            var resources = new global::System.ComponentModel.ComponentResourceManager(typeof(Form1));
            TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            TableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            Panel1 = new System.Windows.Forms.Panel();
            GroupBox5 = new System.Windows.Forms.GroupBox();
            Button1 = new System.Windows.Forms.Button();
            RadioButton_Static = new System.Windows.Forms.RadioButton();
            RadioButton_CalibFile = new System.Windows.Forms.RadioButton();
            GroupBox6 = new System.Windows.Forms.GroupBox();
            Label_CalibFileStatus = new System.Windows.Forms.Label();
            Button_LoadCalib = new System.Windows.Forms.Button();
            GroupBox1 = new System.Windows.Forms.GroupBox();
            NumericUpDown_Z = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Y = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_X = new System.Windows.Forms.NumericUpDown();
            Label1 = new System.Windows.Forms.Label();
            Label2 = new System.Windows.Forms.Label();
            Label3 = new System.Windows.Forms.Label();
            AxCVdisplay1 = new AxCVDISPLAYLib.AxCVdisplay();
            TableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            Button_Crop = new System.Windows.Forms.Button();
            GroupBox4 = new System.Windows.Forms.GroupBox();
            Label27 = new System.Windows.Forms.Label();
            NumericUpDown_Zmax = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Zmin = new System.Windows.Forms.NumericUpDown();
            Label30 = new System.Windows.Forms.Label();
            Label31 = new System.Windows.Forms.Label();
            Label23 = new System.Windows.Forms.Label();
            NumericUpDown_Ymax = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Ymin = new System.Windows.Forms.NumericUpDown();
            Label25 = new System.Windows.Forms.Label();
            Label26 = new System.Windows.Forms.Label();
            Label24 = new System.Windows.Forms.Label();
            NumericUpDown_Xmax = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Xmin = new System.Windows.Forms.NumericUpDown();
            Label28 = new System.Windows.Forms.Label();
            Label29 = new System.Windows.Forms.Label();
            button_TransformPointCloud = new System.Windows.Forms.Button();
            GroupBox3 = new System.Windows.Forms.GroupBox();
            Label22 = new System.Windows.Forms.Label();
            Label21 = new System.Windows.Forms.Label();
            NumericUpDown_Translation_Z = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Translation_Y = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Translation_X = new System.Windows.Forms.NumericUpDown();
            Label18 = new System.Windows.Forms.Label();
            Label19 = new System.Windows.Forms.Label();
            Label20 = new System.Windows.Forms.Label();
            NumericUpDown_Yaw = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Pitch = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_Roll = new System.Windows.Forms.NumericUpDown();
            Label13 = new System.Windows.Forms.Label();
            Label15 = new System.Windows.Forms.Label();
            Label17 = new System.Windows.Forms.Label();
            TableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            CVB3DViewer = new AxCVCore3DViewerLib.AxCVCore3DViewer();
            GroupBox2 = new System.Windows.Forms.GroupBox();
            Label16 = new System.Windows.Forms.Label();
            Label32 = new System.Windows.Forms.Label();
            NumericUpDown_Opacity = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_PointSize = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_ValueMax = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_ValueMin = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_SaturationMax = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_SaturationMin = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_HueMax = new System.Windows.Forms.NumericUpDown();
            NumericUpDown_HueMin = new System.Windows.Forms.NumericUpDown();
            Label14 = new System.Windows.Forms.Label();
            Label10 = new System.Windows.Forms.Label();
            Label11 = new System.Windows.Forms.Label();
            Label12 = new System.Windows.Forms.Label();
            Label7 = new System.Windows.Forms.Label();
            Label8 = new System.Windows.Forms.Label();
            Label9 = new System.Windows.Forms.Label();
            Label4 = new System.Windows.Forms.Label();
            Label5 = new System.Windows.Forms.Label();
            Label6 = new System.Windows.Forms.Label();
            MenuStrip1 = new System.Windows.Forms.MenuStrip();
            RangeMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            LoadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            GrabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            SaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PointCloudToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            LoadToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            SaveToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            DeleteAllDisplayedPointCloudsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AxCVimage1 = new AxCVIMAGELib.AxCVimage();
            LiveGenerationOfPointCloudToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ResetViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            TableLayoutPanel1.SuspendLayout();
            TableLayoutPanel2.SuspendLayout();
            Panel1.SuspendLayout();
            GroupBox5.SuspendLayout();
            GroupBox6.SuspendLayout();
            GroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Z).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Y).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_X).BeginInit();
            ((System.ComponentModel.ISupportInitialize)AxCVdisplay1).BeginInit();
            TableLayoutPanel3.SuspendLayout();
            GroupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Zmax).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Zmin).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Ymax).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Ymin).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Xmax).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Xmin).BeginInit();
            GroupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Translation_Z).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Translation_Y).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Translation_X).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Yaw).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Pitch).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Roll).BeginInit();
            TableLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)CVB3DViewer).BeginInit();
            GroupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Opacity).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_PointSize).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_ValueMax).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_ValueMin).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_SaturationMax).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_SaturationMin).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_HueMax).BeginInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_HueMin).BeginInit();
            MenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)AxCVimage1).BeginInit();
            SuspendLayout();
            // 
            // TableLayoutPanel1
            // 
            TableLayoutPanel1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            TableLayoutPanel1.ColumnCount = 4;
            TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0f));
            TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120.0f));
            TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0f));
            TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120.0f));
            TableLayoutPanel1.Controls.Add(TableLayoutPanel2, 1, 0);
            TableLayoutPanel1.Controls.Add(AxCVdisplay1, 0, 0);
            TableLayoutPanel1.Controls.Add(TableLayoutPanel3, 3, 0);
            TableLayoutPanel1.Controls.Add(TableLayoutPanel4, 2, 0);
            TableLayoutPanel1.Location = new System.Drawing.Point(12, 27);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 1;
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            TableLayoutPanel1.Size = new System.Drawing.Size(1390, 613);
            TableLayoutPanel1.TabIndex = 16;
            // 
            // TableLayoutPanel2
            // 
            TableLayoutPanel2.ColumnCount = 1;
            TableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            TableLayoutPanel2.Controls.Add(Panel1, 0, 0);
            TableLayoutPanel2.Controls.Add(GroupBox6, 0, 1);
            TableLayoutPanel2.Controls.Add(GroupBox1, 0, 2);
            TableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            TableLayoutPanel2.Location = new System.Drawing.Point(578, 3);
            TableLayoutPanel2.Name = "TableLayoutPanel2";
            TableLayoutPanel2.RowCount = 3;
            TableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 170.0f));
            TableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 140.0f));
            TableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 100.0f));
            TableLayoutPanel2.Size = new System.Drawing.Size(114, 607);
            TableLayoutPanel2.TabIndex = 17;
            // 
            // Panel1
            // 
            Panel1.Controls.Add(GroupBox5);
            Panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            Panel1.Location = new System.Drawing.Point(3, 3);
            Panel1.Name = "Panel1";
            Panel1.Size = new System.Drawing.Size(108, 164);
            Panel1.TabIndex = 21;
            // 
            // GroupBox5
            // 
            GroupBox5.Controls.Add(Button1);
            GroupBox5.Controls.Add(RadioButton_Static);
            GroupBox5.Controls.Add(RadioButton_CalibFile);
            GroupBox5.Dock = System.Windows.Forms.DockStyle.Fill;
            GroupBox5.Location = new System.Drawing.Point(0, 0);
            GroupBox5.Name = "GroupBox5";
            GroupBox5.Size = new System.Drawing.Size(108, 164);
            GroupBox5.TabIndex = 22;
            GroupBox5.TabStop = false;
            GroupBox5.Text = "Point Cloud Generation";
            // 
            // Button1
            // 
            Button1.Location = new System.Drawing.Point(7, 97);
            Button1.Name = "Button1";
            Button1.Size = new System.Drawing.Size(95, 50);
            Button1.TabIndex = 36;
            Button1.Text = "Generate\r\nPoint Cloud";
            Button1.UseVisualStyleBackColor = true;
            // 
            // RadioButton_Static
            // 
            RadioButton_Static.AutoSize = true;
            RadioButton_Static.Location = new System.Drawing.Point(6, 66);
            RadioButton_Static.Name = "RadioButton_Static";
            RadioButton_Static.Size = new System.Drawing.Size(90, 17);
            RadioButton_Static.TabIndex = 20;
            RadioButton_Static.Text = "Static Factors";
            RadioButton_Static.UseVisualStyleBackColor = true;
            // 
            // RadioButton_CalibFile
            // 
            RadioButton_CalibFile.AutoSize = true;
            RadioButton_CalibFile.Location = new System.Drawing.Point(6, 43);
            RadioButton_CalibFile.Name = "RadioButton_CalibFile";
            RadioButton_CalibFile.Size = new System.Drawing.Size(93, 17);
            RadioButton_CalibFile.TabIndex = 21;
            RadioButton_CalibFile.Text = "Calibration File";
            RadioButton_CalibFile.UseVisualStyleBackColor = true;
            // 
            // GroupBox6
            // 
            GroupBox6.Controls.Add(Label_CalibFileStatus);
            GroupBox6.Controls.Add(Button_LoadCalib);
            GroupBox6.Location = new System.Drawing.Point(3, 173);
            GroupBox6.Name = "GroupBox6";
            GroupBox6.Size = new System.Drawing.Size(108, 134);
            GroupBox6.TabIndex = 16;
            GroupBox6.TabStop = false;
            GroupBox6.Text = "Calibration File";
            // 
            // Label_CalibFileStatus
            // 
            Label_CalibFileStatus.AutoSize = true;
            Label_CalibFileStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label_CalibFileStatus.Location = new System.Drawing.Point(24, 33);
            Label_CalibFileStatus.Name = "Label_CalibFileStatus";
            Label_CalibFileStatus.Size = new System.Drawing.Size(56, 13);
            Label_CalibFileStatus.TabIndex = 35;
            Label_CalibFileStatus.Text = "INVALID";
            // 
            // Button_LoadCalib
            // 
            Button_LoadCalib.Location = new System.Drawing.Point(6, 69);
            Button_LoadCalib.Name = "Button_LoadCalib";
            Button_LoadCalib.Size = new System.Drawing.Size(95, 50);
            Button_LoadCalib.TabIndex = 24;
            Button_LoadCalib.Text = "Load\r\nCalibration";
            Button_LoadCalib.UseVisualStyleBackColor = true;
            // 
            // GroupBox1
            // 
            GroupBox1.Controls.Add(NumericUpDown_Z);
            GroupBox1.Controls.Add(NumericUpDown_Y);
            GroupBox1.Controls.Add(NumericUpDown_X);
            GroupBox1.Controls.Add(Label1);
            GroupBox1.Controls.Add(Label2);
            GroupBox1.Controls.Add(Label3);
            GroupBox1.Location = new System.Drawing.Point(3, 313);
            GroupBox1.Name = "GroupBox1";
            GroupBox1.Size = new System.Drawing.Size(108, 101);
            GroupBox1.TabIndex = 0;
            GroupBox1.TabStop = false;
            GroupBox1.Text = "Static Factors";
            // 
            // NumericUpDown_Z
            // 
            NumericUpDown_Z.DecimalPlaces = 4;
            NumericUpDown_Z.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_Z.Location = new System.Drawing.Point(41, 70);
            NumericUpDown_Z.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            NumericUpDown_Z.Minimum = new decimal(new int[] { 100000, 0, 0, -2147483648 });
            NumericUpDown_Z.Name = "NumericUpDown_Z";
            NumericUpDown_Z.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Z.TabIndex = 15;
            NumericUpDown_Z.Value = new decimal(new int[] { 3, 0, 0, 196608 });
            // 
            // NumericUpDown_Y
            // 
            NumericUpDown_Y.DecimalPlaces = 4;
            NumericUpDown_Y.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_Y.Location = new System.Drawing.Point(41, 44);
            NumericUpDown_Y.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            NumericUpDown_Y.Minimum = new decimal(new int[] { 100000, 0, 0, -2147483648 });
            NumericUpDown_Y.Name = "NumericUpDown_Y";
            NumericUpDown_Y.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Y.TabIndex = 14;
            NumericUpDown_Y.Value = new decimal(new int[] { 5, 0, 0, -2147352576 });
            // 
            // NumericUpDown_X
            // 
            NumericUpDown_X.DecimalPlaces = 4;
            NumericUpDown_X.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_X.Location = new System.Drawing.Point(41, 19);
            NumericUpDown_X.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            NumericUpDown_X.Minimum = new decimal(new int[] { 100000, 0, 0, -2147483648 });
            NumericUpDown_X.Name = "NumericUpDown_X";
            NumericUpDown_X.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_X.TabIndex = 13;
            NumericUpDown_X.Value = new decimal(new int[] { 5, 0, 0, 131072 });
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(6, 22);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(14, 13);
            Label1.TabIndex = 7;
            Label1.Text = "X";
            // 
            // Label2
            // 
            Label2.AutoSize = true;
            Label2.Location = new System.Drawing.Point(6, 46);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(14, 13);
            Label2.TabIndex = 8;
            Label2.Text = "Y";
            // 
            // Label3
            // 
            Label3.AutoSize = true;
            Label3.Location = new System.Drawing.Point(6, 72);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(14, 13);
            Label3.TabIndex = 9;
            Label3.Text = "Z";
            // 
            // AxCVdisplay1
            // 
            AxCVdisplay1.Dock = System.Windows.Forms.DockStyle.Fill;
            AxCVdisplay1.Location = new System.Drawing.Point(3, 3);
            AxCVdisplay1.Name = "AxCVdisplay1";
            AxCVdisplay1.OcxState = (System.Windows.Forms.AxHost.State)resources.GetObject("AxCVdisplay1.OcxState");
            AxCVdisplay1.Size = new System.Drawing.Size(569, 607);
            AxCVdisplay1.TabIndex = 0;
            // 
            // TableLayoutPanel3
            // 
            TableLayoutPanel3.ColumnCount = 1;
            TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            TableLayoutPanel3.Controls.Add(Button_Crop, 0, 3);
            TableLayoutPanel3.Controls.Add(GroupBox4, 0, 2);
            TableLayoutPanel3.Controls.Add(button_TransformPointCloud, 0, 1);
            TableLayoutPanel3.Controls.Add(GroupBox3, 0, 0);
            TableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            TableLayoutPanel3.Location = new System.Drawing.Point(1273, 3);
            TableLayoutPanel3.Name = "TableLayoutPanel3";
            TableLayoutPanel3.RowCount = 4;
            TableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 240.0f));
            TableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 58.0f));
            TableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 250.0f));
            TableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 51.0f));
            TableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20.0f));
            TableLayoutPanel3.Size = new System.Drawing.Size(114, 607);
            TableLayoutPanel3.TabIndex = 18;
            // 
            // Button_Crop
            // 
            Button_Crop.Location = new System.Drawing.Point(3, 551);
            Button_Crop.Name = "Button_Crop";
            Button_Crop.Size = new System.Drawing.Size(108, 50);
            Button_Crop.TabIndex = 23;
            Button_Crop.Text = "Crop \rPoint Cloud";
            Button_Crop.UseVisualStyleBackColor = true;
            // 
            // GroupBox4
            // 
            GroupBox4.Controls.Add(Label27);
            GroupBox4.Controls.Add(NumericUpDown_Zmax);
            GroupBox4.Controls.Add(NumericUpDown_Zmin);
            GroupBox4.Controls.Add(Label30);
            GroupBox4.Controls.Add(Label31);
            GroupBox4.Controls.Add(Label23);
            GroupBox4.Controls.Add(NumericUpDown_Ymax);
            GroupBox4.Controls.Add(NumericUpDown_Ymin);
            GroupBox4.Controls.Add(Label25);
            GroupBox4.Controls.Add(Label26);
            GroupBox4.Controls.Add(Label24);
            GroupBox4.Controls.Add(NumericUpDown_Xmax);
            GroupBox4.Controls.Add(NumericUpDown_Xmin);
            GroupBox4.Controls.Add(Label28);
            GroupBox4.Controls.Add(Label29);
            GroupBox4.Location = new System.Drawing.Point(3, 301);
            GroupBox4.Name = "GroupBox4";
            GroupBox4.Size = new System.Drawing.Size(108, 244);
            GroupBox4.TabIndex = 22;
            GroupBox4.TabStop = false;
            GroupBox4.Text = "Cropping";
            // 
            // Label27
            // 
            Label27.AutoSize = true;
            Label27.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label27.Location = new System.Drawing.Point(6, 169);
            Label27.Name = "Label27";
            Label27.Size = new System.Drawing.Size(15, 13);
            Label27.TabIndex = 45;
            Label27.Text = "Z";
            // 
            // NumericUpDown_Zmax
            // 
            NumericUpDown_Zmax.DecimalPlaces = 4;
            NumericUpDown_Zmax.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Zmax.Location = new System.Drawing.Point(41, 213);
            NumericUpDown_Zmax.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Zmax.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Zmax.Name = "NumericUpDown_Zmax";
            NumericUpDown_Zmax.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Zmax.TabIndex = 44;
            NumericUpDown_Zmax.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_Zmin
            // 
            NumericUpDown_Zmin.DecimalPlaces = 4;
            NumericUpDown_Zmin.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Zmin.Location = new System.Drawing.Point(41, 188);
            NumericUpDown_Zmin.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Zmin.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Zmin.Name = "NumericUpDown_Zmin";
            NumericUpDown_Zmin.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Zmin.TabIndex = 43;
            NumericUpDown_Zmin.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // Label30
            // 
            Label30.AutoSize = true;
            Label30.Location = new System.Drawing.Point(6, 191);
            Label30.Name = "Label30";
            Label30.Size = new System.Drawing.Size(24, 13);
            Label30.TabIndex = 41;
            Label30.Text = "Min";
            // 
            // Label31
            // 
            Label31.AutoSize = true;
            Label31.Location = new System.Drawing.Point(6, 215);
            Label31.Name = "Label31";
            Label31.Size = new System.Drawing.Size(27, 13);
            Label31.TabIndex = 42;
            Label31.Text = "Max";
            // 
            // Label23
            // 
            Label23.AutoSize = true;
            Label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label23.Location = new System.Drawing.Point(6, 96);
            Label23.Name = "Label23";
            Label23.Size = new System.Drawing.Size(15, 13);
            Label23.TabIndex = 40;
            Label23.Text = "Y";
            // 
            // NumericUpDown_Ymax
            // 
            NumericUpDown_Ymax.DecimalPlaces = 4;
            NumericUpDown_Ymax.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Ymax.Location = new System.Drawing.Point(41, 140);
            NumericUpDown_Ymax.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Ymax.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Ymax.Name = "NumericUpDown_Ymax";
            NumericUpDown_Ymax.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Ymax.TabIndex = 39;
            NumericUpDown_Ymax.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_Ymin
            // 
            NumericUpDown_Ymin.DecimalPlaces = 4;
            NumericUpDown_Ymin.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Ymin.Location = new System.Drawing.Point(41, 115);
            NumericUpDown_Ymin.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Ymin.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Ymin.Name = "NumericUpDown_Ymin";
            NumericUpDown_Ymin.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Ymin.TabIndex = 38;
            NumericUpDown_Ymin.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // Label25
            // 
            Label25.AutoSize = true;
            Label25.Location = new System.Drawing.Point(6, 118);
            Label25.Name = "Label25";
            Label25.Size = new System.Drawing.Size(24, 13);
            Label25.TabIndex = 36;
            Label25.Text = "Min";
            // 
            // Label26
            // 
            Label26.AutoSize = true;
            Label26.Location = new System.Drawing.Point(6, 142);
            Label26.Name = "Label26";
            Label26.Size = new System.Drawing.Size(27, 13);
            Label26.TabIndex = 37;
            Label26.Text = "Max";
            // 
            // Label24
            // 
            Label24.AutoSize = true;
            Label24.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label24.Location = new System.Drawing.Point(6, 25);
            Label24.Name = "Label24";
            Label24.Size = new System.Drawing.Size(15, 13);
            Label24.TabIndex = 35;
            Label24.Text = "X";
            // 
            // NumericUpDown_Xmax
            // 
            NumericUpDown_Xmax.DecimalPlaces = 4;
            NumericUpDown_Xmax.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Xmax.Location = new System.Drawing.Point(41, 69);
            NumericUpDown_Xmax.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Xmax.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Xmax.Name = "NumericUpDown_Xmax";
            NumericUpDown_Xmax.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Xmax.TabIndex = 20;
            NumericUpDown_Xmax.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_Xmin
            // 
            NumericUpDown_Xmin.DecimalPlaces = 4;
            NumericUpDown_Xmin.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Xmin.Location = new System.Drawing.Point(41, 44);
            NumericUpDown_Xmin.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Xmin.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Xmin.Name = "NumericUpDown_Xmin";
            NumericUpDown_Xmin.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Xmin.TabIndex = 19;
            NumericUpDown_Xmin.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // Label28
            // 
            Label28.AutoSize = true;
            Label28.Location = new System.Drawing.Point(6, 47);
            Label28.Name = "Label28";
            Label28.Size = new System.Drawing.Size(24, 13);
            Label28.TabIndex = 16;
            Label28.Text = "Min";
            // 
            // Label29
            // 
            Label29.AutoSize = true;
            Label29.Location = new System.Drawing.Point(6, 71);
            Label29.Name = "Label29";
            Label29.Size = new System.Drawing.Size(27, 13);
            Label29.TabIndex = 17;
            Label29.Text = "Max";
            // 
            // button_TransformPointCloud
            // 
            button_TransformPointCloud.Location = new System.Drawing.Point(3, 243);
            button_TransformPointCloud.Name = "button_TransformPointCloud";
            button_TransformPointCloud.Size = new System.Drawing.Size(108, 50);
            button_TransformPointCloud.TabIndex = 21;
            button_TransformPointCloud.Text = "Transform \r\nPoint Cloud";
            button_TransformPointCloud.UseVisualStyleBackColor = true;
            // 
            // GroupBox3
            // 
            GroupBox3.Controls.Add(Label22);
            GroupBox3.Controls.Add(Label21);
            GroupBox3.Controls.Add(NumericUpDown_Translation_Z);
            GroupBox3.Controls.Add(NumericUpDown_Translation_Y);
            GroupBox3.Controls.Add(NumericUpDown_Translation_X);
            GroupBox3.Controls.Add(Label18);
            GroupBox3.Controls.Add(Label19);
            GroupBox3.Controls.Add(Label20);
            GroupBox3.Controls.Add(NumericUpDown_Yaw);
            GroupBox3.Controls.Add(NumericUpDown_Pitch);
            GroupBox3.Controls.Add(NumericUpDown_Roll);
            GroupBox3.Controls.Add(Label13);
            GroupBox3.Controls.Add(Label15);
            GroupBox3.Controls.Add(Label17);
            GroupBox3.Location = new System.Drawing.Point(3, 3);
            GroupBox3.Name = "GroupBox3";
            GroupBox3.Size = new System.Drawing.Size(108, 230);
            GroupBox3.TabIndex = 20;
            GroupBox3.TabStop = false;
            GroupBox3.Text = "Transformation";
            // 
            // Label22
            // 
            Label22.AutoSize = true;
            Label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label22.Location = new System.Drawing.Point(6, 131);
            Label22.Name = "Label22";
            Label22.Size = new System.Drawing.Size(70, 13);
            Label22.TabIndex = 36;
            Label22.Text = "Translation";
            // 
            // Label21
            // 
            Label21.AutoSize = true;
            Label21.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label21.Location = new System.Drawing.Point(6, 25);
            Label21.Name = "Label21";
            Label21.Size = new System.Drawing.Size(72, 13);
            Label21.TabIndex = 35;
            Label21.Text = "Rotation [°]";
            // 
            // NumericUpDown_Translation_Z
            // 
            NumericUpDown_Translation_Z.DecimalPlaces = 4;
            NumericUpDown_Translation_Z.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_Translation_Z.Location = new System.Drawing.Point(41, 202);
            NumericUpDown_Translation_Z.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Translation_Z.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Translation_Z.Name = "NumericUpDown_Translation_Z";
            NumericUpDown_Translation_Z.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Translation_Z.TabIndex = 27;
            // 
            // NumericUpDown_Translation_Y
            // 
            NumericUpDown_Translation_Y.DecimalPlaces = 4;
            NumericUpDown_Translation_Y.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_Translation_Y.Location = new System.Drawing.Point(41, 176);
            NumericUpDown_Translation_Y.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Translation_Y.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Translation_Y.Name = "NumericUpDown_Translation_Y";
            NumericUpDown_Translation_Y.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Translation_Y.TabIndex = 26;
            // 
            // NumericUpDown_Translation_X
            // 
            NumericUpDown_Translation_X.DecimalPlaces = 4;
            NumericUpDown_Translation_X.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_Translation_X.Location = new System.Drawing.Point(41, 151);
            NumericUpDown_Translation_X.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            NumericUpDown_Translation_X.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            NumericUpDown_Translation_X.Name = "NumericUpDown_Translation_X";
            NumericUpDown_Translation_X.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Translation_X.TabIndex = 25;
            // 
            // Label18
            // 
            Label18.AutoSize = true;
            Label18.Location = new System.Drawing.Point(6, 154);
            Label18.Name = "Label18";
            Label18.Size = new System.Drawing.Size(14, 13);
            Label18.TabIndex = 22;
            Label18.Text = "X";
            // 
            // Label19
            // 
            Label19.AutoSize = true;
            Label19.Location = new System.Drawing.Point(6, 178);
            Label19.Name = "Label19";
            Label19.Size = new System.Drawing.Size(14, 13);
            Label19.TabIndex = 23;
            Label19.Text = "Y";
            // 
            // Label20
            // 
            Label20.AutoSize = true;
            Label20.Location = new System.Drawing.Point(6, 204);
            Label20.Name = "Label20";
            Label20.Size = new System.Drawing.Size(14, 13);
            Label20.TabIndex = 24;
            Label20.Text = "Z";
            // 
            // NumericUpDown_Yaw
            // 
            NumericUpDown_Yaw.DecimalPlaces = 4;
            NumericUpDown_Yaw.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Yaw.Location = new System.Drawing.Point(41, 95);
            NumericUpDown_Yaw.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            NumericUpDown_Yaw.Minimum = new decimal(new int[] { 360, 0, 0, -2147483648 });
            NumericUpDown_Yaw.Name = "NumericUpDown_Yaw";
            NumericUpDown_Yaw.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Yaw.TabIndex = 21;
            // 
            // NumericUpDown_Pitch
            // 
            NumericUpDown_Pitch.DecimalPlaces = 4;
            NumericUpDown_Pitch.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Pitch.Location = new System.Drawing.Point(41, 69);
            NumericUpDown_Pitch.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            NumericUpDown_Pitch.Minimum = new decimal(new int[] { 360, 0, 0, -2147483648 });
            NumericUpDown_Pitch.Name = "NumericUpDown_Pitch";
            NumericUpDown_Pitch.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Pitch.TabIndex = 20;
            // 
            // NumericUpDown_Roll
            // 
            NumericUpDown_Roll.DecimalPlaces = 4;
            NumericUpDown_Roll.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            NumericUpDown_Roll.Location = new System.Drawing.Point(41, 44);
            NumericUpDown_Roll.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            NumericUpDown_Roll.Minimum = new decimal(new int[] { 360, 0, 0, -2147483648 });
            NumericUpDown_Roll.Name = "NumericUpDown_Roll";
            NumericUpDown_Roll.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Roll.TabIndex = 19;
            // 
            // Label13
            // 
            Label13.AutoSize = true;
            Label13.Location = new System.Drawing.Point(6, 47);
            Label13.Name = "Label13";
            Label13.Size = new System.Drawing.Size(25, 13);
            Label13.TabIndex = 16;
            Label13.Text = "Roll";
            // 
            // Label15
            // 
            Label15.AutoSize = true;
            Label15.Location = new System.Drawing.Point(6, 71);
            Label15.Name = "Label15";
            Label15.Size = new System.Drawing.Size(31, 13);
            Label15.TabIndex = 17;
            Label15.Text = "Pitch";
            // 
            // Label17
            // 
            Label17.AutoSize = true;
            Label17.Location = new System.Drawing.Point(6, 97);
            Label17.Name = "Label17";
            Label17.Size = new System.Drawing.Size(28, 13);
            Label17.TabIndex = 18;
            Label17.Text = "Yaw";
            // 
            // TableLayoutPanel4
            // 
            TableLayoutPanel4.ColumnCount = 1;
            TableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            TableLayoutPanel4.Controls.Add(CVB3DViewer, 0, 0);
            TableLayoutPanel4.Controls.Add(GroupBox2, 0, 1);
            TableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            TableLayoutPanel4.Location = new System.Drawing.Point(698, 3);
            TableLayoutPanel4.Name = "TableLayoutPanel4";
            TableLayoutPanel4.RowCount = 2;
            TableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            TableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 100.0f));
            TableLayoutPanel4.Size = new System.Drawing.Size(569, 607);
            TableLayoutPanel4.TabIndex = 19;
            // 
            // CVB3DViewer
            // 
            CVB3DViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            CVB3DViewer.Location = new System.Drawing.Point(3, 3);
            CVB3DViewer.Name = "CVB3DViewer";
            CVB3DViewer.OcxState = (System.Windows.Forms.AxHost.State)resources.GetObject("CVB3DViewer.OcxState");
            CVB3DViewer.Size = new System.Drawing.Size(563, 501);
            CVB3DViewer.TabIndex = 15;
            // 
            // GroupBox2
            // 
            GroupBox2.Controls.Add(Label16);
            GroupBox2.Controls.Add(Label32);
            GroupBox2.Controls.Add(NumericUpDown_Opacity);
            GroupBox2.Controls.Add(NumericUpDown_PointSize);
            GroupBox2.Controls.Add(NumericUpDown_ValueMax);
            GroupBox2.Controls.Add(NumericUpDown_ValueMin);
            GroupBox2.Controls.Add(NumericUpDown_SaturationMax);
            GroupBox2.Controls.Add(NumericUpDown_SaturationMin);
            GroupBox2.Controls.Add(NumericUpDown_HueMax);
            GroupBox2.Controls.Add(NumericUpDown_HueMin);
            GroupBox2.Controls.Add(Label14);
            GroupBox2.Controls.Add(Label10);
            GroupBox2.Controls.Add(Label11);
            GroupBox2.Controls.Add(Label12);
            GroupBox2.Controls.Add(Label7);
            GroupBox2.Controls.Add(Label8);
            GroupBox2.Controls.Add(Label9);
            GroupBox2.Controls.Add(Label4);
            GroupBox2.Controls.Add(Label5);
            GroupBox2.Controls.Add(Label6);
            GroupBox2.Location = new System.Drawing.Point(3, 510);
            GroupBox2.Name = "GroupBox2";
            GroupBox2.Size = new System.Drawing.Size(563, 94);
            GroupBox2.TabIndex = 1;
            GroupBox2.TabStop = false;
            GroupBox2.Text = "PseudoColors";
            // 
            // Label16
            // 
            Label16.AutoSize = true;
            Label16.Location = new System.Drawing.Point(367, 44);
            Label16.Name = "Label16";
            Label16.Size = new System.Drawing.Size(43, 13);
            Label16.TabIndex = 35;
            Label16.Text = "Opacity";
            // 
            // Label32
            // 
            Label32.AutoSize = true;
            Label32.Location = new System.Drawing.Point(367, 67);
            Label32.Name = "Label32";
            Label32.Size = new System.Drawing.Size(54, 13);
            Label32.TabIndex = 36;
            Label32.Text = "Point Size";
            // 
            // NumericUpDown_Opacity
            // 
            NumericUpDown_Opacity.DecimalPlaces = 4;
            NumericUpDown_Opacity.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_Opacity.Location = new System.Drawing.Point(433, 41);
            NumericUpDown_Opacity.Name = "NumericUpDown_Opacity";
            NumericUpDown_Opacity.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_Opacity.TabIndex = 34;
            NumericUpDown_Opacity.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_PointSize
            // 
            NumericUpDown_PointSize.DecimalPlaces = 4;
            NumericUpDown_PointSize.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_PointSize.Location = new System.Drawing.Point(433, 67);
            NumericUpDown_PointSize.Name = "NumericUpDown_PointSize";
            NumericUpDown_PointSize.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_PointSize.TabIndex = 33;
            NumericUpDown_PointSize.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_ValueMax
            // 
            NumericUpDown_ValueMax.DecimalPlaces = 4;
            NumericUpDown_ValueMax.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_ValueMax.Location = new System.Drawing.Point(277, 65);
            NumericUpDown_ValueMax.Name = "NumericUpDown_ValueMax";
            NumericUpDown_ValueMax.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_ValueMax.TabIndex = 32;
            NumericUpDown_ValueMax.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_ValueMin
            // 
            NumericUpDown_ValueMin.DecimalPlaces = 4;
            NumericUpDown_ValueMin.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_ValueMin.Location = new System.Drawing.Point(278, 41);
            NumericUpDown_ValueMin.Name = "NumericUpDown_ValueMin";
            NumericUpDown_ValueMin.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_ValueMin.TabIndex = 31;
            NumericUpDown_ValueMin.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_SaturationMax
            // 
            NumericUpDown_SaturationMax.DecimalPlaces = 4;
            NumericUpDown_SaturationMax.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_SaturationMax.Location = new System.Drawing.Point(156, 65);
            NumericUpDown_SaturationMax.Name = "NumericUpDown_SaturationMax";
            NumericUpDown_SaturationMax.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_SaturationMax.TabIndex = 30;
            NumericUpDown_SaturationMax.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_SaturationMin
            // 
            NumericUpDown_SaturationMin.DecimalPlaces = 4;
            NumericUpDown_SaturationMin.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_SaturationMin.Location = new System.Drawing.Point(156, 41);
            NumericUpDown_SaturationMin.Name = "NumericUpDown_SaturationMin";
            NumericUpDown_SaturationMin.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_SaturationMin.TabIndex = 29;
            NumericUpDown_SaturationMin.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericUpDown_HueMax
            // 
            NumericUpDown_HueMax.DecimalPlaces = 4;
            NumericUpDown_HueMax.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_HueMax.Location = new System.Drawing.Point(41, 65);
            NumericUpDown_HueMax.Name = "NumericUpDown_HueMax";
            NumericUpDown_HueMax.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_HueMax.TabIndex = 28;
            // 
            // NumericUpDown_HueMin
            // 
            NumericUpDown_HueMin.DecimalPlaces = 4;
            NumericUpDown_HueMin.Increment = new decimal(new int[] { 1, 0, 0, 262144 });
            NumericUpDown_HueMin.Location = new System.Drawing.Point(41, 41);
            NumericUpDown_HueMin.Name = "NumericUpDown_HueMin";
            NumericUpDown_HueMin.Size = new System.Drawing.Size(61, 20);
            NumericUpDown_HueMin.TabIndex = 16;
            NumericUpDown_HueMin.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // Label14
            // 
            Label14.AutoSize = true;
            Label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label14.Location = new System.Drawing.Point(367, 21);
            Label14.Name = "Label14";
            Label14.Size = new System.Drawing.Size(42, 13);
            Label14.TabIndex = 23;
            Label14.Text = "Points";
            // 
            // Label10
            // 
            Label10.AutoSize = true;
            Label10.Location = new System.Drawing.Point(244, 43);
            Label10.Name = "Label10";
            Label10.Size = new System.Drawing.Size(24, 13);
            Label10.TabIndex = 17;
            Label10.Text = "Min";
            // 
            // Label11
            // 
            Label11.AutoSize = true;
            Label11.Location = new System.Drawing.Point(244, 67);
            Label11.Name = "Label11";
            Label11.Size = new System.Drawing.Size(27, 13);
            Label11.TabIndex = 18;
            Label11.Text = "Max";
            // 
            // Label12
            // 
            Label12.AutoSize = true;
            Label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label12.Location = new System.Drawing.Point(244, 21);
            Label12.Name = "Label12";
            Label12.Size = new System.Drawing.Size(39, 13);
            Label12.TabIndex = 19;
            Label12.Text = "Value";
            // 
            // Label7
            // 
            Label7.AutoSize = true;
            Label7.Location = new System.Drawing.Point(123, 44);
            Label7.Name = "Label7";
            Label7.Size = new System.Drawing.Size(24, 13);
            Label7.TabIndex = 12;
            Label7.Text = "Min";
            // 
            // Label8
            // 
            Label8.AutoSize = true;
            Label8.Location = new System.Drawing.Point(123, 67);
            Label8.Name = "Label8";
            Label8.Size = new System.Drawing.Size(27, 13);
            Label8.TabIndex = 13;
            Label8.Text = "Max";
            // 
            // Label9
            // 
            Label9.AutoSize = true;
            Label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label9.Location = new System.Drawing.Point(123, 21);
            Label9.Name = "Label9";
            Label9.Size = new System.Drawing.Size(65, 13);
            Label9.TabIndex = 14;
            Label9.Text = "Saturation";
            // 
            // Label4
            // 
            Label4.AutoSize = true;
            Label4.Location = new System.Drawing.Point(6, 43);
            Label4.Name = "Label4";
            Label4.Size = new System.Drawing.Size(24, 13);
            Label4.TabIndex = 7;
            Label4.Text = "Min";
            // 
            // Label5
            // 
            Label5.AutoSize = true;
            Label5.Location = new System.Drawing.Point(6, 67);
            Label5.Name = "Label5";
            Label5.Size = new System.Drawing.Size(27, 13);
            Label5.TabIndex = 8;
            Label5.Text = "Max";
            // 
            // Label6
            // 
            Label6.AutoSize = true;
            Label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label6.Location = new System.Drawing.Point(6, 21);
            Label6.Name = "Label6";
            Label6.Size = new System.Drawing.Size(30, 13);
            Label6.TabIndex = 9;
            Label6.Text = "Hue";
            // 
            // MenuStrip1
            // 
            MenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { RangeMapToolStripMenuItem, PointCloudToolStripMenuItem });
            MenuStrip1.Location = new System.Drawing.Point(0, 0);
            MenuStrip1.Name = "MenuStrip1";
            MenuStrip1.Size = new System.Drawing.Size(1411, 24);
            MenuStrip1.TabIndex = 17;
            MenuStrip1.Text = "MenuStrip1";
            // 
            // RangeMapToolStripMenuItem
            // 
            RangeMapToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { LoadToolStripMenuItem, GrabToolStripMenuItem, LiveGenerationOfPointCloudToolStripMenuItem, SaveToolStripMenuItem });
            RangeMapToolStripMenuItem.Name = "RangeMapToolStripMenuItem";
            RangeMapToolStripMenuItem.Size = new System.Drawing.Size(79, 20);
            RangeMapToolStripMenuItem.Text = "Range Map";
            // 
            // LoadToolStripMenuItem
            // 
            LoadToolStripMenuItem.Name = "LoadToolStripMenuItem";
            LoadToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            LoadToolStripMenuItem.Text = "Load Range Map";
            // 
            // GrabToolStripMenuItem
            // 
            GrabToolStripMenuItem.CheckOnClick = true;
            GrabToolStripMenuItem.Name = "GrabToolStripMenuItem";
            GrabToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            GrabToolStripMenuItem.Text = "Grab On/Off";
            // 
            // SaveToolStripMenuItem
            // 
            SaveToolStripMenuItem.Name = "SaveToolStripMenuItem";
            SaveToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            SaveToolStripMenuItem.Text = "Save Range Map";
            // 
            // PointCloudToolStripMenuItem
            // 
            PointCloudToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { LoadToolStripMenuItem1, SaveToolStripMenuItem1, DeleteAllDisplayedPointCloudsToolStripMenuItem, ResetViewToolStripMenuItem });
            PointCloudToolStripMenuItem.Name = "PointCloudToolStripMenuItem";
            PointCloudToolStripMenuItem.Size = new System.Drawing.Size(82, 20);
            PointCloudToolStripMenuItem.Text = "Point Cloud";
            // 
            // LoadToolStripMenuItem1
            // 
            LoadToolStripMenuItem1.Name = "LoadToolStripMenuItem1";
            LoadToolStripMenuItem1.Size = new System.Drawing.Size(173, 22);
            LoadToolStripMenuItem1.Text = "Load Point Cloud";
            // 
            // SaveToolStripMenuItem1
            // 
            SaveToolStripMenuItem1.Name = "SaveToolStripMenuItem1";
            SaveToolStripMenuItem1.Size = new System.Drawing.Size(173, 22);
            SaveToolStripMenuItem1.Text = "Save Point Cloud";
            // 
            // DeleteAllDisplayedPointCloudsToolStripMenuItem
            // 
            DeleteAllDisplayedPointCloudsToolStripMenuItem.Name = "DeleteAllDisplayedPointCloudsToolStripMenuItem";
            DeleteAllDisplayedPointCloudsToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            DeleteAllDisplayedPointCloudsToolStripMenuItem.Text = "Delete Point Cloud";
            // 
            // AxCVimage1
            // 
            AxCVimage1.Enabled = true;
            AxCVimage1.Location = new System.Drawing.Point(321, 0);
            AxCVimage1.Name = "AxCVimage1";
            AxCVimage1.OcxState = (System.Windows.Forms.AxHost.State)resources.GetObject("AxCVimage1.OcxState");
            AxCVimage1.Size = new System.Drawing.Size(32, 32);
            AxCVimage1.TabIndex = 1;
            // 
            // LiveGenerationOfPointCloudToolStripMenuItem
            // 
            LiveGenerationOfPointCloudToolStripMenuItem.CheckOnClick = true;
            LiveGenerationOfPointCloudToolStripMenuItem.Name = "LiveGenerationOfPointCloudToolStripMenuItem";
            LiveGenerationOfPointCloudToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            LiveGenerationOfPointCloudToolStripMenuItem.Text = "Live Generation of Point Cloud";
            // 
            // ResetViewToolStripMenuItem
            // 
            ResetViewToolStripMenuItem.Name = "ResetViewToolStripMenuItem";
            ResetViewToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            ResetViewToolStripMenuItem.Text = "Reset View";
            // 
            // Form1
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1411, 647);
            Controls.Add(TableLayoutPanel1);
            Controls.Add(AxCVimage1);
            Controls.Add(MenuStrip1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = MenuStrip1;
            Name = "Form1";
            Text = "Create Point Cloud from Rangemap";
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel2.ResumeLayout(false);
            Panel1.ResumeLayout(false);
            GroupBox5.ResumeLayout(false);
            GroupBox5.PerformLayout();
            GroupBox6.ResumeLayout(false);
            GroupBox6.PerformLayout();
            GroupBox1.ResumeLayout(false);
            GroupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Z).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Y).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_X).EndInit();
            ((System.ComponentModel.ISupportInitialize)AxCVdisplay1).EndInit();
            TableLayoutPanel3.ResumeLayout(false);
            GroupBox4.ResumeLayout(false);
            GroupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Zmax).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Zmin).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Ymax).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Ymin).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Xmax).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Xmin).EndInit();
            GroupBox3.ResumeLayout(false);
            GroupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Translation_Z).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Translation_Y).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Translation_X).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Yaw).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Pitch).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Roll).EndInit();
            TableLayoutPanel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)CVB3DViewer).EndInit();
            GroupBox2.ResumeLayout(false);
            GroupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_Opacity).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_PointSize).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_ValueMax).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_ValueMin).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_SaturationMax).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_SaturationMin).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_HueMax).EndInit();
            ((System.ComponentModel.ISupportInitialize)NumericUpDown_HueMin).EndInit();
            MenuStrip1.ResumeLayout(false);
            MenuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)AxCVimage1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        internal virtual AxCVDISPLAYLib.AxCVdisplay AxCVdisplay1 { get; set; }

        internal virtual AxCVIMAGELib.AxCVimage AxCVimage1
        {
            get
            {
                return _AxCVimage1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ImageSnaped = AxCVimage1_ImageSnaped;
                if (_AxCVimage1 is object)
                {
                    _AxCVimage1.ImageSnaped -= value_ImageSnaped;
                }

                _AxCVimage1 = value;
                if (_AxCVimage1 is object)
                {
                    _AxCVimage1.ImageSnaped += value_ImageSnaped;
                }
            }
        }

        private AxCVIMAGELib.AxCVimage _AxCVimage1;

        internal virtual AxCVCore3DViewerLib.AxCVCore3DViewer CVB3DViewer { get; set; }
        internal virtual System.Windows.Forms.TableLayoutPanel TableLayoutPanel1 { get; set; }
        internal virtual System.Windows.Forms.TableLayoutPanel TableLayoutPanel2 { get; set; }
        internal virtual System.Windows.Forms.MenuStrip MenuStrip1 { get; set; }
        internal virtual System.Windows.Forms.ToolStripMenuItem RangeMapToolStripMenuItem { get; set; }

        internal virtual System.Windows.Forms.ToolStripMenuItem LoadToolStripMenuItem
        {
            get
            {
                return _LoadToolStripMenuItem;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = LoadToolStripMenuItem_Click;
                if (_LoadToolStripMenuItem is object)
                {
                    _LoadToolStripMenuItem.Click -= value_Click;
                }

                _LoadToolStripMenuItem = value;
                if (_LoadToolStripMenuItem is object)
                {
                    _LoadToolStripMenuItem.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.ToolStripMenuItem _LoadToolStripMenuItem;

        internal virtual System.Windows.Forms.ToolStripMenuItem SaveToolStripMenuItem
        {
            get
            {
                return _SaveToolStripMenuItem;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = SaveToolStripMenuItem_Click;
                if (_SaveToolStripMenuItem is object)
                {
                    _SaveToolStripMenuItem.Click -= value_Click;
                }

                _SaveToolStripMenuItem = value;
                if (_SaveToolStripMenuItem is object)
                {
                    _SaveToolStripMenuItem.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.ToolStripMenuItem _SaveToolStripMenuItem;
        internal virtual System.Windows.Forms.ToolStripMenuItem PointCloudToolStripMenuItem { get; set; }

        internal virtual System.Windows.Forms.ToolStripMenuItem LoadToolStripMenuItem1
        {
            get
            {
                return _LoadToolStripMenuItem1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = LoadToolStripMenuItem1_Click;
                if (_LoadToolStripMenuItem1 is object)
                {
                    _LoadToolStripMenuItem1.Click -= value_Click;
                }

                _LoadToolStripMenuItem1 = value;
                if (_LoadToolStripMenuItem1 is object)
                {
                    _LoadToolStripMenuItem1.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.ToolStripMenuItem _LoadToolStripMenuItem1;

        internal virtual System.Windows.Forms.ToolStripMenuItem SaveToolStripMenuItem1
        {
            get
            {
                return _SaveToolStripMenuItem1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = SaveToolStripMenuItem1_Click;
                if (_SaveToolStripMenuItem1 is object)
                {
                    _SaveToolStripMenuItem1.Click -= value_Click;
                }

                _SaveToolStripMenuItem1 = value;
                if (_SaveToolStripMenuItem1 is object)
                {
                    _SaveToolStripMenuItem1.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.ToolStripMenuItem _SaveToolStripMenuItem1;

        internal virtual System.Windows.Forms.ToolStripMenuItem GrabToolStripMenuItem
        {
            get
            {
                return _GrabToolStripMenuItem;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_CheckedChanged = GrabToolStripMenuItem_CheckedChanged;
                if (_GrabToolStripMenuItem is object)
                {
                    _GrabToolStripMenuItem.CheckedChanged -= value_CheckedChanged;
                }

                _GrabToolStripMenuItem = value;
                if (_GrabToolStripMenuItem is object)
                {
                    _GrabToolStripMenuItem.CheckedChanged += value_CheckedChanged;
                }
            }
        }

        private System.Windows.Forms.ToolStripMenuItem _GrabToolStripMenuItem;
        internal virtual System.Windows.Forms.GroupBox GroupBox1 { get; set; }
        internal virtual System.Windows.Forms.Label Label1 { get; set; }
        internal virtual System.Windows.Forms.Label Label2 { get; set; }
        internal virtual System.Windows.Forms.Label Label3 { get; set; }
        internal virtual System.Windows.Forms.GroupBox GroupBox2 { get; set; }
        internal virtual System.Windows.Forms.Label Label4 { get; set; }
        internal virtual System.Windows.Forms.Label Label5 { get; set; }
        internal virtual System.Windows.Forms.Label Label6 { get; set; }
        internal virtual System.Windows.Forms.Label Label10 { get; set; }
        internal virtual System.Windows.Forms.Label Label11 { get; set; }
        internal virtual System.Windows.Forms.Label Label12 { get; set; }
        internal virtual System.Windows.Forms.Label Label7 { get; set; }
        internal virtual System.Windows.Forms.Label Label8 { get; set; }
        internal virtual System.Windows.Forms.Label Label9 { get; set; }
        internal virtual System.Windows.Forms.Label Label14 { get; set; }

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_X
        {
            get
            {
                return _NumericUpDown_X;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_X_ValueChanged;
                if (_NumericUpDown_X is object)
                {
                    _NumericUpDown_X.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_X = value;
                if (_NumericUpDown_X is object)
                {
                    _NumericUpDown_X.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_X;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Z
        {
            get
            {
                return _NumericUpDown_Z;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_Z_ValueChanged;
                if (_NumericUpDown_Z is object)
                {
                    _NumericUpDown_Z.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_Z = value;
                if (_NumericUpDown_Z is object)
                {
                    _NumericUpDown_Z.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_Z;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Y
        {
            get
            {
                return _NumericUpDown_Y;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_Y_ValueChanged;
                if (_NumericUpDown_Y is object)
                {
                    _NumericUpDown_Y.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_Y = value;
                if (_NumericUpDown_Y is object)
                {
                    _NumericUpDown_Y.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_Y;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_HueMax
        {
            get
            {
                return _NumericUpDown_HueMax;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_HueMax_ValueChanged;
                if (_NumericUpDown_HueMax is object)
                {
                    _NumericUpDown_HueMax.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_HueMax = value;
                if (_NumericUpDown_HueMax is object)
                {
                    _NumericUpDown_HueMax.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_HueMax;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_HueMin
        {
            get
            {
                return _NumericUpDown_HueMin;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_HueMin_ValueChanged;
                if (_NumericUpDown_HueMin is object)
                {
                    _NumericUpDown_HueMin.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_HueMin = value;
                if (_NumericUpDown_HueMin is object)
                {
                    _NumericUpDown_HueMin.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_HueMin;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_ValueMax
        {
            get
            {
                return _NumericUpDown_ValueMax;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_ValueMax_ValueChanged;
                if (_NumericUpDown_ValueMax is object)
                {
                    _NumericUpDown_ValueMax.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_ValueMax = value;
                if (_NumericUpDown_ValueMax is object)
                {
                    _NumericUpDown_ValueMax.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_ValueMax;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_ValueMin
        {
            get
            {
                return _NumericUpDown_ValueMin;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_ValueMin_ValueChanged;
                if (_NumericUpDown_ValueMin is object)
                {
                    _NumericUpDown_ValueMin.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_ValueMin = value;
                if (_NumericUpDown_ValueMin is object)
                {
                    _NumericUpDown_ValueMin.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_ValueMin;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_SaturationMax
        {
            get
            {
                return _NumericUpDown_SaturationMax;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_SaturationMax_ValueChanged;
                if (_NumericUpDown_SaturationMax is object)
                {
                    _NumericUpDown_SaturationMax.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_SaturationMax = value;
                if (_NumericUpDown_SaturationMax is object)
                {
                    _NumericUpDown_SaturationMax.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_SaturationMax;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_SaturationMin
        {
            get
            {
                return _NumericUpDown_SaturationMin;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_SaturationMin_ValueChanged;
                if (_NumericUpDown_SaturationMin is object)
                {
                    _NumericUpDown_SaturationMin.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_SaturationMin = value;
                if (_NumericUpDown_SaturationMin is object)
                {
                    _NumericUpDown_SaturationMin.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_SaturationMin;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Opacity
        {
            get
            {
                return _NumericUpDown_Opacity;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_Opacity_ValueChanged;
                if (_NumericUpDown_Opacity is object)
                {
                    _NumericUpDown_Opacity.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_Opacity = value;
                if (_NumericUpDown_Opacity is object)
                {
                    _NumericUpDown_Opacity.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_Opacity;

        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_PointSize
        {
            get
            {
                return _NumericUpDown_PointSize;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_ValueChanged = NumericUpDown_PointSize_ValueChanged;
                if (_NumericUpDown_PointSize is object)
                {
                    _NumericUpDown_PointSize.ValueChanged -= value_ValueChanged;
                }

                _NumericUpDown_PointSize = value;
                if (_NumericUpDown_PointSize is object)
                {
                    _NumericUpDown_PointSize.ValueChanged += value_ValueChanged;
                }
            }
        }

        private System.Windows.Forms.NumericUpDown _NumericUpDown_PointSize;

        internal virtual System.Windows.Forms.ToolStripMenuItem DeleteAllDisplayedPointCloudsToolStripMenuItem
        {
            get
            {
                return _DeleteAllDisplayedPointCloudsToolStripMenuItem;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = DeleteAllDisplayedPointCloudsToolStripMenuItem_Click;
                if (_DeleteAllDisplayedPointCloudsToolStripMenuItem is object)
                {
                    _DeleteAllDisplayedPointCloudsToolStripMenuItem.Click -= value_Click;
                }

                _DeleteAllDisplayedPointCloudsToolStripMenuItem = value;
                if (_DeleteAllDisplayedPointCloudsToolStripMenuItem is object)
                {
                    _DeleteAllDisplayedPointCloudsToolStripMenuItem.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.ToolStripMenuItem _DeleteAllDisplayedPointCloudsToolStripMenuItem;
        internal virtual System.Windows.Forms.GroupBox GroupBox3 { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Yaw { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Pitch { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Roll { get; set; }
        internal virtual System.Windows.Forms.Label Label13 { get; set; }
        internal virtual System.Windows.Forms.Label Label15 { get; set; }
        internal virtual System.Windows.Forms.Label Label17 { get; set; }
        internal virtual System.Windows.Forms.Label Label22 { get; set; }
        internal virtual System.Windows.Forms.Label Label21 { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Translation_Z { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Translation_Y { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Translation_X { get; set; }
        internal virtual System.Windows.Forms.Label Label18 { get; set; }
        internal virtual System.Windows.Forms.Label Label19 { get; set; }
        internal virtual System.Windows.Forms.Label Label20 { get; set; }

        internal virtual System.Windows.Forms.Button button_TransformPointCloud
        {
            get
            {
                return _button_TransformPointCloud;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = button_TransformPointCloud_Click;
                if (_button_TransformPointCloud is object)
                {
                    _button_TransformPointCloud.Click -= value_Click;
                }

                _button_TransformPointCloud = value;
                if (_button_TransformPointCloud is object)
                {
                    _button_TransformPointCloud.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.Button _button_TransformPointCloud;
        internal virtual System.Windows.Forms.TableLayoutPanel TableLayoutPanel3 { get; set; }
        internal virtual System.Windows.Forms.GroupBox GroupBox4 { get; set; }
        internal virtual System.Windows.Forms.Label Label27 { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Zmax { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Zmin { get; set; }
        internal virtual System.Windows.Forms.Label Label30 { get; set; }
        internal virtual System.Windows.Forms.Label Label31 { get; set; }
        internal virtual System.Windows.Forms.Label Label23 { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Ymax { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Ymin { get; set; }
        internal virtual System.Windows.Forms.Label Label25 { get; set; }
        internal virtual System.Windows.Forms.Label Label26 { get; set; }
        internal virtual System.Windows.Forms.Label Label24 { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Xmax { get; set; }
        internal virtual System.Windows.Forms.NumericUpDown NumericUpDown_Xmin { get; set; }
        internal virtual System.Windows.Forms.Label Label28 { get; set; }
        internal virtual System.Windows.Forms.Label Label29 { get; set; }

        internal virtual System.Windows.Forms.Button Button_Crop
        {
            get
            {
                return _Button_Crop;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = Button_Crop_Click;
                if (_Button_Crop is object)
                {
                    _Button_Crop.Click -= value_Click;
                }

                _Button_Crop = value;
                if (_Button_Crop is object)
                {
                    _Button_Crop.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.Button _Button_Crop;
        internal virtual System.Windows.Forms.TableLayoutPanel TableLayoutPanel4 { get; set; }
        internal virtual System.Windows.Forms.Panel Panel1 { get; set; }
        internal virtual System.Windows.Forms.GroupBox GroupBox5 { get; set; }
        internal virtual System.Windows.Forms.RadioButton RadioButton_Static { get; set; }
        internal virtual System.Windows.Forms.RadioButton RadioButton_CalibFile { get; set; }

        internal virtual System.Windows.Forms.Button Button_LoadCalib
        {
            get
            {
                return _Button_LoadCalib;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = Button_LoadCalib_Click;
                if (_Button_LoadCalib is object)
                {
                    _Button_LoadCalib.Click -= value_Click;
                }

                _Button_LoadCalib = value;
                if (_Button_LoadCalib is object)
                {
                    _Button_LoadCalib.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.Button _Button_LoadCalib;
        internal virtual System.Windows.Forms.GroupBox GroupBox6 { get; set; }
        internal virtual System.Windows.Forms.Label Label_CalibFileStatus { get; set; }

        internal virtual System.Windows.Forms.Button Button1
        {
            get
            {
                return _Button1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = Button1_Click;
                if (_Button1 is object)
                {
                    _Button1.Click -= value_Click;
                }

                _Button1 = value;
                if (_Button1 is object)
                {
                    _Button1.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.Button _Button1;
        internal virtual System.Windows.Forms.Label Label16 { get; set; }
        internal virtual System.Windows.Forms.Label Label32 { get; set; }
        internal virtual System.Windows.Forms.ToolStripMenuItem LiveGenerationOfPointCloudToolStripMenuItem { get; set; }

        internal virtual System.Windows.Forms.ToolStripMenuItem ResetViewToolStripMenuItem
        {
            get
            {
                return _ResetViewToolStripMenuItem;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                System.EventHandler value_Click = ResetViewToolStripMenuItem_Click;
                if (_ResetViewToolStripMenuItem is object)
                {
                    _ResetViewToolStripMenuItem.Click -= value_Click;
                }

                _ResetViewToolStripMenuItem = value;
                if (_ResetViewToolStripMenuItem is object)
                {
                    _ResetViewToolStripMenuItem.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.ToolStripMenuItem _ResetViewToolStripMenuItem;
    }
}
