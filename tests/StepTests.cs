/*
 * These xUnit tests drive the shared UI_Tool panel, so each job they add becomes the selected one
 * and new steps join it. NewJob writes a blank 100×80 PNG, or passes no path to get a job without
 * an image. The expected numbers come from the segment (10,20)–(30,60): midpoint (20,40), distance
 * √(20²+40²) ≈ 44.7214, and with an offset of 90 an angle of about 63.4349 degrees.
 */
using Algorithm.Cthreads;
using Kintai.VisionCore;
using Plugin.Raltazo;
using ProSchedule;
using QT;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using ZenviNo;

public class StepTests
{
    static Cthread NewJob(bool withImage = true)
    {
        string path = null;
        if (withImage)
        {
            // GetTempFileName creates an empty file; the image is saved under a second name with
            // .png added.
            path = Path.GetTempFileName() + ".png";
            new Bitmap(100, 80).Save(path);
        }
        UI_Tool.M_instance.AddJob(path);
        // AddJob selects the new node, so the selected node names this job.
        return Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text);
    }

    static CreatePtoPoint NewStep(double x1, double y1, double x2, double y2)
    {
        CreatePtoPoint step = (CreatePtoPoint)UI_Tool.M_instance.AddStep(typeof(CreatePtoPoint));
        step.pointx1 = x1;
        step.pointy1 = y1;
        step.pointx2 = x2;
        step.pointy2 = y2;
        // Offset 90 is added to the angle in degrees, as the expected values show.
        step.dOffset = 90;
        return step;
    }

    /// <summary>
    /// Reading through the string form turns whatever numeric type is stored into a double.
    /// </summary>
    static double Number(Cthread job, string link) => Convert.ToDouble(job.GetOutPutParamByName(link, DataType.数值).ToString());

    static string LogText(string file) => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));

    [Fact]
    public void JobRunPublishesTheStepsOutputsAndOneRecord()
    {
        Cthread job = NewJob();
        Assert.Contains("点点构建", UI_Tool.M_instance.moduleList.Items.Cast<string>());
        CreatePtoPoint step = NewStep(10, 20, 30, 60);
        Assert.Equal("点点构建1", step.ModuleParam.ModuleName);
        Assert.Equal(job.GetoneImage(), step.Linkstring);
        // Running twice checks that outputs are overwritten and that only one record remains in
        // ResultsDic.
        job.Run();
        job.Run();
        Assert.Equal(20, Number(job, "点点构建1.中心X"));
        Assert.Equal(40, Number(job, "点点构建1.中心Y"));
        Assert.Equal(44.7214, Number(job, "点点构建1.距离"), 4);
        double radians = Number(job, "点点构建1.弧度");
        // atan2(10−30, 60−20) = atan2(−20, 40) ≈ −0.4636 radians, i.e. the X values play the role
        // of rows.
        Assert.Equal(Math.Atan2(-20, 40), radians, 9);
        double degrees = radians * 180 / Math.PI + 90;
        Assert.Equal(degrees, Number(job, "点点构建1.角度"), 9);
        QLine line = (QLine)job.GetOutPutParamByName("点点构建1.直线", DataType.直线);
        // The line keeps the entered points as its start and end.
        Assert.Equal(new[] { 10, 20, 30, 60.0 }, new[] { line.起点.X, line.起点.Y, line.终点.X, line.终点.Y }.Select(v => Math.Round(v, 9)));
        Assert.Equal(true, job.GetOutPutParamByName("点点构建1.模块运行状态", DataType.布尔));
        CommonResult record = Assert.Single(job.ResultsDic["点点构建1"]);
        Assert.Equal(new[] { 20, 40, degrees, 44.7214 }, new[] { record.Q_ROW, record.Q_COL, record.Q_Angle, Math.Round(record.Distance, 4) });
        Assert.Contains("点点构建1 X:20 Y:40", UI_Out.M_instance.Text);
        Assert.Contains("中点坐标 20;40;" + degrees.ToString("R"), LogText("OperaLog.txt"));
    }

    [Fact]
    public void LinkedPointsAreReadFromEarlierOutputsAndAnUnknownLinkKeepsTheValue()
    {
        Cthread job = NewJob();
        NewStep(10, 20, 30, 60);
        CreatePtoPoint second = NewStep(0, 0, 7, 9);
        Assert.Equal("点点构建2", second.ModuleParam.ModuleName);
        // Links to the first step's outputs replace X1 and Y1 with 20 and 40. 无.中心X names no
        // output, so X2 keeps its value 7.
        second.Linkstring1 = "点点构建1.中心X";
        second.Linkstring2 = "点点构建1.中心Y";
        second.Linkstring3 = "无.中心X";
        job.Run();
        Assert.Equal(new[] { 20, 40, 7.0 }, new[] { second.pointx1, second.pointy1, second.pointx2 });
    }

    [Fact]
    public void MistakesAreReportedAndAFailedRunPublishesFalse()
    {
        // Clearing the panel leaves only text written by this test for the checks that follow.
        UI_Out.M_instance.Clear();
        NewJob(false);
        // A job without an image makes ExeModule return false and print 无图像输入.
        Assert.False(NewStep(10, 20, 30, 60).ExeModule());
        Assert.Contains("无图像输入", UI_Out.M_instance.Text);
        Cthread job = NewJob();
        CreatePtoPoint step = NewStep(10, 20, 30, 60);
        UI_CreatePtoPoint.Instance.Open(step);
        // Clearing the tree selection while the dialog is open makes the run fail and print
        // 获取对象失败.
        UI_Tool.M_instance.jobView.SelectedNode = null;
        Assert.False(step.ExeModule());
        Assert.Contains("获取对象失败", UI_Out.M_instance.Text);
        UI_CreatePtoPoint.Instance.Hide();
        // With a null ModuleName the run logs an ArgumentNullException to ErrorLog.txt, and the
        // false run state lands under the key ".模块运行状态", because null + "." concatenates to ".".
        step.ModuleParam.ModuleName = null;
        Assert.False(step.ExeModule());
        Assert.Equal(false, job.GetOutPutParamByName(".模块运行状态", DataType.布尔));
        Assert.Contains("ArgumentNullException", LogText("ErrorLog.txt"));
    }

    [Fact]
    public void AReopenedProjectRunsWithItsSavedSettings()
    {
        Cthread job = NewJob();
        NewStep(10, 20, 30, 60);
        string path = Path.GetTempFileName();
        UI_Tool.M_instance.SaveProject(path);
        // Reopening gives new job objects, but the step keeps its points and offset, so the run
        // repeats the same numbers.
        UI_Tool.M_instance.OpenProject(path);
        Cthread reopened = Cthread.FindJobByName(job.jobName);
        Assert.NotSame(job, reopened);
        reopened.Run();
        Assert.Equal(new[] { 20, 40, 63.4349, 44.7214 },
            new[] { "中心X", "中心Y", "角度", "距离" }.Select(name => Math.Round(Number(reopened, "点点构建1." + name), 4)));
    }

    [Fact]
    public void TheDialogRunsTheStepAndShowsItsResults()
    {
        NewJob();
        UI_CreatePtoPoint dialog = UI_CreatePtoPoint.Instance;
        CreatePtoPoint step = NewStep(0, 0, 0, 0);
        step.Linkstring1 = "点点构建1.中心X";
        dialog.Open(step);
        dialog.x1.Value = 10;
        dialog.y1.Value = 20;
        dialog.x2.Value = 30;
        dialog.y2.Value = 60;
        dialog.offset.Value = 90;
        dialog.showline.Checked = true;
        // An emptied link text makes Apply store null, so X1 comes from the spin box.
        dialog.linkControls2.Text = "";
        dialog.run.PerformClick();
        Assert.Null(step.Linkstring1);
        // Open showed the image and cleared earlier drawings, so only the line drawn because of
        // showline remains.
        Assert.Single(dialog.hWindow_Final1.Shown);
        Assert.Equal("20", dialog.cTextBox1.TextStr);
        Assert.Equal("40", dialog.cTextBox2.TextStr);
        Assert.Equal(63.435, double.Parse(dialog.cTextBox3.TextStr), 3);
        Assert.Equal("44.7214", dialog.cTextBox4.TextStr);
        // The run handler sets Runtool back to false after the run.
        Assert.False(step.Runtool);
    }
}
