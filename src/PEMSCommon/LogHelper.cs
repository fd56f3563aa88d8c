using System;
using System.IO;

namespace PEMSCommon
{
    /// <summary>
    /// 日志助手类：错误日志和安装日志写在程序目录下的 Log 文件夹中
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 写错误日志
        /// </summary>
        public static void WriteLog(string message, Exception ex)
        {
            Append("Error.log", message + Environment.NewLine + (ex == null ? "" : ex.ToString()));
        }

        /// <summary>
        /// 写安装日志
        /// </summary>
        public static void InstallLog(string title, string content)
        {
            Append("Install.log", title + Environment.NewLine + content);
        }

        /// <summary>
        /// Callers log from catch blocks and then return their own result, so nothing here may
        /// throw: a failure to write is dropped.
        /// </summary>
        private static void Append(string fileName, string text)
        {
            try
            {
                lock (_lock)
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, fileName), string.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}] {1}{2}", DateTime.Now, text, Environment.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
