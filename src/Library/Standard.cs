/*
 * Collects general helpers: a command-line parser that groups arguments under their switches, lazy
 * integer ranges and iteration helpers, null and blank checks, and Retry. Retry repeats a
 * Func<bool> with waits until it succeeds, is canceled or runs out of time. Range, ReversedRange,
 * Iterate, Enumerate and Reversed are iterator methods, so their checks and work happen only when
 * enumeration starts. Enumerate yields IndexValuePair values whose Deconstruct lets callers write
 * foreach (var (i, v) in ...), as Path.Combine does, and Lock calls Retry with no timeout to wait
 * for its file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Library
{
    /// <summary>標準的なメソッドを集めたクラス。</summary>
    public static partial class Standard
    {
        // *** 値取り出し方法

        /// <summary>コマンドライン引数を辞書型に分解して返す。</summary>
        /// <param name="args">パースする文字列シーケンス。</param>
        /// <param name="switchSpecifications">切換(キー)の引数値の数(値)の辞書型。adic{setting: value}
        /// <para>　　　valueは切り替え対象(キー)の引数値の数。Int32.MaxValueを指定すれば可変個の引数を取る。</para>
        /// <para>　　　未設定で引数値の数を制限しない。</para>
        /// </param>
        /// <param name="excludedSwitches">該当しない切り替え対象(キー)の記録先。</param>
        /// <param name="detectInvalidSwitchesForVarargs">True であれば可変個の引数指定でも該当しない切り替えを検出して記録する。</param>
        /// <returns>Dictionary<string, List<string>>。setting: values</returns>
        /// <remarks>switchSpecifications で切り替え対象(キー)を限定しない場合は、すべての切り替え『-』を可変個の引数を取るものとして扱い、『--』以降の引数は切り替えなしとして扱う。切り替えがない場合は""が切り替え用のキーとして使用される。</remarks>
        public static Dictionary<string, List<string>> ParseArgs(string[] args, Dictionary<string, int> switchSpecifications = null, List<string> excludedSwitches = null, bool detectInvalidSwitchesForVarargs = false)
        {
            const int INT_MAX_VALUE = Int32.MaxValue;
            const string DEFAULT_SWITCH_NAME = "";
            const string SWITCH_PREFIX = "-";
            const string ESCAPE_SWITCH_NAME = "--";
            const string QUOTATION = "'";
            // Set by "--" when no specifications are given. From then on every argument, including
            // those starting with "-", goes to the default key "".
            bool isEscaping = false;
            // The key that receives the next plain value; it is "" while no switch is active.
            string switchName = DEFAULT_SWITCH_NAME;
            // Values still owed to the current switch. A positive count below Int32.MaxValue takes
            // that many following arguments verbatim, Int32.MaxValue means open-ended, and 0 means
            // none.
            int switchParamatricCount = 0;

            // A dictionary used as a set, so each unknown switch name is reported once.
            var excludedSwitch = new Dictionary<string, bool>();
            var d = new Dictionary<string, List<string>>();// adic{setting: value} {キー: 値[]}
            // Created up front so the escape branch can add to it, and removed at the end if it
            // stays empty.
            d[DEFAULT_SWITCH_NAME] = new List<string>();
            for (int i = 0; i < args.Length; ++i)
            {
                if (isEscaping)
                {
                    d[DEFAULT_SWITCH_NAME].Add(args[i]);
                }
                else if ((0 < switchParamatricCount) && (switchParamatricCount < INT_MAX_VALUE))
                {
                    // - で始まる引数値もあるので、切り替え設定より優先して処理する。
                    d[switchName].Add(args[i]);
                    // Example with specifications {"o": 1}: for "-o", "-file", "z", the value
                    // "-file" goes under "o" even though it starts with "-". The count then
                    // reaches 0, and "z" goes to "".
                    --switchParamatricCount;
                    if (switchParamatricCount <= 0)
                    {
                        switchName = DEFAULT_SWITCH_NAME;
                    }
                }
                else if ((switchSpecifications == null) && (args[i] == ESCAPE_SWITCH_NAME))
                {
                    // "--" itself is not stored. With no specifications, "a -x b -- -y" gives {"":
                    // [a, -y], "x": [b]}.
                    isEscaping = true;
                }
                else
                {
                    bool has_switch = args[i].StartsWith(SWITCH_PREFIX);
                    if (has_switch)
                    {
                        // Switch names are lowercased before lookup and storage, so "-Out" is
                        // looked up and stored as "out".
                        string name = args[i].Substring(SWITCH_PREFIX.Length).ToLower();
                        if (switchSpecifications == null)
                        {
                            // 切換設定にかかわらず切換処理を行う。
                            switchName = name;
                            switchParamatricCount = INT_MAX_VALUE;
                        }
                        else if (switchSpecifications.ContainsKey(name))
                        {
                            // -指定で指し示される項目を切り替える。
                            switchName = name;
                            // A specification of 0 makes a flag: its key gets an empty list and
                            // the switch ends at once, in the branch below.
                            switchParamatricCount = switchSpecifications[switchName];
                        }
                        else
                        {
                            // 指定されたキーに該当しない場合はキー指定ではないものとして扱う。
                            has_switch = false;

                            // The unknown switch text is then stored as a plain value of the
                            // current switch. It is recorded as excluded unless the current switch
                            // is open-ended and detectInvalidSwitchesForVarargs is false; in that
                            // case it passes silently as a value.
                            if (detectInvalidSwitchesForVarargs || (switchParamatricCount < INT_MAX_VALUE))
                            {
                                excludedSwitch[name] = true;
                            }
                        }
                    }
                    // Because the list is created here, a switch appears in the result even when
                    // it receives no values.
                    if (!d.ContainsKey(switchName))
                    {
                        d[switchName] = new List<string>();
                    }
                    if (has_switch)
                    {
                        if (switchParamatricCount == 0)
                        {
                            // 引数値を取らない切り替えの場合はデフォルトに戻す。
                            switchName = DEFAULT_SWITCH_NAME;
                        }
                    }
                    else
                    {
                        var s = args[i];
                        // Quotes are stripped only for open-ended switches or when there are no
                        // specifications. "'a b'" becomes "a b", while a lone "'" is kept because
                        // its length is 1.
                        if ((switchSpecifications == null) || (switchSpecifications.ContainsKey(switchName) && (switchSpecifications[switchName] == INT_MAX_VALUE)))
                        {
                            // 可変個の引数の場合は、クォーテーション文字が前後につけられていた場合、除去する。
                            if ((1 < s.Length) && s.StartsWith(QUOTATION) && s.EndsWith(QUOTATION))
                            {
                                s = s.Substring(QUOTATION.Length, s.Length - (QUOTATION.Length * 2));
                            }
                        }

                        d[switchName].Add(s);
                    }
                }
            }
            if (d.ContainsKey(DEFAULT_SWITCH_NAME) && (d[DEFAULT_SWITCH_NAME].Count == 0))
            {
                // 設定が指定されていないときはデフォルトを除去する。
                d.Remove(DEFAULT_SWITCH_NAME);
            }

            if (excludedSwitches != null)
            {
                // The caller's list is cleared whenever it is non-null, so afterwards it holds
                // only this call's exclusions.
                excludedSwitches.Clear();
                if (0 < excludedSwitch.Count)
                {
                    excludedSwitches.AddRange(excludedSwitch.Keys);
                }
            }

            return d;
        }

        // *** 反復処理用

        /// <summary>ループカウンタ値のシーケンスを返す。</summary>
        /// <param name="stop">ループカウンタの終値。(stopを含まない)</param>
        /// <returns>整数のシーケンス。</returns>
        public static IEnumerable<int> Range(int stop) { return Library.Standard.Range(0, stop); }
        /// <summary>ループカウンタ値のシーケンスを返す。</summary>
        /// <param name="start">ループカウンタの始値。（start自信を含む）</param>
        /// <param name="stop">ループカウンタの終値。(stop自信を含まない)</param>
        /// <returns>整数のシーケンス。</returns>
        public static IEnumerable<int> Range(int start, int stop) { return Library.Standard.Range(start, stop, ((start < stop) ? 1 : -1)); }
        /// <summary>ループカウンタ値のシーケンスを返す。</summary>
        /// <param name="start">ループカウンタの始値。（start自信を含む）</param>
        /// <param name="stop">ループカウンタの終値。(stop自信を含まない)</param>
        /// <param name="step">ループカウンタのカウント値。</param>
        /// <returns>整数のシーケンス。</returns>
        /// <remarks>startとstopの大小関係とstepの正負が逆の場合は、ループカウンタ値を一つも返さない。</remarks>
        public static IEnumerable<int> Range
            (
            int start, 
            int stop, 
            int step
            )
        {
            // This is thrown when enumeration starts, not at the call, because the method is an
            // iterator.
            if (step == 0) { throw new System.Exception("step は 0 以外の整数を指定してください。"); }
            if (start == stop) { yield break; }
            // The direction and the sign of step must agree, so Range(0, 5, -1) and Range(5, 0, 1)
            // yield nothing.
            if (start < stop) { if (step < 0) { yield break; } }
            else if (0 < step) { yield break; }

            // stop is exclusive in both directions; for example, Range(10, 0, -3) yields 10, 7, 4,
            // 1.
            var condition = ((0 < step)
                ? (Func<int, bool>)((a) => (a < stop))
                : (Func<int, bool>)((a) => (stop < a))); 
            var index = start;
            while (condition(index))
            {
                yield return index;
                index += step;
            }
        }

        /// <summary>stop-1～0 のループカウンタ値のシーケンスを返す。</summary>
        /// <param name="stop">ループカウンタの開始から、ループカウンタ値の出力開始時のカウンタ値。(stopを含まない)</param>
        /// <returns>整数のシーケンス。</returns>
        public static IEnumerable<int> ReversedRange(int stop) { return Library.Standard.ReversedRange(0, stop); }
        /// <summary>stop-1～start のループカウンタ値のシーケンスを返す。</summary>
        /// <param name="start">ループカウンタの最終値。'i < stop'での開始。（start自信を含む）</param>
        /// <param name="stop">ループカウンタの開始から、ループカウンタ値の出力開始時のカウンタ値。(stopを含まない)</param>
        /// <returns>整数のシーケンス。</returns>
        public static IEnumerable<int> ReversedRange(int start, int stop) { return Library.Standard.ReversedRange(start, stop, ((start < stop) ? 1 : -1)); }
        /// <summary>stop-1～start のループカウンタ値のシーケンスを返す。</summary>
        /// <param name="start">ループカウンタの最終値。'i < stop'での開始。（start自信を含む）</param>
        /// <param name="stop">ループカウンタの開始から、ループカウンタ値の出力開始時のカウンタ値。(stopを含まない)</param>
        /// <param name="step">ループカウンタのカウント値。</param>
        /// <returns>整数のシーケンス。</returns>
        /// <remarks>startとstopの大小関係とstepの正負が逆の場合は、ループカウンタ値を一つも返さない。</remarks>
        public static IEnumerable<int> ReversedRange(int start, int stop, int step)
        {
            // Finds the last value Range(start, stop, step) would yield and counts back from it.
            // For (0, 10, 3), 10 % 3 = 1, so Range(9, -1, -3) gives 9, 6, 3, 0. For (0, 10, 1),
            // the remainder 0 becomes 1, giving Range(9, -1, -1), which is 9 down to 0. The new
            // stop, start - 1 (or + 1 for a negative step), keeps start itself in the output.
            int iter_stop = ((stop - start) % step);
            if (iter_stop == 0) { iter_stop = step; }

            return Library.Standard.Range(stop - iter_stop, start - ((0 < step) ? 1 : -1), step * -1);
        }

        /// <summary>値列の反復器を返す。</summary>
        /// <typeparam name="T">反復する要素の型。</typeparam>
        /// <param name="iterateMethod">値の取得を行うメソッド。</param>
        /// <param name="sentinelMethod">反復終了を判定するメソッド。</param>
        /// <returns>値列の反復器。</returns>
        /// <remarks>
        /// <para>反復終了の判定は iterateMethod() が返却する要素に対して行われる。</para>
        /// <para>そのため sentinelMethod(null) == true の場合は要素を返却せず反復を終了する。</para>
        /// </remarks>
        public static IEnumerable<T> Iterate<T>(Func<T> iterateMethod, Func<T, bool> sentinelMethod)
        {
            for (;;)
            {
                var r = iterateMethod();
                // The sentinel sees each value before it is yielded, so the value that ends the
                // loop is never returned; for example, reading lines with s => s == null stops
                // without yielding the null.
                if (sentinelMethod(r))
                {
                    break;
                }
                yield return r;
            }
        }

        /// <summary>条件を満たすまでループカウンタの値を増加させながらメソッドを実行し、結果の反復器を返す。</summary>
        /// <typeparam name="T">反復する要素の型。</typeparam>
        /// <param name="sentinelMethod">反復終了を判定するメソッド。</param>
        /// <param name="iterateMethod">値の取得を行うメソッド。</param>
        /// <returns>値列の反復器。</returns>
        /// <remarks>
        /// <para>反復終了の判定は iterateMethod() の実行前に行われる。</para>
        /// </remarks>
        public static IEnumerable<T> Iterate<T>(Func<bool> sentinelMethod, Func<T> iterateMethod)
        {
            // The sentinel is checked before each call, so iterateMethod is never called when the
            // sentinel is true from the start.
            for (;!sentinelMethod();)
            {
                yield return iterateMethod();
            }
        }

        /// <summary>列挙型のインデクス付きの反復器を返す。</summary>
        /// <typeparam name="T">反復する要素の型。</typeparam>
        /// <param name="elements">反復する要素。</param>
        /// <param name="start">インデクス値の初値。</param>
        /// <returns>(index, value)の反復器。</returns>
        public static IEnumerable<IndexValuePair<T>> Enumerate<T>(IEnumerable<T> elements, int start = 0)
        {
            // Indexes count from start; for example, Enumerate(new[] { "a", "b" }, 1) yields (1,
            // a), (2, b).
            var index = start;
            foreach (var e in elements)
            {
                yield return new IndexValuePair<T>(index, e);
                ++index;
            }
        }

        public readonly struct IndexValuePair<T> // { index, value }
        {
            public int Index { get; }
            public T Value { get; }
            public IndexValuePair(int index, T value)
            {
                Index = index;
                Value = value;
            }
            /// <summary>
            /// Enables tuple-style deconstruction of the pair in foreach and in assignments.
            /// </summary>
            public void Deconstruct(out int index, out T value)
            {
                index = Index;
                value = Value;
            }
        }

        /// <summary>反転列の反復器を返す。</summary>
        /// <typeparam name="T">反復する要素の型。</typeparam>
        /// <param name="elements">反復する要素。</param>
        /// <returns>要素の列挙。</returns>
        /// <remarks>elements の要素列を反転して返す。</remarks>
        public static IEnumerable<T> Reversed<T>(IEnumerable<T> elements)
        {
            // The whole source is copied on the first MoveNext, so an infinite source never
            // yields. Changes made to the source after the copy do not affect an iteration already
            // in progress.
            var rs = new List<T>(elements);
            rs.Reverse();
            foreach (var r in rs)
            {
                yield return r;
            }
        }

        // *** 空値及び空文字列判定コード

        /// <summary>null 判定を行う。</summary>
        /// <param name="value">判定値</param>
        /// <returns>判定値が null ならば true。</returns>
        public static bool IsNull(object value)
        {
            return (value == null);
        }

        /// <summary>null及び空文字列 判定を行う。</summary>
        /// <param name="value">判定値</param>
        /// <returns>判定値が null か空文字列ならば true。</returns>
        public static bool IsNullOrEmpty(object value)
        {
            if (value == null) { return true; }

            // Only strings are checked for emptiness; any other non-null object, such as 0 or an
            // empty list, gives false.
            var value_as_string = (value as string);
            if ((value_as_string != null) && String.IsNullOrEmpty(value_as_string)) { return true; }

            return false;
        }

        /// <summary>null および空文字列及びホワイトスペース文字のみの文字列かどうかを検査する。</summary>
        /// <param name="value">判定値</param>
        /// <returns>判定値が null又はは空であるかWhite-space文字のみならtrueを返す。</returns>
        public static bool IsNullOrWhiteSpace(object value)
        {
            if (value == null) { return true; }

            var value_as_string = (value as string);
            if ((value_as_string != null) && String.IsNullOrWhiteSpace(value_as_string)) { return true; }

            return false;
        }

        // *** 再試行メソッド
        private static readonly int RETRY_WAIT_TIME = 200;
        private static readonly int RETRY_MAX_COUNT = 15;
        /// <summary>
        /// 200 ms × 15 = 3000 ms, the timeout used with the 200 ms wait by the overloads that take
        /// no timing.
        /// </summary>
        private static readonly int RETRY_MAX_TIMEOUT = (RETRY_WAIT_TIME * RETRY_MAX_COUNT); 

        /// <summary>処理に成功するまで処理を繰り返す。</summary>
        /// <param name="targetMethod">繰り返し対象。</param>
        /// <returns>処理結果が成功であればtrue。失敗が続いて再試行が止まった場合はfalse。</returns>
        /// <remarks>
        /// 初回実行を含めて15回の試行を行い、それぞれの試行は200ミリ秒の待機を挟んで行われる。
        /// </remarks>
        public static bool Retry(Func<bool> targetMethod)
        {
            return Retry(targetMethod, null);
        }

        /// <summary>処理に成功するまで処理を繰り返す。</summary>
        /// <param name="targetMethod">繰り返し対象。</param>
        /// <param name="retryTimeoutMilliSeconds">再試行をおこなう時間。ミリ秒。</param>
        /// <param name="retryWaitTimeMilliSeconds">再試行する前に待機する時間。ミリ秒。</param>
        /// <returns>処理結果が成功であればtrue。失敗が続いて再試行が止まった場合はfalse。</returns>
        public static bool Retry(Func<bool> targetMethod, int retryTimeoutMilliSeconds, int retryWaitTimeMilliSeconds = 0)
        {
            return Retry(targetMethod, null, retryTimeoutMilliSeconds, retryWaitTimeMilliSeconds);
        }

        /// <summary>処理に成功するまで、あるいは継続できなくなるまで処理を繰り返す。</summary>
        /// <param name="targetMethod">繰り返し対象。</param>
        /// <param name="cancelMethod">繰り返しを中止する条件。予期せぬ成功を引き起こしている場合を想定。</param>
        /// <returns>処理結果が成功であればtrue。失敗が続いて再試行が止まった場合はfalse。</returns>
        /// <remarks>
        /// 初回実行を含めて15回の試行を行い、それぞれの試行は200ミリ秒の待機を挟んで行われる。
        /// 初回は待機が行われないので実際の試行回数は最大で14回にとどまるので、再試行時間は最大で2.8秒となる。
        /// </remarks>
        public static bool Retry(Func<bool> targetMethod, Func<bool> cancelMethod)
        {
            return Retry(targetMethod, cancelMethod, RETRY_MAX_TIMEOUT, RETRY_WAIT_TIME);
        }

        /// <summary>処理に成功するまで、あるいは継続できなくなるまで処理を繰り返す。</summary>
        /// <param name="targetMethod">繰り返し対象。</param>
        /// <param name="cancelMethod">繰り返しを中止する条件。予期せぬ成功を引き起こしている場合を想定。</param>
        /// <param name="retryTimeoutMilliSeconds">再試行をおこなう時間。ミリ秒。</param>
        /// <param name="retryWaitTimeMilliSeconds">再試行する前に待機する時間。ミリ秒。</param>
        /// <returns>処理結果が成功であればtrue。失敗が続いて再試行が止まった場合はfalse。</returns>
        public static bool Retry(Func<bool> targetMethod, Func<bool> cancelMethod, int retryTimeoutMilliSeconds, int retryWaitTimeMilliSeconds = 0)
        {
            // A null cancelMethod is replaced by one that never cancels.
            if (cancelMethod == null) { cancelMethod = (() => false); }

            var result = false;
            var isCanceled = false;

            var r = retryTimeoutMilliSeconds;
            // A wait of 0 or less becomes 200 ms, so the loop never spins without a pause between
            // attempts.
            if (retryWaitTimeMilliSeconds <= 0)
            {
                // 待機時間を 0 にしてビジーウエイトを指示している場合は、暫定再試行時間を回数デフォルトに戻す。
                retryWaitTimeMilliSeconds = RETRY_WAIT_TIME;
            }
            // No new attempt starts once elapsed time reaches the timeout minus one wait, so the
            // last wait ends near the timeout. With the defaults, 3000 - 200 = 2800 ms, and
            // attempts starting about every 200 ms give roughly 15 attempts, the first included.
            r -= retryWaitTimeMilliSeconds;
            // The value is clamped at 0 when the timeout is shorter than one wait; the first
            // attempt still runs regardless.
            if (r < 0) { r = 0; }

            var retryCount = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // The loop always makes the first attempt. It runs with no time limit when the timeout
            // is negative, as with Lock's -1, and otherwise continues while elapsed time is below
            // r.
            while ((retryCount == 0) || (retryTimeoutMilliSeconds < 0) || (sw.ElapsedMilliseconds < r))
            {
                // The first attempt runs without a wait. retryCount only has to tell the first
                // attempt from later ones, so it stops at 1.
                if (0 < retryCount)
                {
                    Task.Delay(retryWaitTimeMilliSeconds).Wait();
                }

                result = targetMethod();
                if (result) { break; }

                // cancelMethod runs only after a failed attempt, and canceling returns false
                // without the final padding wait below.
                isCanceled = cancelMethod();
                if (isCanceled) { break; }

                if (retryCount < 1) { ++retryCount; }
            }
            // On plain failure with a positive timeout, the call sleeps out the rest of the
            // timeout less 1 ms, so a failing Retry takes about the full timeout. For example, if
            // the loop ends at 2850 ms of 3000, it waits 149 ms more.
            if (!(result || isCanceled))
            {
                if (0 < retryTimeoutMilliSeconds)
                {
                    var q = (int)(retryTimeoutMilliSeconds - sw.ElapsedMilliseconds) - 1;
                    if (0 < q) { Task.Delay(q).Wait(); }
                }
            }
            sw.Stop();

            return result;
        }

    }// class Standard
}// namespace Library
