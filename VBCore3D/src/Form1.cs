using Cvb;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VBCore3D
{
	public partial class Form1 : Form
	{
		// This sample creates or loads point clouds from a rangemap file and renders it to the screen.
		// The point cloud and display can then be manipulated.

		public Form1()
		{
			// Load is subscribed before InitializeComponent, so the range map is loaded only after
			// every control exists.
			Load += Form1_Load;
			InitializeComponent();
		}

		[STAThread]
		public static void Main()
		{
			Application.Run(new Form1());
		}

		private SharedComposite _pointCloud;
		private Core3D.CALIBRATOR _calibrator;

		private void Form1_Load(object sender, EventArgs e)
		{
			// Load a rangemap and display it
			if (AxCVimage1.LoadImage("%cvb%\\\\Tutorial\\\\3DCalibratedRangemap_Soldier.tif"))
			{
				AxCVdisplay1.Image = AxCVimage1.Image;
			}
			else
			{
				MessageBox.Show("Error loading default Range Map.");
			}

			Label_CalibFileStatus.Text = "INVALID";
			Label_CalibFileStatus.ForeColor = Color.Red;
			// Static factors are the default mode because no calibrator is loaded at startup.
			RadioButton_Static.Checked = true;
		}

		#region "Callbacks"

		private void AxCVimage1_ImageSnaped(object sender, EventArgs e)
		{
			// This fires for every snapped image. The cloud is rebuilt only when live generation
			// is ticked, but the 2D display is refreshed every time.
			if (LiveGenerationOfPointCloudToolStripMenuItem.Checked)
			{
				// calculate the point cloud and add it to the display
				CreatePointCloudFromRangemap();
				DisplayPointCloud();
			}

			AxCVdisplay1.Refresh();
		}

		private void NumericUpDown_HueMin_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_HueMax_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_SaturationMin_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_SaturationMax_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_ValueMin_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_ValueMax_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_Opacity_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_PointSize_ValueChanged(object sender, EventArgs e)
		{
			UpdatePointCloudSettings();
		}

		private void NumericUpDown_X_ValueChanged(object sender, EventArgs e)
		{
			// The spinners are only read when static factors are selected, so editing them in
			// calibration-file mode does nothing until the mode changes.
			if (RadioButton_Static.Checked)
			{
				// recalculate the point cloud and update its display settings
				CreatePointCloudFromRangemap();
				UpdatePointCloudSettings();
			}
		}

		private void NumericUpDown_Y_ValueChanged(object sender, EventArgs e)
		{
			if (RadioButton_Static.Checked)
			{
				// recalculate the point cloud and update its display settings
				CreatePointCloudFromRangemap();
				UpdatePointCloudSettings();
			}
		}

		private void NumericUpDown_Z_ValueChanged(object sender, EventArgs e)
		{
			if (RadioButton_Static.Checked)
			{
				// recalculate the point cloud and update its display settings
				CreatePointCloudFromRangemap();
				UpdatePointCloudSettings();
			}
		}

		private void LoadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string path;
			path = GetPathFromDialog(2);
			// load a rangemap
			if (AxCVimage1.LoadImage(path))
			{
				AxCVdisplay1.Image = AxCVimage1.Image;
			}
			else
			{
				MessageBox.Show("Error loading Range Map. Check if chosen image matches the requirements of a Range Map.");
			}
		}

		private void GrabToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			// The menu item uses CheckOnClick, so its Checked state directly starts or stops
			// acquisition.
			AxCVimage1.Grab = GrabToolStripMenuItem.Checked;
		}

		private void SaveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			AxCVimage1.SaveImageByUserDialog("", "Save Image ", "CVC Image Format (*.mio)|*.mio|TIFF (*.tif;*.tiff)|*.tif;*.tiff");
		}

		private void LoadToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			// load a Point Cloud file
			string path;
			SharedComposite tempPointCloud;
			path = GetPathFromDialog(1);
			tempPointCloud = null;
			// A negative return means failure. The display is refreshed either way, and on failure
			// it shows the previous cloud again.
			if (Core3D.LoadFile(path, out tempPointCloud) >= 0)
			{
				// dispose of the previous instance
				if (_pointCloud is object)
				{
					_pointCloud.Dispose();
				}

				_pointCloud = tempPointCloud;
			}
			else
			{
				MessageBox.Show("Error loading Point Cloud. Data format might not be supported.");
			}

			// This runs even when loading failed, so the viewer is rebuilt from whatever
			// _pointCloud holds.
			DisplayPointCloud();
		}

		private void SaveToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			// save displayed Point Cloud
			if (CVB3DViewer.NumPointClouds > 0)
			{
				SaveFileDialog file = new SaveFileDialog();
				file.Filter = "All files (*.*)|*.*|ASCII (*.asc;*.pts;*.txt;*.xyz)|*.asc;*.pts;*.txt;*.xyz|Polygon File Format  (*.ply)|*.ply|Wavefront Object Format (*.obj)|*.obj|XYZ Tagged Image File Format (*.tif;*.tiff)|*.tif;*.tiff";
				// With the 1-based FilterIndex, 3 selects the third pair, Polygon File Format
				// (.ply), after All files (1) and ASCII (2).
				file.FilterIndex = 3;
				file.RestoreDirectory = true;
				if (file.ShowDialog() == DialogResult.OK)
				{
					if (Core3D.WriteFile((Cvb.Core.COMPOSITE)_pointCloud, file.FileName) < 0)
					{
						MessageBox.Show("Error saving transformed Point Cloud.");
					}
				}
			}
		}

		private void DeleteAllDisplayedPointCloudsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			CVB3DViewer.RemoveAllPointClouds();
		}

		private void button_TransformPointCloud_Click(object sender, EventArgs e)
		{
			Core3D.Transformation transformation = default(Core3D.Transformation);
			double[] translation = new double[3];
			// concatenate to a double array

			translation[0] = double.Parse(NumericUpDown_Translation_X.Text);
			translation[1] = double.Parse(NumericUpDown_Translation_Y.Text);
			translation[2] = double.Parse(NumericUpDown_Translation_Z.Text);

			transformation.Translation = translation;
			// The rotation is written straight into the Matrix field of the local struct through
			// ref. The angles come from spinners limited to ±360 degrees.
			Core3D.RotationMatrixFromRollPitchYaw(double.Parse(NumericUpDown_Roll.Text), double.Parse(NumericUpDown_Pitch.Text), double.Parse(NumericUpDown_Yaw.Text), out transformation.Matrix);
			// transform the Point Cloud, overwrite the source. 
			// as already a device created point cloud is passed, the target one also has to be a device created point cloud.
			Core3D.TransformPointCloud((Cvb.Core.COMPOSITE)_pointCloud, transformation, (Cvb.Core.COMPOSITE)_pointCloud);
			// fill in GUI values of the cropping tab
			FillCurrentMaxCropValues();
			// display the point cloud via an add function, the already displayed Point Cloud has to be removed first
			DisplayPointCloud();
		}

		private void Button_Crop_Click(object sender, EventArgs e)
		{
			Core3D.Cuboid cuboidROI = default(Core3D.Cuboid);
			// bounding box/cropping region

			cuboidROI.X.Min = double.Parse(NumericUpDown_Xmin.Text);
			cuboidROI.X.Max = double.Parse(NumericUpDown_Xmax.Text);
			cuboidROI.Y.Min = double.Parse(NumericUpDown_Ymin.Text);
			cuboidROI.Y.Max = double.Parse(NumericUpDown_Ymax.Text);
			cuboidROI.Z.Min = double.Parse(NumericUpDown_Zmin.Text);
			cuboidROI.Z.Max = double.Parse(NumericUpDown_Zmax.Text);
			// crop the Point Cloud
			Core3D.CreateCroppedPointCloud((Cvb.Core.COMPOSITE)_pointCloud, cuboidROI, out _pointCloud);
			// fill in GUI values of the cropping tab
			FillCurrentMaxCropValues();
			// add Point Cloud to display
			DisplayPointCloud();
		}

		private void Button_LoadCalib_Click(object sender, EventArgs e)
		{
			// load a calibration file
			string path;
			path = GetPathFromDialog(3);
			// calibrator instance has to be passed
			if (Core3D.LoadCalibrator(path, out _calibrator) < 0)
			{
				MessageBox.Show("Error loading calibration file.");
			}
			else
			{
				// The status label changes only on success, so a failed load leaves whatever
				// status was shown before.
				Label_CalibFileStatus.Text = "VALID";
				Label_CalibFileStatus.ForeColor = Color.Green;
			}
		}

		private void Button1_Click(object sender, EventArgs e)
		{
			// re-generate point cloud using either static factors or loaded calibration file
			CreatePointCloudFromRangemap();
			UpdatePointCloudSettings();
			DisplayPointCloud();
		}

		private void ResetViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			CVB3DViewer.ResetCamera();
			CVB3DViewer.Refresh();
		}

		#endregion
		#region "Functions"
		// open a file dialog for given case. 1: Point Cloud; 2: Rangemap; 3: Calibration File
		public string GetPathFromDialog(short identifier)
		{
			OpenFileDialog fileDialog;
			System.IO.Stream fileStream = null;
			fileDialog = new OpenFileDialog();
			if (identifier == 1)
			{
				fileDialog.Filter = "All files (*.*)|*.*|ASCII (*.asc;*.pts;*.txt;*.xyz)|*.asc;*.pts;*.txt;*.xyz|Polygon File Format  (*.ply)|*.ply|Standard Transformation Language (*.stl)|*.stl|Wavefront Object Format (*.obj)|*.obj|XYZ Tagged Image File Format (*.tif;*.tiff)|*.tif;*.tiff";
			}
			else if (identifier == 2)
			{
				fileDialog.Filter = "All files (*.*)|*.*|Tagged Image File Format (*.tif;*.tiff)|*.tif;*.tiff";
			}
			else if (identifier == 3)
			{
				fileDialog.Filter = "All files (*.*)|*.*|AT Calibration File (*.xml;*.dat)|*.xml;*.dat|SI Calibration File (*.json)|*.json";
			}
			// FilterIndex is 1-based, so 1 preselects "All files" for every identifier.
			fileDialog.FilterIndex = 1;
			fileDialog.RestoreDirectory = true;
			if (fileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// The file is opened only to check that it can be read, then closed straight
					// away in finally. Callers reopen it by name.
					fileStream = fileDialog.OpenFile();
				}
				catch (Exception ex)
				{
					// The Visual Basic error state is set and cleared around the message to match
					// VB On Error semantics. The exception is not rethrown.
					ProjectData.SetProjectError(ex);
					MessageBox.Show("Cannot read file from disk. Original error: " + ex.Message);
					ProjectData.ClearProjectError();
				}
				finally
				{
					if (fileStream is object)
					{
						fileStream.Close();
					}
				}
			}

			// FileName is returned whether or not the dialog was confirmed, so callers handle a
			// cancelled dialog through their own load failure path.
			return fileDialog.FileName;
		}

		// calculate point cloud from rangemap with selected factors(static or file)
		private void CreatePointCloudFromRangemap()
		{
			// The new cloud goes into a temporary first, so a failed generation leaves the
			// previous cloud intact and still displayed.
			SharedComposite tempPointCloud = null;
			// temp variable to be used for replacing the already existing pointcloud only when there was no error in the generation 

			if (RadioButton_CalibFile.Checked)
			{
				// a calibrator file has been loaded via the button 
				if (Core3D.CreateCalibratedPointCloudFromRangeMap((Cvb.Image.IMG)AxCVimage1.Image, _calibrator, default(Core3D.PointCloudFlags), out tempPointCloud) >= 0)
				{
					// The old cloud is disposed only after the new one was created successfully,
					// so _pointCloud always holds a usable cloud or null.
					if (_pointCloud is object)
					{
						_pointCloud.Dispose();
					}

					_pointCloud = tempPointCloud;
				}
				else
				{
					MessageBox.Show("Error creating point cloud with given calibration parameters.");
					// Returning here also skips FillCurrentMaxCropValues, so the crop fields keep
					// the bounds of the old cloud.
					return;
				}
			}
			else
			{
				// create points from range map
				// static factors are used
				Core3D.Factors factors;

				// SI (Structured Illumination) factors may differ depending on Setup
				factors.X = double.Parse(NumericUpDown_X.Text);
				factors.Y = double.Parse(NumericUpDown_Y.Text);
				factors.Z = double.Parse(NumericUpDown_Z.Text);
				if (Core3D.CreateDensePointCloudFromRangeMap((Cvb.Image.IMG)AxCVimage1.Image, factors, default(Core3D.PointCloudFlags), out tempPointCloud) >= 0)
				{
					if (_pointCloud is object)
					{
						_pointCloud.Dispose();
					}

					_pointCloud = tempPointCloud;
				}
				else
				{
					MessageBox.Show("Error creating point cloud with given 3D factors.");
					return;
				}
			}

			FillCurrentMaxCropValues();
		}
        /// <summary>
        /// The designer sets the colour and size spinner values during InitializeComponent, which
        /// raises ValueChanged and calls this method before the form is shown. Creating the viewer
        /// control first lets those calls reach a live control.
        /// </summary>
        private void UpdatePointCloudSettings()
        {
            //Make sure that the display control is created !!
            CVB3DViewer.CreateControl();
            // update point cloud look
            // either 1st or actual displayed points cloud (0) index has to be passed
            CVB3DViewer.SetPointCloudLutRanges(0, double.Parse(NumericUpDown_HueMin.Text),
                                                   double.Parse(NumericUpDown_HueMax.Text),
                                                   double.Parse(NumericUpDown_SaturationMin.Text),
                                                   double.Parse(NumericUpDown_SaturationMax.Text),
                                                   double.Parse(NumericUpDown_ValueMin.Text),
                                                   double.Parse(NumericUpDown_ValueMax.Text));
            // either 1st or actual displayed points cloud (0) index has to be passed
            CVB3DViewer.SetPointCloudOpacity(0, double.Parse(NumericUpDown_Opacity.Text));
            // either 1st or actual displayed points cloud (0) index has to be passed
            CVB3DViewer.SetPointCloudPointSize(0, double.Parse(NumericUpDown_PointSize.Text));
		}

		private void DisplayPointCloud()
		{
            // Only one cloud is kept in the viewer. Removing index 0 before adding means the new
            // cloud takes index 0, which is the index UpdatePointCloudSettings targets.
            CVB3DViewer.RemovePointCloud(0);
            CVB3DViewer.AddPointCloudVariable((long)_pointCloud,
		    	double.Parse(NumericUpDown_HueMin.Text),
                double.Parse(NumericUpDown_HueMax.Text),
		    	double.Parse(NumericUpDown_SaturationMin.Text),
                double.Parse(NumericUpDown_SaturationMax.Text),
                double.Parse(NumericUpDown_ValueMin.Text),
                double.Parse(NumericUpDown_ValueMax.Text),
                double.Parse(NumericUpDown_Opacity.Text),
                double.Parse(NumericUpDown_PointSize.Text),
                1,
                0);
		    // update look of the point cloud
		    UpdatePointCloudSettings();
		    // reset the camera if this is not an update due to a Grab of a new Rangemap
		    if (!AxCVimage1.Grab)
		    {
		    	CVB3DViewer.ResetCamera();
		    }
		}

		private void FillCurrentMaxCropValues()
		{
			Core3D.Cuboid cuboidROI = default(Core3D.Cuboid);
			// bounding box/cropping 
			Core3D.PointCloudCalculateBoundingBox((Cvb.Core.COMPOSITE)_pointCloud, out cuboidROI);
			// fill the numericUpDown for the cropping tap with the current max bounds
			NumericUpDown_Xmin.Text = cuboidROI.X.Min.ToString();
			// Writing Text does not raise any handler here, since the crop spinners have no
			// ValueChanged subscriptions. The spinners allow ±1000000.
			NumericUpDown_Xmax.Text = cuboidROI.X.Max.ToString();
			NumericUpDown_Ymin.Text = cuboidROI.Y.Min.ToString();
			NumericUpDown_Ymax.Text = cuboidROI.Y.Max.ToString();
			NumericUpDown_Zmin.Text = cuboidROI.Z.Min.ToString();
			NumericUpDown_Zmax.Text = cuboidROI.Z.Max.ToString();
		}
		#endregion
	}
}
