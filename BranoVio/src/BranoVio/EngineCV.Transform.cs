namespace BranoVio
{
	using System.Drawing;
	using System.Windows.Media;

	public partial class EngineCV
	{
		/// <summary>
		/// The affine transform that takes the first three srcPts onto the first three dstPts:
		/// undoes the source triangle's matrix (built from its edges) and applies the destination's.
		/// </summary>
		public static MatrixTransform GetTransform(PointF[] srcPts, PointF[] dstPts)
		{
			Matrix m = FromTriangle(srcPts);
			m.Invert();
			return new MatrixTransform(m * FromTriangle(dstPts));
		}

		static Matrix FromTriangle(PointF[] p)
		{
			return new Matrix(p[1].X - p[0].X, p[1].Y - p[0].Y, p[2].X - p[0].X, p[2].Y - p[0].Y, p[0].X, p[0].Y);
		}
	}
}
