/*
 * Implements a menu that slides in from the left over a blurred copy of another visual. The Visual
 * property feeds one brush that fills a blurred rectangle, and a second brush crops that rectangle
 * to MenuWidth to paint the backdrop; ArrangeOverride keeps both sized to the layout. Setting
 * State runs Show or Hide, which animate the content transform that MenuWidth installs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace UaidReader.ui.Controls
{
	public enum MenuState { Visible, Hidden }

	public partial class SlideMenu : UserControl
	{
		/// <summary>
		/// Backdrop brush: it paints the blurred rectangle cropped to its left MenuWidth strip.
		/// </summary>
		private readonly VisualBrush m_directVisualBrush;
		private readonly Rectangle m_surrogateVisual;
		/// <summary>
		/// Copies the bound Visual from its top-left corner into the blurred rectangle.
		/// </summary>
		private readonly VisualBrush m_surrogateVisualBrush;

		public static readonly DependencyProperty MenuWidthProperty =
			DependencyProperty.Register("MenuWidth", typeof(double), typeof(SlideMenu), new FrameworkPropertyMetadata((d, e) => ((SlideMenu)d).OnMenuWidthChanged(e)));

		public double MenuWidth {
			get { return (double)GetValue(MenuWidthProperty); }
			set { SetValue(MenuWidthProperty, value); }
		}

		private void OnMenuWidthChanged(DependencyPropertyChangedEventArgs e)
		{
			var value = e.NewValue as double?;
			// A fresh, unfrozen transform shifted left by the width, for example 320 gives X =
			// -320, which Show and Hide can animate; it replaces any running slide.
			if ( value != null ) ContentTransform = new TranslateTransform(-(double)value, 0);
		}

		public static readonly DependencyProperty StateProperty =
			DependencyProperty.Register("State", typeof(MenuState), typeof(SlideMenu), new FrameworkPropertyMetadata((d, e) => ((SlideMenu)d).OnStateChanged(e)));

		public MenuState State {
			get { return (MenuState)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		private void OnStateChanged(DependencyPropertyChangedEventArgs e)
		{
			// The property defaults to Visible, the first enum member, so the constructor's
			// assignment of Hidden is a real change and runs Hide.
			var value = e.NewValue as MenuState? ?? MenuState.Hidden;
			switch ( value ) {
			case MenuState.Visible: Show(); break;
			case MenuState.Hidden: Hide(); break;
			}
		}

		public static readonly DependencyProperty VisualProperty =
			DependencyProperty.Register("Visual", typeof(Visual), typeof(SlideMenu), new FrameworkPropertyMetadata(null, (d, e) => ((SlideMenu)d).OnVisualChanged(e)));

		public Visual Visual {
			get { return (Visual)GetValue(VisualProperty); }
			set { SetValue(VisualProperty, value); }
		}

		protected virtual void OnVisualChanged(DependencyPropertyChangedEventArgs e)
		{
			SetupVisual();
		}

		private void SetupVisual()
		{
			var element = Visual as FrameworkElement;
			// A null Visual, or one that is not a FrameworkElement, leaves the previous copy
			// painted.
			if ( element != null ) {
				m_surrogateVisualBrush.Visual = element;
				backdrop.Background = m_directVisualBrush; 
			}
		}

		/// <summary>
		/// For example, an 800 by 600 arrange with MenuWidth 320 copies and blurs an 800 by 600
		/// area and shows its left 320 by 600 strip.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			m_surrogateVisualBrush.Viewbox = new Rect { X = 0, Y = 0, Width = arrangeBounds.Width, Height = arrangeBounds.Height };
			m_surrogateVisual.Width = arrangeBounds.Width;
			m_surrogateVisual.Height = arrangeBounds.Height;

			m_directVisualBrush.Viewbox = new Rect { X = 0, Y = 0, Width = MenuWidth, Height = arrangeBounds.Height };

			return base.ArrangeOverride(arrangeBounds);
		}
	
		private void EnsureBrushSyncWithVisual() {
		}


		public static readonly DependencyProperty ItemsProperty =
			DependencyProperty.Register("Items", typeof(MenuItems), typeof(SlideMenu));

		public MenuItems Items { 
			get { return (MenuItems)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		public Transform ContentTransform {
			get { return MenuContent.RenderTransform; }
			set { MenuContent.RenderTransform = value; }
		}

		private void Show()
		{
			// BeginAnimation throws on a frozen transform, such as the default identity transform,
			// so the slide is skipped. With MenuWidth 320 it runs from -272 to 0 in 100 ms.
			if ( !ContentTransform.IsFrozen ) {
				var posAnimation = new DoubleAnimation {
					From = -MenuWidth * 0.85,
					To = 0,
					Duration = TimeSpan.FromMilliseconds(100)
				};
				ContentTransform.BeginAnimation(TranslateTransform.XProperty, posAnimation);
			}
			substrate.Width = new GridLength(int.MaxValue);
		}

		private void Hide()
		{
			if ( !ContentTransform.IsFrozen ) {
				// With no From, the slide starts at the current X, even midway through a Show.
				var posAnimation = new DoubleAnimation {
					To = -MenuWidth,
					Duration = TimeSpan.FromMilliseconds(100)
				};
				ContentTransform.BeginAnimation(TranslateTransform.XProperty, posAnimation);
			}
			substrate.Width = new GridLength(0);
		}

		public SlideMenu()
		{
			// Surrogate
			m_surrogateVisualBrush = new VisualBrush {
				ViewboxUnits = BrushMappingMode.Absolute,
				ViewportUnits = BrushMappingMode.RelativeToBoundingBox,
				AutoLayoutContent = false
			};

			// Aliased edges, caching and low-quality scaling trade detail for cheaper redraws of
			// the blur.
			RenderOptions.SetEdgeMode(m_surrogateVisualBrush, EdgeMode.Aliased);
			RenderOptions.SetCachingHint(m_surrogateVisualBrush, CachingHint.Cache);

			// These sizes and the Viewbox below are only initial; ArrangeOverride replaces them.
			m_surrogateVisual = new Rectangle {
				Fill = m_surrogateVisualBrush,
				Effect = new BlurEffect {
					Radius = 30
				},
				Width = 1024,
				Height = 640
			};

			// Then we cache the visual, to get the best performance out of it...
			RenderOptions.SetCachingHint(m_surrogateVisual, CachingHint.Cache);
			RenderOptions.SetBitmapScalingMode(m_surrogateVisual, BitmapScalingMode.LowQuality);

			// Direct
			m_directVisualBrush = new VisualBrush {
				Visual = m_surrogateVisual,
				Stretch = Stretch.None,
				ViewboxUnits = BrushMappingMode.Absolute,
				ViewportUnits = BrushMappingMode.RelativeToBoundingBox,
				AutoLayoutContent = false,
				Viewbox = new Rect { X = 0, Y = 0, Width = 320, Height = 640 }
			};

			RenderOptions.SetEdgeMode(m_directVisualBrush, EdgeMode.Aliased);
			RenderOptions.SetCachingHint(m_directVisualBrush, CachingHint.Cache);
			RenderOptions.SetBitmapScalingMode(m_directVisualBrush, BitmapScalingMode.LowQuality);

			DataContext = this;
			InitializeComponent();

			// This runs after InitializeComponent because Hide needs MenuContent and substrate.
			State = MenuState.Hidden;
		}
		private void OnShowClick(object sender, RoutedEventArgs e)
		{
			State = MenuState.Visible;
		}
		private void OnHideClick(object sender, RoutedEventArgs e)
		{
			State = MenuState.Hidden;
		}

		/// <summary>
		/// The menu hides and releases capture first; only a Button whose DataContext is a
		/// MenuButton then runs DoClick.
		/// </summary>
		private void OnMenuClick(object sender, RoutedEventArgs e)
		{ 
			State = MenuState.Hidden;
			ReleaseMouseCapture();
			var button = sender as Button;
			if ( button != null ) {
				var menuButton = button.DataContext as MenuButton;
				if ( menuButton != null ) menuButton.DoClick();
			}
		}

		/// <summary>
		/// Ends the whole application, not just this window.
		/// </summary>
		private void CloseButtonClick(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}
	}
}
