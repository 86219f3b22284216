/*
 * Shows one CVB image in a display control and, when its driver supports grabbing, lets the user
 * start and stop asynchronous acquisition, pick a camera port and browse GenICam node maps. The
 * constructor gives the same image handle to both the display and the grabber control.
 * axCVGrabber_ImageUpdated re-reads the image size and transport layer type and rebuilds the
 * node-map panel. During acquisition, OnImageSnapped runs for each snapped image and posts status
 * and debug text to the UI thread with BeginInvoke. _acquisitionMutex guards _grab between
 * btnGrab_Click and PrepareStatusText, and _counterMutex guards _counter between OnImageSnapped
 * and OnImageDisplay.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Cvb;

namespace CSMultiCam {
	public partial class ImageForm : Form {
		/// <summary>
		/// Set in axCVGrabber_ImageUpdated as the bytes per pixel summed over all planes, times
		/// height, times width. For example, 3 one-byte planes at 640x480 give 921600;
		/// PrepareStatusText uses this to turn FPS into MByte/s.
		/// </summary>
		private int _bytesPerImage;

		/// <summary>
		/// Decides whether node maps are offered and whether the GigE Vision lines appear in the
		/// debug text.
		/// </summary>
		private GenICamUtil.TL_TYPE _tLType;
		/// <summary>
		/// Null while no acquisition runs; assigned and cleared only inside _acquisitionMutex.
		/// </summary>
		private AsyncAcquisitionHandler _grab;
		/// <summary>
		/// Both node maps are filled in axCVGrabber_ImageUpdated and disposed in
		/// ImageForm_FormClosing.
		/// </summary>
		private SharedNodeMap _nodeMapDevice;
		private SharedNodeMap _nodeMapDataStream;

		private SlidingAverageTimer _fpsCamera = new SlidingAverageTimer(50);
		/// <summary>
		/// Cycles 1..1000 once snapping starts; it is read by OnImageDisplay under the same lock.
		/// </summary>
		private int _counter;
		private object _counterMutex = new object();
		private object _acquisitionMutex = new object();

		/// <summary>
		/// Throws ArgumentNullException only after InitializeComponent has run. The grab and
		/// properties buttons are disabled when none of the three grab interfaces is present, and
		/// the port menu is left empty in that case.
		/// </summary>
		public ImageForm(SharedImg img) {
			InitializeComponent();

			if(img == null) {
				throw new ArgumentNullException("img");
			}
		    
			// The ActiveX controls take the image as an integer handle, so the grabber shares the
			// display's image rather than receiving its own.
			axCVDisp.Image = (int)img;
			axCVGrabber.Image = axCVDisp.Image;
			
			if(!axCVGrabber.CanGrabber && !axCVGrabber.CanGrab2 && !axCVGrabber.CanPingPong) {
				btnGrab.Enabled = false;
				btnGrabberProperties.Enabled = false;
			} else {
				// Adds one checkable item per port, labelled with its index, and pre-checks the
				// current port; menuItemCameraPort_Click parses that label back into the port
				// number.
				for(int i = 0; i < axCVGrabber.NumPorts; i++) {
                    ToolStripMenuItem item = new ToolStripMenuItem(i.ToString());
                    item.CheckOnClick = true;
                    item.Click += menuItemCameraPort_Click;
					if(i == axCVGrabber.CamPort) {
						item.Checked = true;
					}

                    tsddCameraPort.DropDownItems.Add(item);
				}
			}

			if(!axCVGrabber.CanCameraSelect && !axCVGrabber.CanCameraSelect2) {
				tsddCameraPort.Enabled = false;
			}
		}

		/// <summary>
		/// A running acquisition is stopped through btnGrab_Click's stop path before the node maps
		/// are released.
		/// </summary>
		private void ImageForm_FormClosing(object sender, FormClosingEventArgs e) {
			if(_grab != null) {
				btnGrab_Click(null, null);
				if(_nodeMapDataStream != null) {
					_nodeMapDataStream.Dispose();
				}
				if(_nodeMapDevice != null) {
					_nodeMapDevice.Dispose();
				}
			}
		}

	    private void btnSave_Click(object sender, EventArgs e) {
			axCVDisp.SaveImageByDialog();
		}

		private void btnCopy_Click(object sender, EventArgs e) {
			axCVDisp.CopyImageToClipboard();
		}

		private void menuItemCameraPort_Click(object sender, EventArgs e) {
            // ToolStripItem.ToString returns the item text, so the label "2" yields port 2.
            // CheckOnClick has already checked the clicked item, so the loop only has to uncheck
            // the others, which gives radio-button behaviour.
            int item = Convert.ToInt32(sender.ToString());
            for(int i = 0; i < tsddCameraPort.DropDownItems.Count; i++) {
				if(i != item) {
					((ToolStripMenuItem) tsddCameraPort.DropDownItems[i]).Checked = false;
                }
            }

			axCVGrabber.CamPort = item;
		}

		private void btnGrabberProperties_Click(object sender, EventArgs e) {
			axCVGrabber.ShowPropertyPages();
		}

		private void btnToggleGenApiGrid_Click(object sender, EventArgs e) {
			// The arrow points toward the direction the panel will move on the next click: left
			// while collapsed, right while shown.
			splitContainerMain.Panel2Collapsed = !splitContainerMain.Panel2Collapsed;
			if(splitContainerMain.Panel2Collapsed) {
				btnToggleGenApiGrid.Image = Properties.Resources.ArrowLeft;
			} else {
				btnToggleGenApiGrid.Image = Properties.Resources.ArrowRight;
			}
		}
        
		private void btnToggleDebugInfo_Click(object sender, EventArgs e) {
			splitContainer.Panel2Collapsed = !splitContainer.Panel2Collapsed;
			if(splitContainer.Panel2Collapsed) {
				btnToggleDebugInfo.Image = Properties.Resources.ArrowUp;
			} else {
				btnToggleDebugInfo.Image = Properties.Resources.ArrowDown;
			}
		}

		private void cbNodeMap_SelectedIndexChanged(object sender, EventArgs e) {
			// The indices follow the order in which axCVGrabber_ImageUpdated adds the items: 0 is
			// the device map and 1 is the data stream map. -1 (after Items.Clear) is ignored.
			switch(cbNodeMap.SelectedIndex) {
			case 0:
				cvGrid.NodeMap = (int)_nodeMapDevice;
				break;
			case 1:
				cvGrid.NodeMap = (int)_nodeMapDataStream;
				break;
			default:
				break;
			}
		}
        
		/// <summary>
		/// Marked unsafe because the address of a local ulong is passed to DCBinaryCommand. It
		/// first hides the grid and clears the combo box, then re-enables them only when a device
		/// node map is found.
		/// </summary>
		private unsafe void axCVGrabber_ImageUpdated(object sender, EventArgs e) {
			axCVDisp.Image = axCVGrabber.Image;
            Image.IMG image = new Image.IMG(axCVDisp.Image);

            int bytesPerPixel = 0;
            for(int i = 0; i < Image.ImageDimension(image); i ++) {
                bytesPerPixel += Image.BytesPerPixel(Image.ImageDatatype(image, i));
            }
            _bytesPerImage = bytesPerPixel * Image.ImageHeight(image) * Image.ImageWidth(image);

		    _tLType = GenICamUtil.GetTLType(new SharedImg(image));

			// Reset GenAPI
			splitContainerMain.Panel2Collapsed = true;
			btnToggleGenApiGrid.Enabled = false;
			btnToggleGenApiGrid.Visible = false;
			cbNodeMap.Items.Clear();

			// Only GigE Vision, USB3 Vision and IIDC images that expose a node map handle get the
			// device map; otherwise the grid stays collapsed.
			if(_tLType == GenICamUtil.TL_TYPE.TL_GIGE_VISION || _tLType == GenICamUtil.TL_TYPE.TL_USB3_VISION || _tLType == GenICamUtil.TL_TYPE.TL_AV_IIDC) {
				if(Driver.INodeMapHandle.CanNodeMapHandle(image)) {
					Driver.INodeMapHandle.NMHGetNodeMap(image, out _nodeMapDevice);
					cvGrid.NodeMap = (int)_nodeMapDevice;
					cbNodeMap.Items.Add("Device Node Map");
					// Setting the index raises cbNodeMap_SelectedIndexChanged, which assigns the
					// same device map to the grid again.
					cbNodeMap.SelectedIndex = 0;
					btnToggleGenApiGrid.Enabled = true;
					btnToggleGenApiGrid.Visible = true;
					splitContainerMain.Panel2Collapsed = false;
				}
			}

			// The data stream node map is fetched as a raw handle. dataRead starts at 8, the size
			// of handleDsnm, and is passed by ref to the driver call.
			if(_tLType == GenICamUtil.TL_TYPE.TL_GIGE_VISION && Driver.IDeviceControl.CanDeviceControl(image)) {
                ulong handleDsnm = 0;
                IntPtr dataRead = new IntPtr(8);
                Driver.IDeviceControl.DCBinaryCommand(image, Driver.IDeviceControl.DeviceCtrlCmd((int)DC_PARAM_GENICAM.DC_DATASTREAM_NODEMAP, Driver.IDeviceControl.DC_OPERATION.GET), IntPtr.Zero, 0, new IntPtr(&handleDsnm), ref dataRead);
                _nodeMapDataStream = new SharedNodeMap(new IntPtr((long)handleDsnm));
				cbNodeMap.Items.Add("Data Stream Node Map");
		    }

			// Passes 0.0 because no frames have been counted yet.
			lblDebug.Text = PrepareDebugText(0.0);
		}

		public void OnImageSnapped(object sender, EventArgs e) {
			lock(_counterMutex) {
				// The old value is compared before the increment, so the sequence runs 0, 1, …,
				// 1000 and then wraps to 1.
				if(_counter++ == 1000) {
					_counter = 1;
				}
			}
			_fpsCamera.Step();
			
			double fps = _fpsCamera.AverageStepsPerSecond;
			string statusText = PrepareStatusText(fps);
			// The status text is built on the acquisition thread and then handed to the UI thread.
			// The debug text reads controls, so it is built on the UI thread.
			this.BeginInvoke(new MethodInvoker(() => {
				lblStatus.Text = statusText;
				string debugText = "No information available";
				// Update Debug Information
				if(!splitContainer.Panel2Collapsed) {
					debugText = PrepareDebugText(fps);
				}
				lblDebug.Text = debugText;
			}));

			// BeginInvoke queues in order, so the counter overlay is drawn after the status and
			// debug text have been updated.
			this.BeginInvoke(new MethodInvoker(OnImageDisplay));
		}

	    private void OnImageDisplay() {
		    lock(_counterMutex) {
			    // Reads the counter under the lock so it never sees a value between the increment
			    // and the reset to 1.
			    axCVDisp.StatusUserText = " Our safe counter: " + _counter;
		    }
		    axCVDisp.Refresh();
	    }

        /// <summary>
        /// Returns an empty string when no acquisition is running. The timestamp is read under the
        /// same lock btnGrab_Click uses, so _grab cannot be cleared in between.
        /// </summary>
        private string PrepareStatusText(double fps) {
			string timeStamp;
            double megaByteSec;
			lock(_acquisitionMutex) {
				if(_grab == null) {
					return String.Empty;
				}
				timeStamp = _grab.GetTimestamp();
                // For example, 25 FPS with 921600 bytes per image gives 25 × 921600 / 1048576 ≈
                // 21.97, formatted as "Acquiring 22.0 MByte/s at 25.00 FPS".
                megaByteSec = fps * _bytesPerImage / 1024.0 / 1024.0;
            }
			return (megaByteSec.ToString("Acquiring #.0 MByte/s ") + fps.ToString("at #.00 FPS") + ". Timestamp is: " + timeStamp);
        }

        /// <summary>
        /// Builds the text from the displayed image. IGrab2 loss and corruption counters are listed
        /// first, followed by GigE Vision transport settings read by node name. It returns the
        /// placeholder text when the image has neither.
        /// </summary>
        private unsafe string PrepareDebugText(double fps) {
            Image.IMG image = new Image.IMG(axCVDisp.Image);

            string debugText = "No information available";

            if(Driver.IGrab2.CanGrab2(image)) {
                double numLostImages = 0;
                Driver.IGrab2.G2GetGrabStatus(image, Driver.IGrab2.TGrabInfoCMD.GRAB_INFO_NUMBER_IMAGES_LOST, out numLostImages);
                double numLostImagesBecauseBufferUnderrun = 0;
                Driver.IGrab2.G2GetGrabStatus(image, Driver.IGrab2.TGrabInfoCMD.GRAB_INFO_NUMBER_IMAGES_LOST_LOCKED, out numLostImagesBecauseBufferUnderrun);
                double numLostTriggers = 0;
                Driver.IGrab2.G2GetGrabStatus(image, Driver.IGrab2.TGrabInfoCMD.GRAB_INFO_NUMBER_TRIGGERS_LOST, out numLostTriggers);
                double numCorruptBuffers = 0;
                Driver.IGrab2.G2GetGrabStatus(image, Driver.IGrab2.TGrabInfoCMD.G2INFO_NumBuffersCorrupt, out numCorruptBuffers);
                double numCorruptlyDelBuf = 0;
                Driver.IGrab2.G2GetGrabStatus(image, Driver.IGrab2.TGrabInfoCMD.G2INFO_NumBuffersCorruptOnDelivery, out numCorruptlyDelBuf);
                debugText = "Lost images: " + numLostImages +
                    "\r\nLost images caused by locked buffers: " + numLostImagesBecauseBufferUnderrun +
                    "\r\nLost Triggers: " + numLostTriggers +
                    "\r\nCorrupt Buffers: " + numCorruptBuffers +
                    "\r\nCorruptly Delivered Buffer: " + numCorruptlyDelBuf + "\r\n";
                debugText += "\r\n";
            }


            if(_tLType == GenICamUtil.TL_TYPE.TL_GIGE_VISION) {
                debugText += "GigE-Vision settings can be changed using the GenICam Grid\r\n";

                long value = 0;
                // A null node or a zero handle means the node map lacks that feature, so its line
                // is omitted; using disposes each node after it is read.
                using(SharedNode node1 = GenICamUtil.GetNode(_nodeMapDataStream, "EnablePacketResend")) {
                    if(node1 != null && node1.Handle != IntPtr.Zero) {
                        GenApi.NGetAsInteger(node1, out value);
						debugText += "Packet Resend is: ";
                        // Any nonzero value counts as enabled.
                        if(value == 0) {
							debugText += "disabled\r\n";
                        } else {
							debugText += "enabled\r\n";
                        }
                    }
                }

                using(SharedNode node2 = GenICamUtil.GetNode(_nodeMapDataStream, "GevSCPD")) {
                    if(node2 != null && node2.Handle != IntPtr.Zero) {
                        GenApi.NGetAsInteger(node2, out value);
						debugText += "Inter Packet Delay is: " + value + "\r\n" +
							"For multi-camera system or if you use switches you should use a value of at least 50.\r\n";
                    }
                }

                using(SharedNode node3 = GenICamUtil.GetNode(_nodeMapDevice, "GevSCPSPacketSize")) {
                    if(node3 != null && node3.Handle != IntPtr.Zero) {
                        GenApi.NGetAsInteger(node3, out value);
						debugText += "Packet Size is: " + value + "\r\n" +
							"Be aware not to select a packet size bigger then packet size of the NIC. 8192 is a good value.\r\n";
                    }
                }

                using(SharedNode node4 = GenICamUtil.GetNode(_nodeMapDevice, "NumOOOPacketsBeforeResend")) {
                    if(node4 != null && node4.Handle != IntPtr.Zero) {
                        GenApi.NGetAsInteger(node4, out value);
						debugText += "Number of Out Of Order Packets Before Resend is: " + value + "\r\n" +
							"Be aware to set a value of min. 200 for LAG configurations.\r\n";
                    }
                }

                ulong numPacketsMissing = 0;
                IntPtr dataRead = new IntPtr(8);
                // Uses the same 8-byte binary read pattern as the data stream handle in
                // axCVGrabber_ImageUpdated.
                Driver.IDeviceControl.DCBinaryCommand(image, Driver.IDeviceControl.DeviceCtrlCmd((int)DC_PARAM_GENICAM.DC_BUFFER_INFO_NUM_PACKETS_MISSING, Driver.IDeviceControl.DC_OPERATION.GET), IntPtr.Zero, 0, new IntPtr(&numPacketsMissing), ref dataRead);
				debugText += "Number of packets that have been missing: " + numPacketsMissing + "\r\n";
            }

			return debugText;
        }

        /// <summary>
        /// Toggles acquisition. Stopping takes _grab out and nulls it under the lock, then calls
        /// End after the lock is released, so End runs without holding _acquisitionMutex, which
        /// PrepareStatusText takes for every snapped image. The disabled buttons stay off until
        /// OnAcquisitionTerminated.
        /// </summary>
        private void btnGrab_Click(object sender, EventArgs e) {
            AsyncAcquisitionHandler grabToEnd = null;
            lock(_acquisitionMutex) {
                if(_grab != null) {
                    btnGrab.Enabled = false;
                    grabToEnd = _grab;
                    _grab = null;
                    btnGrabberProperties.Enabled = false;
                    tsddCameraPort.Enabled = false;
                } else {
    			    _grab = new AsyncAcquisitionHandler(new SharedImg(axCVDisp.Image));
                    // Handlers are attached and the FPS timer is reset before Begin, so the first
                    // snapped image is already counted.
                    _grab.ImageSnapped += OnImageSnapped;
                    _grab.AcquisitionTerminated += OnAcquisitionTerminated;
                    _fpsCamera.Reset();
			        _grab.Begin();
                }
            }
            if(grabToEnd != null) {
                grabToEnd.End();
            }
		}

		/// <summary>
		/// Re-enables exactly the three controls that the stop path in btnGrab_Click disabled.
		/// </summary>
		private void OnAcquisitionTerminated(object sender, EventArgs e) {
            btnGrabberProperties.Enabled = true;
            tsddCameraPort.Enabled = true;
            btnGrab.Enabled = true;
        }
	}
}
