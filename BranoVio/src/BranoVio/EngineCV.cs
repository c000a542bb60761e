/*
 * Builds a WPF MatrixTransform that carries the points (0,0), (0,1) and (1,0) onto the three given
 * points by passing both sets to GetTransform.
 */
namespace BranoVio
{
	using System.Drawing;
	using System.Windows;
	using System.Windows.Media;

	public partial class EngineCV
	{
		public static MatrixTransform GetFaceTransform(PointF[] dstPts)
		{
			PointF[] srcPts = new PointF[3];
			srcPts[0].X = 0.0F; srcPts[0].Y = 0.0F;
			srcPts[1].X = 0.0F; srcPts[1].Y = 1.0F;
			srcPts[2].X = 1.0F; srcPts[2].Y = 0.0F;

			return GetTransform(srcPts, dstPts);
		}
	}
}
