// Stand-in for the installed product's cache creator: it writes the list of the files under its
// working folder to Cache.txt there, so a run shows that it ran and what the folder then held.
using System;
using System.IO;
using System.Linq;

namespace CacheCreator
{
    static class Program
    {
        /// <summary>
        /// 作業フォルダ配下のファイル一覧をCache.txtに書き出す
        /// </summary>
        static void Main()
        {
            string folder = Environment.CurrentDirectory;
            string cachePath = Path.Combine(folder, "Cache.txt");
            string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(file => file != cachePath)
                .Select(file => file.Substring(folder.Length + 1))
                .OrderBy(file => file, StringComparer.Ordinal).ToArray();
            File.WriteAllLines(cachePath, files);
        }
    }
}
