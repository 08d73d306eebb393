/*
 * Holds the options that CsvGenerator reads for CSV export. The attributes on each property give
 * the kind of input control, the default value and, for selectable properties, the allowed
 * choices.
 */
using SylaRa.GenericGui.Entities.Annotations;
using SylaRa.Xmf.Entities.Export;

namespace SylaRa.Xmf.Export.Text.Generators
{
    internal class CsvConfiguration : BaseExportConfiguration
    {
        [UserInterfaceType(UserInterfaceTypes.Boolean)]
        [DefaultValue(true)]
        public bool GenerateHeader { get; set; }

        [DefaultValue(true)]
        [UserInterfaceType(UserInterfaceTypes.Boolean)]
        public bool VerticalOrientation { get; set; }

        /// <summary>
        /// CsvGenerator uses only the first character of this string, and it rejects the
        /// configuration when the string is null or empty.
        /// </summary>
        [UserInterfaceType(UserInterfaceTypes.Selectable)]
        [DefaultValue("\t")]
        [SelectOptions("\t;TITLE=Tab character", ",", ";", " ;TITLE=Space character")]
        public string CellSeparator { get; set; }

        [DefaultValue(".")]
        [SelectOptions(".", ",")]
        [UserInterfaceType(UserInterfaceTypes.Selectable)]
        public string DecimalSeparator { get; set; }

        [UserInterfaceType(UserInterfaceTypes.Selectable)]
        [DefaultValue("")]
        [SelectOptions(",", ".")]
        public string ThousandsSeparator { get; set; }
    }
}
