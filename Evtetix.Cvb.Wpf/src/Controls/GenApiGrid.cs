/*
 * Hosts a Windows Forms GenApiGrid inside a WPF control and keeps four dependency properties in
 * step with it. OnApplyTemplate finds the native grid inside the template's WindowsFormsHost,
 * moves the SelectionChanged subscription to it and copies the current property values onto it.
 * After that, each property's change callback forwards the new value to the attached native grid,
 * and a selection made in the native grid flows back into SelectedNode. Until a template is
 * applied, values are only stored and wait for OnApplyTemplate to copy them over.
 */
#region Using directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Evtetix.Cvb.GenApi;

#endregion

namespace Evtetix.Cvb.Wpf.Controls {
	/// <summary>
	/// Converted to the Forms enum by a plain cast, so each member's underlying value (Beginner 0,
	/// Expert 1, Guru 2) is what reaches the native grid.
	/// </summary>
	public enum MaxVisibility {
		Beginner,
		Expert,
		Guru,
	}


	/// <summary>
	/// A easy to use reference implementation for the GenApiGrid control.
	/// </summary>
	public class GenApiGrid : System.Windows.Controls.Control {
		/// <summary>
		/// The template must give its WindowsFormsHost exactly this name, because OnApplyTemplate
		/// looks the host up by it.
		/// </summary>
		public const string PART_NativeGrid = "PART_NativeGrid";
		private Evtetix.Cvb.Forms.Controls.GenApiGrid _nativeGrid;


		#region Constructor

		static GenApiGrid() {
			// These lines are mandatory to make some controls (e.g. TextBox) work correctly with theming
			System.Windows.Forms.Application.EnableVisualStyles();

			// mandatory to overwrite the style key
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GenApiGrid), new FrameworkPropertyMetadata(typeof(GenApiGrid)));
		}

		#endregion

		#region Overrides

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// get the reference to the native grid
			Evtetix.Cvb.Forms.Controls.GenApiGrid nativeGrid =
				((GetTemplateChild(PART_NativeGrid) as WindowsFormsHost).Child as Evtetix.Cvb.Forms.Controls.GenApiGrid);

			// Check if exchange
			if (nativeGrid != _nativeGrid) {
				// Detaching the previous grid stops its selection changes from writing into this
				// control after the swap.
				if (_nativeGrid != null) {
					// Remove event handlers
					_nativeGrid.SelectionChanged -= NativeGrid_SelectionChanged;
				}
				if (nativeGrid != null) {
					// Add event handlers
					nativeGrid.SelectionChanged += NativeGrid_SelectionChanged;

					// Init customized settings
					nativeGrid.PollingEnabled = IsPollingEnabled;
					// The cast keeps the integer value, e.g. Expert (1) becomes the Forms member
					// whose value is 1.
					nativeGrid.MaxVisibility = (Forms.Controls.MaxVisibility)MaxVisibility;
					nativeGrid.NodeMap = NodeMap;
					nativeGrid.SelectedItem = null;
				}
				// This runs while _nativeGrid still points at the old grid, so if the value
				// actually changes, the callback clears the old grid's selection; the new grid was
				// already cleared above.
				SelectedNode = null;
				_nativeGrid = nativeGrid;
			}
		}

		#endregion

		#region Dependency Properties

		public static readonly DependencyProperty IsPollingEnabledProperty = DependencyProperty.Register("IsPollingEnabled",
			typeof(bool), typeof(GenApiGrid),
			new PropertyMetadata(true, IsPollingEnabled_Changed));
		public bool IsPollingEnabled {
			get { return (bool)GetValue(IsPollingEnabledProperty); }
			set { SetValue(IsPollingEnabledProperty, value); }
		}
		private static void IsPollingEnabled_Changed(DependencyObject d,
																								 DependencyPropertyChangedEventArgs e) {
			var grid = d as GenApiGrid;
			if (grid?._nativeGrid != null)
				grid._nativeGrid.PollingEnabled = (bool)e.NewValue;
		}


		public static readonly DependencyProperty MaxVisibilityProperty = DependencyProperty.Register("MaxVisibility",
			typeof(MaxVisibility), typeof(GenApiGrid),
			new PropertyMetadata(Wpf.Controls.MaxVisibility.Beginner, MaxVisibility_Changed));
		public MaxVisibility MaxVisibility {
			get { return (MaxVisibility)GetValue(MaxVisibilityProperty); }
			set { SetValue(MaxVisibilityProperty, value); }
		}
		private static void MaxVisibility_Changed(DependencyObject d,
																							DependencyPropertyChangedEventArgs e) {
			var grid = d as GenApiGrid;
			if (grid?._nativeGrid != null)
				grid._nativeGrid.MaxVisibility = (Forms.Controls.MaxVisibility)e.NewValue;
		}


		public static readonly DependencyProperty NodeMapProperty = DependencyProperty.Register("NodeMap",
			typeof(NodeMap), typeof(GenApiGrid),
			new PropertyMetadata(null, NodeMap_Changed));
		public NodeMap NodeMap {
			get { return (NodeMap)GetValue(NodeMapProperty); }
			set { SetValue(NodeMapProperty, value); }
		}
		private static void NodeMap_Changed(DependencyObject d,
																				DependencyPropertyChangedEventArgs e) {
			var grid = d as GenApiGrid;
			if (grid?._nativeGrid != null)
				grid._nativeGrid.NodeMap = (NodeMap)e.NewValue;
		}


		public static readonly DependencyProperty SelectedNodeProperty = DependencyProperty.Register("SelectedNode",
			typeof(Node), typeof(GenApiGrid),
			new PropertyMetadata(null, SelectedNode_Changed));
		public Node SelectedNode {
			get { return (Node)GetValue(SelectedNodeProperty); }
			set { SetValue(SelectedNodeProperty, value); }
		}
		/// <summary>
		/// A selection that starts in the native grid comes back here through
		/// NativeGrid_SelectionChanged; the round trip stops because WPF skips this callback when
		/// the new value equals the stored one.
		/// </summary>
		private static void SelectedNode_Changed(DependencyObject d,
																						 DependencyPropertyChangedEventArgs e) {
			var grid = d as GenApiGrid;
			if (grid?._nativeGrid != null)
				grid._nativeGrid.SelectedItem = (Node)e.NewValue;
		}

		#endregion

		#region Event Handlers

		private void NativeGrid_SelectionChanged(object sender, EventArgs e) {
			SelectedNode = _nativeGrid.SelectedItem;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Before a template is applied this returns an empty array rather than null; afterwards it
		/// copies the native grid's VisibleItems into a new array.
		/// </summary>
		public Node[] GetVisibleNodes() {
			if (_nativeGrid == null)
				return new Node[] { };

			return _nativeGrid.VisibleItems.ToArray();
		}

		#endregion
	}
}
