/*
 * Holds one named value of a measurement, with its source, display text, significance, statistics
 * flag and compare rule. DisplayValue falls back to the value's own text, and UnknownValue is set
 * only from inside this assembly.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using SylaRa.Xmf.Entities;

namespace SylaRa.Xmf.Entities
{
  public interface IMeasurementValue
  {
    string SourceName { get; }
    string Name { get; }

    object Value { get; }

    string DisplayValue { get; }

    MeasurementValueSignificance Significance { get; }

    bool UnknownValue { get; }

    bool Statistics { get; }

    CompareOption CompareOption { get; }
  }

  [SuppressMessage( "Microsoft.Design", "CA1036:OverrideMethodsOnComparableTypes", Justification = "<Pending>" )]
  [DebuggerDisplay("Name = {Name}, Value = {Value}, DisplayValue = {DisplayValue}")]
  public class MeasurementValue : IMeasurementValue
  {
    string _displayValue;

    public string SourceName { get; set; }

    public string Name { get; set; }

    public object Value { get; set; }

    /// <summary>
    /// A stored text that is null or empty falls back to Value?.ToString(). For example, a Value of
    /// 42 with no display text shows "42", and a null Value gives null.
    /// </summary>
    public string DisplayValue { get { return String.IsNullOrEmpty( _displayValue ) ? Value?.ToString() : _displayValue; } set { _displayValue = value; } }

    public MeasurementValueSignificance Significance { get; set; }

    /// <summary>
    /// The setter is internal, so code outside this assembly can only read the flag.
    /// </summary>
    public bool UnknownValue { get; internal set; }

    public bool Statistics { get; set; }

    #region CompareOption
    /// <summary>
    /// the way to compare the values of statistics
    /// </summary>
    public CompareOption CompareOption { get; set; }

    #endregion
  }
}
