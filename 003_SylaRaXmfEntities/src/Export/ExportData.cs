/*
 * Describes one export job: the target file name, its format, a plot image file, and the
 * measurement and statistics items. ExportData lets a caller fill these in.
 */
using System.Collections.Generic;


namespace SylaRa.Xmf.Entities.Export {
public interface IExportData
{
  string FileName { get; }

  string Format { get; }

  string PlotImageFileName { get; }

  IEnumerable<IMeasurementItem> MeasurementItems { get; }

  IEnumerable<IMeasurementItem> StatisticsItems { get; }
}


	public class ExportData : IExportData
	{
		public string FileName { get; set; }

		public string Format { get; set; }

		public string PlotImageFileName { get; set; }

		public IEnumerable<IMeasurementItem> MeasurementItems { get; set; }

		public IEnumerable<IMeasurementItem> StatisticsItems { get; set; }
	}
}
