/*
 * Defines a vision-tool module that builds geometry from two points read from other modules'
 * outputs. GetImage resolves the linked input image and the four linked coordinate values (x1, y1,
 * x2, y2) from the owning job. ExeModule calls GetImage and computes the distance, angle and
 * midpoint of the two points. It fits a line through them, builds cross and segment contours, and
 * draws them in the configuration window or the main image window depending on Runtool. It then
 * publishes the values as named output parameters and as a CommonResult entry in the job's
 * ResultsDic.
 */
using Algorithm.Cthreads;
using Algorithm.TemplateModule;
using HalconDotNet;
using Kintai.VisionCore;
using Newtonsoft.Json;
using Plugin.Raltazo;
using ProSchedule;
using QT;
using QT.VisionWindow;
using QT.VisionWindow.ImageWindow;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ViewWindow;
using ViewWindow.Model;
using ViewWindowControl;

namespace ZenviNo
{
    [Serializable]
    [Category("模块列表")]
    [DisplayName("点点构建")]
    public class CreatePtoPoint : ToolBase
    {

        /// <summary>
        /// Filled from the input image by GetImageSize in GetImage; ExeModule derives the cross
        /// sizes from this width.
        /// </summary>
        internal int imagewith;
        internal int imageheigh;

        /// <summary>
        /// Owning job, resolved lazily in GetImage through base.GetJob() and used for every
        /// linked-value lookup.
        /// </summary>
        [NonSerialized]
        private Cthread unitCell;
        [NonSerialized]
        private HImage inputImage;
        /// <summary>
        /// Name of the upstream output holding the image; Linkstring1 to Linkstring4 below name the
        /// outputs for pointx1, pointy1, pointx2 and pointy2 in that order.
        /// </summary>
        internal string Linkstring = null;
        internal double pointx1 = 0;
        internal double pointy1 = 0;
        internal double pointx2 = 0;
        internal double pointy2 = 0;
        /// <summary>
        /// Angle of the point-to-point line in radians from HMisc.AngleLx; it is converted to
        /// degrees and shifted by dOffset wherever an angle in degrees is shown or output.
        /// </summary>
        internal HTuple centerpointa = 0;
        internal double centerpointx = 0;
        internal double centerpointy = 0;
        internal double centerpointd = 0;
        /// <summary>
        /// Display switches read by ExeModule: showcross draws the two end crosses, showmicro the
        /// midpoint cross and showline the segment, and only showline fills the result text boxes
        /// in the configuration window.
        /// </summary>
        internal bool showmicro = false;
        internal bool showline = false;

        internal bool showcross = false;
        internal  bool loadfrom = false; 
        internal string Linkstring1 = null,Linkstring2 = null, Linkstring3 = null, Linkstring4 = null;
        [NonSerialized] private object linkValue = new object();
        [NonSerialized] private object linkValue1 = new object();
        [NonSerialized] private object linkValue2 = new object();
        [NonSerialized] private object linkValue3 = new object();
        [NonSerialized]
        private object linkValue4 = new object();

        [NonSerialized]
        internal List<ROI> L_regions = new List<ROI>();
        [NonSerialized]
        private HXLDCont XCross1 = new HXLDCont();
        [NonSerialized]
        private HXLDCont XCross2 = new HXLDCont();
        [NonSerialized]
        private HXLDCont XCross3 = new HXLDCont();

        [NonSerialized]
        private HXLDCont XCross4 = new HXLDCont();
        /// <summary>
        /// These fields are NonSerialized, so ExeModule re-creates them when they are null rather
        /// than relying on these initializers.
        /// </summary>
        [NonSerialized]
        CommonResult commonResult = new CommonResult();
        [NonSerialized]
        private List<CommonResult> ResultsList = new List<CommonResult>();
        /// <summary>
        /// Degree offset added to the computed angle before it is logged, displayed, output and
        /// stored in the result.
        /// </summary>
        internal  double dOffset=0;
        internal QLine resultLine = new QLine();
        public CreatePtoPoint()
        {
            // The image link defaults to the first image of the job selected in the job tree, so
            // construction needs a selected node and an existing UI_CreatePtoPoint instance.
            Linkstring = Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).GetoneImage();
            UI_CreatePtoPoint.Instance.linkControls1.Text = Linkstring;
            GetImage();
        }

        internal void GetImage()
        {
            try
            {
                // Resolved only once; later calls reuse the cached job.
                if (this.unitCell == null)
                {
                    unitCell = base.GetJob();
                }
                if (Linkstring != null)
                {
                     DataType type =UI_CreatePtoPoint.Instance.linkControls1.DataType;
                    linkValue = unitCell.GetOutPutParamByName(Linkstring, type);
                    // A direct cast, so a linked value that is not an HImage throws and lands in
                    // the catch below.
                    inputImage = (HImage)linkValue;
                }
                if (inputImage != null)
                {
                    if (UI_CreatePtoPoint.Instance.Visible)
                    {
                        // Shows the image only when the configuration window is visible and this
                        // module's job is the one selected in the tree.
                        if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)

                        {
                            UI_CreatePtoPoint.Instance.hWindow_Final1.HobjectToHimage(inputImage);
                        }
                    }
                    inputImage.GetImageSize(out imagewith, out imageheigh);
                }
                if(Linkstring1!=null)
                {
                    UI_CreatePtoPoint.Instance.linkControls2.Text = Linkstring1;
                    DataType type1 = UI_CreatePtoPoint.Instance.linkControls2.DataType;
                    linkValue1 = unitCell.GetOutPutParamByName(Linkstring1, type1);
                    // The value is parsed through its string form; when the lookup returns null
                    // the coordinate keeps its previous value instead of being reset.
                    if(linkValue1!=null) pointx1 =Convert.ToDouble(linkValue1.ToString());
                }
                if(Linkstring2 != null)
                {
                    UI_CreatePtoPoint.Instance.linkControls3.Text = Linkstring2;
                    DataType type2 = UI_CreatePtoPoint.Instance.linkControls3.DataType;
                    linkValue2 = unitCell.GetOutPutParamByName(Linkstring2, type2);
                    if (linkValue2 != null) pointy1 = Convert.ToDouble(linkValue2.ToString());
                }
                if (Linkstring3 != null)
                {
                    UI_CreatePtoPoint.Instance.linkControls4.Text = Linkstring3;
                    DataType type3 = UI_CreatePtoPoint.Instance.linkControls4.DataType;
                    linkValue3 = unitCell.GetOutPutParamByName(Linkstring3, type3);
                    if (linkValue3 != null) pointx2 = Convert.ToDouble(linkValue3.ToString());
                }
                if (Linkstring4 != null)
                {
                    UI_CreatePtoPoint.Instance.linkControls5.Text = Linkstring4;
                    DataType type4 = UI_CreatePtoPoint.Instance.linkControls5.DataType;
                    linkValue4 = unitCell.GetOutPutParamByName(Linkstring4, type4);
                    if (linkValue4 != null) pointy2 = Convert.ToDouble(linkValue4.ToString());
                }

            }
            catch
            {
                // Reports the failure and rethrows, so a caller such as ExeModule still sees the
                // exception.
                UI_Out.M_instance.Output("获取对象失败", Color.Red);
                throw;
            }


        }

        public override bool ExeModule()
        {
            try
            {
                //重新更新输入

                GetImage();
                // GetImage only assigns inputImage when Linkstring is set, so an image from an
                // earlier run can remain here.
                if (this.inputImage == null)
                {
                    UI_Out.M_instance.Output("无图像输入", Color.Red);
                    return false;
                }
                if(commonResult==null) commonResult= new CommonResult();
                if(ResultsList == null)  ResultsList = new List<CommonResult>();
                // The list object is reused across runs and is the same instance stored in
                // ResultsDic, so clearing it also empties the entry other code reads.
                if(ResultsList.Count>0)
                    ResultsList.Clear();
                if (unitCell.ResultsDic == null) unitCell.ResultsDic = new Dictionary<string, List<CommonResult>>();
                if (!unitCell.ResultsDic.ContainsKey(this.ModuleParam.ModuleName))
                {
                    unitCell.ResultsDic.Add(this.ModuleParam.ModuleName, ResultsList);
                }
                if (XCross1 == null)  XCross1 = new HXLDCont();
                if (XCross2 == null)  XCross2 = new HXLDCont();
                if (XCross3 == null)  XCross3 = new HXLDCont();
                if (XCross4 == null)  XCross4 = new HXLDCont();
                double[] X1 = new double[2];
                double[] Y1 = new double[2];
                X1[0] = pointx1;
                X1[1] = pointx2;
                Y1[0] = pointy1;
                Y1[1] = pointy2;
                // Example: points (100, 200) and (300, 400) give distance sqrt(200² + 200²) ≈
                // 282.8427 and midpoint (200, 300).
                resultLine = FitLine(X1, Y1);
                centerpointd = HMisc.DistancePp(pointx1, pointy1,pointx2,pointy2);
                centerpointa = HMisc.AngleLx(pointx1, pointy1, pointx2, pointy2);
                centerpointx = (pointx1 + pointx2) / 2;
                centerpointy = (pointy1 + pointy2) / 2;
                // The x values go in the row position of the cross; the size uses integer
                // division, so a 2448-pixel width gives 122 for the end crosses and 97 for the
                // midpoint cross.
                XCross1.GenCrossContourXld(pointx1, pointy1, imagewith / 20, 0);
                XCross2.GenCrossContourXld(pointx2, pointy2, imagewith / 20, 0);
                // Only the midpoint cross is rotated, by the line angle; the end crosses stay
                // axis-aligned.
                XCross3.GenCrossContourXld(centerpointx, centerpointy, imagewith / 25, centerpointa);

                Log.SaveOperaLog("中点坐标", centerpointx.ToString() + ";" + centerpointy.ToString()+";"+(centerpointa.TupleDeg()+dOffset));
                // A two-point polygon, so the contour is the segment from the first point to the
                // second.
                XCross4.GenContourPolygonXld(new HTuple(pointx1)
                    .TupleConcat(pointx2),
                    new HTuple(pointy1)
                    .TupleConcat(pointy2));
                // This check runs after all geometry is built, so a missing window returns false
                // only after the calculations.
                if (UI_CreatePtoPoint.Instance == null)
                {

                    UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
                    return false;
                }
                // Runtool selects the target window: the configuration window when true, the main
                // image window otherwise.
                if (this.Runtool == true)
                {
             

                    if (showcross==true)
                    {
                        UI_CreatePtoPoint.Instance.hWindow_Final1.DispObj(XCross1, "green");
                        UI_CreatePtoPoint.Instance.hWindow_Final1.DispObj(XCross2, "green");
                    }
               

                    if (showmicro == true) UI_CreatePtoPoint.Instance.hWindow_Final1.DispObj(XCross3, "blue");
                    if (showline == true)
                    {
                        UI_CreatePtoPoint.Instance.hWindow_Final1.DispObj(XCross4, "green");
                        UI_CreatePtoPoint.Instance.cTextBox1.TextStr = centerpointx.ToString();
                        UI_CreatePtoPoint.Instance.cTextBox2.TextStr = centerpointy.ToString();
                       
                        // Example: an angle of 0.5 rad shows as about 28.6479 degrees plus
                        // dOffset.
                        UI_CreatePtoPoint.Instance.cTextBox3.TextStr = (centerpointa.TupleDeg()+dOffset).ToString();
                        UI_CreatePtoPoint.Instance.cTextBox4.TextStr = centerpointd.ToString("0.0000");
                    }
                }
                else
                {
                 
                    if (showcross == true)
                    {
                        GetImageWindowControl().hwc_imageWindow.DispObj(XCross1, "green");
                        GetImageWindowControl().hwc_imageWindow.DispObj(XCross2, "green");
                    }
                    if (showmicro == true) GetImageWindowControl().hwc_imageWindow.DispObj(XCross3, "blue");
                    if (showline == true)
                    {
                        GetImageWindowControl().hwc_imageWindow.DispObj(XCross4, "green");
                    }
                }
           
                // Each contour is wrapped in a new HXLD inside a one-element list, matching the
                // contour-collection output type.
                List<HXLD> firstPointList = new List<HXLD>();
                firstPointList.Add(new HXLD(XCross1));
                this.AddOutPutParam("创建首点", DataType.轮廓集合.ToString(), firstPointList);

                List<HXLD> lastPointList = new List<HXLD>();
                lastPointList.Add(new HXLD(XCross2));
                this.AddOutPutParam("创建末点", DataType.轮廓集合.ToString(), lastPointList);

                List<HXLD> centerPointList = new List<HXLD>();
                centerPointList.Add(new HXLD(XCross3));
                this.AddOutPutParam("创建中点", DataType.轮廓集合.ToString(), centerPointList);

           
                List<HXLD> lineList = new List<HXLD>();
                lineList.Add(new HXLD(XCross4));
                this.AddOutPutParam("两点直线", DataType.轮廓集合.ToString(), lineList);
                this.AddOutPutParam("中心X", DataType.数值.ToString(), centerpointx);
                this.AddOutPutParam("中心Y", DataType.数值.ToString(), centerpointy);
                this.AddOutPutParam("弧度", DataType.数值.ToString(), centerpointa);
                this.AddOutPutParam("角度", DataType.数值.ToString(), centerpointa.TupleDeg() + dOffset);
                this.AddOutPutParam("距离", DataType.数值.ToString(), centerpointd);
                this.AddOutPutParam("直线", DataType.直线.ToString(), resultLine);

                // One CommonResult instance is reused and overwritten each run; Q_ROW and Q_COL
                // take the midpoint x and y in that order.
                commonResult.ProjectId = this.ModuleParam.ProjectID;
                commonResult.Tooltype = this.ModuleParam.tooltype;
                commonResult.Q_ROW = centerpointx;
                commonResult.Q_COL = centerpointy;
                commonResult.Q_Angle = centerpointa.TupleDeg() + dOffset;
                commonResult.Distance = centerpointd;
                ResultsList.Add(commonResult);
                // Re-assigns the entry, covering a dictionary that already held a different list
                // under this module name.
                unitCell.ResultsDic[this.ModuleParam.ModuleName] = ResultsList;

                this.AddOutPutParam("模块运行状态", DataType.布尔.ToString(), true);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the run, including one rethrown from GetImage, ends here with
                // status false and a logged error.
                this.AddOutPutParam("模块运行状态", DataType.布尔.ToString(), false);
                Log.SaveError(ex);
                return false;
            }
        }
        /// <summary>
        /// 求最佳拟合直线
        /// </summary>
        /// <param name="X">X像素坐标数组</param>
        /// <param name="Y">Y像素坐标数组</param>
        /// <returns>最佳拟合直线</returns>
        private QLine FitLine(double[] X, double[] Y)
        {
            // Starts the tuples from index 0, so X must be non-empty, and Y is read at every index
            // of X, so it must be at least as long.
            HTuple _X = X[0];
            HTuple _Y = Y[0];
            for (int i = 1; i < X.Length; i++)
            {
                _X = _X.TupleConcat(X[i]);
                _Y = _Y.TupleConcat(Y[i]);
            }
            HObject xldcont;
            HOperatorSet.GenContourPolygonXld(out xldcont, _X, _Y);
            HTuple row1, col1, row2, col2, nr, nc, dist;
            // Tukey weighting with all points used (-1), no end points clipped, 5 iterations and
            // clipping factor 2; with the two points ExeModule passes, the fit is the line through
            // both points.
            HOperatorSet.FitLineContourXld(xldcont, "tukey", -1, 0, 5, 2, out row1, out col1, out row2, out col2,
               out nr, out nc, out dist);
            xldcont.Dispose();

            QLine result = new QLine();
            // The fitted start and end row/column are stored in the X and Y members of the start
            // and end points.
            result.起点.X = row1;
            result.起点.Y = col1;
            result.终点.X = row2;
            result.终点.Y = col2;
            return result;
        }
    }
}
