using System;
using System.Windows.Forms;
using Cvb;

namespace CSMultiCam {
	/// <summary>
	/// Start window of the multi-camera viewer: every image or driver file opened here gets its own
	/// <see cref="ImageForm"/>, and its image lives until that form is closed.
	/// </summary>
	public class MainForm : Form {
		private readonly OpenFileDialog _openDialog = new OpenFileDialog();

		public MainForm() {
			Text = "CSMultiCam";
			Button btnOpen = new Button();
			btnOpen.Text = "Open image or driver...";
			btnOpen.Dock = DockStyle.Fill;
			btnOpen.Click += btnOpen_Click;
			Controls.Add(btnOpen);
			ClientSize = new System.Drawing.Size(240, 60);
		}

		[STAThread]
		public static void Main() {
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}

		private void btnOpen_Click(object sender, EventArgs e) {
			if(_openDialog.ShowDialog(this) != DialogResult.OK) {
				return;
			}
			string path = _openDialog.FileName;
			SharedImg img;
			if(!Cvb.Image.LoadImageFile(path, out img)) {
				MessageBox.Show(this, "Error loading " + path, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			try {
				ImageForm form = new ImageForm(img);
				form.Text = path;
				form.FormClosed += (s, args) => img.Dispose();
				form.Show(this);
			} catch(Exception ex) {
				img.Dispose();
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
