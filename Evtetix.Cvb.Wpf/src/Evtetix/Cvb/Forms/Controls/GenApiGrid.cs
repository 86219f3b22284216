#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Evtetix.Cvb.GenApi;

#endregion

namespace Evtetix.Cvb.Forms.Controls {
	/// <summary>
	/// Hosts the native GenApi grid window over a <see cref="GenApi.NodeMap"/>. Settings made before
	/// the window handle exists are kept and handed to the native grid once it is created.
	/// </summary>
	public class GenApiGrid : Control {
		private IntPtr _grid;
		private IntPtr _gridWindow;
		private NodeMap _nodeMap;
		private bool _pollingEnabled = true;
		private MaxVisibility _maxVisibility = MaxVisibility.Beginner;
		// Kept in a field so the delegate lives as long as the native registration.
		private GenApiGridLib.SelectionChangedCallback _selectionChangedCallback;
		private UIntPtr _selectionChangedID;

		public event EventHandler SelectionChanged;

		public NodeMap NodeMap {
			get { return _nodeMap; }
			set {
				_nodeMap = value;
				if (_grid != IntPtr.Zero)
					GenApiGridLib.SetNodeMap(_grid, value?.Handle ?? IntPtr.Zero);
			}
		}

		public bool PollingEnabled {
			get { return _pollingEnabled; }
			set {
				_pollingEnabled = value;
				if (_grid != IntPtr.Zero)
					GenApiGridLib.SetPollingEnabled(_grid, value);
			}
		}

		public MaxVisibility MaxVisibility {
			get { return _maxVisibility; }
			set {
				_maxVisibility = value;
				if (_grid != IntPtr.Zero)
					GenApiGridLib.SetMaxVisibility(_grid, (int)value);
			}
		}

		/// <summary>
		/// The selected node, or null when nothing is selected or no grid exists.
		/// </summary>
		public Node SelectedItem {
			get {
				int index;
				if (_grid == IntPtr.Zero || GenApiGridLib.GetSelectedNode(_grid, out index) < 0)
					return null;
				return NodeAt(index);
			}
			set {
				if (_grid == IntPtr.Zero)
					return;
				int index = -1;
				if (value != null && GenApiGridLib.FindIndexForNodeName(_grid, value.Name, out index) < 0)
					index = -1;
				GenApiGridLib.SetSelectedNode(_grid, index);
			}
		}

		/// <summary>
		/// The nodes the grid currently shows, in display order.
		/// </summary>
		public IEnumerable<Node> VisibleItems {
			get {
				int count;
				if (_grid == IntPtr.Zero || GenApiGridLib.GetNumNodes(_grid, out count) < 0)
					yield break;
				for (int i = 0; i < count; i++) {
					var node = NodeAt(i);
					if (node != null)
						yield return node;
				}
			}
		}

		private Node NodeAt(int index) {
			string name;
			Node node;
			if (_nodeMap == null || GenApiGridLib.GetNodeNameForIndex(_grid, index, out name) < 0)
				return null;
			return _nodeMap.TryGetValue(name, out node) ? node : null;
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);

			_grid = GenApiGridLib.CreateFromParent(Handle, 0, 0, Width, Height);
			if (_grid == IntPtr.Zero)
				return;
			GenApiGridLib.GetHwnd(_grid, out _gridWindow);
			_selectionChangedCallback = (nodeIndex, pPrivate) => SelectionChanged?.Invoke(this, EventArgs.Empty);
			GenApiGridLib.RegisterSelectionChanged(_grid, _selectionChangedCallback, IntPtr.Zero, out _selectionChangedID);

			GenApiGridLib.SetPollingEnabled(_grid, _pollingEnabled);
			GenApiGridLib.SetMaxVisibility(_grid, (int)_maxVisibility);
			GenApiGridLib.SetNodeMap(_grid, _nodeMap?.Handle ?? IntPtr.Zero);
		}

		protected override void OnHandleDestroyed(EventArgs e) {
			if (_grid != IntPtr.Zero) {
				GenApiGridLib.UnregisterSelectionChanged(_grid, _selectionChangedID);
				ImgLib.ReleaseObject(ref _grid);
				_grid = IntPtr.Zero;
				_gridWindow = IntPtr.Zero;
			}
			base.OnHandleDestroyed(e);
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			if (_gridWindow != IntPtr.Zero)
				GenApiGridLib.SetWindowPos(_gridWindow, IntPtr.Zero, 0, 0, Width, Height, SetWindowPosFlags.NoMove | SetWindowPosFlags.NoZOrder);
		}
	}
}
