/*
 * Three modes, PCP1, PCP2 or Auto, valued 0 to 2.
 */
namespace Calvoro.CB.SDT.SDK
{
	public enum PCPMode
	{
		PCP1,
		PCP2,
		Auto
	}
}
