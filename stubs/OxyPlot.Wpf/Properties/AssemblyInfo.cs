// Stand-in for the OxyPlot.Wpf package (not served by any registry here): XAML namespace of the plain plot control.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
[assembly: XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]
