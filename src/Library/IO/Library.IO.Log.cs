/*
 * Writes formatted lines either to standard error or, when the constructor is given true, to a
 * ".log" file beside the entry assembly. ElapsedWriteLine prefixes each message with the time
 * measured since construction, then passes the result through WriteLine.
 */
using Library;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Library.IO
{
    /// <summary>ログを行単位で追記するクラス。</summary>
    public class Log : Base
    {
        string mFileName;
        /// <summary>
        /// Starts when the Log is created, so every elapsed prefix counts from construction and not
        /// from the first write.
        /// </summary>
        Stopwatch mStopwatch = Stopwatch.StartNew();

        /// <summary><see cref="Log"/> オブジェクトを生成する。</summary>
        /// <param name="fileName">true でプログラムと同じフォルダーの「プログラム名.log」に出力する。false で標準エラーに出力する。</param>
        public Log(bool fileName)
        {
            if (fileName)
            {
                // Only the extension changes, so a program at C:\app\tool.exe logs to
                // C:\app\tool.log.
                mFileName = System.IO.Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".log");
            }
        }

        /// <summary>書式を適用した1行を出力する。</summary>
        /// <param name="format">書式。</param>
        /// <param name="args">書式に適用する値。</param>
        public void WriteLine(string format, params object[] args)
        {
            // The line is formatted before the output is chosen. Both targets therefore receive
            // the same text, for example "[00:00:01.2345678] message" from ElapsedWriteLine.
            var line = string.Format(format, args);
            // A null name means the constructor got false.
            if (mFileName == null)
            {
                Console.Error.WriteLine(line);
                return;
            }

            // 一時ファイル削除用の別プロセスも同じファイルに追記するので、1行毎に開いて閉じる。
            System.IO.File.AppendAllText(mFileName, line + Environment.NewLine, Encoding.UTF8);
        }

        /// <summary>ログ生成時からの経過時間を付けて、書式を適用した1行を出力する。</summary>
        /// <param name="format">書式。</param>
        /// <param name="args">書式に適用する値。</param>
        public void ElapsedWriteLine(string format, params object[] args)
            => WriteLine("[{0}] {1}", mStopwatch.Elapsed, string.Format(format, args));
    }
}
