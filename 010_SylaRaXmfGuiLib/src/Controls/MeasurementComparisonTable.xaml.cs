/*
 * Draws a side-by-side comparison of measurements in three WPF grids: Table holds one 150-unit
 * column per measurement, Header holds the row labels and action icons, and Last holds one column
 * per statistics item. The view model's RebuildTable event, or a new ViewModel, triggers
 * RebuildTable, which clears everything and runs FillTable. FillTable walks each measurement's
 * values by falling significance, then its series. It assigns rows through the shared _rowIndex
 * map, so equal names line up in one row across all three grids. Icons and check boxes send their
 * column index to view-model commands, and the caption text boxes send renames back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SylaRa.Core.Commands;
using SylaRa.Core.Extensions;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Controls;
using SylaRa.WpfCore.Controls.Basic;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.GuiLib.Controls
{
    /// <summary>
    /// Interaction logic for MeasurementComparisonTable.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "TemplateIsNotCompileTimeConstantProblem")]
    internal partial class MeasurementComparisonTable : IDestroyableUserControl
    {
        /// <summary>
        /// Identifies the ViewModel dependency property.
        /// </summary>
        public static readonly DependencyProperty
            ViewModelProperty = DependencyProperty.Register("ViewModel", typeof (MeasurementComparisonTableViewModel), typeof (MeasurementComparisonTable), new PropertyMetadata(null, ViewModelChangedCallback));

        /// <summary>
        /// Height of every row except row 0, which uses _captionHeight; FillStatistics uses both so
        /// its rows line up with Table and Header.
        /// </summary>
        private const int _rowHeight = 16;
        private const int _captionHeight = 20;
        private const int _measureActionIconSize = 16;

        /// <summary>
        /// The light and dark brushes are low-alpha overlays that alternate by row parity (even
        /// rows light). _middleBrush shades every odd statistics column, and _referenceBrush marks
        /// the reference column and highlighted graph icons.
        /// </summary>
        private readonly SolidColorBrush _darkBrush = new SolidColorBrush(new Color { A = 16, R = 0, G = 0, B = 0 });
        /// <summary>
        /// Caption text boxes with LostFocus and KeyDown handlers attached; ClearControls uses this
        /// list to detach them before the controls are dropped.
        /// </summary>
        private readonly List<InlineEditTextBox> _inlineTextBoxes = new List<InlineEditTextBox>();
        private readonly SolidColorBrush _lightBrush = new SolidColorBrush(new Color { A = 16, R = 255, G = 255, B = 255 });
        private readonly SolidColorBrush _middleBrush = new SolidColorBrush(new Color { A = 7, R = 0, G = 0, B = 0 });
        private readonly SolidColorBrush _referenceBrush = new SolidColorBrush(new Color { A = 160, R = 65, G = 177, B = 225 });
        /// <summary>
        /// One check box per measurement item, filled from row 0 of each column. CheckAll and
        /// DeleteAllChecked read only this map, not the visual tree.
        /// </summary>
        private readonly Dictionary<IMeasurementItem, CheckBox> _checkBoxMappig = new Dictionary<IMeasurementItem, CheckBox>();
        /// <summary>
        /// Graph icon per value name, created only for rows whose values can be compared;
        /// SelectedRowsChanged recolours these icons.
        /// </summary>
        private readonly Dictionary<string, VectorImage> _graphImageMappig = new Dictionary<string, VectorImage>();
        /// <summary>
        /// Maps a row label (value name or series title) to its grid row. A new label gets the
        /// current count as its row, so row 0 is the first value of the first measurement.
        /// </summary>
        private Dictionary<string, int> _rowIndex;
        private MeasurementComparisonTableViewModel _viewModel;
        /// <summary>
        /// Horizontal offset saved at the start of each RebuildTable, so AdjustView can restore it
        /// after the grid is rebuilt.
        /// </summary>
        private double _currentScroll;

        /// <summary>
        /// Creates a new instance of <see cref="MeasurementComparisonTable"/>.
        /// </summary>
        public MeasurementComparisonTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets/sets the ViewModel instance for this view.
        /// </summary>
        public MeasurementComparisonTableViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // Assigning the same instance returns here, which also ends the re-entry from
                // ViewModelChangedCallback after SetValue.
                if (_viewModel == value)
                    return;

                // Handlers are taken off the outgoing view model first, so its events no longer
                // rebuild this control.
                if (_viewModel != null)
                {
                    _viewModel.RebuildTable -= RebuildTable;
                    _viewModel.StatisticsAvailable -= StatisticsAvailable;
                    _viewModel.SelectedRowsChanged -= SelectedRowsChanged;
                }

                // _viewModel is set before the dependency property. The callback then re-enters
                // this setter and returns at the equality check, so handlers are attached only
                // once.
                _viewModel = value;
                SetValue(ViewModelProperty, value);

                if (_viewModel != null)
                {
                    _viewModel.RebuildTable += RebuildTable;
                    _viewModel.StatisticsAvailable += StatisticsAvailable;
                    _viewModel.SelectedRowsChanged += SelectedRowsChanged;
                    // Draws the table at once for the new view model rather than waiting for its
                    // first RebuildTable event.
                    RebuildTable();
                }
            }
        }


        /// <summary>
        /// Destroys all object resources.
        /// </summary>
        public void Destroy(DestroyReason reason, string details)
        {
            // Only detaches the event handlers; _viewModel and the drawn controls stay as they
            // are.
            if (_viewModel == null)
                return;

            _viewModel.RebuildTable -= RebuildTable;
            _viewModel.StatisticsAvailable -= StatisticsAvailable;
            _viewModel.SelectedRowsChanged -= SelectedRowsChanged;
        }

        /// <summary>
        /// Callback handler for ViewModel dependency property changes.
        /// </summary>
        private static void ViewModelChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Only non-null view models are passed to the setter. Setting the property to null
            // through binding leaves _viewModel and its handlers unchanged.
            var bar = dependencyObject as MeasurementComparisonTable;
            var viewModel = dependencyPropertyChangedEventArgs.NewValue as MeasurementComparisonTableViewModel;
            if (bar == null || viewModel == null)
                return;

            bar.ViewModel = viewModel;
        }

        /// <summary>
        /// Handles the notification that statistics are available.
        /// </summary>
        private void StatisticsAvailable(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Adjust view.
        /// </summary>
        private void AdjustView(bool keepScroll)
        {
            // With keepScroll, the offset saved by RebuildTable is restored; otherwise the view
            // jumps to the right end, where the last measurement column sits.
            if(keepScroll)
                TableScroll.ScrollToHorizontalOffset(_currentScroll);
            else
                TableScroll.ScrollToRightEnd();
        }

        /// <summary>
        /// Fills table.
        /// </summary>
        private void FillTable()
        {
            // Clears Table, Header, the lists and both mappings. _rowIndex is then replaced, so
            // row numbers always restart at 0 for each fill.
            ClearControls();

            _rowIndex = new Dictionary<string, int>();

            // Reference measurement whose values GetCompareImage uses for the up/down arrows; it
            // may be null, and then no arrows are drawn.
            IMeasurementItem comparisionItem = _viewModel.SelectedComparisonItem;

            int seriesCount = 0;
            for (int column = 0; column < ViewModel.Measurements.Count; column++)
            {
                IMeasurementItem item = ViewModel.Measurements[column];
                Table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                // Unknown values and values with negative significance get no cell. The rest go in
                // falling significance, so the first measurement's most significant value claims
                // row 0, the caption row.
                foreach (IMeasurementValue value in item.Values.Where(val => !val.UnknownValue && val.Significance >= 0).OrderByDescending(val => val.Significance))
                {
                    AddMeasurementCell(_rowIndex, value, item, column, comparisionItem);
                }

                foreach (MeasurementSeries measurementSeries in item.Series)
                {
                    // AddSeriesCell returns true only when the series title started a new row; the
                    // sum is added to the splitter row span below.
                    seriesCount += AddSeriesCell(_rowIndex, measurementSeries, column, comparisionItem) ? 1 : 0;
                }

                // Runs inside the column loop, so the statistics grid is cleared and redrawn each
                // time from the rows known at that point; the last pass sees every row.
                FillStatistics();
            }

            // One splitter per measurement column, aligned to the column's right edge so the user
            // can drag its width.
            for(int column = 0; column < Table.ColumnDefinitions.Count; column++)
            {
                GridSplitter splitter = new GridSplitter
                {
                    Width = 2,
                    Background = Brushes.DarkGray,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    ResizeDirection = GridResizeDirection.Columns
                };

                Table.Children.Add(splitter);
                Grid.SetColumn(splitter, column);
                Grid.SetRowSpan(splitter, _rowIndex.Count + seriesCount);
            }

            //put placeholder to allow nice grid layout
            Table.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(0)});
        }

        /// <summary>
        /// Clears all controls
        /// </summary>
        private void ClearControls()
        {
            foreach (InlineEditTextBox inlineTextBox in _inlineTextBoxes)
            {
                inlineTextBox.LostFocus -= CaptionTextBoxLostFocus;
                inlineTextBox.KeyDown -= CaptionTextBoxKeyDown;
            }

            _inlineTextBoxes.Clear();
            _checkBoxMappig.Clear();
            _graphImageMappig.Clear();

            Table.ColumnDefinitions.Clear();
            Table.RowDefinitions.Clear();
            Table.Children.Clear();

            Header.ColumnDefinitions.Clear();
            Header.RowDefinitions.Clear();
            Header.Children.Clear();
        }

        /// <summary>
        /// Fills all statistic controls.
        /// </summary>
        private void FillStatistics()
        {
            // Last is rebuilt from scratch on every call, so repeated calls from FillTable do not
            // pile up controls.
            ClearStatistics();

            // With one measurement or none, there is nothing to compare and the statistics area
            // stays empty.
            if (ViewModel.Measurements.Count <= 1)
                return;

            int index = 0;
            // Statistics items are addressed by negative indices: item index i sends -i-1 as its
            // command parameter. Example: SelectedComparisonIndex -1 gives referenceIndex 0, so
            // the first statistics item gets the star, and its icons send -1.
            int referenceIndex = -_viewModel.SelectedComparisonIndex - 1; //starred measurement is reference measure
            var statistics = ViewModel.Statistics;

            foreach (IMeasurementItem statisticsItem in statistics)
            {
                Last.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
                Grid grid = new Grid();
                Grid.SetColumn(grid, index);

                TextBlock textBlock = new TextBlock
                {
                    Text = statisticsItem.Name,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Margin = new Thickness(6, 0, 6, 0)
                };
                grid.Children.Add(textBlock);
                Last.Children.Add(grid);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });

                // The reference item shows a plain star with no command; every other item gets an
                // icon that runs SetReferenceMeasurementCommand with its negative index.
                if (index == referenceIndex)
                {
                    VectorImage starIcon = CreateVectorImage(-index - 1, "appbar_star", _measureActionIconSize, null);
                    starIcon.Margin = new Thickness(0, 0, 1, 0);
                    Grid.SetColumn(starIcon, 1);
                    grid.Children.Add(starIcon);
                    grid.Background = _referenceBrush;
                }
                else
                {
                    VectorImage setReferenceIcon = CreateVectorImage(-index - 1, "appbar_base", _measureActionIconSize,
                        _viewModel.SetReferenceMeasurementCommand);
                    setReferenceIcon.Margin = new Thickness(0, 0, 1, 0);
                    Grid.SetColumn(setReferenceIcon, 1);
                    grid.Children.Add(setReferenceIcon);
                }

                index++;
            }

            //dummy borders and spacing
            bool firstRow = true;
            // Walks the labels in _rowIndex so each statistics row matches the Table and Header
            // row of the same name. Row 0 gets the caption height and, through the check below, no
            // background or values.
            foreach (KeyValuePair<string, int> currentRow in _rowIndex)
            {
                Last.RowDefinitions.Add(new RowDefinition { Height = new GridLength(firstRow ? _captionHeight : _rowHeight) });
                firstRow = false;

                if (currentRow.Value <= 0)
                    continue;

                //background color
                Grid grid = new Grid
                {
                    Background = currentRow.Value%2 == 0 ? _lightBrush : _darkBrush,
                };

                // The stripe spans all statistics columns added above, so the row is shaded the
                // same way as in Table.
                Grid.SetColumnSpan(grid, Last.ColumnDefinitions.Count);
                Grid.SetRow(grid, currentRow.Value);
                Last.Children.Add(grid);

                //column                
                int column = 0;
                foreach (IMeasurementItem item in statistics)
                {
                    // ReSharper disable once AccessToModifiedClosure
                    IMeasurementValue statisticsItemRow = item.Values.FirstOrDefault(val => val.Name == currentRow.Key);
                    // A statistics item without a value for this row leaves its column empty.
                    if (statisticsItemRow == null)
                    {
                        column++;
                        continue;
                    }

                    TextBlock textBlock = new TextBlock
                    {
                        Text = statisticsItemRow.DisplayValue,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                        Margin = new Thickness(6, 0, 4, 0)
                    };

                    Grid.SetRow(textBlock, currentRow.Value);
                    Grid.SetColumn(textBlock, column);
                    Last.Children.Add(textBlock);

                    // The column counter moves on for every statistics item, shown or skipped, so
                    // text stays under its own header.
                    column++;
                }
            }

            //columns splitters
            for (int index1 = 0; index1 < Last.ColumnDefinitions.Count; index1++)
            {
                // These are shading bands rather than GridSplitters: every odd column gets
                // _middleBrush, from row 1 downward.
                Grid gridSplitter = new Grid()
                {
                    Background = index1%2 == 0 ? Brushes.Transparent : _middleBrush
                };
                Grid.SetRow(gridSplitter, 1);
                // Math.Max keeps the span at least 1 when Last has only the caption row or none.
                Grid.SetRowSpan(gridSplitter, Math.Max(Last.RowDefinitions.Count - 1, 1));
                Grid.SetColumn(gridSplitter, index1);
                Last.Children.Add(gridSplitter);
            }
        }

        /// <summary>
        /// Clears statistics controls.
        /// </summary>
        private void ClearStatistics()
        {
            Last.Children.Clear();
            Last.ColumnDefinitions.Clear();
            Last.RowDefinitions.Clear();
        }

        /// <summary>
        /// Puts a "N points" cell for a series in the given column. The first time a title is seen,
        /// it also adds rows to Table, Header and Last plus a bold label in Header. Returns whether
        /// that new row was made.
        /// </summary>
        private bool AddSeriesCell(IDictionary<string, int> rowIndex, IMeasurementSeries measurementSeries, int column, IMeasurementItem compareItem)
        {
            Grid grid;

            int row;
            bool newRow = false;
            if (!rowIndex.TryGetValue(measurementSeries.Title, out row))
            {
                newRow = true;
                // New rows take the next free index, the same scheme AddMeasurementCell uses, so
                // series rows follow value rows that existed when the series was met.
                row = rowIndex.Count;
                rowIndex.Add(measurementSeries.Title, row);

                //create new grid row
                Table.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_rowHeight) });
                Header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_rowHeight) });
                Last.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_rowHeight) });

                //add measurement names
                grid = new Grid
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    Background = row%2 == 0 ? _lightBrush : _darkBrush,
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                Header.Children.Add(grid);
                Grid.SetRow(grid, row);
                Grid.SetColumn(grid, 0);

                TextBlock measurementName = new TextBlock
                {
                    Text = measurementSeries.Title,
                    Margin = new Thickness(0, 0, 5, 0),
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                Grid.SetColumn(measurementName, 1);
                grid.Children.Add(measurementName);

                // Only the first column adds the default graph icon, so the label cell gets it at
                // most once; its command receives 0.
                if (column <= 0)
                {
                    VectorImage showGraphIcon = CreateVectorImage(0, "appbar_graph_line", _measureActionIconSize, _viewModel.DefaultGraphCommand);
                    showGraphIcon.Margin = new Thickness(0, 0, 10, 0);
                    grid.Children.Add(showGraphIcon);
                }
            }

            grid = new Grid
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Background = row % 2 == 0 ? _lightBrush : _darkBrush,
            };

            Table.Children.Add(grid);
            Grid.SetRow(grid, row);
            Grid.SetColumn(grid, column);

            TextBlock textBlock = new TextBlock
            {
                Text = "{0} points".FormatInvariant(measurementSeries.Points.Count()),
                Margin = new Thickness(3, 0, 6, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };
            grid.Children.Add(textBlock);

            return newRow;
        }

        /// <summary>
        /// Puts one value into its row and column. On the first sight of a name it also builds that
        /// row's Header label. Row 0 is the caption row: Header gets the check, uncheck and delete
        /// icons, and each Table cell gets a check box, an editable caption and a reference star or
        /// button.
        /// </summary>
        private void AddMeasurementCell(IDictionary<string, int> rowIndex, IMeasurementValue value, IMeasurementItem item, int column, IMeasurementItem compareItem)
        {
            Grid grid;

            int row; int y =0;
            if (!rowIndex.TryGetValue(value.Name, out row))
            {
                row = rowIndex.Count;
                rowIndex.Add(value.Name, row);

                //create new grid row
                Table.RowDefinitions.Add(new RowDefinition { Height = new GridLength(row == 0 ? _captionHeight : _rowHeight) });
                Header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(row == 0 ? _captionHeight : _rowHeight) });

                //add measurement names
                grid = new Grid
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    Background = row % 2 == 0 ? _lightBrush : _darkBrush,
                };
                Header.Children.Add(grid);
                Grid.SetRow(grid, row);
                Grid.SetColumn(grid, 0); 

                // The three caption icons are set side by side through left margins: y goes from 0
                // to 20, giving margins 0, 20 and 40 for check, uncheck and delete.
                if (row <= 0)
                {
                    y = 0;
                    VectorImage selectAllCheckIcon = CreateVectorImage(0, "appbar_check", _measureActionIconSize, new DelegateCommand(o => CheckAll(true)));
                    selectAllCheckIcon.Cursor = Cursors.Hand;
                    selectAllCheckIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    grid.Children.Add(selectAllCheckIcon);

                    VectorImage selectAllUncheckIcon = CreateVectorImage(0, "appbar_close", _measureActionIconSize, new DelegateCommand(o => CheckAll(false)));
                    selectAllUncheckIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    selectAllUncheckIcon.Margin = new Thickness(y += _captionHeight, 0, 0, 0);
                    grid.Children.Add(selectAllUncheckIcon);

                    VectorImage deleteCheckedIcon = CreateVectorImage(0, "appbar_delete", _measureActionIconSize, new DelegateCommand(o => DeleteAllChecked()));
                    deleteCheckedIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    deleteCheckedIcon.Margin = new Thickness(y + _captionHeight, 0, 0, 0);
                    grid.Children.Add(deleteCheckedIcon);
                }
                else
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

                    TextBlock measurementName = new TextBlock
                    {
                        Text = value.Name,
                        Margin = new Thickness(0, 0, 5, 0),
                        FontWeight = FontWeights.Bold,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    Grid.SetColumn(measurementName, 1);
                    grid.Children.Add(measurementName);

                    // Only comparable values get a graph icon, stored by name for
                    // SelectedRowsChanged. The others indent their label by the icon width plus 10
                    // so the names still line up.
                    if (value.CompareOption != CompareOption.NoCompare)
                    {
                        VectorImage showGraphIcon = CreateVectorImage(0, "appbar_graph_line", _measureActionIconSize,
                            new DelegateCommand(context => _viewModel.CompareGraphCommand.Execute(value)));
                        _graphImageMappig.Add(value.Name, showGraphIcon);
                        showGraphIcon.Margin = new Thickness(0, 0, 10, 0);
                        grid.Children.Add(showGraphIcon);
                    }
                    else
                    {
                        measurementName.Margin = new Thickness(_measureActionIconSize + 10, 0, 0, 0);
                    }
                }
            }

            grid = new Grid
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Background = row%2 == 0 ? _lightBrush : _darkBrush,
            };

            // Row 0 cells use three columns: check box, caption text and the star or set-reference
            // icon in column 2.
            if (row == 0)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
                var checkBox = new CheckBox { Margin = new Thickness(1, 3, 0, 0) };
                // Adds the check box to the dictionary, which throws if the same item is added
                // twice between clears.
                AddCheckBoxMapping(item, checkBox);
                grid.Children.Add(checkBox);

                //add set reference icon
                StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 3, 0) };
                Grid.SetColumn(stackPanel, 2);
                grid.Children.Add(stackPanel);
                // The column equal to SelectedComparisonIndex is the reference: it shows a star
                // with no command and the reference brush; other columns get a button that sends
                // their column index.
                if (column == _viewModel.SelectedComparisonIndex)
                {
                    VectorImage starIcon = CreateVectorImage(column, "appbar_star", _measureActionIconSize, null);
                    stackPanel.Children.Add(starIcon);
                    grid.Background = _referenceBrush;
                }
                else
                {
                    VectorImage setReferenceIcon = CreateVectorImage(column, "appbar_base", _measureActionIconSize, _viewModel.SetReferenceMeasurementCommand);
                    stackPanel.Children.Add(setReferenceIcon);
                }
            }

            Table.Children.Add(grid);
            Grid.SetRow(grid, row);
            Grid.SetColumn(grid, column);

            // Only the caption row is editable; its Tag holds the value so CaptionTextBoxLostFocus
            // can find it again.
            FrameworkElement textControl = row == 0
                ? (FrameworkElement) new InlineEditTextBox {Text = value.DisplayValue, Tag = value}
                : new TextBlock
                {
                    Text = value.DisplayValue,
                    Margin = new Thickness(3, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Right
                };

            // Handlers are recorded in _inlineTextBoxes so ClearControls can detach them on the
            // next rebuild.
            if (row == 0)
            {
                textControl.LostFocus += CaptionTextBoxLostFocus;
                textControl.KeyDown += CaptionTextBoxKeyDown;
                _inlineTextBoxes.Add(textControl as InlineEditTextBox);
            }

            Grid.SetColumn(textControl, 1);
            grid.Children.Add(textControl);

            //show if the measure is greater or lower than reference
            if (column != _viewModel.SelectedComparisonIndex)
            {
                // Non-reference cells widen their right margin to 22 to make room for the 16-unit
                // arrow placed against the right edge.
                textControl.Margin = new Thickness(3, 0, 22, 0);

                VectorImage imgCompare = GetCompareImage(compareItem, value);
                if (imgCompare != null)
                {
                    imgCompare.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    imgCompare.Margin = new Thickness(0, 0, 3, 0);
                    grid.Children.Add(imgCompare);
                }
            }
        }

        private void AddCheckBoxMapping(IMeasurementItem item, CheckBox checkBox)
        {
            _checkBoxMappig.Add(item, checkBox);
        }

        private void CaptionTextBoxKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // Only Return commits the caption; it runs the same path as losing focus, so both end
            // in RenameMeasurement.
            if(keyEventArgs.Key != Key.Return)
                return;
            CaptionTextBoxLostFocus(sender, keyEventArgs);
        }

        private void CaptionTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            InlineEditTextBox textBox = sender as InlineEditTextBox;
            if (textBox == null)
                return;

            // Only the concrete MeasurementValue type can be edited here; any other Tag leaves the
            // text unsaved.
            MeasurementValue value = textBox.Tag as MeasurementValue;
            if (value == null)
                return;

            // The new text is written to the value first, then the owning measurement is found by
            // searching each measurement's Values for this instance.
            value.DisplayValue = textBox.Text;
            IMeasurementItem measurementItem = ViewModel.Measurements.FirstOrDefault(m => m.Values.Contains(value));
            if (measurementItem == null)
                return;

            ViewModel.RenameMeasurement(measurementItem, textBox.Text);
        }

        /// <summary>
        /// Builds a 70%-opaque black icon. With a command, a left click runs it with column as the
        /// parameter and the cursor is a hand. Without one, it is decoration with an arrow cursor.
        /// </summary>
        private VectorImage CreateVectorImage(int column, string iconName, int size, ICommand command)
        {
            var icon = new VectorImage
            {
                ResourceName = iconName,
                Fill = Brushes.Black,
                Width = size,
                Height = size,
                Cursor = command == null ? Cursors.Arrow : Cursors.Hand,
                Opacity = 0.7
            };

            if (command != null)
            {
                var item = new MouseBinding(command, new MouseGesture(MouseAction.LeftClick)) { CommandParameter = column };
                icon.InputBindings.Add(item);
            }

            return icon;
        }

        /// <summary>
        /// Returns an arrow comparing value with the reference item's value of the same name. It
        /// returns null when there is no reference, the value is NoCompare, the reference lacks the
        /// name, or the two values are not IComparable of the same runtime type.
        /// </summary>
        private static VectorImage GetCompareImage(IMeasurementItem compareItem, IMeasurementValue value)
        {
            if (compareItem == null)
                return null;

            IMeasurementValue compareValue = compareItem.Values.FirstOrDefault(val => val.Name == value.Name);
            if (value.CompareOption == CompareOption.NoCompare || compareValue == null)
                return null;

            IComparable first = compareValue.Value as IComparable;
            IComparable second = value.Value as IComparable;
            // The same-type check keeps CompareTo from seeing mixed types, such as an int against
            // a double, which IComparable implementations usually reject.
            if (first == null || second == null || first.GetType() != second.GetType())
                return null;

            VectorImage imgCompare = new VectorImage
            {
                Width = 16,
                Height = 16
            };

            // Up or down is measured against the reference. Green means the change went the
            // desired way: a rise is green only for CompareOption.LessIsBetter, and a fall only for
            // CompareOption.GreaterIsBetter.
            if (second.CompareTo(first) > 0)
            {
                // Example: reference 10 and value 12 gives an up arrow, green under LessIsBetter
                // and dark red otherwise. Value 8 gives a down arrow, green only under
                // GreaterIsBetter.
                imgCompare.ResourceName = "appbar_arrow_up";
                imgCompare.Fill = value.CompareOption == CompareOption.LessIsBetter ? Brushes.Green : Brushes.DarkRed;
            }
            else if (second.CompareTo(first) < 0)
            {
                imgCompare.ResourceName = "appbar_arrow_down";
                imgCompare.Fill = value.CompareOption == CompareOption.GreaterIsBetter ? Brushes.Green : Brushes.DarkRed;
            }
            else
            {
                // Equal values get a grey right arrow whatever the compare option.
                imgCompare.ResourceName = "appbar_arrow_right";
                imgCompare.Fill = Brushes.LightGray;
            }

            return imgCompare;
        }

        /// <summary>
        /// Call to refresh data.
        /// </summary>
        public void RebuildTable(object sender = null, bool keepScroll = false)
        {
            // The offset is read before the controls are cleared, since clearing changes the
            // scroll extent.
            _currentScroll = TableScroll.HorizontalOffset;
            ClearCheckBoxMapping();
            ClearStatistics();
            FillTable();
            AdjustView(keepScroll);
        }

        private void ClearCheckBoxMapping()
        {
            _checkBoxMappig.Clear();
        }

        private void CheckAll(bool isChecked)
        {
            _checkBoxMappig.ForEach(mapping => mapping.Value.IsChecked = isChecked);
        }

        private void DeleteAllChecked()
        {
            // Collects the positions of checked boxes in the mapping's enumeration order as a
            // comma list. Example: boxes 0 and 2 checked build ",0,2", and Substring(1) turns it
            // into "0,2".
            int i = -1;
            string checkedIdx = string.Empty;
            foreach (KeyValuePair<IMeasurementItem, CheckBox> checkBoxMap in _checkBoxMappig)
            {
                i++;
                // IsChecked is a nullable bool; only a definite true counts, so the indeterminate
                // state is treated as unchecked.
                if (checkBoxMap.Value.IsChecked != null && checkBoxMap.Value.IsChecked.Value)
                {
                    checkedIdx += "," + i;
                }
            }

            // Nothing checked means no command is run.
            if (string.IsNullOrEmpty(checkedIdx))
                return;
            checkedIdx = checkedIdx.Substring(1);
            ViewModel.DeleteMeasurementCommand.Execute(checkedIdx);
        }

        private void SelectedRowsChanged(object sender, IEnumerable<string> names)
        {
            // The names are copied once so Contains does not re-enumerate the source for every
            // icon.
            var ns = names.ToList();
            foreach (KeyValuePair<string, VectorImage> image in _graphImageMappig)
            {
                // Icons of selected rows get the reference brush as background; all others are
                // reset to transparent, so earlier highlights are cleared.
                image.Value.Background = ns.Contains(image.Key) ? _referenceBrush : Brushes.Transparent;
            }
        }
    }
}
