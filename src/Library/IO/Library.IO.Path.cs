using Library;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Library.IO
{
    /// <summary>パス情報を扱う静的なメソッドを集めたクラス。</summary>
    public class Path : Base
    {

        /// <summary>elements で指定された文字列シーケンスを '\' で一つの文字列パスに結合する。</summary>
        /// <param name="elements">パス文字列シーケンス。</param>
        /// <returns>System.String。</returns>
        public static string Combine(params string[] elements)
        {
            var r = new List<string>();
            foreach (var (index, element) in Standard.Enumerate<string>(elements))
            {
                // Separators are trimmed from the end of every element and from the start of all
                // but the first, so a leading root "\" stays. Combine("C:\\a\\", "/b") gives
                // "C:\\a\\b" and Combine("\\", "b") gives "\\b"; other empty elements are dropped.
                var e = element.TrimEnd('\\', '/');
                if (0 < index) { e = e.TrimStart('\\', '/'); }
                if (0 < e.Length || (0 == index && 0 < element.Length)) { r.Add(e); }
            }
            return string.Join("\\", r);
        }
        /// <summary>elements で指定された文字列シーケンスを '\' で一つの文字列パスに結合する。</summary>
        /// <param name="elements">パス文字列シーケンス。</param>
        /// <returns>System.String。</returns>
        public static string Combine(IEnumerable<string> elements)
            => Combine(elements.ToArray());

        /// <summary>ファイル名と拡張子を返す。</summary>
        /// <param name="fileName">パス文字列。</param>
        /// <returns>System.String。</returns>
        public static string GetFileName(string fileName)
            => System.IO.Path.GetFileName(fileName);

        /// <summary>拡張子を除いたファイル名を返す。</summary>
        /// <param name="fileName">パス文字列。</param>
        /// <returns>System.String。</returns>
        public static string GetFileNameWithoutExtension(string fileName)
            => System.IO.Path.GetFileNameWithoutExtension(fileName);

        /// <summary>拡張子を返す。</summary>
        /// <param name="fileName">パス文字列。</param>
        /// <returns>System.String。</returns>
        public static string GetExtension(string fileName)
            => System.IO.Path.GetExtension(fileName);

        /// <summary>フォルダー名を返す。</summary>
        /// <param name="fileName">パス文字列。</param>
        /// <returns>System.String。</returns>
        public static string GetFolderName(string fileName)
            => System.IO.Path.GetDirectoryName(fileName);

        /// <summary>絶対パスを返す。</summary>
        /// <param name="fileName">パス文字列。</param>
        /// <returns>System.String。</returns>
        public static string GetFullPath(string fileName)
            => System.IO.Path.GetFullPath(fileName);

        /// <summary>ルートディレクトリ情報を返す。</summary>
        /// <param name="fileName">パス文字列。</param>
        /// <returns>System.String。</returns>
        public static string GetPathRoot(string fileName)
            => System.IO.Path.GetPathRoot(fileName);

        /// <summary>一時ファイルを作成し、そのパスを返す。</summary>
        /// <returns>System.String。</returns>
        public static string GetTempFileName()
            => System.IO.Path.GetTempFileName();

        /// <summary>末尾の '\' を除いた一時フォルダーのパスを返す。</summary>
        /// <returns>System.String。</returns>
        public static string GetTempFolderName()
            => System.IO.Path.GetTempPath().TrimEnd('\\');
    }
}
