using Plugin.Raltazo;
using ProSchedule;
using QT.VisionWindow.ImageWindow;
using System;
using System.Windows.Forms;

namespace ZenviNo
{
    static class Program
    {
        /// <summary>Opens the main window; an image path given as the first argument becomes job 作业1.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0) UI_Tool.M_instance.AddJob(args[0]);
            Form main = new Form { Text = "ZenviNo", Width = 1200, Height = 800 };
            main.Controls.AddRange(new Control[] { ImageWindowControl.M_instance, UI_Out.M_instance, UI_Tool.M_instance });
            Application.Run(main);
        }
    }
}
