using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SylaRa.WpfCore.Controls.Basic
{
    /// <summary>
    /// Draws the icon geometry stored under <see cref="ResourceName"/> (Resources/Icons.xaml),
    /// filled with <see cref="Fill"/> on the control's Background. Its template is in VectorImage.xaml.
    /// </summary>
    public class VectorImage : Control
    {
        public static readonly DependencyProperty ResourceNameProperty =
            DependencyProperty.Register("ResourceName", typeof(string), typeof(VectorImage),
                                        new PropertyMetadata(null, ResourceNameChanged));

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(VectorImage), new PropertyMetadata(Brushes.Black));

        private static readonly DependencyPropertyKey DataPropertyKey =
            DependencyProperty.RegisterReadOnly("Data", typeof(Geometry), typeof(VectorImage), new PropertyMetadata(null));

        public static readonly DependencyProperty DataProperty = DataPropertyKey.DependencyProperty;

        public VectorImage()
        {
            // Looked up again once in the tree, where the window's dictionaries are reachable too.
            Loaded += (sender, args) => UpdateData();
        }

        /// <summary>
        /// Key of the icon geometry.
        /// </summary>
        public string ResourceName
        {
            get { return (string)GetValue(ResourceNameProperty); }
            set { SetValue(ResourceNameProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// The geometry found under <see cref="ResourceName"/>, or null.
        /// </summary>
        public Geometry Data
        {
            get { return (Geometry)GetValue(DataProperty); }
        }

        private static void ResourceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VectorImage)d).UpdateData();
        }

        private void UpdateData()
        {
            var name = ResourceName;
            SetValue(DataPropertyKey, string.IsNullOrEmpty(name) ? null : TryFindResource(name) as Geometry);
        }
    }
}
