/*
 * Parses one device text export into a single MeasurementItem by reading fixed fields by position,
 * followed by a list of diode readings that becomes a curve. ProcessString picks one of two
 * layouts from the text and adds the header values. ReadLines then walks the lines, filling item
 * values and collecting readings, and ReadCentralDiode stores the central diode in _centralDiode.
 * AddPoints uses that stored diode to align the readings with the angle table, so within each
 * import ReadLines must run before AddPoints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SylaRa.Core.Logging;
using SylaRa.Xmf.Entities;
using SylaRa.Xmf.Entities.Import;

namespace SylaRa.Xmf.MainLib.Import.JalsavoIQ
{
    internal class JalsavoIqLineByLineImporter : IImporter
    {
        /// <summary>
        /// Selects the field layout: JalsavoIq stores 20°, 60° and 85° values from fields 2, 3 and
        /// 4, while JalsavoIq60 stores only a 60° value from field 2 and ignores fields 3 and 4.
        /// </summary>
        private enum DeviceType
        {
            JalsavoIq,
            JalsavoIq60
        }

        /// <summary>
        /// The position in _jalsavoIqAngles that the central diode is aligned to; entry 141 of the
        /// table is 20.00, so the central diode's reading is plotted at 20.00°.
        /// </summary>
        private const int CentralDiodeIndex = 141;

        /// <summary>
        /// Set by ReadCentralDiode while the lines are read and used by AddPoints to find the
        /// offset into the readings; zero means no usable central diode was found.
        /// </summary>
        private int _centralDiode;

        private MeasurementItem ProcessString(string data, ICollection<string> errors)
        {
            // Any occurrence of "inf" or "nan" anywhere in the text, even inside a word, selects
            // the 60 layout; every other text is read with the three-angle layout.
            var deviceType = data.Contains("inf") || data.Contains("nan") ? DeviceType.JalsavoIq60 : DeviceType.JalsavoIq;

            var deviceName = deviceType == DeviceType.JalsavoIq ? "JalsavoIQ" : "JalsavoIQ 60";

            var measurementItem = new MeasurementItem
            {
                Device = deviceName
            };

            // A Name entry is always added first, with a null value that this class never fills
            // in.
            measurementItem.Values.Add(new MeasurementValue
            {
                Name = "Name",
                Value = null,
                Significance = MeasurementValueSignificance.Important,
                CompareOption = CompareOption.NoCompare,
                Statistics = false
            });

            measurementItem.Values.Add(new MeasurementValue
            {
                Name = "Device",
                Value = deviceName,
                Significance = MeasurementValueSignificance.Unimportant,
                CompareOption = CompareOption.NoCompare,
                Statistics = false
            });

            // Empty entries are dropped, so blank lines take no field position in ReadLines.
            var lines = data.Split(new[] { "\r\n", "\n", System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            var newSeries = new MeasurementSeries
            {
                Title = "Gonio Curve",
                SeriesType = SeriesType.Line,
                XAxisName = "Angle",
                YAxisName = "Value"
            };

            // Reset for each import so that a diode read by an earlier call on this instance
            // cannot shift this curve.
            _centralDiode = 0;

            var points = new List<double>();

            ReadLines(lines, measurementItem, points, deviceType);

            AddPoints(points, newSeries);

            // A series with no points, for example when no central diode was found, is left off
            // the item.
            if (newSeries.Points.Any()) measurementItem.Series.Add(newSeries);

            return measurementItem;
        }

        /// <summary>
        /// Ascending angles from 16.01 to 24.02 used as the curve's X values; entry j is paired
        /// with reading j plus the offset computed in AddPoints.
        /// </summary>
        private readonly double[] _jalsavoIqAngles =
        {
            16.01, 16.04, 16.06, 16.09, 16.12, 16.15, 16.18, 16.21, 16.23, 16.26, 16.29, 16.32, 16.35, 16.38, 16.40,
            16.43, 16.46, 16.49, 16.52, 16.54, 16.57, 16.60, 16.63, 16.66, 16.69, 16.71, 16.74, 16.77, 16.80, 16.83,
            16.86, 16.88, 16.91, 16.94, 16.97, 17.00, 17.03, 17.05, 17.08, 17.11, 17.14, 17.17, 17.20, 17.22, 17.25,
            17.28, 17.31, 17.34, 17.37, 17.39, 17.42, 17.45, 17.48, 17.51, 17.54, 17.56, 17.59, 17.62, 17.65, 17.68,
            17.71, 17.73, 17.76, 17.79, 17.82, 17.85, 17.88, 17.90, 17.93, 17.96, 17.99, 18.02, 18.05, 18.07, 18.10,
            18.13, 18.16, 18.19, 18.22, 18.24, 18.27, 18.30, 18.33, 18.36, 18.39, 18.41, 18.44, 18.47, 18.50, 18.53,
            18.56, 18.58, 18.61, 18.64, 18.67, 18.70, 18.73, 18.75, 18.78, 18.81, 18.84, 18.87, 18.90, 18.92, 18.95,
            18.98, 19.01, 19.04, 19.07, 19.09, 19.12, 19.15, 19.18, 19.21, 19.24, 19.26, 19.29, 19.32, 19.35, 19.38,
            19.41, 19.43, 19.46, 19.49, 19.52, 19.55, 19.58, 19.60, 19.63, 19.66, 19.69, 19.72, 19.75, 19.77, 19.80,
            19.83, 19.86, 19.89, 19.92, 19.94, 19.97, 20.00, 20.03, 20.06, 20.08, 20.11, 20.14, 20.17, 20.20, 20.23,
            20.25, 20.28, 20.31, 20.34, 20.37, 20.40, 20.42, 20.45, 20.48, 20.51, 20.54, 20.57, 20.59, 20.62, 20.65,
            20.68, 20.71, 20.74, 20.76, 20.79, 20.82, 20.85, 20.88, 20.91, 20.93, 20.96, 20.99, 21.02, 21.05, 21.08,
            21.10, 21.13, 21.16, 21.19, 21.22, 21.25, 21.27, 21.30, 21.33, 21.36, 21.39, 21.42, 21.44, 21.47, 21.50,
            21.53, 21.56, 21.59, 21.61, 21.64, 21.67, 21.70, 21.73, 21.76, 21.78, 21.81, 21.84, 21.87, 21.90, 21.93,
            21.95, 21.98, 22.01, 22.04, 22.07, 22.10, 22.12, 22.15, 22.18, 22.21, 22.24, 22.27, 22.29, 22.32, 22.35,
            22.38, 22.41, 22.44, 22.46, 22.49, 22.52, 22.55, 22.58, 22.61, 22.63, 22.66, 22.69, 22.72, 22.75, 22.78,
            22.80, 22.83, 22.86, 22.89, 22.92, 22.95, 22.97, 23.00, 23.03, 23.06, 23.09, 23.12, 23.14, 23.17, 23.20,
            23.23, 23.26, 23.29, 23.31, 23.34, 23.37, 23.40, 23.43, 23.46, 23.48, 23.51, 23.54, 23.57, 23.60, 23.63,
            23.65, 23.68, 23.71, 23.74, 23.77, 23.79, 23.82, 23.85, 23.88, 23.91, 23.94, 23.96, 23.99, 24.02
        };

        /// <summary>
        /// Walks the angle table rather than the readings, so readings beyond the table's end are
        /// never plotted.
        /// </summary>
        private void AddPoints(IReadOnlyList<double> points, IMeasurementSeries series)
        {
            // Example: a central diode of 150 gives offset 9, so the first angle, 16.01, takes
            // points[9]. An offset below zero yields no curve at all.
            var offset = _centralDiode - CentralDiodeIndex;

            if (offset < 0) return;

            for (var j = 0; j < _jalsavoIqAngles.Length; j++)
            {
                var i = j + offset;

                // Stops at the first angle whose reading would lie past the collected points; the
                // remaining angles get no point.
                if (i >= points.Count) break;

                var value = points[i];
                // The invariant culture keeps a dot as decimal separator in the label, e.g. "Angle
                // 16.01".
                var ageText = "Angle " + _jalsavoIqAngles[j].ToString("F2", CultureInfo.InvariantCulture);
                // The diode's distance from the central diode, which sits at angle index 141.
                var deviation = j - CentralDiodeIndex;
                // The sign is written with a space: j = 0 gives "- 141", and j = 141 gives "+ 0",
                // so that label reads "Angle 20.00° (CDiode + 0)".
                var deviationText = deviation >= 0 ? "+ " + deviation : "- " + -deviation;
                var information = ageText + "° (CDiode " + deviationText + ")";

                series.AddPoint(new SeriesPoint
                {
                    ValueX = _jalsavoIqAngles[j],
                    ValueY = value,
                    Information = information
                });
            }
        }

        /// <summary>
        /// Maps each non-empty line to a field by position: i is the field index and s counts lines
        /// skipped so far, so the line read is lines[i + s]. Fields 0 to 13 are header values, and
        /// every line from field 14 on is a curve reading.
        /// </summary>
        private void ReadLines(string[] lines, MeasurementItem item, ICollection<double> points, DeviceType deviceType)
        {
            // A line is skipped by incrementing s and decrementing i, so the loop's i++ returns to
            // the same field while the physical line moves on.
            for (int s = 0, i = 0; i + s < lines.Length; i++)
            {
                var line = lines[i + s];

                double angleValue;

                // Non-numeric lines give 0, so a numeric field or curve line holding text is
                // stored as 0.
                if (!double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out angleValue))
                {
                    angleValue = 0;
                }

                switch (i)
                {
                    case 0:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = "DeviceDate",
                            Value = line,
                            CompareOption = CompareOption.NoCompare
                        });
                        break;

                    case 1:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = "DeviceTime",
                            Value = line,
                            CompareOption = CompareOption.NoCompare
                        });
                        break;

                    case 2:
                    {
                        double sum;
                        // This test uses double.TryParse under the current culture, while the
                        // stored value still comes from the invariant parse above. A line that
                        // fails is skipped and the next line is tried as this field, so
                        // non-numeric lines between the time and the first value are passed over.
                        var success = double.TryParse(line, out sum);

                        if (!success)
                        {
                            s++;
                            i--;
                            continue;
                        }

                        item.Values.Add(new MeasurementValue
                        {
                            Name = deviceType == DeviceType.JalsavoIq ? "20°" : "60°",
                            Value = angleValue,
                            DisplayValue = angleValue.ToString("F2", CultureInfo.CurrentCulture),
                            Significance = MeasurementValueSignificance.Important,
                            Statistics = true
                        });

                        break;
                    }
                    case 3:
                        // For the 60 layout this line is consumed without adding a value; continue
                        // moves on to the next field.
                        if (deviceType != DeviceType.JalsavoIq) continue;

                        item.Values.Add(new MeasurementValue
                        {
                            Name = "60°",
                            Value = angleValue,
                            DisplayValue = angleValue.ToString("F2", CultureInfo.CurrentCulture),
                            Significance = MeasurementValueSignificance.Important,
                            Statistics = true
                        });
                        break;

                    case 4:

                        if (deviceType != DeviceType.JalsavoIq) continue;

                        item.Values.Add(new MeasurementValue
                        {
                            Name = "85°",
                            Value = angleValue,
                            DisplayValue = angleValue.ToString("F2", CultureInfo.CurrentCulture),
                            Significance = MeasurementValueSignificance.Important,
                            Statistics = true
                        });
                        break;

                    case 5:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = "Haze",
                            Value = angleValue,
                            DisplayValue = angleValue.ToString("F2", CultureInfo.CurrentCulture),
                            Significance = MeasurementValueSignificance.Important,
                            Statistics = true
                        });
                        break;

                    case 6:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = "LogHaze",
                            Value = angleValue,
                            DisplayValue = angleValue.ToString("F2", CultureInfo.CurrentCulture),
                            Significance = MeasurementValueSignificance.Important,
                            Statistics = true
                        });
                        break;

                    case 7:
                        // Fields 7 and 8 are stored under swapped names: field 7 is RIQ for
                        // JalsavoIq and RSPEC for JalsavoIq60, and field 8 the reverse.
                        item.Values.Add(new MeasurementValue
                        {
                            Name = deviceType == DeviceType.JalsavoIq ? "RIQ" : "RSPEC",
                            Value = angleValue,
                            DisplayValue = angleValue.ToString("F2", CultureInfo.CurrentCulture),
                            Significance = MeasurementValueSignificance.Important,
                            Statistics = true
                        });
                        break;

                    case 8:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = deviceType == DeviceType.JalsavoIq ? "RSPEC" : "RIQ",
                            Value = angleValue,
                            DisplayValue = angleValue.ToString("F2", CultureInfo.CurrentCulture),
                            Significance = MeasurementValueSignificance.Important,
                            Statistics = true
                        });
                        break;

                    case 9:

                        // ReadCentralDiode adds a CDiode value either way. On a zero or
                        // unparseable line that value is removed again and the line is skipped, so
                        // later lines are tried until one holds a non-zero integer. If none does,
                        // all remaining lines are used up here and no curve is drawn.
                        ReadCentralDiode(item, line);

                        if (_centralDiode != 0) continue;

                        // Removes the CDiode entry just appended, so a failed attempt leaves no
                        // value behind.
                        item.Values.Remove(item.Values.Last());

                        s++;
                        i--;

                        break;

                    case 10:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = "Calibrated",
                            Significance = MeasurementValueSignificance.Unimportant,
                            Value = line,
                            CompareOption = CompareOption.NoCompare
                        });
                        break;

                    case 11:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = "Serviced",
                            Significance = MeasurementValueSignificance.Unimportant,
                            Value = line,
                            CompareOption = CompareOption.NoCompare
                        });
                        break;

                    case 12:
                        item.Values.Add(new MeasurementValue
                        {
                            Name = "S/N",
                            Value = line,
                            CompareOption = CompareOption.NoCompare
                        });
                        break;

                    // Field 13 is either an image format name or, when it contains a dot, already
                    // the first curve reading.
                    case 13:
                        ReadImageFormat(item, points, line, angleValue);
                        break;

                    default:
                        // Every later line adds exactly one reading in order, so AddPoints' offset
                        // counts from the first reading.
                        points.Add(angleValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the parsed integer in _centralDiode and also records it as CDiode; anything that
        /// is not an invariant integer, such as "150.0", gives 0.
        /// </summary>
        private void ReadCentralDiode(MeasurementItem item, string line)
        {
            if (!int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out _centralDiode))
            {
                _centralDiode = 0;
            }

            item.Values.Add(new MeasurementValue
            {
                Name = "CDiode",
                Value = _centralDiode,
                CompareOption = CompareOption.NoCompare
            });
        }

        /// <summary>
        /// A dot marks the line as numeric, so Image is recorded as "unknown" and the value already
        /// parsed by ReadLines becomes the first reading. Otherwise the line's text is the image
        /// name and no reading is added.
        /// </summary>
        private static void ReadImageFormat(MeasurementItem item, ICollection<double> points, string measuremode, double value)
        {
            if (measuremode.Contains("."))
            {
                item.Values.Add(new MeasurementValue
                {
                    Name = "Image",
                    Value = "unknown",
                    CompareOption = CompareOption.NoCompare
                });

                points.Add(value);
            }
            else
            {
                item.Values.Add(new MeasurementValue
                {
                    Name = "Image",
                    Value = measuremode,
                    CompareOption = CompareOption.NoCompare
                });
            }
        }

        /// <summary>
        /// Only string input is handled; this overload and the string-array one throw
        /// NotSupportedException.
        /// </summary>
        public ICollection<IMeasurementItem> Import(IImportItem importItem, ICollection<string> errors)
        {
            throw new NotSupportedException();
        }

        public ICollection<IMeasurementItem> Import(string data, ICollection<string> errors)
        {
            Log.Advanced("Starting import with JalsavoIqLineByLineImporter...");

            Log.Advanced("Importing from string");
            // The whole input text goes to the log before parsing.
            Log.Advanced(data);

            var result = new List<IMeasurementItem>
            {
                ProcessString(data, errors)
            };

            Log.Advanced("Import done.");

            return result;
        }

        public ICollection<IMeasurementItem> Import(string[] data, ICollection<string> errors)
        {
            throw new NotSupportedException();
        }
    }
}
