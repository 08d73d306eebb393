/*
 * Shows the measurement results of a MainModel as an OxyPlot chart that can be redrawn as lines,
 * columns, stair steps, stems or a heatmap, and wires commands, speech words and comparison-table
 * events to those redraws. Every Show method records the chosen GraphType, clears the plot's
 * series and axes and rebuilds them from ResultModel.MeasurementItems, so RebuildGraph can redraw
 * the same kind of chart when the table asks. Each per-item series carries the item's
 * Identification in its Tag, which is how deletions and renames find the series to change. Destroy
 * detaches the handlers the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using SylaRa.Core.Commands;
using SylaRa.Core.Configuration;
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;
using SylaRa.Core.Models;
using SylaRa.WpfCore.SpeechControl;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.GuiLib.Controls;
using SylaRa.Xmf.MainLib;
using SylaRa.Xmf.MainLib.Measurement;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using LineSeries = OxyPlot.Series.LineSeries;
using ColumnSeries = OxyPlot.Series.BarSeries;
using ColumnItem = OxyPlot.Series.BarItem;

namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
  internal class MeasureResultViewModel : BaseViewModel
  {
    /// <summary>
    /// Read by RebuildGraph; GraphType.Lines and any value without its own case there are redrawn
    /// as lines.
    /// </summary>
    private GraphType _currentGraphType;
    private bool _showMarkers;
    private bool _showLegend = true;
    /// <summary>
    /// The constructor sets this to true through the field, so the setter's repaint never runs
    /// before the first chart exists.
    /// </summary>
    private bool _smoothSeries;
    public SmallMeasureViewModel SmallMeasureViewModel { get; private set; }
    public ICommand DiscardCommand { get; private set; }
    public ICommand RemoveAllCommand { get; private set; }
    public ICommand SimulateCommand { get; private set; }
    public ICommand HeatmapSeriesCommand { get; private set; }
    public ICommand LineSeriesCommand { get; private set; }
    public ICommand ColumnSeriesCommand { get; private set; }
    public ICommand StairStepSeriesCommand { get; private set; }
    public ICommand StemSeriesCommand { get; private set; }
    public MainModel ParentModel { get; private set; }
      public MeasurementResultModel ResultModel { get; private set; }
      public MeasureModel MeasureModel { get; private set; }
      public MeasurementComparisonTableViewModel TableViewModel { get; private set; }
    public ObservableCollection<string> RowGraphValueNames { get; private set; }
    public List<IMeasurementItem> MeasurementItems
    {
      get { return ResultModel.MeasurementItems; }
    }

    /// <summary>
    /// Switches spline smoothing on every series in the plot that is a LineSeries and repaints
    /// without recomputing data; the Show methods read the field again, so rebuilt charts keep the
    /// choice.
    /// </summary>
    public bool SmoothSeries
    {
      get { return _smoothSeries; }
      set
      {
        _smoothSeries = value;
        foreach (var lineSeries in PlotModel.Series.OfType<LineSeries>())
          lineSeries.InterpolationAlgorithm = _smoothSeries ? InterpolationAlgorithms.CanonicalSpline : null;
        PlotModel.InvalidatePlot(false);
      }
    }

    /// <summary>
    /// Switches circle markers on or off for the LineSeries already in the plot; rebuilt line and
    /// stair step charts read the field again.
    /// </summary>
    public bool ShowMarkers
    {
      get { return _showMarkers; }
      set
      {
        _showMarkers = value;
        foreach (var line in PlotModel.Series.OfType<LineSeries>())
          line.MarkerType = (_showMarkers ? MarkerType.Circle : MarkerType.None);
        PlotModel.InvalidatePlot(false);
      }
    }

    /// <summary>
    /// Shows or hides the single legend added in the constructor.
    /// </summary>
    public bool ShowLegend
    {
      get { return _showLegend; }
      set
      {
        _showLegend = value;
        PlotModel.IsLegendVisible = _showLegend;
        PlotModel.InvalidatePlot(false);
      }
    }

    public PlotModel PlotModel { get; private set; }

    /// <summary>
    /// Order matters here: PlotModel must exist before any Show method or property setter touches
    /// it, and TableViewModel must exist before ShowLineSeries, which reads its
    /// SelectedComparisonItem.
    /// </summary>
    public MeasureResultViewModel(MainModel model)
      : base(model)
    {
      ParentModel = model;
      ResultModel = ParentModel.MeasurementResultModel;
      MeasureModel = ParentModel.MeasureModel;
      Core.Settings.SetBoolean("ExtendedView", true, SettingsScope.User);
      ResultModel.MeasurementItemDeleted += MeasurementItemDeleted;

      Log.Advanced("Creating MeasureResultViewModel with {0} available measurements...".FormatInvariant(ResultModel.MeasurementItems.Count));
      PlotModel = new PlotModel {IsLegendVisible = _showLegend};
      // The legend sits outside the plot area at the top left, on white with alpha 200 of 255 so
      // the plot shows faintly through it.
      PlotModel.Legends.Add(new Legend
      {
        LegendPlacement = LegendPlacement.Outside,
        LegendPosition = LegendPosition.LeftTop,
        LegendMargin = 0,
        LegendBackground = OxyColor.FromAColor(200, OxyColors.White),
        LegendBorder = OxyColors.Black
      });

      _smoothSeries = true;

      HeatmapSeriesCommand = new DelegateCommand(ExecuteHeatmapSeriesCommand);
      LineSeriesCommand = new DelegateCommand(ExecuteLineSeriesCommand);
      ColumnSeriesCommand = new DelegateCommand(ExecuteColumnSeriesCommand);
      StairStepSeriesCommand = new DelegateCommand(ExecuteStairStepCommand);
      StemSeriesCommand = new DelegateCommand(ExecuteStemSeriesCommand);
      DiscardCommand = new DelegateCommand(ExecuteDiscardCommand);
      SimulateCommand = new DelegateCommand(ExecuteSimulateCommand);
      RemoveAllCommand = new DelegateCommand(ExecuteRemoveAllCommand);

      RowGraphValueNames = new ObservableCollection<string>();
      // Registers the words that SpeechReaderRecognized handles.
      SpeechReader.Add("simulate", "export", "import", "heatmap", "lines");
      SmallMeasureViewModel = new SmallMeasureViewModel(MeasureModel);

      MeasureModel.OnDataReceived += MeasurementResultsAvailable;

      TableViewModel = new MeasurementComparisonTableViewModel(ResultModel, this);
      TableViewModel.MeasurementRenamed += TableViewModelOnMeasurementRenamed;
      TableViewModel.RedrawGraph += TableViewModelRedrawGraph;

      SpeechReader.Recognized += SpeechReaderRecognized;
      // The first chart drawn is lines over all series of every item.
      ShowLineSeries();
    }

    /// <summary>
    /// Maps recognised words to the same actions as the buttons; export and import switch pages
    /// through the core SetPage command, and any other word is ignored.
    /// </summary>
    private void SpeechReaderRecognized(object sender, string word)
    {
      switch (word)
      {
        case "simulate":
          ExecuteSimulateCommand(null);
          return;
        case "heatmap":
          ExecuteHeatmapSeriesCommand(null);
          return;
        case "lines":
          ExecuteLineSeriesCommand(null);
          return;
        case "export":
          Core.Commands["Core.Models.PageModel.SetPage"].Execute("Export");
          return;
        case "import":
          Core.Commands["Core.Models.PageModel.SetPage"].Execute("Import");
          return;
      }
    }

    /// <summary>
    /// Redraws in the current chart type, so the rebuild picks up table state such as the selected
    /// item, which the line and stair step charts draw with stroke thickness 3.
    /// </summary>
    private void TableViewModelRedrawGraph(object sender, EventArgs e)
    {
      RebuildGraph();
    }

    private void RebuildGraph()
    {
      switch (_currentGraphType)
      {
        case GraphType.Columns:
          ShowColumnSeries();
          break;
        case GraphType.Heatmap:
          ShowHeatmapSeries();
          break;
        case GraphType.StairStep:
          ShowStairStepSeries();
          break;
        case GraphType.Stem:
          ShowStemSeries();
          break;
        default:
          ShowLineSeries();
          break;
      }
     
    }

    /// <summary>
    /// An item can own several series, all tagged with its Identification, so every match is
    /// removed; nothing is repainted when none match.
    /// </summary>
    private void MeasurementItemDeleted(object sender, IMeasurementItem item)
    {
      var splits = PlotModel.Series.Where(s => (s.Tag as string) == item.Identification).ToList();
      if (!splits.Any())
        return;

      foreach (var split in splits)
        PlotModel.Series.Remove(split);
      PlotModel.InvalidatePlot(true);
    }

    /// <summary>
    /// Titles come from the item name alone, so every series of the renamed item gets the same new
    /// title.
    /// </summary>
    private void TableViewModelOnMeasurementRenamed(object sender, IMeasurementItem measurementItem)
    {
      var renamedSeries = PlotModel.Series.Where(s => (s.Tag as string) == measurementItem.Identification).ToList();
      if (!renamedSeries.Any())
        return;
      foreach (var series in renamedSeries)
        series.Title = CreateSeriesTitle(measurementItem, measurementItem.Series.First());

      PlotModel.InvalidatePlot(false);
    }

    private void ExecuteRemoveAllCommand(object context)
    {
      ResultModel.Clear();
    }

    private void ExecuteSimulateCommand(object context)
    {
      var dialog = new SimulateItemSelectorDialog(MeasureModel);
      dialog.Show();
    }

    public event EventHandler ResetView;

    /// <summary>
    /// Detaches every handler the constructor attached, so the models, the table and the speech
    /// reader stop calling into this view model, and destroys both child view models.
    /// </summary>
    public override void Destroy(DestroyReason reason, string details)
    {
      ResultModel.MeasurementItemDeleted -= MeasurementItemDeleted;

      MeasureModel.OnDataReceived -= MeasurementResultsAvailable;
      SmallMeasureViewModel.Destroy();
      TableViewModel.MeasurementRenamed -= TableViewModelOnMeasurementRenamed;
      TableViewModel.RedrawGraph -= TableViewModelRedrawGraph;
      TableViewModel.Destroy(reason, details);
      SpeechReader.Recognized -= SpeechReaderRecognized;
    }

    public void ControlInitialized()
    {
      SmallMeasureViewModel.ControlInitialized();
    }

    /// <summary>
    /// Each data arrival resets the chart to lines over all series, whatever type was shown before.
    /// </summary>
    private void MeasurementResultsAvailable(object sender, MeasurementEventArgs measurementEventArgs)
    {
      LineSeriesCommand.Execute(null);
    }

    private void OnResetView()
    {
      var handler = ResetView;
      if (handler != null)
        handler(this, null);
    }

    /// <summary>
    /// Empties the item list directly, then returns to the Home page.
    /// </summary>
    private void ExecuteDiscardCommand(object o)
    {
      ResultModel.MeasurementItems.Clear();
      Core.Commands["Core.Models.PageModel.SetPage"].Execute("Home");
    }

    private void ExecuteStairStepCommand(object o)
    {
      ShowStairStepSeries();
    }

    private void ExecuteStemSeriesCommand(object o)
    {
      ShowStemSeries();
    }

    /// <summary>
    /// Same layout as the line chart but drawn as steps: the item selected in the comparison table
    /// gets stroke thickness 3, every other item 1. Clearing the axes lets OxyPlot supply default
    /// axes on the next render.
    /// </summary>
    private void ShowStairStepSeries()
    {
      _currentGraphType = GraphType.StairStep;

      PlotModel.Series.Clear();
      PlotModel.Axes.Clear();
      int size;
      foreach (var measureResultItem in ResultModel.MeasurementItems)
      {
        size = ReferenceEquals(measureResultItem, TableViewModel.SelectedComparisonItem) ? 3 : 1;
        foreach (var series in measureResultItem.Series)
        {
          var lineSeries = new StairStepSeries
          {
            StrokeThickness = size,
            InterpolationAlgorithm = _smoothSeries ? InterpolationAlgorithms.CanonicalSpline : null,
            MarkerType = (_showMarkers ? MarkerType.Circle : MarkerType.None),
            CanTrackerInterpolatePoints = false,
            Title = CreateSeriesTitle(measureResultItem, series)
          };
          var line = lineSeries;
          foreach (
            var point in
              series.Points.Select(
                seriesPoint => new DataPoint(seriesPoint.ValueX, seriesPoint.ValueY)))
          {
            line.Points.Add(point);
          }
          lineSeries.Tag = measureResultItem.Identification;

          PlotModel.Series.Add(lineSeries);
        }

      }

      PlotModel.InvalidatePlot(true);
    }

    /// <summary>
    /// Stems are built with circle markers and, unlike the line and stair step charts, without
    /// selection thickness or smoothing.
    /// </summary>
    private void ShowStemSeries()
    {
      _currentGraphType = GraphType.Stem;

      PlotModel.Series.Clear();
      PlotModel.Axes.Clear();

      foreach (var measureResultItem in ResultModel.MeasurementItems)
      {
        foreach (var series in measureResultItem.Series)
        {

          var stemSeries = new StemSeries
          {
            Title = CreateSeriesTitle(measureResultItem, series),
            MarkerType = MarkerType.Circle,
            CanTrackerInterpolatePoints = false
          };
          var line = stemSeries;
          foreach (
            var point in
              series.Points.Select(
                seriesPoint => new DataPoint(seriesPoint.ValueX, seriesPoint.ValueY)))
          {
            line.Points.Add(point);
          }
          stemSeries.Tag = measureResultItem.Identification;

          PlotModel.Series.Add(stemSeries);
        }
      }
      PlotModel.InvalidatePlot(true);
    }



    private void ExecuteColumnSeriesCommand(object context)
    {
      ShowColumnSeries(context as string);
    }

    private void ExecuteLineSeriesCommand(object context)
    {
      ShowLineSeries(context as string);
    }

    /// <summary>
    /// Clearing RowGraphValueNames drops the column value selection, so the next column command
    /// starts again from a single name.
    /// </summary>
    private void ExecuteHeatmapSeriesCommand(object o)
    {
      RowGraphValueNames.Clear();
      ShowHeatmapSeries();
    }

    private void ShowHeatmapSeries()
    {
      Log.Advanced("Showing heatmap series");
      _currentGraphType = GraphType.Heatmap;

      PlotModel.Series.Clear();
      PlotModel.Axes.Clear();
      // The colour axis maps each cell's Y value onto a 500-step Jet palette; values above the
      // axis range draw white and values below draw black.
      PlotModel.Axes.Add(new LinearColorAxis
      {
        Position = AxisPosition.Left,
        Palette = OxyPalettes.Jet(500),
        HighColor = OxyColors.White,
        LowColor = OxyColors.Black
      });

      // First pass finds the Y range over all points and counts the series, to split that range
      // into equal vertical bands.
      var min = double.MaxValue;
      var Max = double.MinValue;
      var count = 0;
      foreach (var measureResultItem in ResultModel.MeasurementItems)
      {
        foreach (var series in measureResultItem.Series)
        {
          count++;
          foreach (var seriesPoint in series.Points)
          {
            min = Math.Min(min, seriesPoint.ValueY);
            Max = Math.Max(Max, seriesPoint.ValueY);
          }
        }

      }
      // Example: Y values from 0 to 10 across 4 series give bands 2.5 high, so the second series
      // fills 2.5 to 5.
      var yoffset = (Max - min)/count;
      var offset = 0;
      foreach (var measureResultItem in ResultModel.MeasurementItems)
      {
        foreach (var measurementSeries in measureResultItem.Series)
        {
          // Data is points by one, so each series becomes a single row of cells stretched between
          // its first and last X value.
          var values = new double[measurementSeries.Points.Count(), 1];
          for (var i = 0; i < measurementSeries.Points.Count(); i++)
          {
            values[i, 0] = measurementSeries.Points.ElementAt(i).ValueY;
          }

          var heatMapSeries = new HeatMapSeries
          {
            CoordinateDefinition = HeatMapCoordinateDefinition.Edge,
            X0 = measurementSeries.Points.First().ValueX,
            X1 = measurementSeries.Points.Last().ValueX,
            Y0 = yoffset*offset,
            Y1 = yoffset*(offset + 1),
            Data = values,
            Title = CreateSeriesTitle(measureResultItem, measurementSeries)
          };
          heatMapSeries.Tag = measureResultItem.Identification;

          PlotModel.Series.Add(heatMapSeries);
          offset++;
        }
      }

      PlotModel.InvalidatePlot(true);
    }

    /// <summary>
    /// With no valueName, draws one line per series of every item; with a valueName, draws one line
    /// whose X is a running index and whose Y is that named value of each item that carries it.
    /// </summary>
    private void ShowLineSeries(string valueName = null)
    {
      Log.Advanced("Showing lines series with valueName {0}".FormatInvariant(valueName));

      RowGraphValueNames.Clear();
      var useAllSeriesPoints = string.IsNullOrEmpty(valueName);

      _currentGraphType = GraphType.Lines;

      PlotModel.Series.Clear();
      PlotModel.Axes.Clear();

      LineSeries masterLineSeries = null;
      if (!useAllSeriesPoints)
      {
        masterLineSeries = new LineSeries
        {
          InterpolationAlgorithm = _smoothSeries ? InterpolationAlgorithms.CanonicalSpline : null,
          MarkerType = (_showMarkers ? MarkerType.Circle : MarkerType.None),
          CanTrackerInterpolatePoints = false,
          Title = valueName
        };
        PlotModel.Series.Add(masterLineSeries);
      }

      var position = 0;
      foreach (var resultItem in ResultModel.MeasurementItems)
      {
        var size = ReferenceEquals(resultItem, TableViewModel.SelectedComparisonItem) ? 3 : 1;
        if (useAllSeriesPoints)
        {
          foreach (var series in resultItem.Series)
          {
            var line = new LineSeries
            {
              StrokeThickness = size,
              InterpolationAlgorithm = _smoothSeries ? InterpolationAlgorithms.CanonicalSpline : null,
              MarkerType = (_showMarkers ? MarkerType.Circle : MarkerType.None),
              CanTrackerInterpolatePoints = false,
              Title = CreateSeriesTitle(resultItem, series)
            };
            masterLineSeries = line;
            foreach (var point in series.Points.Select(seriesPoint => new DataPoint(seriesPoint.ValueX, seriesPoint.ValueY)))
            {
              masterLineSeries.Points.Add(point);
            }
            line.Tag = resultItem.Identification;

            PlotModel.Series.Add(line);
          }
          position++;
          continue;
        }

        // Example: items A, B and C where only A and C carry the value give points at X 0 and 1,
        // because position advances only when a point is added.
        var value = resultItem.Values.FirstOrDefault(val => val.Name == valueName);
        if (value == null)
          continue;

        // Values are read with the invariant culture here, unlike ValueToDouble in the column
        // chart.
        masterLineSeries.Points.Add(new DataPoint(position, Convert.ToDouble(value.Value, CultureInfo.InvariantCulture)));
        position++;
      }

      PlotModel.InvalidatePlot(true);
    }

    /// <summary>
    /// A valueName toggles membership in RowGraphValueNames; when the set ends up empty, the
    /// all-series line chart is drawn instead. Otherwise there is one bar series per selected name
    /// and one category per item.
    /// </summary>
    private void ShowColumnSeries(string valueName = null)
    {
      Log.Advanced("Showing column series");

      if (!string.IsNullOrEmpty(valueName))
      {
        if (RowGraphValueNames.Contains(valueName))
          RowGraphValueNames.Remove(valueName);
        else
          RowGraphValueNames.Add(valueName);
      }

      var useAllSeriesPoints = !RowGraphValueNames.Any();
      if(useAllSeriesPoints)
      {
        ShowLineSeries();
        return;
      }
      _currentGraphType = GraphType.Columns;

      PlotModel.Series.Clear();
      PlotModel.Axes.Clear();

      // Bars stand upright when the category axis lies at the bottom and the series name it as their Y axis.
      var categoryAxis = new CategoryAxis {Position = AxisPosition.Bottom, Key = "Category", GapWidth = 1.2};
      PlotModel.Axes.Add(categoryAxis);
      PlotModel.Axes.Add(new LinearAxis {Position = AxisPosition.Left, Key = "Value"});

      ColumnSeries masterSeries;
      if (!useAllSeriesPoints)
      {
        // Series are added in RowGraphValueNames order, which lets the loop below find a name's
        // series at the same index e.
        foreach (var name in RowGraphValueNames)
        {
          var columnSeries = new ColumnSeries {Title = name, XAxisKey = "Value", YAxisKey = "Category"};
          masterSeries = columnSeries;
          PlotModel.Series.Add(masterSeries);
        }
      }

      foreach (var measurementItem in ResultModel.MeasurementItems)
      {
        if (useAllSeriesPoints)
        {
          foreach (var series in measurementItem.Series)
          {
            var columnSeries = new ColumnSeries {Title = CreateSeriesTitle(measurementItem, series), LabelFormatString = "{0:0.00}"};
            masterSeries = columnSeries;
            foreach (
              var point in series.Points.Select(seriesPoint => new ColumnItem(seriesPoint.ValueY))
                )
            {
              masterSeries.Items.Add(point);
            }
            columnSeries.Tag = measurementItem.Identification;

            PlotModel.Series.Add(columnSeries);
          }
          continue;
        }
        // Every item adds a category label, even one that carries none of the selected values.
        categoryAxis.Labels.Add(measurementItem.Name);
        for (var e = 0; e < RowGraphValueNames.Count; e++)
        {
          var value = measurementItem.Values.FirstOrDefault(val => val.Name == RowGraphValueNames.ElementAt(e));
          if (value == null)
            continue;
          // A value that cannot be converted becomes 0 through ValueToDouble.
          var category = ValueToDouble(value.Value);
          var dataPoint = new ColumnItem(category);
          masterSeries = (ColumnSeries) PlotModel.Series.ElementAt(e);

          masterSeries.Items.Add(dataPoint);
        }
      }


      PlotModel.InvalidatePlot(true);
    }

    private static double ValueToDouble(object value)
    {
      try
      {
        return Convert.ToDouble(value);
      }
      catch (FormatException)
      {
        return 0.0;
      }
      catch (InvalidCastException)
      {
        return 0.0;
      }
      catch (OverflowException)
      {
        return 0.0;
      }
    }

    /// <summary>
    /// Only the item name is used, formatted with the invariant culture; the series argument does
    /// not change the title.
    /// </summary>
    private static string CreateSeriesTitle(IMeasurementItem item, IMeasurementSeries series)
    {
      return "{0}".FormatInvariant(item.Name);
    }
  }
}
