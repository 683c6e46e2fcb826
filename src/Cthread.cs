/*
 * Keeps every job in a static list. Each job has its image, its ordered steps and a table of named
 * outputs that steps publish and read by link. Building or deserializing a job rebuilds that table
 * and, when the image file exists, loads the image and publishes it under "<jobName>.图像". Run
 * shows the image in the main window, executes each step in list order, then prints every
 * CommonResult in ResultsDic to the output panel.
 */
using Algorithm.TemplateModule;
using HalconDotNet;
using Kintai.VisionCore;
using Plugin.Raltazo;
using QT.VisionWindow.ImageWindow;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

namespace Algorithm.Cthreads
{
    /// <summary>A job: an image read from a file and the steps that run on it in order.</summary>
    [Serializable]
    public class Cthread
    {
        /// <summary>
        /// FindJobByName searches this list by jobName, so when two jobs share a name the first one
        /// wins.
        /// </summary>
        public static List<Cthread> Jobs = new List<Cthread>();
        public string jobName, imagePath;
        public List<ToolBase> Tools = new List<ToolBase>();
        /// <summary>
        /// These three are not written when saving, so a reopened job gets them back only through
        /// ReadImage; ResultsDic stays null until some code assigns it, and Run then prints
        /// nothing.
        /// </summary>
        [NonSerialized] public HImage image;
        [NonSerialized] public Dictionary<string, List<CommonResult>> ResultsDic;
        /// <summary>The outputs by link ("<ModuleName>.<name>"): their DataType's name and value.</summary>
        [NonSerialized] public Dictionary<string, Tuple<string, object>> Outputs;

        public Cthread(string name, string path)
        {
            jobName = name;
            imagePath = path;
            ReadImage(default);
        }

        /// <summary>
        /// Runs after BinaryFormatter restores jobName and imagePath, and also from the constructor
        /// with a default context. Outputs is created before the file check, so a job without an
        /// image still has an empty table.
        /// </summary>
        [OnDeserialized]
        void ReadImage(StreamingContext context)
        {
            Outputs = new Dictionary<string, Tuple<string, object>>();
            if (!File.Exists(imagePath)) return;
            image = new HImage(imagePath);
            Outputs[GetoneImage()] = Tuple.Create(DataType.图像.ToString(), (object)image);
        }

        public static Cthread FindJobByName(string name) => Jobs.Find(j => j.jobName == name);

        /// <summary>
        /// Null when no image is loaded; with an image, job 作业1 gives "作业1.图像".
        /// </summary>
        public string GetoneImage() => image == null ? null : jobName + ".图像";

        public object GetOutPutParamByName(string link, DataType type)
        {
            // Null for an unknown link, or when the stored type name differs, e.g. asking for a 图像
            // output as 数值.
            return Outputs.TryGetValue(link, out Tuple<string, object> o) && o.Item1 == type.ToString() ? o.Item2 : null;
        }

        public void Run()
        {
            ImageWindowControl.M_instance.hwc_imageWindow.HobjectToHimage(image);
            // Steps run in list order, so a step can read outputs that earlier steps published in
            // this same run.
            foreach (ToolBase tool in Tools) tool.ExeModule();
            if (ResultsDic == null) return;
            foreach (var results in ResultsDic)
            {
                foreach (CommonResult r in results.Value)
                {
                    UI_Out.M_instance.Output(results.Key + " X:" + r.Q_ROW + " Y:" + r.Q_COL + " 角度:" + r.Q_Angle + " 距离:" + r.Distance, Color.Black);
                }
            }
        }
    }
}
