/*
 * A shared, read-only output panel at the bottom of the main window that appends coloured lines.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Plugin.Raltazo
{
    /// <summary>The output panel.</summary>
    public class UI_Out : RichTextBox
    {
        public static UI_Out M_instance = new UI_Out();

        public UI_Out()
        {
            Dock = DockStyle.Bottom;
            Height = 150;
            ReadOnly = true;
        }

        public void Output(string text, Color color)
        {
            // Moving the selection to the end before setting SelectionColor makes the appended
            // text take that colour.
            SelectionStart = TextLength;
            SelectionColor = color;
            AppendText(text + "\n");
        }

        public void OutputMsg(string text, Color color) => Output(text, color);
    }
}
