// Stand-in for the ViewWindow image control (HWindow_Final, a HALCON image window): shows an image and
// draws contours over it in named colours.
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ViewWindow
{
    public class HWindow_Final : UserControl
    {
        public HImage Image;
        public List<Tuple<HXLD, string>> Shown = new List<Tuple<HXLD, string>>();

        public HWindow_Final()
        {
            BackColor = Color.Black;
            ResizeRedraw = true;
            DoubleBuffered = true;
        }

        public void HobjectToHimage(HImage image)
        {
            Image = image;
            Shown.Clear();
            Invalidate();
        }

        public void DispObj(HObject obj, string color)
        {
            Shown.Add(Tuple.Create(new HXLD(obj), color));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Image == null) return;
            Bitmap b = Image.Bitmap;
            float k = Math.Min((float)Width / b.Width, (float)Height / b.Height);
            e.Graphics.DrawImage(b, 0, 0, b.Width * k, b.Height * k);
            foreach (Tuple<HXLD, string> s in Shown)
            {
                using (Pen pen = new Pen(Color.FromName(s.Item2)))
                {
                    for (int i = 0; i < s.Item1.Rows.Count; i++)
                    {
                        double[] cols = s.Item1.Cols[i];
                        e.Graphics.DrawLines(pen, s.Item1.Rows[i].Select((r, j) => new PointF((float)cols[j] * k, (float)r * k)).ToArray());
                    }
                }
            }
        }
    }
}

namespace ViewWindow.Model
{
    public class ROI
    {
    }
}
