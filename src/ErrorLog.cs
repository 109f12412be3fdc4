/*
 * Appends timestamped lines to one log file whose path is held in static state. SetPath must come
 * before Output or Delete. Every failure, including an unset path, is swallowed, so logging never
 * throws.
 */
using System;
using System.Text;
using System.IO;

namespace StdbUpdateUsingCabs
{
    public class ErrorLog
    {
        private static string ErrorLogPath { get; set; }

        /// <summary>
        /// ログファイルのパスをセットする
        /// </summary>
        /// <param name="Path">ログファイルのパス</param>
        public static void SetPath(string Path)
        {
            ErrorLogPath = Path;
        }

        /// <summary>
        /// ログファイルを削除する
        /// </summary>
        public static void Delete()
        {
            try
            {
                System.IO.File.Delete(ErrorLogPath);
            }
            catch { }
        }

        /// <summary>
        /// ログファイルを出力する
        /// </summary>
        /// <param name="Line">ログ記述内容</param>
        /// <param name="SubLine">その他情報</param>
        public static void Output(string Line, string SubLine="")
        {
            try
            {
                // Nothing is written for an empty Line. Each line is built from separate appends:
                // timestamp, text, an optional " (SubLine)" and CRLF, all in Shift_JIS.
                if (!String.IsNullOrEmpty(Line))
                {
                    // 記述時間をセット
                    File.AppendAllText(ErrorLogPath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ： "), Encoding.GetEncoding("SHIFT_JIS"));
                    
                    // 記述内容をセット
                    File.AppendAllText(ErrorLogPath, Line, Encoding.GetEncoding("SHIFT_JIS"));

                    if (!String.IsNullOrEmpty(SubLine))
                    {
                        // その他情報
                        File.AppendAllText(ErrorLogPath, string.Format(" ({0})", SubLine), Encoding.GetEncoding("SHIFT_JIS"));
                    }
                    // 改行セット
                    File.AppendAllText(ErrorLogPath, "\r\n", Encoding.GetEncoding("SHIFT_JIS"));
                }
            }
            catch { }
        }
    }
}
