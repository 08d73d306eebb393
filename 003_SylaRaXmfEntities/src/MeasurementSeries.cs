/*
 * Holds a titled series of chart points, with axis names and a SeriesType of line, bar, column or
 * heatmap. The points are kept in the order they are added through AddPoint, and Points exposes
 * them for reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.Entities
{
  [Serializable]
  public enum SeriesType
  {
    Line,
    Bar,
    Column,
    Heatmap
  }

  public class MeasurementSeries : IMeasurementSeries
  {
    private readonly List<SeriesPoint> _points;


    public MeasurementSeries()
    {
      _points = new List<SeriesPoint>();
    }
    public string Title { get; set; }

    public SeriesType SeriesType { get; set; }
    public IEnumerable<SeriesPoint> Points { get { return _points; } }

    public string XAxisName { get; set; }

    public string YAxisName { get; set; }

    public void AddPoint(SeriesPoint point)
    {
      _points.Add(point);
    }
  }
}
