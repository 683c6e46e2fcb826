/*
 * Base for a job's steps. Each step records its job's name and its type's DisplayName in
 * ModuleParam, runs through ExeModule, and publishes outputs into its job's table under
 * "<ModuleName>.<name>".
 */
using Algorithm.Cthreads;
using ProSchedule;
using QT.VisionWindow.ImageWindow;
using System;
using System.ComponentModel;

namespace Algorithm.TemplateModule
{
    [Serializable]
    public class ModuleParam
    {
        public string ModuleName, ProjectID, tooltype;
    }

    /// <summary>A step of a job.</summary>
    [Serializable]
    public abstract class ToolBase
    {
        public ModuleParam ModuleParam = new ModuleParam();
        public bool Runtool;
        /// <summary>The step's job: the one selected in the tree when the step was created.</summary>
        string jobName = UI_Tool.M_instance.jobView.SelectedNode.Text;

        /// <summary>
        /// The jobName initializer reads the tree's selected node, so a job must be selected when a
        /// step is created, and the step type must carry a DisplayNameAttribute.
        /// </summary>
        protected ToolBase()
        {
            ModuleParam.ProjectID = jobName;
            ModuleParam.tooltype = ((DisplayNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DisplayNameAttribute))).DisplayName;
        }

        public abstract bool ExeModule();

        public Cthread GetJob() => Cthread.FindJobByName(jobName);

        public ImageWindowControl GetImageWindowControl() => ImageWindowControl.M_instance;

        public void AddOutPutParam(string name, string type, object value)
        {
            // Overwrites any earlier value under the same key; ModuleName 点点构建1 and name 中心X give
            // the key 点点构建1.中心X.
            GetJob().Outputs[ModuleParam.ModuleName + "." + name] = Tuple.Create(type, value);
        }
    }
}
