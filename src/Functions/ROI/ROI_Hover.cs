/*
 * Numbers each ROI part a pointer can hover over, from None (0) to Poly_Line (14), grouped by
 * shape.
 */
namespace ImageLib.Functions.ROI
{
	public enum ROI_Hover
	{
		None = 0,
		Around = 1,
		Inside = 2,
		OutLine = 3,
		Center = 4,
		Rotate = 5,
		Rect_Vertex = 6,
		Rect_Vertex_Line = 7,
		Rect_Line = 8,
		Circle_Line = 9,
		Arrow_Start = 10,
		Arrow_End = 11,
		Arrow_Line = 12,
		Poly_Vertex = 13,
		Poly_Line = 14
	}
}
