/*
 * Temporarily replaces the console's standard input, output and error readers and writers with
 * ones using chosen encodings, and puts them back on Dispose. Only redirected streams are touched.
 * The constructor first records the current encodings. For stdin it then either buffers all input
 * and asks a detector callback for the encoding, or wraps the raw stream in the given encoding.
 * Stdout and stderr get new writers when a different encoding is given, plus an optional LF-only
 * newline. An original is saved in a field only when it was replaced, and a non-null saved value
 * is what tells Dispose to restore it.
 */
using System;
using System.IO;
using System.Text;

namespace Library
{
    /// <summary><see cref="Standard"/> の標準的なメソッドを集めたクラス。</summary>
    public static partial class Standard
    {

        /// <summary>標準入出力の文字コードを設定する。</summary>
        /// <remarks>
        /// 引数を省略した場合は、Consoleクラスの場合はシステムの文字コードに依存する。
        /// ファイルリダイレクト時の文字コードの推測は、違いの大きい文字コード間での判定の模様。BOM付きSJIS⇔UTF16 BOM付きは判定できた。
        /// </remarks>
        public class ManageStandardInputOutputEncoding : IDisposable
        {
            /// <summary>
            /// Bytes requested per ReadBytes call while buffering stdin. The loop continues until a
            /// call returns no bytes, so the whole input is held in memory whatever its size.
            /// </summary>
            const int READ_SIZE = 65536;// 読み取りサイズ。

            /// <summary>
            /// These start as the console's current encodings and change only when the matching
            /// stream is rewrapped; the read-only properties below expose them.
            /// </summary>
            Encoding mInputEncoding;
            Encoding mOutputEncoding;
            Encoding mErrorEncoding;

            /// <summary>
            /// These hold the console reader and writers that were in place before the swap. Null
            /// means that stream was left alone, and Dispose restores only the non-null ones.
            /// </summary>
            TextReader mStdinOriginalTextReader;
            TextWriter mStdoutOriginalTextWriter;
            TextWriter mStderrOriginalTextWriter;

            /// <summary>
            /// These replacement objects belong to this instance. They are disposed only after the
            /// originals have been reinstated.
            /// </summary>
            MemoryStream mStdinMemoryStream;
            StreamReader mStdinStreamReader;
            StreamWriter mStdoutStreamWriter;
            StreamWriter mStderrStreamWriter;

            /// <summary>
            /// The original NewLine strings, saved only when outputLineFeed changed them.
            /// </summary>
            string mStdoutOriginalNewLine;
            string mStderrOriginalNewLine;

            /// <summary><see cref="ManageStandardInputOutputEncoding"/> オブジェクトを生成する。</summary>
            /// <param name="stdinEncoding">標準入力の変換エンコーディング。</param>
            /// <param name="stdoutEncoding">標準出力の変換エンコーディング。</param>
            /// <param name="stderrEncoding">標準エラーの変換エンコード。</param>
            /// <param name="encodingDetector">標準入力がリダイレクトされ、且つ変換エンコーディングが未設定のときに検出を行うメソッド。</param>
            /// <param name="outputLineFeed">True で リダイレクト先の改行コードを LF に制限する。
            /// Windows ではリダイレクト先用に CRLF は付加される可能性がある。</param>
            public ManageStandardInputOutputEncoding
            (
                Encoding stdinEncoding = null, 
                Encoding stdoutEncoding = null, 
                Encoding stderrEncoding = null, 
                Func<Stream, Encoding> encodingDetector = null, 
                bool outputLineFeed = false
            )
            {
                mInputEncoding = Console.InputEncoding;
                mOutputEncoding = Console.OutputEncoding;
                mErrorEncoding = Console.Error.Encoding;

                mStdinOriginalTextReader = null;
                mStdoutOriginalTextWriter = null;
                mStderrOriginalTextWriter = null;

                mStdinMemoryStream = null;
                mStdinStreamReader = null;
                mStdoutStreamWriter = null;
                mStderrStreamWriter = null;

                mStdoutOriginalNewLine = null;
                mStderrOriginalNewLine = null;

                // Nothing is replaced for a stream that is not redirected, whatever encoding
                // arguments are passed.
                if (Console.IsInputRedirected)
                {
                    // Detection runs only when no explicit stdin encoding is given. An explicit
                    // encoding takes the else branch and the detector is ignored, and when both
                    // are null stdin is left as it is.
                    if ((stdinEncoding == null) && (encodingDetector != null))
                    {
                        mStdinOriginalTextReader = Console.In;

                        // The detector reads from this buffered copy, and the reader then starts
                        // again from byte 0 of the same bytes.
                        mStdinMemoryStream = new MemoryStream();
                        using (var stdin = new BinaryReader(Console.OpenStandardInput()))
                        {
                            for (;;)
                            {
                                var buf = stdin.ReadBytes(READ_SIZE);
                                if (buf.Length <= 0) { break; }
                                mStdinMemoryStream.Write(buf, 0, buf.Length);
                            }
                        }
                        // The stream is rewound before detection and again after it, because the
                        // detector may leave the position anywhere and the StreamReader must begin
                        // at the start.
                        mStdinMemoryStream.Position = 0;

                        // A null result is stored as it is, so InputEncoding then reports null and
                        // InputStream returns the buffer. The reader below falls back to
                        // Encoding.Default in that case.
                        mInputEncoding = encodingDetector(mStdinMemoryStream);

                        mStdinMemoryStream.Position = 0;

                        mStdinStreamReader = new StreamReader(mStdinMemoryStream, mInputEncoding ?? Encoding.Default);
                        Console.SetIn(mStdinStreamReader);
                    }
                    else if ((stdinEncoding != null) && (Console.InputEncoding != stdinEncoding))
                    {
                        mStdinOriginalTextReader = Console.In;
                        
                        // With an explicit encoding that != Console.InputEncoding, the raw input
                        // stream is wrapped directly and nothing is buffered.
                        mStdinStreamReader = new StreamReader(Console.OpenStandardInput(), stdinEncoding);
                        Console.SetIn(mStdinStreamReader);

                        mInputEncoding = stdinEncoding;
                    }
                }

                if (Console.IsOutputRedirected)
                {
                    if ((stdoutEncoding != null) && (Console.OutputEncoding != stdoutEncoding))
                    {
                        mStdoutOriginalTextWriter = Console.Out;

                        // StreamWriter buffers by default, so text written through it may stay in
                        // its buffer until Dispose disposes the writer.
                        mStdoutStreamWriter = new StreamWriter(Console.OpenStandardOutput(), stdoutEncoding);
                        Console.SetOut(mStdoutStreamWriter);

                        mOutputEncoding = stdoutEncoding;
                    }

                    // This applies to whatever Console.Out is now, which is the new writer if one
                    // was just installed. The saved NewLine therefore belongs to that same writer.
                    if (outputLineFeed)
                    {
                        mStdoutOriginalNewLine = Console.Out.NewLine;
                        Console.Out.NewLine = "\n";
                    }
                }

                // Same steps as for stdout, applied to Console.Error.
                if (Console.IsErrorRedirected)
                {
                    if ((stderrEncoding != null) && (Console.Error.Encoding != stderrEncoding))
                    {
                        mStderrOriginalTextWriter = Console.Error;

                        mStderrStreamWriter = new StreamWriter(Console.OpenStandardError(), stderrEncoding);
                        Console.SetError(mStderrStreamWriter);

                        mErrorEncoding = stderrEncoding;
                    }
                    if (outputLineFeed)
                    {
                        mStderrOriginalNewLine = Console.Error.NewLine;
                        Console.Error.NewLine = "\n";
                    }
                }

            }

            /// <summary>標準入力のエンコーディングにより標準入力を返す。</summary>
            public Stream InputStream
            {
                get
                {
                    // The buffered stdin is returned only when mInputEncoding is null, which
                    // happens when the detector returned null. In every other case, including
                    // input that is not redirected, the result is null.
                    if (mInputEncoding != null) { return null; }
                    return mStdinMemoryStream;
                }
            }

            /// <summary>標準入力のエンコーディング。</summary>
            public Encoding InputEncoding => mInputEncoding;
            /// <summary>標準出力のエンコーディング。</summary>
            public Encoding OutputEncoding => mOutputEncoding;
            /// <summary>標準エラーのエンコーディング。</summary>
            public Encoding ErrorEncoding => mErrorEncoding;

            /// <summary>インスタンスのリソースを開放する。</summary>
            #region IDisposable Support

            // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
            public void Dispose()
            {
                // このコードを変更しないでください。クリーンアップ コードを下の Dispose(bool disposing) に記述します。
                lock (_lock)
                {
                    // すでに Dispose 済みの場合は返る
                    if (disposed) { return; }

                    // The lock and the disposed flag make a second Dispose a no-op.
                    // SuppressFinalize keeps the finalizer from running the restoration again.
                    Dispose(true);
                    GC.SuppressFinalize(this);

                    disposed = true;
                }
            }
            /// <summary>
            /// The disposing flag is not consulted, so the finalizer path does the same work. For
            /// each stream the order is: restore NewLine on the still-installed replacement,
            /// reinstate the original, then dispose the replacement, so the console never holds a
            /// disposed writer. Stderr is handled first, then stdout, then stdin, and each step has
            /// its own try so one failure does not skip the rest.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                try
                {
                    if (mStderrOriginalNewLine != null)
                    {
                        Console.Error.NewLine = mStderrOriginalNewLine;
                    }
                }
                catch { }

                try
                {
                    if (mStderrOriginalTextWriter != null)
                    {
                        Console.SetError(mStderrOriginalTextWriter);
                    }
                }
                catch { }

                try
                {
                    mStderrStreamWriter?.Dispose();
                }
                catch { }

                try
                {
                    if (mStdoutOriginalNewLine != null)
                    {
                        Console.Out.NewLine = mStdoutOriginalNewLine;
                    }
                }
                catch { }

                try
                {
                    if (mStdoutOriginalTextWriter != null)
                    {
                        Console.SetOut(mStdoutOriginalTextWriter);
                    }
                }
                catch { }

                try
                {
                    mStdoutStreamWriter?.Dispose();
                }
                catch { }

                // Stdin has no NewLine to restore. Only the reader is reinstated, then the
                // replacement reader and the memory buffer it reads from are disposed.
                try
                {
                    if (mStdinOriginalTextReader != null)
                    {
                        Console.SetIn(mStdinOriginalTextReader);
                    }
                }
                catch { }

                try
                {
                    mStdinStreamReader?.Dispose();
                }
                catch { }
                try
                {
                    mStdinMemoryStream?.Dispose();
                }
                catch { }
            }

            /// <summary>
            /// This runs only if Dispose() was never called, since Dispose() suppresses
            /// finalization.
            /// </summary>
            ~ManageStandardInputOutputEncoding()
            {
                // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
                Dispose(false);
            }

            bool disposed = false;	// 重複する呼び出しを検出するには
            readonly Object _lock = new Object();
            #endregion
        }

    }

}
