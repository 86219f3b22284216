/*
 * Opens an acquisition device through a file dialog, holds it in the Device dependency property
 * and runs continuous acquisition from a checkable grab menu item. Assigning Device disposes the
 * previous device and recomputes the read-only HasStream and NodeMaps properties from the new one.
 * Checking grab starts the stream and awaits results in a loop. Unchecking grab aborts a running
 * stream, and closing the window or taking a snapshot unchecks grab first.
 */
using Microsoft.Win32;
using Evtetix.Cvb;
using Evtetix.Cvb.Async;
using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Utilities;
using Evtetix.Cvb.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfGenICam
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The finalizer passes false, so it never reads or disposes the Device, which is a managed
        /// object.
        /// </summary>
        ~MainWindow() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            // An explicit Dispose has already released the device, so the finalizer is suppressed
            // and does not run again.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check covers the case where no device was ever opened.
                Device?.Dispose();
            }
        }

        /// <summary>
        /// Unchecking here raises MenuGrab_Unchecked, which aborts a running stream before the
        /// window closes.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e) => menuGrab.IsChecked = false;

        #region Device dependency property

        /// <summary>
        /// Identifies the <see cref="Device"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(
            "Device", typeof(Device), typeof(MainWindow), new PropertyMetadata(default(Device), new PropertyChangedCallback(Device_Changed)));

        /// <summary>
        /// Gets or sets the opened device.
        /// </summary>
        public Device Device
        {
            get => (Device)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }

        private static void Device_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a real change disposes the old device, so replacing Device releases the
            // previous one. HasStream and NodeMaps are then coerced again because they have no
            // setter and coercion is their only way to update.
            if (e.OldValue != e.NewValue)
            {
                (e.OldValue as Device)?.Dispose();
                d.CoerceValue(HasStreamProperty);
                d.CoerceValue(NodeMapsProperty);
            }
        }
        #endregion
        #region HasStream dependency property

        /// <summary>
        /// The key stays private, so HasStream changes only through coercion. Its default is false.
        /// </summary>
        private static readonly DependencyPropertyKey HasStreamPropertyKey = DependencyProperty.RegisterReadOnly(
             "HasStream", typeof(bool), typeof(MainWindow), new PropertyMetadata(false, null, HasStream_Coerce));

        /// <summary>
        /// Identifies the <see cref="HasStream"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasStreamProperty = HasStreamPropertyKey.DependencyProperty;

        /// <summary>
        /// Returns whether the Device has a stream interface.
        /// </summary>
        public bool HasStream => (bool)GetValue(HasStreamProperty);

        /// <summary>
        /// With no device, null?.Stream is null, so the result is false. The result is true only
        /// when a device with a stream is set.
        /// </summary>
        private static object HasStream_Coerce(DependencyObject d, object baseValue) => ((Device)d.GetValue(DeviceProperty))?.Stream != null;
        #endregion
        #region NodeMaps dependency property

        private static readonly DependencyPropertyKey NodeMapsPropertyKey = DependencyProperty.RegisterReadOnly(
             "NodeMaps", typeof(IDictionary<string, NodeMap>), typeof(MainWindow), new PropertyMetadata(null, null, NodeMaps_Coerce));

        /// <summary>
        /// Identifies the <see cref="NodeMaps"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NodeMapsProperty = NodeMapsPropertyKey.DependencyProperty;

        /// <summary>
        /// Returns the NodeMaps of the Device, or null if it has none.
        /// </summary>
        public IDictionary<string, NodeMap> NodeMaps => (IDictionary<string, NodeMap>)GetValue(NodeMapsProperty);

        private static object NodeMaps_Coerce(DependencyObject d, object baseValue)
        {
            var device = (Device)d.GetValue(DeviceProperty);
            // The lifted comparison null > 0 is false, so NodeMaps is null both when there is no
            // device and when its map collection is empty.
            if (device?.NodeMaps.Count > 0)
                return device.NodeMaps;
            return null;
        }
        #endregion

        private void MenuOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var device = FileDialogs.LoadByDialog(path => DeviceFactory.Open(path, AcquisitionStack.PreferVin), "Video Interface Drivers (*.vin)|*.vin");
                // A null result means nothing was opened, and Device is left unchanged.
                if (device is null)
                {
                    return;
                }
                // A device with no node maps is disposed here rather than assigned, so this path
                // never stores such a device.
                if (device.NodeMaps.Count == 0)
                {
                    MessageBox.Show(this, "Loaded " + Path.GetFileName(device.ResourceLocator) + " has no GenApi NodeMaps",
                        "Insufficient Interfaces", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    device.Dispose();
                    return;
                }
                // Through Device_Changed, this assignment disposes the previous device and coerces
                // NodeMaps to the new device's maps, which the next lines read.
                Device = device;
                // Switch to the "Device" NodeMap if available
                if (NodeMaps.Keys.Contains("Device"))
                    nodeMapComboBox.SelectedValue = NodeMaps["Device"];
                else
                    nodeMapComboBox.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error loading driver", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void MenuGrab_Checked(object sender, RoutedEventArgs e)
        {
            // The stream is started before the loop, and Open is disabled so the device cannot be
            // replaced while grabbing.
            Device.Stream.Start();
            menuOpen.IsEnabled = false;
            try
            {
                // IsChecked is tested between waits. An OperationCanceledException is treated as a
                // normal end of grabbing.
                while (menuGrab.IsChecked)
                {
                    // Each awaited result is disposed at once and nothing is done with it.
                    using (await Device.Stream.WaitAsync())
                    {
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The finally block re-enables Open whichever way the loop ends.
                menuOpen.IsEnabled = true;
            }
        }

        private void MenuGrab_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecked can fire with no device, or with a stream that is not running, so Abort is
            // called only when the stream is running.
            if (Device?.Stream?.IsRunning == true)
            {
                Device.Stream.Abort();
            }
        }

        private void MenuSnap_Click(object sender, RoutedEventArgs e)
        {
            // Continuous grabbing is stopped before a single snapshot is requested.
            menuGrab.IsChecked = false;
            Device.Stream.GetSnapshot();
        }
    }
}
