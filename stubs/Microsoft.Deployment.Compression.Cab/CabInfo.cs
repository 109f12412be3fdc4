// Stand-in for Microsoft.Deployment.Compression.Cab.CabInfo: the real library calls Windows'
// cabinet.dll; this one hands the work to Debian's cabextract.
using System;
using System.Diagnostics;

namespace Microsoft.Deployment.Compression.Cab
{
    /// <summary>
    /// Cabファイル
    /// </summary>
    public class CabInfo
    {
        private readonly string path;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">Cabファイルのパス</param>
        public CabInfo(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Cabファイルの全ファイルを指定したフォルダに解凍します
        /// </summary>
        /// <param name="destDirectory">解凍先フォルダ</param>
        public void Unpack(string destDirectory)
        {
            ProcessStartInfo info = new ProcessStartInfo("cabextract")
            {
                Arguments = string.Format("-q -d \"{0}\" \"{1}\"", destDirectory, path),
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format("cabextract: {0}", error));
                }
            }
        }
    }
}
