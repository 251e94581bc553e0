/*
 * Contract for an ROI that reports its ROI_TYPE and converts itself to another type.
 */
namespace ImageLib.Functions.ROI
{
	public interface ITypeConvertableArealROI
	{

		ROI_TYPE Type { get; }

		ITypeConvertableArealROI TypeConvertTo(ROI_TYPE destType);
	}
}
