/*
 * Declares the GDI+ flat API entry points the bridge calls directly: allocating from and freeing
 * to GDI+'s heap, deleting a graphics object, setting its text rendering, interpolation and
 * smoothing modes, and drawing an image at integer coordinates. The calls that return Status give
 * 0 for Ok.
 */
using System.Runtime.InteropServices;

unsafe partial class Module1
{
	[DllImport("gdiplus.dll")]
	internal static extern void* GdipAlloc(uint size);

	[DllImport("gdiplus.dll")]
	internal static extern void GdipFree(void* ptr);

	[DllImport("gdiplus.dll")]
	internal static extern Gdiplus.Status GdipDeleteGraphics(Gdiplus.GpGraphics* graphics);

	[DllImport("gdiplus.dll")]
	internal static extern Gdiplus.Status GdipSetTextRenderingHint(Gdiplus.GpGraphics* graphics, Gdiplus.TextRenderingHint mode);

	[DllImport("gdiplus.dll")]
	internal static extern Gdiplus.Status GdipSetInterpolationMode(Gdiplus.GpGraphics* graphics, Gdiplus.InterpolationMode interpolationMode);

	[DllImport("gdiplus.dll")]
	internal static extern Gdiplus.Status GdipSetSmoothingMode(Gdiplus.GpGraphics* graphics, Gdiplus.SmoothingMode smoothingMode);

	[DllImport("gdiplus.dll")]
	internal static extern Gdiplus.Status GdipDrawImageI(Gdiplus.GpGraphics* graphics, Gdiplus.GpImage* image, int x, int y);
}
