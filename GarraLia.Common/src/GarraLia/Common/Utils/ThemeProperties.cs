/*
 * Declares attached dependency properties that XAML can set on elements to carry theme values:
 * brushes for fill, stroke and storage, image sources, and flags for exclusion, popup alignment
 * and graying disabled images. Each property has the static Get and Set pair that WPF needs to use
 * it as an attached property in markup. None registers a change callback, so setting one only
 * stores a value, and styles, templates or bindings that read it give it effect. The three brush
 * properties inherit down the element tree; the others do not.
 */
namespace GarraLia.Common.Utils
{
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Controls;

	public static class ThemeProperties
	{
		/// <summary>
		/// Inherits makes a value set on a container apply to every descendant that does not set
		/// its own, so one assignment near the root themes a whole subtree; the default is null,
		/// meaning no brush.
		/// </summary>
		public static readonly DependencyProperty ThemeFillProperty =
			DependencyProperty.RegisterAttached("ThemeFill", typeof(Brush), typeof(ThemeProperties),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Returns null when neither this object nor any ancestor has a value.
		/// </summary>
		public static Brush GetThemeFill(DependencyObject obj)
		{
			return (Brush)obj.GetValue(ThemeFillProperty);
		}

		public static void SetThemeFill(DependencyObject obj, Brush value)
		{
			obj.SetValue(ThemeFillProperty, value);
		}

		public static readonly DependencyProperty ThemeStrokeProperty =
			DependencyProperty.RegisterAttached("ThemeStroke", typeof(Brush), typeof(ThemeProperties),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static Brush GetThemeStroke(DependencyObject obj)
		{
			return (Brush)obj.GetValue(ThemeStrokeProperty);
		}

		public static void SetThemeStroke(DependencyObject obj, Brush value)
		{
			obj.SetValue(ThemeStrokeProperty, value);
		}

		/// <summary>
		/// Holds a string rather than an ImageSource, unlike ImageSourceSelected; no conversion
		/// happens here, and the value does not inherit.
		/// </summary>
		public static readonly DependencyProperty ImageSourceProperty =
			DependencyProperty.RegisterAttached("ImageSource", typeof(string), typeof(ThemeProperties), new UIPropertyMetadata(null));

		public static string GetImageSource(DependencyObject obj)
		{
			return (string)obj.GetValue(ImageSourceProperty);
		}

		public static void SetImageSource(DependencyObject obj, string value)
		{
			obj.SetValue(ImageSourceProperty, value);
		}

		public static readonly DependencyProperty ImageSourceSelectedProperty =
			DependencyProperty.RegisterAttached("ImageSourceSelected", typeof(ImageSource), typeof(ThemeProperties), new UIPropertyMetadata(null));

		public static ImageSource GetImageSourceSelected(DependencyObject obj)
		{
			return (ImageSource)obj.GetValue(ImageSourceSelectedProperty);
		}

		public static void SetImageSourceSelected(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(ImageSourceSelectedProperty, value);
		}

		/// <summary>
		/// A default of false means the unboxing cast in GetIsExcluded never meets null.
		/// </summary>
		public static readonly DependencyProperty IsExcludedProperty =
			DependencyProperty.RegisterAttached("IsExcluded", typeof(bool), typeof(ThemeProperties), new UIPropertyMetadata(false));

		public static bool GetIsExcluded(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsExcludedProperty);
		}

		public static void SetIsExcluded(DependencyObject obj, bool value)
		{
			obj.SetValue(IsExcludedProperty, value);
		}

		public static readonly DependencyProperty RightAlignedPopupProperty =
			DependencyProperty.RegisterAttached("RightAlignedPopup", typeof(bool), typeof(ThemeProperties), new UIPropertyMetadata(false));
		
		/// <summary>
		/// Taking ComboBox instead of DependencyObject lets XAML attach this property only to
		/// ComboBox elements.
		/// </summary>
		public static bool GetRightAlignedPopup(ComboBox obj)
		{
			return (bool)obj.GetValue(RightAlignedPopupProperty);
		}

		public static void SetRightAlignedPopup(ComboBox obj, bool value)
		{
			obj.SetValue(RightAlignedPopupProperty, value);
		}

		/// <summary>
		/// Inherits like the theme brushes, so a storage brush set on a panel reaches the elements
		/// inside it.
		/// </summary>
		public static readonly DependencyProperty StorageBrushProperty =
			DependencyProperty.RegisterAttached("StorageBrush", typeof(Brush), typeof(ThemeProperties), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static Brush GetStorageBrush(DependencyObject obj)
		{
			return (Brush)obj.GetValue(StorageBrushProperty);
		}

		public static void SetStorageBrush(DependencyObject obj, Brush value)
		{
			obj.SetValue(StorageBrushProperty, value);
		}

		public static readonly DependencyProperty GrayIfDisabledProperty =
			DependencyProperty.RegisterAttached("GrayIfDisabled", typeof(bool), typeof(ThemeProperties), new UIPropertyMetadata(false));

		/// <summary>
		/// The attribute lists the property for Image elements in design tools, and the Image
		/// parameters limit its use in markup to Image.
		/// </summary>
		[AttachedPropertyBrowsableForType(typeof(Image))]
		public static bool GetGrayIfDisabled(Image img)
		{
			return (bool)img.GetValue(GrayIfDisabledProperty);
		}

		public static void SetGrayIfDisabled(Image img, bool value)
		{
			img.SetValue(GrayIfDisabledProperty, value);
		}
	}
}
