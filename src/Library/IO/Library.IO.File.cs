using Library;
using System;
using System.Collections.Generic;
using System.IO;

namespace Library.IO
{
    /// <summary>ファイルを扱う静的なメソッドを集めたクラス。</summary>
    public class File : Base
    {
        /// <summary>コピー先のファイルが存在する時の動作。</summary>
        public enum BehaviorWhenFileExists
        {
            /// <summary>上書きする。</summary>
            Overwrite,
        }

        /// <summary>reader の行の反復器を返す。</summary>
        /// <param name="reader">読み込み元。</param>
        /// <returns>改行文字を除いた行の反復器。</returns>
        public static IEnumerable<string> Iterate(TextReader reader)
            => Standard.Iterate(reader.ReadLine, (line) => line == null);

        /// <summary>ファイルを削除する。</summary>
        /// <param name="fileName">ファイル名。</param>
        public static void Delete(string fileName)
            => System.IO.File.Delete(fileName);

        /// <summary>ファイルをコピーする。</summary>
        /// <param name="sourceFileName">コピー元のファイル名。</param>
        /// <param name="destinationFileName">コピー先のファイル名。</param>
        /// <param name="behavior">コピー先のファイルが存在する時の動作。</param>
        public static void Copy(string sourceFileName, string destinationFileName, BehaviorWhenFileExists behavior)
            => System.IO.File.Copy(sourceFileName, destinationFileName, behavior == BehaviorWhenFileExists.Overwrite);
    }
}
