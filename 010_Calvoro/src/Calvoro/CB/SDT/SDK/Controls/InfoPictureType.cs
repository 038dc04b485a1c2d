/*
 * Two info picture kinds, Application and Logo, numbered 0 and 1.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
	public enum InfoPictureType
	{
		Application,
		Logo
	}
}
