/*
 * The left panel of the main window; it owns the job tree, the list of step types and the selected
 * job's steps. At construction it finds, by reflection over its own assembly, each ToolBase
 * subclass in category 模块列表. It lists their DisplayNames in the same order as modules, so an index
 * in one is an index in the other. The selected tree node names the current job: double-clicking a
 * module adds a step to that job, and double-clicking a step opens it in the 点点构建 dialog. Projects
 * are saved and opened as the whole Jobs list with BinaryFormatter.
 */
using Algorithm.Cthreads;
using Algorithm.TemplateModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ZenviNo;

namespace ProSchedule
{
    /// <summary>The main window's left panel: the jobs, the module list and the selected job's steps.</summary>
    public class UI_Tool : UserControl
    {
        public static UI_Tool M_instance = new UI_Tool();
        /// <summary>
        /// HideSelection is off so the current job stays highlighted when focus moves away; new
        /// steps take their job from SelectedNode.
        /// </summary>
        public TreeView jobView = new TreeView { Dock = DockStyle.Top, HideSelection = false };
        public ListBox moduleList = new ListBox { Dock = DockStyle.Top }, stepList = new ListBox { Dock = DockStyle.Fill };
        List<Type> modules = new List<Type>();

        public UI_Tool()
        {
            Dock = DockStyle.Left;
            Width = 260;
            foreach (Type t in GetType().Assembly.GetTypes())
            {
                // Types without CategoryAttribute are skipped through the null-conditional; a
                // matching type also needs DisplayNameAttribute for the next line.
                if (t.IsSubclassOf(typeof(ToolBase)) && ((CategoryAttribute)Attribute.GetCustomAttribute(t, typeof(CategoryAttribute)))?.Category == "模块列表")
                {
                    modules.Add(t);
                    moduleList.Items.Add(((DisplayNameAttribute)Attribute.GetCustomAttribute(t, typeof(DisplayNameAttribute))).DisplayName);
                }
            }
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.AddRange(new Control[]
            {
                Button("新建作业", () => { OpenFileDialog d = new OpenFileDialog(); if (d.ShowDialog() == DialogResult.OK) AddJob(d.FileName); }),
                Button("运行", () => Job?.Run()),
                Button("保存", () => { SaveFileDialog d = new SaveFileDialog(); if (d.ShowDialog() == DialogResult.OK) SaveProject(d.FileName); }),
                Button("打开", () => { OpenFileDialog d = new OpenFileDialog(); if (d.ShowDialog() == DialogResult.OK) OpenProject(d.FileName); }),
            });
            jobView.AfterSelect += (s, e) => ShowSteps();
            moduleList.DoubleClick += (s, e) => { if (Job != null && moduleList.SelectedIndex >= 0) AddStep(modules[moduleList.SelectedIndex]); };
            // Each step is cast to CreatePtoPoint, so this handler serves only that step type.
            stepList.DoubleClick += (s, e) => { if (stepList.SelectedIndex >= 0) UI_CreatePtoPoint.Instance.Open((CreatePtoPoint)Job.Tools[stepList.SelectedIndex]); };
            // WinForms docks the last-added controls first. The buttons therefore sit at the very
            // top, then the tree, the module label and list, and the step label, and the step list
            // fills what remains.
            Controls.AddRange(new Control[] { stepList, new Label { Text = "步骤", Dock = DockStyle.Top }, moduleList, new Label { Text = "模块列表", Dock = DockStyle.Top }, jobView, buttons });
        }

        static Button Button(string text, Action click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => click();
            return b;
        }

        /// <summary>
        /// Null when no node is selected; otherwise the first job with that node's name.
        /// </summary>
        Cthread Job => jobView.SelectedNode == null ? null : Cthread.FindJobByName(jobView.SelectedNode.Text);

        public void AddJob(string imagePath)
        {
            // The number is the job count plus one, so the third job is 作业3. The path may be null
            // or point nowhere, which gives a job without an image.
            Cthread job = new Cthread("作业" + (Cthread.Jobs.Count + 1), imagePath);
            Cthread.Jobs.Add(job);
            // Selecting the new node makes it the current job for steps added next.
            jobView.SelectedNode = jobView.Nodes.Add(job.jobName);
        }

        /// <summary>Creates a step in the selected job, named by its DisplayName and a number unique in the job.</summary>
        public ToolBase AddStep(Type type)
        {
            Cthread job = Job;
            // The step's constructor reads the tree's selected node, so the job must still be
            // selected at this point.
            ToolBase tool = (ToolBase)Activator.CreateInstance(type);
            // Takes the lowest free number: with 点点构建1 and 点点构建3 present, the new step becomes
            // 点点构建2.
            int n = 1;
            while (job.Tools.Exists(t => t.ModuleParam.ModuleName == tool.ModuleParam.tooltype + n)) n++;
            tool.ModuleParam.ModuleName = tool.ModuleParam.tooltype + n;
            job.Tools.Add(tool);
            ShowSteps();
            return tool;
        }

        void ShowSteps()
        {
            stepList.Items.Clear();
            foreach (ToolBase tool in Job.Tools) stepList.Items.Add(tool.ModuleParam.ModuleName);
        }

        public void SaveProject(string path)
        {
            // Writes the whole Jobs list; fields marked NonSerialized (image, results, outputs)
            // are left out.
            using (Stream file = File.Create(path)) new BinaryFormatter().Serialize(file, Cthread.Jobs);
        }

        public void OpenProject(string path)
        {
            // Replaces Jobs with new objects, and each job's OnDeserialized handler reloads its
            // image. Steps keep their saved jobName, so they find their job again by name.
            using (Stream file = File.OpenRead(path)) Cthread.Jobs = (List<Cthread>)new BinaryFormatter().Deserialize(file);
            jobView.Nodes.Clear();
            // Each node is selected in turn, so the last job ends up current.
            foreach (Cthread job in Cthread.Jobs) jobView.SelectedNode = jobView.Nodes.Add(job.jobName);
        }
    }
}
