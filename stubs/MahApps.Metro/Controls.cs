// Stand-in for the MahApps.Metro controls the program uses: plain WPF classes with the members
// the program sets, so its windows and pages run without the MahApps.Metro package.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// The edge of a window a <see cref="Flyout"/> belongs to.
    /// </summary>
    public enum Position
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>
    /// A plain window with the glow brush the themed window draws its border with.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty GlowBrushProperty =
            DependencyProperty.Register("GlowBrush", typeof(SolidColorBrush), typeof(MetroWindow),
                                        new PropertyMetadata(null, GlowBrushChanged));

        public SolidColorBrush GlowBrush
        {
            get { return (SolidColorBrush)GetValue(GlowBrushProperty); }
            set { SetValue(GlowBrushProperty, value); }
        }

        private static void GlowBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Without the themed chrome the glow is shown as the window's border.
            var window = (MetroWindow)d;
            window.BorderBrush = e.NewValue as Brush;
            window.BorderThickness = new Thickness(e.NewValue == null ? 0 : 1);
        }
    }

    /// <summary>
    /// A headered panel that belongs to one edge of a window.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left));

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
    }

    /// <summary>
    /// A plain progress bar.
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
    }

    /// <summary>
    /// A busy indicator: an indeterminate progress bar that is shown only while active.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(false, IsActiveChanged));

        public ProgressRing()
        {
            IsIndeterminate = false;
            Visibility = Visibility.Collapsed;
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void IsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ring = (ProgressRing)d;
            var active = (bool)e.NewValue;
            ring.IsIndeterminate = active;
            ring.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
