using Algorithm.Cthreads;
using Kintai.VisionCore;
using System.Windows.Forms;
using ViewWindow;

namespace QT.VisionWindow
{
    public class CTextBox : TextBox
    {
        public string TextStr
        {
            get => Text;
            set => Text = value;
        }
    }
}

namespace QT.VisionWindow.ImageWindow
{
    /// <summary>The main window's image window.</summary>
    public class ImageWindowControl : UserControl
    {
        public static ImageWindowControl M_instance = new ImageWindowControl();
        public HWindow_Final hwc_imageWindow = new HWindow_Final { Dock = DockStyle.Fill };

        public ImageWindowControl()
        {
            Dock = DockStyle.Fill;
            Controls.Add(hwc_imageWindow);
        }
    }
}

namespace ViewWindowControl
{
    /// <summary>A link to a job's output: a drop-down of the outputs of its DataType, with an empty choice for none.</summary>
    public class LinkControls : ComboBox
    {
        public DataType DataType;

        public void Fill(Cthread job)
        {
            Items.Clear();
            Items.Add("");
            foreach (var o in job.Outputs)
            {
                if (o.Value.Item1 == DataType.ToString()) Items.Add(o.Key);
            }
        }
    }
}
