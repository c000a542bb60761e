[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DorriRo.Tests")]

namespace BranoVio
{
	using System.Drawing;
	using System.Windows.Media;

	public partial class EngineCV
	{
		/// <summary>
		/// The affine transform that takes the first three srcPts onto the first three dstPts.
		/// </summary>
		public static MatrixTransform GetTransform(PointF[] srcPts, PointF[] dstPts)
		{
			return new MatrixTransform(GetAffine(srcPts, dstPts));
		}

		/// <summary>
		/// Each triangle is the image of the unit triangle under the matrix built from its edges;
		/// undoing the source one and applying the destination one maps point to point. Three
		/// points on a line have no such map, and Invert throws.
		/// </summary>
		internal static Matrix GetAffine(PointF[] srcPts, PointF[] dstPts)
		{
			Matrix m = FromTriangle(srcPts);
			m.Invert();
			return m * FromTriangle(dstPts);
		}

		static Matrix FromTriangle(PointF[] p)
		{
			return new Matrix(p[1].X - p[0].X, p[1].Y - p[0].Y, p[2].X - p[0].X, p[2].Y - p[0].Y, p[0].X, p[0].Y);
		}
	}
}
