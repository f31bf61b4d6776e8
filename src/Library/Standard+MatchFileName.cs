/*
 * Matches file names against shell-style wildcard patterns, where * stands for any run of
 * characters and ? for exactly one. SetPattern turns each non-blank pattern into an anchored
 * regular expression and stores the set. IsMatch tests a name against these case-insensitively and
 * stops at the first hit. With no patterns set, IsMatch returns false for every name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Library
{
    /// <summary>標準的なメソッドを集めたクラス。</summary>
    public static partial class Standard
    {
        /// <summary>ファイル名パターンマッチングを行う。</summary>
        public class MatchFileName
        {
            /// <summary>
            /// Each regex metacharacter is captured so that the replacement "\$1" puts a backslash
            /// before it. * and ? are escaped here too and are turned back into wildcards
            /// afterwards.
            /// </summary>
            private static readonly Regex mReEscape = new Regex(@"([\.\$\^\{\[\(\|\)\*\+\?\\])");

            private string[] mFileNamePatterns = new string[] { };

            public MatchFileName()
            {
                // The cast selects the string overload, and null leaves the pattern list empty.
                SetPattern((string)null);
            }
            public MatchFileName(IEnumerable<string> args)
            {
                SetPattern(args);
            }
            public MatchFileName(string arg)
            {
                SetPattern(arg);
            }

            /// <summary>ファイル名パターンを設定する。</summary>
            /// <param name="args">文字列。</param>
            public void SetPattern(IEnumerable<string> args)
            {
                if (args == null)
                {
                    mFileNamePatterns = Array.Empty<string>();
                    return;
                }

                var set_table = new Dictionary<string, bool>();
                foreach (var arg in args)
                {
                    // Null, empty and whitespace-only entries are skipped, so SetPattern("") ends
                    // with no patterns. Example: "a?.txt" escapes to "a\?\.txt" and becomes
                    // "^a.\.txt$".
                    if (!String.IsNullOrWhiteSpace(arg))
                    {
                        // "*.pdf" becomes "^.*\.pdf$"; the anchors make the pattern match the whole
                        // name. The dictionary drops duplicate patterns.
                        set_table["^" + mReEscape.Replace(arg, @"\$1").Replace(@"\*", ".*").Replace(@"\?", ".") + "$"] = true;
                    }
                }
                mFileNamePatterns = set_table.Keys.ToArray();
            }
            /// <summary>ファイル名パターンを設定する。</summary>
            /// <param name="arg">文字列。</param>
            public void SetPattern(string arg)
            {
                if (arg == null)
                {
                    mFileNamePatterns = Array.Empty<string>();
                    return;
                }

                SetPattern(new string[] { arg });
            }

            /// <summary>ファイル名がパターンに一致するかを検査する。</summary>
            /// <param name="fileName">ファイル名。</param>
            /// <returns>ファイル名がパターンに一致すればtrue。</returns>
            public bool IsMatch(string fileName)
            {
                var result = false;
                foreach (var p in mFileNamePatterns)
                {
                    try
                    {
                        // The static Regex.IsMatch parses each pattern. Any exception, such as
                        // ArgumentNullException for a null fileName, is swallowed and that pattern
                        // counts as no match.
                        if (Regex.IsMatch(fileName, p, RegexOptions.IgnoreCase))
                        {
                            result = true;
                            break;
                        }
                    }
                    catch { }
                }
                return result;
            }

        }

    }

}
