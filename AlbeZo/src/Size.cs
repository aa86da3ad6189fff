/*
 * Names data size units from byte upward, used as conversion units by Sizes.Convert.
 */
namespace AlbeZo
{
	public enum Size
	{
		BYTE,
		KILOBYTE,
		MEGABYTE,
		GIGABYTE,
		TERABYTE,
		PETABYTE,
		EXABYTE,
		ZETTABYTE,
		YOTTABYTE,
		BRONTOBYTE,
		GEOPBYTE
	}
}
