/*
 * Two info panel kinds, Device and Empty; Device is the default.
 */
namespace Calvoro.CB.SDT.SDK
{
	public enum InfoPanelType
	{
		Device,
		Empty
	}
}
