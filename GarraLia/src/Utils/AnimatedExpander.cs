/*
 * An Expander that animates its content open and closed by animating the ContentSize dependency
 * property, which the control's template can bind to. On expand, OnExpanded measures the content,
 * animates ContentSize up to the measured height or width depending on ExpandDirection, and calls
 * base.OnExpanded. OnCollapsed animates ContentSize back to zero and then calls base.OnCollapsed.
 * When the control loads, ExpandOnLoad opens it through the animated path. If it is already
 * expanded without that flag, ContentSize is set straight to the measured size so no animation
 * plays. For vertical expands, the ListBoxItem found when expanding is brought into view once the
 * animation finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GarraLia.Common.Utils.Extensions;
using ElreLin.Utils;


namespace ElreLin.Utils
{
    /// <summary>
    /// Custom animated expander control.
    /// </summary>
    public class AnimatedExpander : Expander
    {
        #region Dependency properties

        /// <summary>
        /// Default of 300 ms applies to both the expand and the collapse animations, because both
        /// read AnimationDuration each time they start.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(Duration), typeof(AnimatedExpander), new UIPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(300))));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that defines the size of the expanded content.
        /// </summary>
        public static readonly DependencyProperty ContentSizeProperty =
            DependencyProperty.Register("ContentSize", typeof(double), typeof(AnimatedExpander), new UIPropertyMetadata(0d));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that defines the source of the image displayed in the header.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(AnimatedExpander), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty IsMenuExpanderProperty =
            DependencyProperty.Register("IsMenuExpander", typeof(bool), typeof(AnimatedExpander), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        #region headerbrushproperty
        public static readonly DependencyProperty HeaderBrushProperty =
                    DependencyProperty.Register("HeaderBrush", typeof(Brush), typeof(AnimatedExpander), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        #endregion
        public static readonly DependencyProperty ItemForegroundBrushProperty =
            DependencyProperty.Register("ItemForegroundBrush", typeof(SolidColorBrush), typeof(AnimatedExpander), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty HeaderStyleProperty =
            DependencyProperty.Register("HeaderStyle", typeof(Style), typeof(AnimatedExpander), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ExpanderMenuHeaderStyleProperty =
            DependencyProperty.Register("ExpanderMenuHeaderStyle", typeof(Style), typeof(AnimatedExpander), new UIPropertyMetadata(null));

        /// <summary>
        /// The <see cref="DependencyProperty"/> that defines if the expander must be expanded when loaded.
        /// </summary>
        public static readonly DependencyProperty ExpandOnLoadProperty =
            DependencyProperty.Register("ExpandOnLoad", typeof(bool), typeof(AnimatedExpander), new UIPropertyMetadata(false));

        public static readonly DependencyProperty CanExpandProperty =
            DependencyProperty.Register("CanExpand", typeof(bool), typeof(AnimatedExpander), new UIPropertyMetadata(true));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(AnimatedExpander), new UIPropertyMetadata(default(CornerRadius)));
         #endregion
        /// <summary>
        /// Refreshed on every expand that has UIElement content and read only when a vertical
        /// expand animation completes, so it keeps whatever the last such expand found, including
        /// null.
        /// </summary>
        ListBoxItem _listBoxItem;

        static AnimatedExpander()
        {
            // Makes WPF look up the default style keyed by AnimatedExpander instead of inheriting
            // Expander's, so the template that consumes ContentSize must come from a style defined
            // for this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedExpander), new FrameworkPropertyMetadata(typeof(AnimatedExpander)));
        }

        public AnimatedExpander()
        {
            // Initial sizing is deferred to Loaded so that ExpandOnLoad, IsExpanded and the
            // content set from XAML are already in place when it runs.
            Loaded += AnimatedExpander_Loaded;
        }
      
        #region Properties
        public bool CanExpand
        {
            get { return (bool)GetValue(CanExpandProperty); }
            set { SetValue(CanExpandProperty, value); }
        }
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }


        /// <summary>
        /// Gets or sets the <see cref="Duration"/> of the expand/collapse animation.
        /// </summary>
        /// <value>The duration of the expand/collapse animation.</value>
        public Duration AnimationDuration
        {
            get { return (Duration)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        /// <summary>
        ///  Gets or sets value indicating whether the expander must be expand as soon as it's loaded.
        /// </summary>
        /// <value><c>True</c> if the expander must be expand when loaded, else <c>False</c>.</value>
        public bool ExpandOnLoad
        {
            get { return (bool)GetValue(ExpandOnLoadProperty); }
            set { SetValue(ExpandOnLoadProperty, value); }
        }

        public Style HeaderStyle
        {
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }
        public Style ExpanderMenuHeaderStyle
        {
            get { return (Style)GetValue(ExpanderMenuHeaderStyleProperty); }
            set { SetValue(ExpanderMenuHeaderStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the source of the image displayed in the header.
        /// </summary>
        /// <value>The source of the image displayed in the header.</value>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public bool IsMenuExpander
        {
            get { return (bool)GetValue(IsMenuExpanderProperty); }
            set { SetValue(IsMenuExpanderProperty, value); }
        }
        #region headerbrush
        public Brush HeaderBrush
        {
            get { return (Brush)GetValue(HeaderBrushProperty); }
            set { SetValue(HeaderBrushProperty, value); }
        }
        #endregion
        public SolidColorBrush ItemForegroundBrush
        {
            get { return (SolidColorBrush)GetValue(ItemForegroundBrushProperty); }
            set { SetValue(ItemForegroundBrushProperty, value); }
        }
        #endregion

        protected override void OnCollapsed()
        {
            // Animation happens only for UIElement content; other content such as a plain string
            // collapses through the base behaviour alone.
            UIElement content = Content as UIElement;
            if (content != null)
            {
                switch (ExpandDirection)
                {
                    case ExpandDirection.Down:
                    case ExpandDirection.Up:
                        // With acceleration and deceleration each at 0.5 the motion eases in and
                        // out, so with the default 300 ms it speeds up for 150 ms and slows down
                        // for the last 150 ms.
                        DoubleAnimation animHeight = new DoubleAnimation(0, AnimationDuration)
                        {
                            AccelerationRatio = 0.5,
                            DecelerationRatio = 0.5
                        };
                        // The animation gives only a To value, so it starts from ContentSize's
                        // current animated value, and a collapse that interrupts an expand shrinks
                        // from wherever the expand had reached.
                        BeginAnimation(ContentSizeProperty, animHeight);
                        break;
                    case ExpandDirection.Left:
                    case ExpandDirection.Right:
                        DoubleAnimation animWidth = new DoubleAnimation(0, AnimationDuration)
                        {
                            AccelerationRatio = 0.5,
                            DecelerationRatio = 0.5
                        };
                        BeginAnimation(ContentSizeProperty, animWidth);
                        break;
                    default:
                        break;
                }
            }
            // Base is called after the animation starts, so the Collapsed event is raised while
            // the content is still shrinking.
            base.OnCollapsed();
        }

        protected override void OnExpanded()
        {
            UIElement content = Content as UIElement;
            if (content != null)
            {
                // The ancestor search starts from the content rather than from the expander
                // itself.
                _listBoxItem = content.FindAncestor<ListBoxItem>();

                // Measuring against the expander's own MaxWidth and MaxHeight, which are infinite
                // by default, gives the content's natural size as the animation target.
                content.Measure(new Size(MaxWidth, MaxHeight));

                switch (ExpandDirection)
                {
                    case ExpandDirection.Down:
                    case ExpandDirection.Up:
                        Size desiredSize = content.DesiredSize;

                        DoubleAnimation animHeight = new DoubleAnimation(desiredSize.Height, AnimationDuration)
                        {
                            AccelerationRatio = 0.5,
                            DecelerationRatio = 0.5
                        };
                        // Only vertical expansion subscribes to Completed, so horizontal expands
                        // never scroll the ListBoxItem into view.
                        animHeight.Completed += (animHeight_Completed);
                        // Because a finished animation holds its end value by default, ContentSize
                        // stays at the measured size until the next collapse animation replaces
                        // it.
                        BeginAnimation(ContentSizeProperty, animHeight);
                        break;
                    case ExpandDirection.Left:
                    case ExpandDirection.Right:
                        DoubleAnimation animWidth = new DoubleAnimation(content.DesiredSize.Width, AnimationDuration)
                        {
                            AccelerationRatio = 0.5,
                            DecelerationRatio = 0.5
                        };
                        BeginAnimation(ContentSizeProperty, animWidth);
                        break;
                    default:
                        break;
                }
            }
            base.OnExpanded();
        }

        /// <summary>
        /// Runs once the height animation ends, so scrolling happens only after the content has
        /// reached its full size.
        /// </summary>
        void animHeight_Completed(object sender, EventArgs e)
        {
            if (_listBoxItem != null)
            {
                _listBoxItem.BringIntoView();
            }
        }

        void AnimatedExpander_Loaded(object sender, RoutedEventArgs e)
        {
            if (ExpandOnLoad)
            {
                // Setting IsExpanded runs OnExpanded when the value actually changes, so the
                // content opens with the normal animation.
                IsExpanded = true;
            }
            else
            {
                if (IsExpanded)
                {
                    UIElement content = Content as UIElement;
                    if (content != null)
                    {
                        // Same measurement as in OnExpanded, so a control that starts expanded
                        // gets the size it would have had after an animated expand.
                        content.Measure(new Size(MaxWidth, MaxHeight));
                        switch (ExpandDirection)
                        {
                            case ExpandDirection.Down:
                            case ExpandDirection.Up:
                                // A plain local value with no animation, so an expander that
                                // starts expanded appears fully open at once.
                                SetValue(ContentSizeProperty, content.DesiredSize.Height);
                                break;
                            case ExpandDirection.Left:
                            case ExpandDirection.Right:
                                SetValue(ContentSizeProperty, content.DesiredSize.Width);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}
