/*
 * An empty view model for the driver page, holding no state.
 */
namespace SylaRa.Xmf.GuiLib.Pages.Drivers
{
  internal class DriverPageViewModel
  {
    public DriverPageViewModel()
    {
    }
  }
}
