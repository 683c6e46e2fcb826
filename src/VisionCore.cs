/*
 * Shared types: DataType, whose member names label outputs; CommonResult, the record a step's run
 * leaves; and a log that appends timestamped lines to files in the program's folder.
 */
using System;
using System.IO;

namespace Kintai.VisionCore
{
    /// <summary>The types of a job's outputs.</summary>
    public enum DataType
    {
        图像 = 1,
        直线 = 5,
        数值 = 8,
        布尔 = 15,
        轮廓集合 = 21,
    }

    public class CommonResult
    {
        public string ProjectId, Tooltype;
        public double Q_ROW, Q_COL, Q_Angle, Distance;
    }

    public static class Log
    {
        public static void SaveOperaLog(string title, string text) => Save("OperaLog.txt", title + " " + text);

        public static void SaveError(Exception ex) => Save("ErrorLog.txt", ex.ToString());

        static void Save(string file, string line)
        {
            // Each call appends one line and creates the file if it is absent.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), DateTime.Now + " " + line + Environment.NewLine);
        }
    }
}
