/*
 * Ranks values as Unimportant (-1), Regular (0) or Important (1); the default is Regular.
 */
namespace SylaRa.Xmf.Entities
{
  public enum MeasurementValueSignificance
  {
    Unimportant = -1,
    Regular,
    Important
  }
}
