/*
 * User control that holds a SmallMeasureViewModel both as a dependency property, so XAML can bind
 * it, and as a CLR property backed by a field. Setting the dependency property runs the callback,
 * which copies the value into ViewModel; that setter writes the property back and raises
 * PropertyChanged.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;

namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
  /// <summary>
  ///   Interaktionslogik für SmallMeasureControl.xaml
  /// </summary>
  internal sealed partial class SmallMeasureControl : UserControl, System.ComponentModel.INotifyPropertyChanged
  {
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof (SmallMeasureViewModel), typeof (SmallMeasureControl), new PropertyMetadata(null, ViewModelPropertyChangedCallback));
    private SmallMeasureViewModel _viewModel;

    public SmallMeasureControl()
    {
      InitializeComponent();
    }

    public SmallMeasureViewModel ViewModel
    {
      get {return _viewModel;}
      internal set
      {
        _viewModel = value;
        // SetValue with the value already stored raises no change callback, so the round trip
        // started by the callback ends here.
        SetValue(ViewModelProperty, value);
        // An empty property name tells WPF bindings that every property may have changed.
        OnPropertyChanged(string.Empty);
      }
    }

    private static void ViewModelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      var measureAllControl = dependencyObject as SmallMeasureControl;
      if (measureAllControl == null)
        return;

      var result = dependencyPropertyChangedEventArgs.NewValue as SmallMeasureViewModel;
      // A null or non-SmallMeasureViewModel value is ignored, so ViewModel keeps its previous
      // model.
      if (result == null)
        return;

      measureAllControl.ViewModel = result;
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
  }
}
