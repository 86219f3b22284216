using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

//! The `.Adorners` namespace offers various adorners which can be used to customize the view of elements within the `.Controls.Display`.
namespace Evtetix.Cvb.Wpf.Adorners
{
	using Rect = System.Windows.Rect; // Evtetix.Cvb.Rect is a type of the enclosing namespace
	/// <summary>
	/// A flexible adorner class that can contain any
	/// <see cref="System.Windows.FrameworkElement"/> content.
	/// </summary>
	[ContentProperty("Content")]
	public class ContentAdorner : Adorner
	{
		public static readonly DependencyProperty ContentProperty;
		public static readonly DependencyProperty XProperty;
		public static readonly DependencyProperty YProperty;
		private static readonly DependencyPropertyKey HasContentKey;
		public static readonly DependencyProperty HasContentProperty;

		/// <summary>
		/// Keeps the single content element wired into both the logical and the visual tree, so it
		/// inherits resources and data context and is hit-tested and rendered as a child of this
		/// adorner.
		/// </summary>
		private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var adorner = d as ContentAdorner;
			if (adorner != null)
			{
				// The old content must be detached first, because a visual can have only one
				// parent and reattaching it elsewhere would throw otherwise.
				if (e.OldValue != null)
				{
					adorner.RemoveLogicalChild(e.OldValue);
					adorner.RemoveVisualChild(e.OldValue as Visual);
				}

				if (e.NewValue != null)
				{
					adorner.AddLogicalChild(e.NewValue);
					adorner.AddVisualChild(e.NewValue as Visual);
				}
			}

			// HasContent is read-only and only changes through coercion, so it has to be
			// re-coerced after every content change.
			d.CoerceValue(ContentAdorner.HasContentProperty);
		}

		/// <summary>
		/// This Content specifies the actual adorner content inside this
		/// ContentAdorner.
		/// </summary>
		[Bindable(true)]
		public FrameworkElement Content
		{
			get { return (FrameworkElement)GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		public double X
		{
			get { return (double)GetValue(XProperty); }
			set { SetValue(XProperty, value); }
		}

		public double Y
		{
			get { return (double)GetValue(YProperty); }
			set { SetValue(YProperty, value); }
		}

		/// <summary>
		/// The passed value is ignored; the result depends only on whether Content is set.
		/// </summary>
		private static object CoerceHasContent(DependencyObject d, object value)
		{
			return d.GetValue(ContentProperty) != null;
		}

		/// <summary>
		/// Tells if the ContentAdorner contains any actual content.
		/// </summary>
		public bool HasContent
		{
			get { return (bool)GetValue(HasContentProperty); }
		}

		/// <summary>
		/// Static constructor
		/// </summary>
		static ContentAdorner()
		{
			ContentProperty = DependencyProperty.Register("Content",
				typeof(FrameworkElement),
				typeof(ContentAdorner),
				new FrameworkPropertyMetadata(null,
				FrameworkPropertyMetadataOptions.AffectsMeasure |
				FrameworkPropertyMetadataOptions.AffectsArrange,
				OnContentChanged));

			XProperty = DependencyProperty.Register("X",
				typeof(double),
				typeof(ContentAdorner),
				new FrameworkPropertyMetadata((double)0,
				FrameworkPropertyMetadataOptions.AffectsArrange));
			YProperty = DependencyProperty.Register("Y",
				typeof(double),
				typeof(ContentAdorner),
				new FrameworkPropertyMetadata((double)0,
				FrameworkPropertyMetadataOptions.AffectsArrange));

			HasContentKey = DependencyProperty.RegisterReadOnly("HasContent",
				typeof(bool),
				typeof(ContentAdorner),
				new PropertyMetadata(false, null, CoerceHasContent));

			HasContentProperty = HasContentKey.DependencyProperty;
		}

		/// <summary>
		/// Constructor for the ContentAdorner.
		/// </summary>
		/// <param name="adornedElement">
		/// The UIElement to bind adorner to.
		/// </param>
		public ContentAdorner(UIElement adornedElement)
			: base(adornedElement)
		{
		}

		/// <summary>
		/// Constructor for the ContentAdorner.
		/// </summary>
		/// <param name="content">
		/// The UI content to add
		/// </param>
		/// <param name="adornedElement">
		/// The UIElement to bind adorner to.
		/// </param>
		public ContentAdorner(FrameworkElement content, UIElement adornedElement)
			: this(adornedElement)
		{
			Content = content;
		}

		/// <summary>
		/// The content is placed at (X, Y) and given the full final size; the size it actually took
		/// is reported back.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			if (HasContent)
			{
				FrameworkElement theContent = Content;
				theContent.Arrange(new Rect(new Point(X, Y), finalSize));

				return new Size(theContent.ActualWidth, theContent.ActualHeight);
			}
			else
			{
				return new Size();
			}
		}

		/// <summary>
		/// Only index 0 is valid, and only while content is present.
		/// </summary>
		protected override Visual GetVisualChild(int index)
		{
			if ((index < 0) || (index >= VisualChildrenCount))
			{
				throw new ArgumentOutOfRangeException("index");
			}

			return Content;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			if (HasContent)
			{
				FrameworkElement theContent = Content;
				theContent.Measure(constraint);
				return theContent.DesiredSize;
			}
			else
			{
				return new Size();
			}
		}

		protected override int VisualChildrenCount
		{
			get
			{
				if (HasContent)
					return 1;
				else
					return 0;
			}
		}
	}
}
