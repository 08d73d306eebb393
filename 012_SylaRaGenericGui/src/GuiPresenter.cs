/*
 * Builds an editing form by reflection over whatever object is set as Model. Each public readable
 * and writable property without index parameters gets a label and an editor control. The editor is
 * chosen from the property's attributes or from its type. Each editor pairs the property with two
 * closures, one reading the control and one writing it, which keep the control-specific handling.
 * BuildForm fills the editors from the current values. Apply reads them back, converts each result
 * to the property type and sets it. ResetToDefault only changes the form, so Apply must follow for
 * the defaults to reach the Model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using SylaRa.GenericGui.Entities.Annotations;

namespace SylaRa.GenericGui
{
    /// <summary>
    /// Shows the public read/write properties of a configuration object as a form, one row a
    /// property: a check box, a text box or a selection list, as its UserInterfaceType attribute
    /// says. Edits stay in the form until Apply writes them back to the Model.
    /// </summary>
    public class GuiPresenter : UserControl
    {
        /// <summary>
        /// The search is ordinal and case-sensitive and uses the first occurrence. Everything after
        /// the marker becomes the shown label.
        /// </summary>
        private const string TitleMarker = ";TITLE=";

        private readonly Grid grid = new Grid { Margin = new Thickness(4) };
        /// <summary>
        /// This list follows the form rows one to one. Apply and ResetToDefault walk it, so they
        /// act only on the properties the form was last built for.
        /// </summary>
        private readonly List<PropertyEditor> editors = new List<PropertyEditor>();
        private object model;

        public GuiPresenter()
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Content = grid;
        }

        /// <summary>
        /// The object whose properties the form shows; setting it rebuilds the form from its
        /// current values.
        /// </summary>
        public object Model
        {
            get { return model; }
            set
            {
                // Setting the same object again also rebuilds the form, which drops any edits not
                // yet applied.
                model = value;
                BuildForm();
            }
        }

        /// <summary>
        /// Writes the values in the form back to the Model's properties.
        /// </summary>
        public void Apply()
        {
            // The properties are set one after another, so an exception from a converter or a
            // setter leaves the earlier properties already written.
            if (model == null) return;
            foreach (var editor in editors)
            {
                // ConvertTo turns what the editor holds (a bool, text or an option's Tag) into the
                // property's type.
                editor.Property.SetValue(model, ConvertTo(editor.Read(), editor.Property.PropertyType));
            }
        }

        /// <summary>
        /// Puts each property's DefaultValue attribute into the form; Apply writes them to the Model.
        /// </summary>
        public void ResetToDefault()
        {
            foreach (var editor in editors)
            {
                // Inherited attributes count. A property without one keeps what the form shows.
                var attr = editor.Property.GetCustomAttributes(typeof (DefaultValueAttribute), true)
                                 .FirstOrDefault() as DefaultValueAttribute;
                if (attr != null)
                {
                    editor.Write(attr.DefaultValue);
                }
            }
        }

        private void BuildForm()
        {
            // All three are cleared first, so the rows of a previous model never remain. A null
            // model leaves an empty form.
            editors.Clear();
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            if (model == null) return;

            // Indexers are left out because GetValue(model) without index arguments cannot read
            // them. The rows follow the order that reflection returns.
            var properties = model.GetType()
                                  .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                  .Where(property => property.CanRead && property.CanWrite
                                                     && property.GetIndexParameters().Length == 0);
            foreach (var property in properties)
            {
                var editor = CreateEditor(property);
                editor.Write(property.GetValue(model));
                editors.Add(editor);

                // The row index is the count taken before adding, so the first property lands in
                // row 0.
                var row = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // A space goes before each capital that follows a lower-case letter or a digit:
                // "BaudRate" becomes "Baud Rate" and "Com2Port" becomes "Com2 Port", but "URLPath"
                // stays as it is.
                var label = new Label { Content = Regex.Replace(property.Name, "(?<=[a-z0-9])(?=[A-Z])", " ") };
                Grid.SetRow(label, row);
                Grid.SetRow(editor.Control, row);
                Grid.SetColumn(editor.Control, 1);
                editor.Control.Margin = new Thickness(4, 2, 4, 2);
                grid.Children.Add(label);
                grid.Children.Add(editor.Control);
            }
        }

        private static PropertyEditor CreateEditor(PropertyInfo property)
        {
            var typeAttr = property.GetCustomAttributes(typeof (UserInterfaceTypeAttribute), true)
                                   .FirstOrDefault() as UserInterfaceTypeAttribute;
            // Without the attribute only bool properties get a check box. Numbers, enums and
            // everything else get a text box.
            var uiType = typeAttr != null
                             ? typeAttr.UiType
                             : property.PropertyType == typeof (bool) ? UserInterfaceTypes.Boolean : UserInterfaceTypes.Text;

            switch (uiType)
            {
                case UserInterfaceTypes.Boolean:
                    var checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                    // Read gives true only when checked, so an indeterminate state reads as false.
                    // Write checks the box only for a bool true, so null or any other type
                    // unchecks it.
                    return new PropertyEditor(property, checkBox,
                                              () => checkBox.IsChecked == true,
                                              value => checkBox.IsChecked = value is bool && (bool)value);
                case UserInterfaceTypes.Selectable:
                case UserInterfaceTypes.SelectableWithFreeEdit:
                    return CreateSelectEditor(property, uiType == UserInterfaceTypes.SelectableWithFreeEdit);
                // Any UiType not handled above also ends here as a text box.
                default:
                    var textBox = new TextBox();
                    // Null is written as empty text, so reading it back gives "" and not null.
                    return new PropertyEditor(property, textBox,
                                              () => textBox.Text,
                                              value => textBox.Text = Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// A selection list over the SelectOptions values; an option written "value;TITLE=label"
        /// shows the label and stands for the value. A value that no option holds is kept as it is
        /// until an option is picked (or typed, where free edit is allowed).
        /// </summary>
        private static PropertyEditor CreateSelectEditor(PropertyInfo property, bool freeEdit)
        {
            // A missing attribute or null Values leaves the list without options.
            var optionsAttr = property.GetCustomAttributes(typeof (SelectOptionsAttribute), true)
                                      .FirstOrDefault() as SelectOptionsAttribute;
            var comboBox = new ComboBox { IsEditable = freeEdit };
            foreach (var option in optionsAttr != null && optionsAttr.Values != null ? optionsAttr.Values : Enumerable.Empty<object>())
            {
                var text = Convert.ToString(option, CultureInfo.InvariantCulture) ?? string.Empty;
                var index = text.IndexOf(TitleMarker, StringComparison.Ordinal);
                // An unmarked option keeps its own object, with its type, as Tag. A marked
                // option's Tag is the string before the marker, which ConvertTo later converts to
                // the property type.
                comboBox.Items.Add(index < 0
                                       ? new ComboBoxItem { Content = text, Tag = option }
                                       : new ComboBoxItem { Content = text.Substring(index + TitleMarker.Length), Tag = text.Substring(0, index) });
            }

            // Each editor has its own captured variable. It holds a written value that no option
            // matches, so Read returns it unchanged and Apply writes back what was there.
            object unlisted = null;
            return new PropertyEditor(
                property, comboBox,
                () =>
                {
                    var item = comboBox.SelectedItem as ComboBoxItem;
                    if (item != null) return item.Tag;
                    // A selected option wins. Without one, a free-edit list returns the typed
                    // text, and a plain list returns the kept value.
                    return freeEdit ? comboBox.Text : unlisted;
                },
                value =>
                {
                    var text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    // Values and tags are compared as invariant text, so an int 9600 matches the
                    // option "9600" or the tag of "9600;TITLE=Fast".
                    var item = comboBox.Items.Cast<ComboBoxItem>()
                                       .FirstOrDefault(i => Convert.ToString(i.Tag, CultureInfo.InvariantCulture) == text);
                    // A match clears the kept value. No match keeps the value and clears the
                    // selection.
                    unlisted = item == null ? value : null;
                    comboBox.SelectedItem = item;
                    if (item == null && freeEdit) comboBox.Text = text;
                });
        }

        private static object ConvertTo(object value, Type type)
        {
            // Null and values already of the target type are passed through unchanged.
            if (value == null || type.IsInstanceOfType(value)) return value;
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            // Everything else goes through invariant text: the text "9600" becomes an int through
            // the type's converter, and a check box's true becomes "True" for a string property.
            return type == typeof (string) ? text : System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private class PropertyEditor
        {
            public PropertyEditor(PropertyInfo property, Control control, Func<object> read, Action<object> write)
            {
                Property = property;
                Control = control;
                Read = read;
                Write = write;
            }

            public PropertyInfo Property { get; private set; }

            public Control Control { get; private set; }

            public Func<object> Read { get; private set; }

            public Action<object> Write { get; private set; }
        }
    }
}
