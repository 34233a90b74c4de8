/*
 * Map display modes: one unit, several units, or history (0 to 2).
 */
namespace AlsaRex.Views
{
	public enum MapModes
	{
		SingleUnit,
		MultiUnits,
		History,
	}
}
