/*
 * Serializes work across processes with a lock file. The constructor blocks until it can open the
 * file with no sharing, and that open handle is what keeps every other opener out. Because the
 * mode is OpenOrCreate, a file left over from an earlier run does not block; only a live handle
 * does. Disposing closes the handle and deletes the file, and repeat Dispose calls are ignored.
 */
using System;
using System.IO;
using System.Threading;

using static Library.Standard;

namespace Library
{
    /// <summary>標準的なメソッドを集めたクラス。</summary>
    public static partial class Standard
    {
        /// <summary>更新ロックファイルを作成する。</summary>
        /// <remarks>
        /// <para>本体は作成したインスタンスを using で囲み使用する。Dispose時にロックファイルを削除する。</para>
        /// </remarks>
        public class Lock : IDisposable
        {
            string mFileName;
            FileStream mStream;

            /// <summary>更新ロックファイルを生成する。</summary>
            /// <param name="fileName">ロックファイル名。</param>
            public Lock(string fileName = ".lock")
            {
                mFileName = fileName;

                // For the default ".lock" the folder part is empty, so nothing is created. A
                // relative name such as "tmp\.lock" gets its "tmp" folder created first, because
                // FileStream will not create it.
                var parent_dir = Path.GetDirectoryName(mFileName);
                if (0 < parent_dir.Length)
                {
                    if (!Directory.Exists(parent_dir)) { Directory.CreateDirectory(parent_dir); }
                }

                // A timeout of -1 keeps Retry looping until the open succeeds. Retry raises the
                // wait of 0 to its 200 ms default between attempts, so this constructor can block
                // for as long as another holder keeps the file open.
                Retry
                (
                    () =>
                    {
                        try
                        {
                            mStream = new FileStream(mFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        }
                        catch { return false; }
                        return true;
                    },
                    -1,
                    0
                );
            }

            #region リソースの後始末

            /// <summary>ロックを解除する。</summary>
            /// <param name="disposing">true=非管理リソース解放あり。false=非管理リソース解放なし。</param>
            protected virtual void Dispose(bool disposing)
            {
                try
                {
                    // The handle is closed before the delete because the file was opened without
                    // sharing. Errors are swallowed, so a failed delete goes unreported.
                    mStream?.Dispose();
                    File.Delete(mFileName);
                }
                catch { }
            }

            // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
            public void Dispose()
            {
                // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
                lock (thisForLock)
                {
                    // すでに Dispose 済みの場合は返る
                    if (disposed) { return; }

                    Dispose(true);
                    GC.SuppressFinalize(this);

                    disposed = true;
                }
            }
            bool disposed = false;	// 重複する呼び出しを検出するには
            readonly Object thisForLock = new Object();

            ~Lock()
            {
                // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
                Dispose(false);
            }

            #endregion
        }

    }

}
