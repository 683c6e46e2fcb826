/*
 * A single shared dialog edits one 点点构建 step at a time. Open copies the step's links, points,
 * offset and display flags into the controls and shows the job's image; Apply copies them back. 运行
 * applies and then runs the step with Runtool set, while 确定 applies and hides. A close by the user
 * only hides the form, so the same instance and controls serve the next Open.
 */
using Algorithm.Cthreads;
using Kintai.VisionCore;
using QT.VisionWindow;
using System.Windows.Forms;
using ViewWindow;
using ViewWindowControl;

namespace ZenviNo
{
    /// <summary>The 点点构建 dialog: the settings of one step, and a run of it over the job's image.</summary>
    public class UI_CreatePtoPoint : Form
    {
        static UI_CreatePtoPoint instance;
        /// <summary>
        /// Created on first use and kept afterwards, since a close by the user only hides it.
        /// </summary>
        public static UI_CreatePtoPoint Instance => instance ?? (instance = new UI_CreatePtoPoint());

        public HWindow_Final hWindow_Final1 = new HWindow_Final { Dock = DockStyle.Fill };
        /// <summary>
        /// The first link takes an image output; the other four take numeric outputs that supply
        /// X1, Y1, X2 and Y2 in place of the spin boxes.
        /// </summary>
        public LinkControls linkControls1 = Link(DataType.图像), linkControls2 = Link(DataType.数值), linkControls3 = Link(DataType.数值),
            linkControls4 = Link(DataType.数值), linkControls5 = Link(DataType.数值);
        /// <summary>
        /// After a run these show the center X, center Y, angle and distance, in the order of their
        /// row labels.
        /// </summary>
        public CTextBox cTextBox1 = new CTextBox(), cTextBox2 = new CTextBox(), cTextBox3 = new CTextBox(), cTextBox4 = new CTextBox();
        internal NumericUpDown x1 = Number(), y1 = Number(), x2 = Number(), y2 = Number(), offset = Number();
        internal CheckBox showcross = new CheckBox { Text = "显示十字" }, showmicro = new CheckBox { Text = "显示中点" }, showline = new CheckBox { Text = "显示直线" };
        internal Button run = new Button { Text = "运行" }, ok = new Button { Text = "确定" };
        /// <summary>
        /// Three columns: a label, then up to two controls; Row appends at the current RowCount.
        /// </summary>
        TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Left, Width = 330, ColumnCount = 3 };
        CreatePtoPoint step;

        UI_CreatePtoPoint()
        {
            Text = "点点构建";
            Width = 1000;
            Height = 650;
            Row("图像", linkControls1);
            Row("X1", linkControls2, x1);
            Row("Y1", linkControls3, y1);
            Row("X2", linkControls4, x2);
            Row("Y2", linkControls5, y2);
            Row("角度偏移", offset);
            Row("", showcross);
            Row("", showmicro);
            Row("", showline);
            Row("", run, ok);
            Row("中心X", cTextBox1);
            Row("中心Y", cTextBox2);
            Row("角度", cTextBox3);
            Row("距离", cTextBox4);
            Controls.AddRange(new Control[] { hWindow_Final1, table });
            // Apply comes first, so the run uses what the controls show, including an emptied link
            // that becomes null. Runtool is true only for the duration of this call.
            run.Click += (s, e) =>
            {
                Apply();
                step.Runtool = true;
                step.ExeModule();
                step.Runtool = false;
            };
            ok.Click += (s, e) =>
            {
                Apply();
                Hide();
            };
        }

        /// <summary>
        /// Fill lists only outputs whose type name matches this DataType.
        /// </summary>
        static LinkControls Link(DataType type) => new LinkControls { DataType = type, Width = 150 };

        /// <summary>
        /// Range ±1,000,000 with three decimals.
        /// </summary>
        static NumericUpDown Number() => new NumericUpDown { DecimalPlaces = 3, Minimum = -1000000, Maximum = 1000000, Width = 90 };

        /// <summary>
        /// The label goes in column 0 and the controls in columns 1 and 2. Each call adds one row,
        /// so rows appear in call order; the 运行/确定 row is the tenth call, at row index 9.
        /// </summary>
        void Row(string name, params Control[] controls)
        {
            table.Controls.Add(new Label { Text = name, AutoSize = true }, 0, table.RowCount);
            for (int i = 0; i < controls.Length; i++) table.Controls.Add(controls[i], i + 1, table.RowCount);
            table.RowCount++;
        }

        /// <summary>Shows the step's settings over its job's image.</summary>
        public void Open(CreatePtoPoint tool)
        {
            // step must be set before any button is clicked, because Apply and the run handler use
            // it without checking for null.
            step = tool;
            Cthread job = tool.GetJob();
            // Each list is refilled from the job's current outputs. Setting Text afterwards shows
            // the saved link even when it is not among the items, because the combo box accepts
            // free text.
            foreach (LinkControls link in new[] { linkControls1, linkControls2, linkControls3, linkControls4, linkControls5 }) link.Fill(job);
            linkControls1.Text = tool.Linkstring;
            linkControls2.Text = tool.Linkstring1;
            linkControls3.Text = tool.Linkstring2;
            linkControls4.Text = tool.Linkstring3;
            linkControls5.Text = tool.Linkstring4;
            // A stored value outside ±1,000,000 makes the NumericUpDown Value setter throw.
            x1.Value = (decimal)tool.pointx1;
            y1.Value = (decimal)tool.pointy1;
            x2.Value = (decimal)tool.pointx2;
            y2.Value = (decimal)tool.pointy2;
            offset.Value = (decimal)tool.dOffset;
            showcross.Checked = tool.showcross;
            showmicro.Checked = tool.showmicro;
            showline.Checked = tool.showline;
            // The image goes into the dialog's own window, not the main one.
            hWindow_Final1.HobjectToHimage(job.image);
            Show();
        }

        void Apply()
        {
            step.Linkstring = LinkText(linkControls1);
            step.Linkstring1 = LinkText(linkControls2);
            step.Linkstring2 = LinkText(linkControls3);
            step.Linkstring3 = LinkText(linkControls4);
            step.Linkstring4 = LinkText(linkControls5);
            step.pointx1 = (double)x1.Value;
            step.pointy1 = (double)y1.Value;
            step.pointx2 = (double)x2.Value;
            step.pointy2 = (double)y2.Value;
            step.dOffset = (double)offset.Value;
            step.showcross = showcross.Checked;
            step.showmicro = showmicro.Checked;
            step.showline = showline.Checked;
        }

        /// <summary>
        /// The empty first item means "no link" and is stored as null.
        /// </summary>
        static string LinkText(LinkControls link) => link.Text == "" ? null : link.Text;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user is turned into Hide; closes for other reasons, such as
            // application exit, go ahead.
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        }
    }
}
