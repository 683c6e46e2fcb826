// Stand-in for MVTec HALCON's .NET interface (HalconDotNet), which needs HALCON's native library and a
// licence: only the members that the 点点构建 step calls, computed in managed code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace HalconDotNet
{
    [Serializable]
    public class HTuple
    {
        public double[] D;

        public HTuple(params double[] d)
        {
            D = d;
        }

        public static implicit operator HTuple(double d) => new HTuple(d);
        public static implicit operator double(HTuple t) => t.D[0];
        public static HTuple operator +(HTuple t, double d) => new HTuple(t.D.Select(v => v + d).ToArray());
        public HTuple TupleConcat(HTuple t) => new HTuple(D.Concat(t.D).ToArray());
        public HTuple TupleDeg() => new HTuple(D.Select(v => v * 180 / Math.PI).ToArray());
        public override string ToString() => D[0].ToString("R");
    }

    public class HObject
    {
        /// <summary>Nothing native to release: this stand-in's objects are managed.</summary>
        public void Dispose()
        {
        }
    }

    public class HImage : HObject
    {
        public Bitmap Bitmap;

        public HImage(string file)
        {
            Bitmap = new Bitmap(file);
        }

        public void GetImageSize(out int width, out int height)
        {
            width = Bitmap.Width;
            height = Bitmap.Height;
        }
    }

    /// <summary>Contours, each as its points' rows and columns.</summary>
    public class HXLD : HObject
    {
        public List<double[]> Rows = new List<double[]>(), Cols = new List<double[]>();

        public HXLD()
        {
        }

        public HXLD(HObject obj)
        {
            Rows.AddRange(((HXLD)obj).Rows);
            Cols.AddRange(((HXLD)obj).Cols);
        }
    }

    public class HXLDCont : HXLD
    {
        public void GenContourPolygonXld(HTuple rows, HTuple cols)
        {
            Rows.Clear();
            Cols.Clear();
            Rows.Add(rows.D);
            Cols.Add(cols.D);
        }

        /// <summary>Two bars of length size crossing at the point, turned counter-clockwise by angle (radians).</summary>
        public void GenCrossContourXld(double row, double col, double size, double angle)
        {
            double s = size / 2 * Math.Sin(angle), c = size / 2 * Math.Cos(angle);
            GenContourPolygonXld(new HTuple(row + s, row - s), new HTuple(col - c, col + c));
            Rows.Add(new[] { row - c, row + c });
            Cols.Add(new[] { col - s, col + s });
        }
    }

    public static class HMisc
    {
        public static double DistancePp(double row1, double col1, double row2, double col2)
        {
            return Math.Sqrt((row1 - row2) * (row1 - row2) + (col1 - col2) * (col1 - col2));
        }

        /// <summary>The angle of the vector from point 1 to point 2 against the horizontal axis, in [-pi, pi).</summary>
        public static double AngleLx(double row1, double col1, double row2, double col2)
        {
            double a = Math.Atan2(row1 - row2, col2 - col1);
            return a == Math.PI ? -a : a;
        }
    }

    public static class HOperatorSet
    {
        public static void GenContourPolygonXld(out HObject contour, HTuple rows, HTuple cols)
        {
            HXLDCont xld = new HXLDCont();
            xld.GenContourPolygonXld(rows, cols);
            contour = xld;
        }

        /// <summary>
        /// Least-squares line through the contour's points, re-weighted with Tukey's weights: a point
        /// farther than clippingFactor times the robust spread of the distances gets weight 0.
        /// </summary>
        public static void FitLineContourXld(HObject contours, string algorithm, HTuple maxNumPoints, HTuple clippingEndPoints,
            HTuple iterations, HTuple clippingFactor, out HTuple rowBegin, out HTuple colBegin, out HTuple rowEnd,
            out HTuple colEnd, out HTuple nr, out HTuple nc, out HTuple dist)
        {
            // Only the first contour is fitted, and algorithm, maxNumPoints and clippingEndPoints
            // are never read. HALCON's fit_line_contour_xld fits every contour of its input and
            // uses these arguments to choose the weighting, to cap the number of points and to
            // leave out points at each end.
            double[] r = ((HXLD)contours).Rows[0], c = ((HXLD)contours).Cols[0];
            int n = r.Length;
            double[] w = Enumerable.Repeat(1.0, n).ToArray(), d = new double[n];
            double mr, mc, normalRow, normalCol;
            for (int it = 0; ; it++)
            {
                double sw = w.Sum(), srr = 0, scc = 0, src = 0;
                mr = r.Select((v, i) => v * w[i]).Sum() / sw;
                mc = c.Select((v, i) => v * w[i]).Sum() / sw;
                for (int i = 0; i < n; i++)
                {
                    srr += w[i] * (r[i] - mr) * (r[i] - mr);
                    scc += w[i] * (c[i] - mc) * (c[i] - mc);
                    src += w[i] * (r[i] - mr) * (c[i] - mc);
                }
                double t = Math.Atan2(2 * src, srr - scc) / 2;
                normalRow = -Math.Sin(t);
                normalCol = Math.Cos(t);
                for (int i = 0; i < n; i++) d[i] = (r[i] - mr) * normalRow + (c[i] - mc) * normalCol;
                double[] a = d.Select(Math.Abs).OrderBy(v => v).ToArray();
                double tau = clippingFactor * (a[(n - 1) / 2] + a[n / 2]) / 2 / 0.6745;
                if (it == iterations || tau == 0) break;
                for (int i = 0; i < n; i++) w[i] = Math.Abs(d[i]) < tau ? Math.Pow(1 - d[i] * d[i] / (tau * tau), 2) : 0;
            }
            rowBegin = r[0] - d[0] * normalRow;
            colBegin = c[0] - d[0] * normalCol;
            rowEnd = r[n - 1] - d[n - 1] * normalRow;
            colEnd = c[n - 1] - d[n - 1] * normalCol;
            nr = normalRow;
            nc = normalCol;
            dist = mr * normalRow + mc * normalCol;
        }
    }
}
