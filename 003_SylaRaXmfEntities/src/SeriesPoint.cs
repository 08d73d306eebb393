/*
 * One chart point: x and y as doubles, plus a free text.
 */
namespace SylaRa.Xmf.Entities
{
  public class SeriesPoint
  {
    public double ValueX { get; set; }
    public double ValueY { get; set; }
    public string Information { get; set; }


  }
}
