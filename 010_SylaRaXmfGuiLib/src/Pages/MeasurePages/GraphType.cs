/*
 * Five graph styles; by default Lines is 0 and Columns 4.
 */
namespace SylaRa.Xmf.GuiLib.Pages.MeasurePages
{
	internal enum GraphType
	{
		Lines,
		Heatmap,
		StairStep,
		Stem,
		Columns,
	}
}
