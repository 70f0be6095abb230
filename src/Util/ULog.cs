/*
 * Buffers log text in memory and appends it to a dated text file in a folder under the executing
 * assembly's directory, with a second dated file for exception reports. The Append methods only
 * add to a StringBuilder. Nothing reaches disk until Write is called, which then empties the
 * buffer. Error skips the buffer and writes straight to the error file, walking the chain of inner
 * exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;

namespace JALVINO.Mall.Service.Util
{
    public class ULog
    {
        static string _appPath;
        static ULog()
        {
            // Resolved once per process, so every instance's folder starts from the assembly's
            // directory.
            _appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private string _path = string.Empty;
        private StringBuilder _cache = new StringBuilder();

        public string FileName { get; set; }
        public string ErrorFileName { get; set; }
        public bool Enable { get; set; }
        public ULog()
            : this(new string[0])
        {

        }
        /// <summary>
        /// Each segment nests one level deeper; for example, ULog("logs", "pay") writes under
        /// appDir\logs\pay.
        /// </summary>
        public ULog(params string[] paths)
        {
            this.FileName = "log";
            this.ErrorFileName = "error";
            _path = _appPath;
            for (int i = 0; i < paths.Length; i++)
            {
                _path = Path.Combine(_path, paths[i]);
            }
        }

        /// <summary>
        /// 添加一条日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="args"></param>
        public void AppendFormat(string msg, params object[] args)
        {
            AppendAll(msg, false, false, args);
        }

        public void AppendLine()
        {
            _cache.Append(Environment.NewLine);
        }

        /// <summary>
        /// 添加一条日志，并在结尾自动添加有一个换行符
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="args"></param>
        public void AppendLine(string msg, params object[] args)
        {
            AppendAll(msg, true, false, args);
        }

        /// <summary>
        /// 添加一条日志，并在开始添加日期，结尾添加换行符
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="args"></param>
        public void AppendDTLine(string msg, params object[] args)
        {
            AppendAll(msg, true, true, args);
        }

        /// <summary>
        /// 添加一条日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="newLine">在末端添加换行符</param>
        /// <param name="datePrefix">在开始添加日期</param>
        /// <param name="args"></param>
        public void AppendAll(string msg, bool newLine, bool datePrefix, params object[] args)
        {
            if (datePrefix)
            {
                _cache.AppendFormat("[{0}] ", DateTime.Now);
            }
            // msg is a composite format string, so literal braces in it must be doubled or
            // AppendFormat throws a FormatException.
            _cache.AppendFormat(msg, args);

            if (newLine)
            {
                _cache.Append(Environment.NewLine);
            }
        }

        /// <summary>
        /// 将日志写入到文件
        /// </summary>
        public void Write()
        {
            // When disabled, buffered text is thrown away rather than kept for a later Write.
            if (!this.Enable)
            {
                this._cache.Clear();
                return;
            }

            // With nothing buffered, no directory or file is touched.
            if (this._cache.Length == 0) return;



            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }

            // The current date is part of the name, so the default FileName gives
            // log(yyyy-MM-dd).txt and each day gets its own file.
            string path = string.Format("{0}\\{1}({2}).txt", _path, this.FileName, DateTime.Now.ToString("yyyy-MM-dd"));

            // Creates the file if it is missing, otherwise adds to its end; the buffer is cleared
            // only after the write succeeds.
            File.AppendAllText(path, _cache.ToString());
            _cache.Clear();
        }

        /// <summary>
        /// Ignores Enable and leaves the shared buffer untouched.
        /// </summary>
        public void Error(Exception ex)
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }

            string path = string.Format("{0}\\{1}({2}).txt", _path, this.ErrorFileName, DateTime.Now.ToString("yyyy-MM-dd"));

            StringBuilder msg = new StringBuilder();
            msg.AppendFormat("[{0}]{1}", DateTime.Now, Environment.NewLine);
            Error(ex, msg);
            msg.AppendFormat("=================================================={0}", Environment.NewLine);
            File.AppendAllText(path, msg.ToString());
        }
        void Error(Exception ex, StringBuilder msg)
        {
            // Writes the type name, message and stack trace, then recurses so each inner exception
            // follows under a marker line.
            msg.AppendFormat("错误类型：{1}{0}错误信息：{0}{2}{0}{3}{0}", Environment.NewLine, ex.GetType().Name, ex.Message, ex.StackTrace);
            if (ex.InnerException != null)
            {
                msg.AppendFormat("---InnerException---{0}", Environment.NewLine);
                Error(ex.InnerException, msg);
            }
        }
    }
}
