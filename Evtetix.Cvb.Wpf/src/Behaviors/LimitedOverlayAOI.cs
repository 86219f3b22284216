namespace Evtetix.Cvb.Wpf.Behaviors
{
    using Overlays;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Attached behavior that keeps an ImageOverlay inside the image minus the RestrictedFringe
    /// margins. A non-default fringe installs property-change watchers that throw when an edge
    /// leaves the allowed area.
    /// </summary>
    public static class LimitedOverlayAOI
    {
        /// <summary>
        /// Helper class for providing a kind of dependency property to <see cref="Overlays.ImageOverlay"/> derivate types
        /// </summary>
        /// <remarks>
        /// Objects of this helper class are referenced with a weak reference but will release the strong
        /// referenced property notifier objects upon disposal.
        /// </remarks>
        private class PropertyNotifiers : IDisposable
        {
            /// <summary>
            /// These fields are strongly held by the dictionary value, while the overlay itself is
            /// keyed only weakly.
            /// </summary>
            public PropertyChangeNotifier OverlayXNotifier;
            public PropertyChangeNotifier OverlayYNotifier;
            public PropertyChangeNotifier OverlayWidthNotifier;
            public PropertyChangeNotifier OverlayHeightNotifier;
            public PropertyChangeNotifier LeftNotifier;
            public PropertyChangeNotifier TopNotifier;
            public PropertyChangeNotifier RightNotifier;
            public PropertyChangeNotifier BottomNotifier;


            public PropertyNotifiers(Overlays.ImageOverlay overlay)
            {
                OverlayXNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.OverlayXProperty);
                OverlayXNotifier.ValueChanged += OverlayLeftXNotifier_ValueChanged;

                OverlayYNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.OverlayYProperty);
                OverlayYNotifier.ValueChanged += OverlayTopYNotifier_ValueChanged;

                OverlayWidthNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.OverlayWidthProperty);
                OverlayWidthNotifier.ValueChanged += OverlayWidthNotifier_ValueChanged;

                OverlayHeightNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.OverlayHeightProperty);
                OverlayHeightNotifier.ValueChanged += OverlayHeightNotifier_ValueChanged;

                LeftNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.LeftProperty);
                LeftNotifier.ValueChanged += OverlayLeftXNotifier_ValueChanged;

                TopNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.TopProperty);
                TopNotifier.ValueChanged += OverlayTopYNotifier_ValueChanged;

                RightNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.RightProperty);
                RightNotifier.ValueChanged += RightNotifier_ValueChanged;

                BottomNotifier = new PropertyChangeNotifier(overlay, ImageOverlay.BottomProperty);
                BottomNotifier.ValueChanged += BottomNotifier_ValueChanged;
            }

            /// <summary>
            /// The finalizer releases nothing, because the notifiers may already be finalized. Only
            /// an explicit Dispose detaches them.
            /// </summary>
            ~PropertyNotifiers()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);

                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    OverlayXNotifier?.Dispose();

                    OverlayYNotifier?.Dispose();

                    OverlayWidthNotifier?.Dispose();

                    OverlayHeightNotifier?.Dispose();

                    LeftNotifier?.Dispose();

                    TopNotifier?.Dispose();

                    RightNotifier?.Dispose();

                    BottomNotifier?.Dispose();
                }
            }

            /// <summary>
            /// Shared by OverlayX and Left. Both are tested only against the left fringe in
            /// absolute image coordinates, so the left edge may lie exactly on the fringe. The
            /// exception is raised after the value has already changed.
            /// </summary>
            private static void OverlayLeftXNotifier_ValueChanged(object sender, PropertyValueChangedEventArgs<object> e)
            {
                var newValue = (double)e.NewValue;
                var notifier = sender as PropertyChangeNotifier;

                if (notifier?.PropertySource is Overlays.ImageOverlay overlay
                        && newValue < GetRestrictedFringe(overlay).Left)
                {
                    // Left changes also report "OverlayX" as the parameter name.
                    throw new ArgumentOutOfRangeException("OverlayX");
                }
            }

            private static void OverlayTopYNotifier_ValueChanged(object sender, PropertyValueChangedEventArgs<object> e)
            {
                var newValue = (double)e.NewValue;
                var notifier = sender as PropertyChangeNotifier;

                if (notifier?.PropertySource is Overlays.ImageOverlay overlay
                        && newValue < GetRestrictedFringe(overlay).Top)
                {
                    throw new ArgumentOutOfRangeException("OverlayY");
                }
            }

            private static void OverlayWidthNotifier_ValueChanged(object sender, PropertyValueChangedEventArgs<object> e)
            {
                if (!(sender is PropertyChangeNotifier notifier))
                {
                    return;
                }

                if (!(notifier.PropertySource is Overlays.ImageOverlay overlay))
                {
                    return;
                }

                // Unlike the left and top checks, the right-side checks use strict exclusion. An
                // overlay whose right edge equals the effective rect's Right throws, so the last
                // allowed right edge is Right minus epsilon.
                if (((double)e.NewValue + overlay.Left) >= GetEffectiveRect(overlay).Right)
                {
                    throw new ArgumentOutOfRangeException("OverlayWidth");
                }
            }

            private static void OverlayHeightNotifier_ValueChanged(object sender, PropertyValueChangedEventArgs<object> e)
            {
                if (!(sender is PropertyChangeNotifier notifier))
                {
                    return;
                }

                if (!(notifier.PropertySource is Overlays.ImageOverlay overlay))
                {
                    return;
                }

                if (((double)e.NewValue + overlay.Top) >= GetEffectiveRect(overlay).Bottom)
                {
                    throw new ArgumentOutOfRangeException("OverlayHeight");
                }
            }

            private static void RightNotifier_ValueChanged(object sender, PropertyValueChangedEventArgs<object> e)
            {
                if (!(sender is PropertyChangeNotifier notifier))
                {
                    return;
                }

                if (!(notifier.PropertySource is Overlays.ImageOverlay overlay))
                {
                    return;
                }

                // GetEffectiveRect returns an empty rect without a canvas image, so Right and
                // Bottom are 0 and any positive value throws until an image is present.
                if ((double)e.NewValue >= GetEffectiveRect(overlay).Right)
                {
                    throw new ArgumentOutOfRangeException("Right");
                }
            }

            private static void BottomNotifier_ValueChanged(object sender, PropertyValueChangedEventArgs<object> e)
            {
                if (!(sender is PropertyChangeNotifier notifier))
                {
                    return;
                }

                if (!(notifier.PropertySource is Overlays.ImageOverlay overlay))
                {
                    return;
                }

                if ((double)e.NewValue >= GetEffectiveRect(overlay).Bottom)
                {
                    throw new ArgumentOutOfRangeException("Bottom");
                }
            }
        }

        /// <summary>
        /// The dictionary of weak referenced <see cref="Overlays.ImageOverlay"/> derivate types and related property
        /// notifiers.
        /// </summary>
        private static readonly IDictionary<WeakReference, PropertyNotifiers>
            OverlayPropertyNotifiers = new Dictionary<WeakReference, PropertyNotifiers>();


        /// <summary>
        /// Identifies the RestrictedFringe attached property.
        /// </summary>
        public static readonly DependencyProperty RestrictedFringeProperty =
            DependencyProperty.RegisterAttached(
                "RestrictedFringe",
                typeof(Thickness),
                typeof(LimitedOverlayAOI),
                new PropertyMetadata(EmptyThickness, OnRestrictedFringeChanged));
        /// <summary>
        /// The default (all-zero) thickness means "unrestricted" and is the trigger for removing
        /// the watchers.
        /// </summary>
        private static readonly Thickness EmptyThickness = default;


        /// <summary>
        /// Gets the value of the attached RestrictedFringeProperty property from the specified object.
        /// </summary>
        /// <param name="overlay">
        /// The <see cref="Overlays.ImageOverlay"/> derivate type from which to get the effective
        /// <see cref="RestrictedFringeProperty"/> property value.
        /// </param>
        public static Thickness GetRestrictedFringe(Overlays.ImageOverlay overlay)
        {
            return (Thickness)overlay.GetValue(RestrictedFringeProperty);
        }

        /// <summary>
        /// Sets the value of the attached RestrictedFringeProperty property on the specified object.
        /// </summary>
        /// <param name="overlay">
        /// The <see cref="Overlays.ImageOverlay"/> derivate type on which to set <see cref="RestrictedFringeProperty"/>
        /// property value.
        /// </param>
        public static void SetRestrictedFringe(Overlays.ImageOverlay overlay, Thickness value)
        {
            overlay.SetValue(RestrictedFringeProperty, value);
        }

        /// <summary>
        /// Setting the fringe back to the default disposes and forgets the overlay's notifiers. Any
        /// other value creates them once, and later fringe changes reuse the existing watchers,
        /// which read the current fringe on each check.
        /// </summary>
        private static void OnRestrictedFringeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Overlays.ImageOverlay overlay))
            {
                return;
            }

            if (((Thickness)e.NewValue) == EmptyThickness)
            {
                var reference = FindReferenceFor(overlay);

                if (reference != null)
                {
                    OverlayPropertyNotifiers[reference].Dispose();
                    // Entries whose overlay was collected are only found by identity, so dead weak
                    // references are never purged here.
                    OverlayPropertyNotifiers.Remove(reference);
                }

                return;
            }

            if (ContainsNotifiers(overlay))
            {
                return;
            }

            // Register the property notifiers for the overlay
            OverlayPropertyNotifiers[new WeakReference(overlay)] = new PropertyNotifiers(overlay);
        }

        /// <summary>
        /// Gets the <see cref="Rect"/> representing the effective overlay working area as taked from the
        /// <see cref="RestrictedFringeProperty"/> attached property and the overlay's parent image size attributes.
        /// </summary>
        /// <param name="overlay">
        /// The <see cref="Overlays.ImageOverlay"/> derivate type containing the <see cref="RestrictedFringeProperty"/>
        /// attached property and the parent canvas to read the display image size from.
        /// </param>
        public static Rect GetEffectiveRect(Overlays.ImageOverlay overlay)
        {
            // The result is in image pixels. For example, a 640x480 image with fringe (10, 20, 30,
            // 40) gives Rect(10, 20, 600, 420). Without a canvas or image the result is the empty
            // default rect.
            if (overlay == null)
            {
                throw new ArgumentNullException(nameof(overlay));
            }

            if ((overlay.ParentDisplayCanvas == null)
                || (overlay.ParentDisplayCanvas.ImageSource == null))
            {
                return default;
            }

            var rect = new Rect(
                0,
                0,
                overlay.ParentDisplayCanvas.ImageSource.PixelWidth,
                overlay.ParentDisplayCanvas.ImageSource.PixelHeight
            );

            var fringe = GetRestrictedFringe(overlay);
            rect.X += fringe.Left;
            rect.Y += fringe.Top;
            // A fringe wider than the image would make Width negative, and the Rect setter throws
            // ArgumentException for negative sizes.
            rect.Width -= (fringe.Left + fringe.Right);
            rect.Height -= (fringe.Top + fringe.Bottom);

            return rect;
        }

        /// <summary>
        /// Helper method for determining the virtual rectangle that an <see cref="ImageOverlay"/> derivative might be
        /// restricted to.
        /// </summary>
        /// <param name="overlayToRestrict">
        /// The <see cref="ImageOverlay"/> derivate to determine the virtual dragging rectangle for.
        /// </param>
        /// <param name="boundsOverlay">
        /// The <see cref="ImageOverlay"/> derivate whose <see cref="ImageOverlay.OverlayXProperty"/>,
        /// <see cref="ImageOverlay.OverlayYProperty"/>, <see cref="ImageOverlay.OverlayWidthProperty"/>
        /// and <see cref="ImageOverlay.OverlayHeightProperty"/> describe the boun image content.
        /// </param>
        /// <param name="relative">
        /// When set <c>true</c> the generated thickness describes the relate distance to the threshold border.
        /// Otherwise when set <c>false</c> the numbers describing the distance of the overlay to the displayed
        /// image's borders.
        /// </param>
        public static void SetRestrictedFringeBasedOnOverlay(
            ImageOverlay overlayToRestrict,
            ImageOverlay boundsOverlay,
            bool relative = true)
        {
            // Do NOT convert into ExceptionHelper class method.
            if (overlayToRestrict == null)
            {
                throw new ArgumentNullException(nameof(overlayToRestrict));
            }

            // Do NOT convert into ExceptionHelper class method.
            if (boundsOverlay == null)
            {
                throw new ArgumentNullException(nameof(boundsOverlay));
            }

            // Do NOT convert into ExceptionHelper class method.
            if (boundsOverlay.ParentDisplayCanvas == null)
            {
                throw new InvalidOperationException("No parent canvas exists");
            }

            // Do NOT convert into ExceptionHelper class method.
            if (boundsOverlay.ParentDisplayCanvas.ImageSource == null)
            {
                throw new InvalidOperationException("No parent image source exists");
            }

            var image = boundsOverlay.ParentDisplayCanvas.ImageSource;

            // Absolute mode turns the bounds overlay into margins from each image edge. For
            // example, an overlay at Left 50 and Right 150 on a 640 wide image gives Left 50 and
            // Right 490.
            var thickness = new Thickness(
                boundsOverlay.Left,
                boundsOverlay.Top,
                image.PixelWidth - boundsOverlay.Right,
                image.PixelHeight - boundsOverlay.Bottom
            );

            // Relative mode moves the left and top margins onto the right and bottom, keeping the
            // same total width and height but anchoring the area at the origin.
            if (relative)
            {
                thickness.Right += thickness.Left;
                thickness.Left = 0;

                thickness.Bottom += thickness.Top;
                thickness.Top = 0;
            }

            SetRestrictedFringe(overlayToRestrict, thickness);
        }

        /// <summary>
        /// Indicates whether the dictionary of overlay-related property notifiers already contains notifiers for
        /// a special overlay type or not.
        /// </summary>
        /// <param name="overlay">
        /// The overlay to search for overlay-related notifier in the <see cref="OverlayPropertyNotifiers"/>.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/> value <c>true</c> when notifiers for the overlay to search for were found,
        /// otherwise <c>false</c>.
        /// </returns>
        private static bool ContainsNotifiers(Overlays.ImageOverlay overlay)
        {
            return FindReferenceFor(overlay) != null;
        }

        /// <summary>
        /// Finds the <see cref="WeakReference"/> in <see cref="OverlayPropertyNotifiers"/> that refers to the
        /// provided <see cref="Overlays.ImageOverlay"/> derivate type
        /// </summary>
        /// <param name="overlay">The <see cref="Overlays.ImageOverlay"/> derivate type to find within
        /// <see cref="OverlayPropertyNotifiers"/> reference collection.
        /// </param>
        private static WeakReference FindReferenceFor(Overlays.ImageOverlay overlay)
        {
            // A linear scan with identity comparison. Collected targets compare as null and never
            // match a live overlay.
            return OverlayPropertyNotifiers.Keys
                                           .FirstOrDefault(delegate (WeakReference r)
                                           {
                                               return r.Target == overlay;
                                           });
        }
    }
}
