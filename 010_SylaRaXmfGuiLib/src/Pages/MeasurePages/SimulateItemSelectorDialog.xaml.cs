/*
 * Dialog for choosing a simulation. It lists each property of SimulatorData, except Culture and
 * ResourceManager, as a numbered button that runs the XMF.Measure.StartSimulation command with the
 * property name as its parameter. The same numbers, plus "close", are registered with
 * SpeechReader, so saying a number starts that simulation and saying "close" shuts the window. The
 * recognition handler reads the number-to-name map that the constructor fills. DialogClosed
 * removes the speech registration and unhooks the handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SylaRa.WpfCore.SpeechControl;

namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
    /// <summary>
    /// Interaction logic for SimulateItemSelectorDialog.xaml
    /// </summary>
    partial class SimulateItemSelectorDialog : Window
    {
        public SimulateItemSelectorDialog(SylaRa.Core.Models.IBaseModel viewModel)
        {
            _viewModel = viewModel;

            InitializeComponent();

            // Includes instance and static, public and non-public properties. Culture and
            // ResourceManager are filtered out so they are not offered as simulations.
            var statics = typeof(Xmf.MainLib.Measurement.SimulatorData).GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(property => property.Name != "Culture" && property.Name != "ResourceManager");
            var items = statics.Select(propertyInfo => propertyInfo.Name).ToList();

            {
                var isFirst = true;
                var idNumber = 1;
                foreach (var file in items)
                {
                    // Ids start at 1 and follow list order. For example, the third property gets
                    // "3", and its button reads "3: " followed by the name with underscores shown
                    // as hyphens.
                    var index = (idNumber++).ToString(CultureInfo.InvariantCulture);
                    _mapping.Add(index, file);
                    // Only the first button gets a top border, so stacked buttons show a single
                    // line between them.
                    var button = new Button
                        {
                            Content = index + ": " + file.Replace('_', '-'),
                            Margin = new Thickness(0, 0, 0, 0),
                            BorderThickness = new Thickness(1, isFirst ? 1 : 0, 1, 1),
                            Padding = new Thickness(0, 2, 0, 2),
                            Command = viewModel.Core.Commands["XMF.Measure.StartSimulation"],
                            CommandParameter = file,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            Tag = index
                        };
                    SimulationFiles.Items.Add(button);
                    isFirst = false;
                }
                var keys = _mapping.Select(map => map.Key).ToList();
                keys.Add("close");
                // The returned id is kept so DialogClosed can remove exactly this set of keys.
                _speechId = SpeechReader.Add(keys);
                SpeechReader.Recognized += SpeechReaderRecognized;
            }
        }

        private void SpeechReaderRecognized(object sender, string word)
        {
            if (word == "close")
            {
                Close();
                return;
            }

            // A missed lookup yields a default pair whose Key is null, and the next line rejects
            // it.
            var mapped = _mapping.FirstOrDefault(map => map.Key == word);
            if (string.IsNullOrEmpty(mapped.Key)) return;

            // Runs the same command as the matching button, with the mapped property name.
            _viewModel.Core.Commands["XMF.Measure.StartSimulation"].Execute(mapped.Value);
        }

        private readonly Dictionary<string, string> _mapping = new Dictionary<string, string>(); 
        private readonly string _speechId;
        private readonly SylaRa.Core.Models.IBaseModel _viewModel;

        private void DialogClosed(object sender, EventArgs e)
        {
            SpeechReader.Remove(_speechId);
            SpeechReader.Recognized -= SpeechReaderRecognized;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
