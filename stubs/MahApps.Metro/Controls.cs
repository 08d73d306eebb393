// Stand-in for the MahApps.Metro controls the program uses: plain WPF classes with the members
// the program sets, so its windows and pages run without the MahApps.Metro package.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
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
    /// A plain window with the glow brush the themed window draws its border with, and the
    /// flyouts it lays over its content.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty GlowBrushProperty =
            DependencyProperty.Register("GlowBrush", typeof(SolidColorBrush), typeof(MetroWindow),
                                        new PropertyMetadata(null, GlowBrushChanged));

        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register("Flyouts", typeof(FlyoutsControl), typeof(MetroWindow), new PropertyMetadata(null));

        public MetroWindow()
        {
            // Border, then the content with the flyouts over it in one cell.
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            var grid = new FrameworkElementFactory(typeof(Grid));
            var content = new FrameworkElementFactory(typeof(AdornerDecorator));
            content.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var flyouts = new FrameworkElementFactory(typeof(ContentPresenter));
            flyouts.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(FlyoutsProperty));
            grid.AppendChild(content);
            grid.AppendChild(flyouts);
            border.AppendChild(grid);
            Template = new ControlTemplate(typeof(MetroWindow)) { VisualTree = border };
        }

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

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
    /// A headered panel that belongs to one edge of a window, shown while it is open.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left, PositionChanged));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout), new PropertyMetadata(false, IsOpenChanged));

        public Flyout()
        {
            Background = SystemColors.WindowBrush;
            HorizontalAlignment = HorizontalAlignment.Left;
            Visibility = Visibility.Collapsed;
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        private static void PositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The flyout lies along its edge of the window.
            var flyout = (Flyout)d;
            var position = (Position)e.NewValue;
            flyout.HorizontalAlignment = position == Position.Left ? HorizontalAlignment.Left
                : position == Position.Right ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
            flyout.VerticalAlignment = position == Position.Top ? VerticalAlignment.Top
                : position == Position.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
        }

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Holds a window's flyouts, all in one cell over the window's content.
    /// </summary>
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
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
