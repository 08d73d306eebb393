/*
 * Holds one measurement: an identifier, a name, timestamps, named values and chart series. The
 * constructor gives each item a fresh GUID string and empty lists. AddValue appends values and
 * InsertValue puts them first, and Values and Series expose those same lists.
 */
using System;
using System.Collections.Generic;
using SylaRa.Xmf.Entities.Import;

namespace SylaRa.Xmf.Entities
{
  public interface IMeasurementItem
  {
    string Identification { get; set; }

    string Name { get; set; }

    DateTime Created { get; }

    ICollection<IMeasurementValue> Values { get; }

    ICollection<IMeasurementSeries> Series { get; }

    IMeasurementValue AddValue(string name, object value, string displayValue = null, string sourceName = null);

    void InsertValue(IMeasurementValue measurementValue);
  }

  public interface IMeasurementSeries
  {
    string Title { get; }

    IEnumerable<SeriesPoint> Points { get; }

    void AddPoint(SeriesPoint point);
  }


  public class MeasurementItem : IMeasurementItem
  {
    private readonly List<IMeasurementValue> _values;
    private readonly List<IMeasurementSeries> _series;

    public MeasurementItem()
    {
      // A new GUID string per instance; the setter is public, so an assigned value replaces it.
      Identification = Guid.NewGuid().ToString();
      _values = new List<IMeasurementValue>();
      _series = new List<IMeasurementSeries>();
    }


    public string Identification { get; set; }

    public string Name { get; set; }

    public string Device { get; set; }

    /// <summary>
    /// date where the measurement was created
    /// </summary>
    public DateTime Created { get; set; }


    public DateTime Modified { get; set; }

    public DateTime Reviewed { get; set; }

    /// <summary>
    /// Returns the backing list itself rather than a copy, so changes made through Values change
    /// the item.
    /// </summary>
    public ICollection<IMeasurementValue> Values { get { return _values; } }


    public ICollection<IMeasurementSeries> Series { get { return _series; } }

    public void AddValue(IMeasurementValue valueItem)
    {
      _values.Add(valueItem);
    }

    public IMeasurementValue AddValue(string name, object value, string displayValue = null, string sourceName = null)
    {
      MeasurementValue result;
      // Assigning inside the call keeps the typed reference that is returned.
      AddValue(result = new MeasurementValue
      {
        Name = name,
        Value = value,
        DisplayValue = displayValue,
        SourceName = sourceName
      });

      return result;
    }

    public void InsertValue(IMeasurementValue measurementValue)
    {
      // Index 0 puts the value first: after adding A and B, InsertValue(C) gives C, A, B.
      _values.Insert(0, measurementValue);
    }
  }
}
