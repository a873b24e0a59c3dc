using System;
using System.Diagnostics;
using System.IO;

namespace CysaDex.Utility
{
    /// <summary>
    /// 系统日志：写入程序目录下Log\yyyyMMdd.log，并输出到Trace
    /// </summary>
    public static class SysLog
    {
        private static readonly object m_lock = new object();

        /// <summary>
        /// 日志目录
        /// </summary>
        public static string LogDirectory
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"); }
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        private static void Write(string level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, level, message);
            Trace.WriteLine(line);
            try
            {
                lock (m_lock)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Path.Combine(LogDirectory, DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("【写日志失败】" + ex.Message);
            }
        }
    }
}
