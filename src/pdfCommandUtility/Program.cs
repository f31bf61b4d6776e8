/*
 * Opens one PDF and, as the command-line switches request, adds or removes document-information
 * entries, writes those entries or page text to Shift_JIS text files or to one combined data file,
 * splits the document into page ranges, and merges it into a second PDF. Main turns the arguments
 * into a switch map, checks each option in a fixed order and stops at the first bad one through
 * Result, which prints the message, sets the exit code and, once -z is known, writes a result
 * file. All PDF work happens inside one open PDF Clown file; the edited source and the merged
 * bundle are saved to temporary files in that scope and copied over their targets only after the
 * source stream is closed. The finally block starts a second run of the same executable that waits
 * and then deletes the temporary files collected during the run.
 */
using Library.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace pdfCommandUtility
{
    /// <summary>
    /// Every switch constant below holds a switch name without its leading hyphen. Main passes
    /// these names to the argument parser and looks them up in the map it returns, and the
    /// arguments built for the cleanup process use the same names, so renaming a constant changes
    /// the command line the program accepts and the one it passes to its own cleanup run.
    /// </summary>
    class Program
    {
        /// <summary>
        /// PDFファイル名
        /// </summary>
        private static readonly string SWITCH_PDF_FILENAME = "pf";

        /// <summary>
        /// カスタムプロパティ追加
        /// </summary>
        private static readonly string SWITCH_ADD_CUSTOM_PROPERTY = "acp";

        /// <summary>
        /// カスタムプロパティ削除
        /// </summary>
        private static readonly string SWITCH_REMOVE_CUSTOM_PROPERTY = "rcp";

        /// <summary>
        /// カスタムプロパティ出力
        /// </summary>
        private static readonly string SWITCH_OUTPUT_CUSTOM_PROPERTY = "ocp";

        /// <summary>
        /// テキスト抽出ファイル名
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_FILENAME = "tef";

        /// <summary>
        /// テキスト抽出ページ
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_PAGE_NO = "tep";

        /// <summary>
        /// テキスト抽出モード
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_MODE = "tem";

        /// <summary>
        /// テキスト抽出範囲
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_AREA = "tea";

        /// <summary>
        /// 出力ユーザーデータファイル名
        /// </summary>
        private static readonly string SWITCH_OUTPUT_USER_DATA_FILENAME = "ouf";

        /// <summary>
        /// ページ分割ベースファイル名
        /// </summary>
        private static readonly string SWITCH_PAGINATION_BASE_FILENAME = "pnf";

        /// <summary>
        /// ページ分割ページ
        /// </summary>
        private static readonly string SWITCH_PAGINATION_PAGE_NO = "pnp";

        /// <summary>
        /// ページ分割テキスト
        /// </summary>
        private static readonly string SWITCH_PAGINATION_TEXT_MATCHING = "pntm";

        /// <summary>
        /// 束ねPDFファイル名
        /// </summary>
        private static readonly string SWITCH_BUNDLE_PDF_FILENAME = "bpf";

        /// <summary>
        /// 束ね位置
        /// </summary>
        private static readonly string SWITCH_BUNDLE_POSITION = "bp";

        /// <summary>
        /// 康煕部首からCJK統合漢字に変換
        /// </summary>
        private static readonly string SWITCH_KANGXI_TO_CJK = "kangxitocjk";

        /// <summary>
        /// 一時ファイル削除用の一時ファイル名リストファイル名
        /// </summary>
        private static readonly string SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME = "removetemoraryfilenamelistfilename";

        /// <summary>
        /// 一時ファイル削除用の削除までの待ち時間
        /// </summary>
        private static readonly string SWITCH_REMOVE_TEMPORARY_FILE_DELAY = "removetemporaryfiledelay";

        /// <summary>
        /// 結果ファイル名
        /// </summary>
        private static readonly string SWITCH_RESULT_FILENAME = "z";

        /// <summary>
        /// 終了コード・結果ファイルの説明を表示
        /// </summary>
        private static readonly string SWITCH_EXIT_CODE = "ec";

        /// <summary>
        /// ヘルプ
        /// </summary>
        private static readonly string SWITCH_HELP = "?";

        /// <summary>
        /// デバッグ出力
        /// </summary>
        private static readonly string SWITCH_DEBUG = "debug";

        /// <summary>
        /// Milliseconds the cleanup run waits before deleting temporary files. It is both the value
        /// written into the cleanup process's arguments and the fallback used when the delay switch
        /// is missing, cannot be parsed as an integer, or is negative.
        /// </summary>
        private static readonly int RemoveTemporaryFileDelay = 1000;

        // ======================================================================
        private class TextExtractionArea
        {
            /// <summary>
            /// One rectangle in millimetres, tested against the millimetre position of each
            /// extracted string: a string is inside when its X lies in X to X+Width and its Y in Y
            /// to Y+Height, both ends included. The -tea parser accepts only unsigned numbers, so
            /// these fields are never negative when they come from the command line.
            /// </summary>
            public float X;
            public float Y;
            public float Width;
            public float Height;
        }

        /// <summary>
        /// Where the source document's pages go in the bundle file: Head inserts them before the
        /// existing first page, Tail appends them after the last. Tail is used when -bp is absent.
        /// </summary>
        private enum BundlePosition
        {
            Head = 0,
            Tail = 1,
        }

        /// <summary>
        /// Line asks the extractor for sorted output, grouped into visual lines; Text and
        /// TextPosition keep the order in which the strings are stored in the page. Line is used
        /// wherever a mode is missing or padding is needed.
        /// </summary>
        private enum TextExtractionMode
        {
            Line = 0,
            Text = 1,
            TextPosition = 2,
        }

        /// <summary>
        /// Converts PDF points to millimetres at 72 points per inch and 25.4 mm per inch, so the
        /// divisor is about 2.8346. For example 595 points gives about 209.9 mm and 842 points
        /// about 297.0 mm. The int 72 divided by the double 25.4 is already computed in double
        /// before the cast to float.
        /// </summary>
        internal static float PointToMillimeter(float point)
        {
            // 72ポイント 72/25.4 = 2.834645669291339
            return point / (float)(72 / 25.4);
        }

        /// <summary>
        /// Only the corner given by the box's X and Y is tested, so a string whose box starts
        /// inside an area is kept even if it runs past the area's edge, and one that starts just
        /// outside is dropped. It returns true at the first area holding that point and false for
        /// an empty area list.
        /// </summary>
        private static bool IsInTextExtractionAreas(org.pdfclown.documents.contents.ITextString textString, IEnumerable<TextExtractionArea> areas)
        {
            // ポイントを取得
            float x = PointToMillimeter((float)textString.Box.Value.X);
            // Both coordinates are converted to millimetres so they can be compared directly with
            // the -tea values. With an area of 109 30 58 24, a string at 120 mm by 40 mm is kept,
            // since 109 <= 120 <= 167 and 30 <= 40 <= 54.
            float y = PointToMillimeter((float)textString.Box.Value.Y);

            // 矩形内判定
            foreach (var area in areas)
            {
                // Both bounds are inclusive, so a string lying exactly on an area's edge is kept;
                // with several areas their order does not matter, because any containing area ends
                // the search with true.
                if (area.X <= x && area.Y <= y && x <= (area.X + area.Width) && y <= (area.Y + area.Height))
                {
                    return true;
                }
            }

            return false;
        }
        // ======================================================================

        private static readonly Dictionary<int, int> KangxiRadicalsToCjkUnifiedIdeographsMap = new Dictionary<int, int>()
        {
            {12176, 34915},
            {12032, 19968},
            {12155, 32701},
            {12204, 38632},
            {12165, 33276},
            {12128, 29916},
            {12009, 40644},
            {12036, 20057},
            {12211, 38899},
            {12117, 28779},
            {12146, 31166},
            {12185, 35997},
            {12179, 35282},
            {12208, 38761},
            {12129, 29926},
            {12082, 24178},
            {12130, 29976},
            {12152, 32566},
            {12004, 39740},
            {12225, 39740},
            {12018, 20096},
            {12233, 40653},
            {12088, 24339},
            {12124, 29275},
            {12226, 39770},
            {12127, 29577},
            {12081, 24062},
            {12100, 26020},
            {12198, 37329},
            {12107, 27424},
            {12147, 31348},
            {12174, 34880},
            {12105, 26376},
            {12125, 29356},
            {12178, 35211},
            {12126, 29572},
            {12180, 35328},
            {12080, 24049},
            {12094, 25144},
            {11969, 34382},
            {12238, 40723},
            {12061, 21475},
            {12079, 24037},
            {12175, 34892},
            {12217, 39321},
            {12220, 39640},
            {12234, 40658},
            {12219, 39592},
            {12169, 33390},
            {12139, 30399},
            {12077, 23665},
            {12064, 22763},
            {12070, 23376},
            {12096, 25903},
            {12108, 27490},
            {12114, 27663},
            {12151, 31992},
            {12164, 33267},
            {12013, 27503},
            {12144, 31034},
            {12157, 32780},
            {12159, 32819},
            {12163, 33258},
            {12229, 40575},
            {12190, 36554},
            {12095, 25163},
            {12216, 39318},
            {12168, 33311},
            {12055, 21313},
            {12069, 22899},
            {12073, 23567},
            {12170, 33394},
            {12215, 39135},
            {12092, 24515},
            {12162, 33251},
            {12189, 36523},
            {12191, 36763},
            {12040, 20154},
            {12116, 27700},
            {12072, 23544},
            {12131, 29983},
            {11972, 35199},
            {11992, 38738},
            {12011, 25993},
            {12143, 30707},
            {12186, 36196},
            {12166, 33292},
            {12167, 33307},
            {12239, 40736},
            {12187, 36208},
            {12188, 36275},
            {12068, 22823},
            {12192, 36784},
            {12181, 35895},
            {12149, 31481},
            {12173, 34411},
            {11985, 38263},
            {12199, 38263},
            {12227, 40165},
            {12118, 29226},
            {12237, 40718},
            {12133, 30000},
            {12099, 26007},
            {12063, 22303},
            {12049, 20992},
            {12182, 35910},
            {12195, 37193},
            {12038, 20108},
            {12161, 32905},
            {12103, 26085},
            {12042, 20837},
            {12218, 39340},
            {12137, 30333},
            {12008, 40614},
            {12043, 20843},
            {12196, 37318},
            {12112, 27604},
            {12138, 30382},
            {12206, 38750},
            {12214, 39131},
            {12240, 40763},
            {12134, 30091},
            {12119, 29238},
            {12201, 38428},
            {12213, 39080},
            {12098, 25991},
            {12150, 31859},
            {12212, 38913},
            {12122, 29255},
            {11935, 27597},
            {12101, 26041},
            {12056, 21340},
            {12231, 40635},
            {12060, 21448},
            {11922, 24051},
            {11936, 27665},
            {12141, 30683},
            {12207, 38754},
            {12113, 27611},
            {12106, 26408},
            {12140, 30446},
            {12200, 38272},
            {12142, 30690},
            {12194, 37009},
            {12067, 22805},
            {12132, 29992},
            {12154, 32650},
            {12197, 37324},
            {12148, 31435},
            {12015, 31452},
            {12243, 40845},
            {12050, 21147},
            {12156, 32769},
            {12034, 20022},
            {12035, 20031},
            {12037, 20101},
            {12039, 20128},
            {12041, 20799},
            {11918, 20800},
            {12044, 20866},
            {12045, 20886},
            {12046, 20907},
            {12047, 20960},
            {12048, 20981},
            {12051, 21241},
            {12052, 21269},
            {12053, 21274},
            {12054, 21304},
            {12057, 21353},
            {12058, 21378},
            {12059, 21430},
            {12062, 22231},
            {12065, 22786},
            {12066, 22794},
            {12071, 23424},
            {11920, 23586},
            {12074, 23586},
            {12075, 23608},
            {12076, 23662},
            {12078, 24027},
            {11923, 24186},
            {12083, 24186},
            {12084, 24191},
            {12085, 24308},
            {12086, 24318},
            {12087, 24331},
            {11924, 24401},
            {12090, 24417},
            {12091, 24435},
            {12093, 25096},
            {12097, 25908},
            {11929, 25909},
            {12102, 26080},
            {11931, 26081},
            {12104, 26352},
            {12109, 27513},
            {12110, 27571},
            {12111, 27595},
            {12115, 27668},
            {12120, 29243},
            {12121, 29247},
            {12136, 30326},
            {12153, 32593},
            {12158, 32786},
            {12160, 32895},
            {12171, 33400},
            {12172, 34381},
            {12177, 35198},
            {12183, 35925},
            {12184, 35960},
            {12202, 38582},
            {12203, 38585},
            {12209, 38859},
            {12210, 38893},
            {12221, 39647},
            {12222, 39717},
            {12223, 39727},
            {12224, 39730},
            {12228, 40565},
            {12230, 40613},
            {12235, 40697},
            {12236, 40701},
            {12241, 40778},
            {12242, 40786},
            {12244, 40860},
            {12245, 40864},
            {194797, 27355},
            {194780, 26451},
            {63980, 28346},
            {194679, 23648},
            {63890, 28451},
            {63891, 29001},
            {194584, 20900},
            {12123, 29273},
            {12033, 20008},
            {12205, 38737},
            {12232, 40643},
            {11999, 39136},
            {11927, 14586},
            {11909, 20155},
            {11971, 35200},
            {11961, 32770},
            {194604, 133508},
            {11915, 13630},
            {194779, 144332},
            {11942, 20012},
            {11966, 33401},
            {11907, 20058},
            {11913, 20994},
            {11919, 23587},
            {12089, 24400},
            {11926, 24516},
            {11928, 25164},
            {11937, 27701},
            {11939, 28780},
            {11944, 29357},
            {12135, 30098},
            {11949, 31035},
            {12145, 31160},
            {11947, 32594},
            {11954, 32594},
            {11953, 32595},
            {11970, 34916},
            {12193, 36789},
            {11981, 36790},
            {11986, 38264},
            {11983, 38429},
            {11990, 38429},
            {11934, 27514},
        };

        /// <summary>
        /// ドキュメントプロパティ名情報
        /// </summary>
        private static readonly Dictionary<string, bool> mDocumentPropertyNameInfo = new Dictionary<string, bool>()
        {
            { "Title", true },
            { "Author", true },
            { "Subject", true },
            { "Keywords", true },
            { "Creator", true },
            { "Producer", true },
            { "CreationDate", true },
            { "ModDate", true },
            { "Trapped", true }
        };

        /// <summary>
        /// Result writes a file only while this holds a name. It is filled only after the -z switch
        /// passes its check, so exit code 1 for a stray switch and code 2 for an empty -z are
        /// printed to the console but never written to a result file.
        /// </summary>
        private static string mResultFileName = "";

        /// <summary>
        /// Each check below calls Result and then returns, so the first failing check decides the
        /// exit code, and the order of the checks decides which error a user sees when several
        /// switches are wrong. Exceptions that escape any step end as code 99, and the finally
        /// block runs after every return, including the early ones.
        /// </summary>
        static void Main(string[] args)
        {
            // debugLog stays null unless -debug is given, so every use of it below sits behind a
            // test of debug; the catch block relies on this too, since debug can still be false
            // when an exception comes from argument parsing.
            bool debug = false;
            Library.IO.Log debugLog = null;

            // Every temporary file created for saving is added here; the finally block hands the
            // list to the cleanup process, so a temporary file that is not added to this list is
            // left behind in the temp folder.
            var temporaryFileNames = new List<string>();
            try
            {
                // Starting at 0 means a run that ends without calling Result, such as the help
                // page, the exit-code listing or cleanup mode, exits with code 0.
                Environment.ExitCode = 0;

                var version = Assembly.GetExecutingAssembly().GetName().Version;

                // Each switch is paired with a parameter count for the argument parser: 1 for
                // switches whose first value is used, int.MaxValue for switches that take a list,
                // and 0 for plain flags. Tokens the parser cannot assign to a listed switch are
                // left in remainingList and lead to code 1.
                var switchInfo = new Dictionary<string, int>
                {
                    // パラメーター付きの対象スイッチ
                    { SWITCH_PDF_FILENAME, 1 },
                    { SWITCH_ADD_CUSTOM_PROPERTY, int.MaxValue },
                    { SWITCH_REMOVE_CUSTOM_PROPERTY, int.MaxValue },
                    { SWITCH_OUTPUT_CUSTOM_PROPERTY, int.MaxValue },
                    { SWITCH_TEXT_EXTRACTION_FILENAME, int.MaxValue },
                    { SWITCH_TEXT_EXTRACTION_PAGE_NO, int.MaxValue },
                    { SWITCH_TEXT_EXTRACTION_MODE, int.MaxValue },
                    { SWITCH_TEXT_EXTRACTION_AREA, int.MaxValue },
                    { SWITCH_OUTPUT_USER_DATA_FILENAME, 1 },
                    { SWITCH_PAGINATION_BASE_FILENAME, 1 },
                    { SWITCH_PAGINATION_PAGE_NO, int.MaxValue },
                    { SWITCH_PAGINATION_TEXT_MATCHING, 1 },
                    { SWITCH_BUNDLE_PDF_FILENAME, 1 },
                    { SWITCH_BUNDLE_POSITION, 1 },
                    { SWITCH_KANGXI_TO_CJK, 1 },
                    { SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME, int.MaxValue },
                    { SWITCH_REMOVE_TEMPORARY_FILE_DELAY, 1 },
                    { SWITCH_RESULT_FILENAME, 1 },

                    // パラメーターなしの対象スイッチ
                    { SWITCH_HELP, 0 },
                    { SWITCH_EXIT_CODE, 0 },
                    { SWITCH_DEBUG, int.MaxValue },
                };

                var remainingList = new List<string>();
                // mapSwitch maps each switch that was given to the list of values that followed
                // it; the checks below treat a switch given with no values like an absent one by
                // testing Count as well as ContainsKey before reading element 0.
                var mapSwitch = Library.Standard.ParseArgs(args, switchInfo, remainingList);

                // --------------------------------------------------------------------------------
                // 「パラメーター付きの対象スイッチ」の中に半角ハイフンが1つ付いて「パラメーターなしの対象スイッチ」に一致したスイッチは、「対象外のスイッチ」として検出します。
                if (0 < remainingList.Count)
                {
                    // Each leftover token is shown with a hyphen put back in front; for example
                    // leftovers x and y print "-x -y". This happens before -z is read, so the
                    // message reaches only the console.
                    Result(1, "対象外のスイッチが指定されています。 {0}", string.Join(" ", remainingList.Select(a => "-" + a)));
                    return;
                }

                // --------------------------------------------------------------------------------
                debug = mapSwitch.ContainsKey(SWITCH_DEBUG);
                if (debug)
                {
                    // The log is created before the help and exit-code checks, so those runs also
                    // get a log when -debug is passed with them.
                    debugLog = new Library.IO.Log(fileName: true);
                }

                // --------------------------------------------------------------------------------
                if (mapSwitch.Keys.Count == 0 || mapSwitch.ContainsKey(SWITCH_HELP))
                {
                    // The help is shown when no switch was given at all or when -? is present,
                    // even together with other switches, and the method returns before any file is
                    // touched; the exit code stays 0 and no result file is written.
                    Console.WriteLine("============================================================================");
                    Console.WriteLine("PDFコマンドユーティリティ                                       {0}", version.ToString());
                    Console.WriteLine("============================================================================");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルに対して以下の処理が行えます。");
                    Console.WriteLine("  カスタムプロパティ追加 カスタムプロパティ削除 カスタムプロパティ出力 テキスト抽出 ページ分割 ユーザーデータファイル出力 束ね");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("使い方");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine(@"pdfCommandUtility.exe -pf PDFファイル名 [-acp ""項目名"" ""値"" ...] [-rcp ""項目名"" ...] [-ocp ""カスタムプロパティファイル名""] [-tef ""テキスト抽出ファイル名"" ...] [-tep ""テキスト抽出ページ"" ...] [-tem ""テキスト抽出モード"" ...] [-tea ""テキスト抽出範囲"" ...] [-ouf ""出力ユーザーデータファイル名""] [-pntm ""ページ分割テキスト""] [-pnf ""ページ分割ベースファイル名""] [-pnp ""ページ分割ページ"" ...] [-bpf ""束ねPDFファイル名""] [-bp ""束ね位置""] [-kangxitocjk ""康熙部首からCJK統合漢字への変換""] [-z ""結果ファイル名""] [-ec]");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("スイッチ");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine(@"-pf PDFファイル名");
                    Console.WriteLine(@"  PDFファイル名を指定します。");
                    Console.WriteLine();
                    Console.WriteLine(@"-acp ""項目名"" ""値"" ...");
                    Console.WriteLine(@"  カスタムプロパティを追加します。");
                    Console.WriteLine(@"  カスタムプロパティの項目名と値のペアを複数指定できます。");
                    Console.WriteLine();
                    Console.WriteLine(@"-rcp ""項目名"" ...");
                    Console.WriteLine(@"  カスタムプロパティを削除します。");
                    Console.WriteLine(@"  カスタムプロパティの項目名を複数指定できます。");
                    Console.WriteLine(@"  カスタムプロパティの項目名が存在しない時は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"-ocp ""カスタムプロパティファイル名""");
                    Console.WriteLine(@"  カスタムプロパティファイル名を指定します。");
                    Console.WriteLine(@"  カスタムプロパティの項目名と値をタブで連結して行単位で出力します。");
                    Console.WriteLine();
                    Console.WriteLine(@"  << -ouf を指定した時 >>");
                    Console.WriteLine(@"    ユーザーデータファイルにカスタムプロパティを出力するスイッチとなります。");
                    Console.WriteLine(@"    カスタムプロパティファイル名を指定する必要がありますが、適当な文字列で構いません。");
                    Console.WriteLine();
                    Console.WriteLine(@"-tef ""テキスト抽出ファイル名"" ...");
                    Console.WriteLine(@"  テキスト抽出ファイル名を指定します。");
                    Console.WriteLine(@"  テキスト抽出ファイル名は複数指定できます。");
                    Console.WriteLine(@"  複数のテキスト抽出ファイル名を指定する事で、複数のテキスト抽出を同時に行えます。");
                    Console.WriteLine(@"  テキスト抽出ファイル名に対応するオプションは、-tef の引数(テキスト抽出ファイル名)の位置に対応する -tep, -tem, -tea に指定してください。");
                    Console.WriteLine();
                    Console.WriteLine(@"  << -ouf を指定した時 >>");
                    Console.WriteLine(@"    ユーザーデータファイルにテキスト抽出結果を出力するスイッチとなります。");
                    Console.WriteLine(@"    テキスト抽出ファイル名を指定する必要がありますが、適当な文字列で構いません。");
                    Console.WriteLine();
                    Console.WriteLine(@"-tep ""テキスト抽出ページ"" ...");
                    Console.WriteLine(@"  テキスト抽出対象ページを指定します。");
                    Console.WriteLine(@"  テキスト抽出対象ページは複数指定できます。");
                    Console.WriteLine(@"  省略した時は 1 2 3 ... のように、1からの連番が指定された状態となります。");
                    Console.WriteLine();
                    Console.WriteLine(@"  ※ -tep の引数の値は -tef の引数の位置と連動します。-tef の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"  << -ouf を指定した時 >>");
                    Console.WriteLine(@"    -tep を省略した時は、全ページを対象とします。");
                    Console.WriteLine();
                    Console.WriteLine(@"-tem ""テキスト抽出モード"" ...");
                    Console.WriteLine(@"  テキスト抽出モードを指定します。");
                    Console.WriteLine(@"  テキスト抽出モードは複数指定できます。");
                    Console.WriteLine(@"  テキスト抽出モードは以下の何れかです。");
                    Console.WriteLine(@"    line: PDFの見た目の行単位で出力します。");
                    Console.WriteLine(@"    text: PDF内部で保持している文字列データを、そのままの順でタブで連結した文字列を出力します。");
                    Console.WriteLine(@"    textPosition: PDF内部で保持している文字列データの座標とテキストを、そのままの順で行単位で出力します。");
                    Console.WriteLine(@"  省略した時は line です。");
                    Console.WriteLine();
                    Console.WriteLine(@"  ※ -tem の引数の値は -tef の引数の位置と連動します。-tef の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"  << -ouf を指定した時 >>");
                    Console.WriteLine(@"    -tem の引数の値は -tep の引数の位置と連動します。-tep の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"  << -pntm を指定した時 >>");
                    Console.WriteLine(@"    1つのみ指定可能です。全てのページに対して1つのテキスト抽出モードが適用されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"-tea ""テキスト抽出範囲"" ...");
                    Console.WriteLine(@"  テキスト抽出範囲を指定します。");
                    Console.WriteLine(@"  テキスト抽出範囲は複数指定できます。");
                    Console.WriteLine(@"  テキスト抽出範囲は以下のように、4つの数値(単位はmm)を指定します。(4つの数値を1セットとして複数セット指定可能)");
                    Console.WriteLine(@"    x座標 y座標 幅 高さ");
                    Console.WriteLine(@"  省略した時はページ全体です。");
                    Console.WriteLine();
                    Console.WriteLine(@"  ※ -tea の引数の値は -tef の引数の位置と連動します。-tef の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"  << -ouf を指定した時 >>");
                    Console.WriteLine(@"    -tea の引数の値は -tep の引数の位置と連動します。-tep の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"  << -pntm を指定した時 >>");
                    Console.WriteLine(@"    1つのみ指定可能です。全てのページに対して1つのテキスト抽出範囲が適用されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"-ouf ""出力ユーザーデータファイル名""");
                    Console.WriteLine(@"  出力ユーザーデータファイル名を指定します。");
                    Console.WriteLine(@"  PDFファイルのカスタムプロパティ、ページ毎のテキスト抽出結果などを纏めて出力します。");
                    Console.WriteLine(@"  -ouf を指定した時は、-ocp や -tef は対象データの出力を行うスイッチとなります。");
                    Console.WriteLine();
                    Console.WriteLine(@"-pntm ""ページ分割テキスト""");
                    Console.WriteLine(@"  指定された正規表現にマッチするページでページ分割します。");
                    Console.WriteLine(@"  -pntm を指定した時は -pnf を指定してください。");
                    Console.WriteLine();
                    Console.WriteLine(@"-pnf ""ページ分割ベースファイル名""");
                    Console.WriteLine(@"  ページ分割したPDFファイルを保存するベースファイル名を指定します。");
                    Console.WriteLine(@"  ページ分割PDFファイル名は、拡張子の直前に「_分割ページNo」が付与されたファイル名となります。");
                    Console.WriteLine(@"  -pntm で指定した正規表現で () を使用している時は、() に対応したキャプチャー文字列を展開する $数字 を使用できます。");
                    Console.WriteLine(@"  -pntm で指定した正規表現にマッチしたキャプチャー文字列を展開した結果などで、ファイル名が空文字列になった時は、-pf で指定したPDFファイル名が設定されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"-pnp ""ページ分割ページ"" ...");
                    Console.WriteLine(@"  ページ分割を行うページを指定します。");
                    Console.WriteLine(@"  ページ分割ページは複数指定できます。");
                    Console.WriteLine(@"  -pntm を指定した時は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine(@"-bpf ""束ねPDFファイル名""");
                    Console.WriteLine(@"  -pf で指定したPDFファイルを束ねるPDFファイル名を指定します。");
                    Console.WriteLine(@"  束ねPDFファイルが存在しない時は、PDFファイルがコピーされます。");
                    Console.WriteLine();
                    Console.WriteLine(@"-bp ""束ね位置""");
                    Console.WriteLine(@"  束ね位置を指定します。");
                    Console.WriteLine(@"  -bpf が指定された時に有効となります。");
                    Console.WriteLine(@"  束ね位置は以下の何れかです。");
                    Console.WriteLine(@"    head: 先頭に束ねます。");
                    Console.WriteLine(@"    tail: 末尾に束ねます。");
                    Console.WriteLine(@"  省略した時は tail です。");
                    Console.WriteLine();
                    Console.WriteLine(@"-kangxitocjk ""康熙部首からCJK統合漢字への変換""");
                    Console.WriteLine(@"  康熙部首からCJK統合漢字への変換を指定します。");
                    Console.WriteLine(@"  一部のPDFプリンターなどで出力したPDFファイルをテキスト抽出すると発生する文字化けに対して、可能な範囲で対応します。(康熙部首からCJK統合漢字への変換を行っても、文字化けが発生する事があります)");
                    Console.WriteLine(@"  康熙部首からCJK統合漢字への変換は以下の何れかです。");
                    Console.WriteLine(@"    on: 康熙部首からCJK統合漢字への変換を行います。");
                    Console.WriteLine(@"    off: 康熙部首からCJK統合漢字への変換は行いません。");
                    Console.WriteLine(@"  省略した時は on です。");
                    Console.WriteLine();
                    Console.WriteLine(@"-z ""結果ファイル名""");
                    Console.WriteLine(@"  処理結果を出力します。");
                    Console.WriteLine(@"  結果ファイルが存在していた時は上書きします。");
                    Console.WriteLine();
                    Console.WriteLine(@"-ec");
                    Console.WriteLine(@"  終了コードと結果ファイルに出力されるエラーメッセージの一覧を出力します。");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("注意点など");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("ファイル名やオプション値にスペースが含まれる場合はダブルクォートで括ってください。");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("例");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("画像ファイルin.jpgの範囲100,100,200,200をトリミングしてout.pngとして出力");
                    Console.WriteLine(@"> pictureTool.exe -i in.jpg -o out.png -t 100,100,200,200");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルからテキスト情報を見た目の行単位で出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -tef textExtraction.txt -tem line");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルからテキストと座標情報を出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -tef textExtraction.txt -tem textposition");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルからテキストを範囲指定で出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -tef textExtraction.txt -tem text -tea ""109 30 58 24""");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルの2ページ目に対して複数の範囲を指定してテキストを出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -tef textExtraction.txt -tep 2 -tem text -tea ""109 30 58 24 9 15 70 35""");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルの1ページ目と2ページ目に対してそれぞれ範囲を指定してテキストを出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -tef textExtraction1.txt textExtraction2.txt -tep 1 2 -tem text text -tea ""109 30 58 24"" ""9 15 70 35""");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティ「処理年月日」に「2022/09/26」を、「担当者」に「山田」をセット");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -acp ""処理年月日"" ""2022/09/26"" ""担当者"" ""山田""");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティ「処理年月日」を削除");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -rcp ""処理年月日""");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティの内容を「target_property.txt」に出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -ocp target_property.txt");
                    Console.WriteLine();
                    Console.WriteLine("1ページ目、3ページ目、8ページ目を先頭ページとしたPDFファイル new_1.pdf new_3.pdf new_8.pdf に分割");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -pnf new.pdf -pnp 1 3 8");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティの情報と全ページのテキスト情報をeDocArrangement2のユーザーデータファイル形式で出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -ouf userData.txt -ocp dummy -tef dummy");
                    Console.WriteLine();
                    Console.WriteLine("1ページ目と2ページ目のテキスト情報をeDocArrangement2のユーザーデータファイル形式で出力");
                    Console.WriteLine(@"> pdfCommandUtility.exe -pf target.pdf -ouf userData.txt -tef dummy -tep 1 2");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("使用しているオープンソースライブラリー");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine(@"PDF Clown 0.1.2.1");
                    Console.WriteLine();
                    return;
                }

                // --------------------------------------------------------------------------------
                if (mapSwitch.ContainsKey(SWITCH_EXIT_CODE))
                {
                    // This listing has to be kept in step with the Result calls below: each number
                    // printed here is an exit code passed to Result, and the text after it is that
                    // call's format string with its placeholder shown in quotes.
                    Console.WriteLine("============================================================================");
                    Console.WriteLine("PDFコマンドユーティリティ                                       {0}", version.ToString());
                    Console.WriteLine("============================================================================");
                    Console.WriteLine();
                    Console.WriteLine("終了コードと結果ファイルに出力されるエラーメッセージ");
                    Console.WriteLine();
                    Console.WriteLine(@" 0");
                    Console.WriteLine(@"正常終了");
                    Console.WriteLine();
                    Console.WriteLine(" 1");
                    Console.WriteLine(@"対象外のスイッチが指定されています。 'スイッチ'");
                    Console.WriteLine();
                    Console.WriteLine(" 2");
                    Console.WriteLine("結果ファイルが指定されていません。");
                    Console.WriteLine();
                    Console.WriteLine(" 3");
                    Console.WriteLine("PDFファイルが指定されていません。");
                    Console.WriteLine();
                    Console.WriteLine(" 4");
                    Console.WriteLine(@"指定されたPDFファイルは存在しません。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine(" 5");
                    Console.WriteLine(@"テキスト抽出ページは1以上の整数を指定してください。 'テキスト抽出ページ'");
                    Console.WriteLine();
                    Console.WriteLine(" 6");
                    Console.WriteLine(@"指定されたテキスト抽出モードは使用できません。 'テキスト抽出モード'");
                    Console.WriteLine();
                    Console.WriteLine(" 7");
                    Console.WriteLine(@"テキスト抽出範囲は4つの数値(単位はmm)で指定してください。(4つの数値を1セットとして複数セット指定可能) 'テキスト抽出範囲'");
                    Console.WriteLine();
                    Console.WriteLine(" 8");
                    Console.WriteLine(@"ページ分割ページは1以上の整数を指定してください。 'ページ分割ページ'");
                    Console.WriteLine();
                    Console.WriteLine(" 9");
                    Console.WriteLine("読み込みリトライ回数を超えました。指定されたPDFファイルは読み込めませんでした。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("10");
                    Console.WriteLine("PDFファイルの保存に失敗しました。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("11");
                    Console.WriteLine("ページ分割テキストの正規表現でエラーが発生しました。 'ページ分割テキスト'");
                    Console.WriteLine();
                    Console.WriteLine("12");
                    Console.WriteLine("指定された束ね位置は使用できません。 '束ね位置'");
                    Console.WriteLine();
                    Console.WriteLine("99");
                    Console.WriteLine(@"例外が発生しました。 'エラーメッセージ'");
                    Console.WriteLine();
                    return;
                }

                // --------------------------------------------------------------------------------
                if (mapSwitch.ContainsKey(SWITCH_RESULT_FILENAME))
                {
                    // The first value of -z must be non-empty, otherwise code 2 is reported. The
                    // name is stored before every later check, so codes 3 to 12, 99 and the final
                    // 0 all reach the result file.
                    if (0 < mapSwitch[SWITCH_RESULT_FILENAME].Count && 0 < mapSwitch[SWITCH_RESULT_FILENAME][0].Length)
                    {
                        mResultFileName = mapSwitch[SWITCH_RESULT_FILENAME][0];
                    }
                    else
                    {
                        Result(2, "結果ファイルが指定されていません。");
                        return;
                    }

                    if (debug)
                    {
                        debugLog.WriteLine("パラメーター 結果ファイル");
                        debugLog.WriteLine("");
                        debugLog.WriteLine("[{0}]", mResultFileName);
                        debugLog.WriteLine("");
                    }
                }

                // --------------------------------------------------------------------------------
                // 一時ファイル削除用
                if (mapSwitch.ContainsKey(SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME) && 0 < mapSwitch[SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME].Count)
                {
                    // 削除するまでの待ち時間
                    int removeTemporaryFileDelay = RemoveTemporaryFileDelay;
                    // The delay switch is read only in cleanup mode; a normal run passes
                    // RemoveTemporaryFileDelay to the child through its arguments.
                    if (mapSwitch.ContainsKey(SWITCH_REMOVE_TEMPORARY_FILE_DELAY) && 0 < mapSwitch[SWITCH_REMOVE_TEMPORARY_FILE_DELAY].Count)
                    {
                        // A value that is not an integer, or is negative, falls back to the
                        // default; for example "abc" or "-5" both give 1000 ms, while "0" deletes
                        // without waiting.
                        if (!int.TryParse(mapSwitch[SWITCH_REMOVE_TEMPORARY_FILE_DELAY][0], out removeTemporaryFileDelay) || removeTemporaryFileDelay < 0)
                        {
                            removeTemporaryFileDelay = RemoveTemporaryFileDelay;
                        }
                    }

                    if (debug)
                    {
                        debugLog.WriteLine("一時ファイル削除");
                        debugLog.WriteLine("");
                        debugLog.WriteLine("削除するまでの待ち時間: {0}", removeTemporaryFileDelay);
                        debugLog.WriteLine("");
                    }

                    // 待ち時間
                    Task.Delay(removeTemporaryFileDelay).Wait();

                    // 削除ファイル
                    var deleteFileName = new List<string>();

                    // Only the first value of the list switch is used; the finally block of the
                    // normal run passes exactly one list file.
                    var tempFileNamesFileName = mapSwitch[SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME][0];

                    if (debug)
                    {
                        debugLog.ElapsedWriteLine("一時ファイル削除開始");
                        debugLog.WriteLine("一時ファイル名リストファイル: {0}", tempFileNamesFileName);
                        debugLog.WriteLine("");
                    }

                    // 一時ファイル名リストファイルの読み込み
                    using (var reader = new StreamReader(tempFileNamesFileName))
                    {
                        // All names are read into deleteFileName before any deletion starts, so
                        // the reader has closed the list file by then, and the list file, whose
                        // own name is among the entries, can be removed too.
                        foreach (var fileName in Library.IO.File.Iterate(reader))
                        {
                            deleteFileName.Add(fileName);
                        }
                    }

                    // 一時ファイルの削除
                    foreach (var fileName in deleteFileName)
                    {
                        if (debug)
                        {
                            debugLog.WriteLine("一時ファイル名: {0}", fileName);
                        }

                        // A file that is already gone or cannot be deleted is skipped silently so
                        // the rest of the list is still processed; nothing is reported and the
                        // exit code stays 0.
                        try
                        {
                            if (File.Exists(fileName))
                            {
                                Library.IO.File.Delete(fileName);
                            }
                        }
                        catch
                        {
                            ;
                        }
                    }

                    if (debug)
                    {
                        debugLog.WriteLine("");
                    }

                    // The cleanup run returns here without calling Result. It is started without
                    // -pf, so this branch has to stay ahead of the PDF file check, or the cleanup
                    // run would stop with code 3 and delete nothing; its own temporaryFileNames is
                    // empty, so its finally block starts no further process.
                    return;
                }

                // --------------------------------------------------------------------------------
                void createFolderIfNotExists(string fileName)
                {
                    // For a bare file name GetDirectoryName gives an empty string and the current
                    // directory is used as is; otherwise the folder, including any missing parent
                    // folders, is created before a StreamWriter opens the file.
                    string directory = Path.GetDirectoryName(fileName);
                    if (0 < directory.Length)
                    {
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                    }
                }

                // Prepares text for use as a PDF name: the string is encoded as UTF-8 and each
                // byte becomes one char with a value from 0 to 255. For example "A" stays "A",
                // while a character that takes three bytes in UTF-8 becomes three chars.
                // fromPdfStringUtf8 reverses this when names are read back.
                string toPdfStringUtf8(string str)
                {
                    // Convert UTF-16 -> UTF-8
                    var convertedBytes = Encoding.UTF8.GetBytes(str);

                    var sb = new StringBuilder();
                    foreach (var b in convertedBytes)
                    {
                        sb.Append((char)b);
                    }
                    return sb.ToString();
                }

                // Turns each char back into a byte, keeping only its low eight bits, and decodes
                // the bytes as UTF-8, so a key written by toPdfStringUtf8 comes back unchanged.
                // Chars above 255 keep only their low byte before decoding.
                string fromPdfStringUtf8(string str)
                {
                    var bytes = new List<byte>();

                    foreach (var c in str)
                    {
                        bytes.Add((byte)c);
                    }

                    return Encoding.UTF8.GetString(bytes.ToArray());
                }

                // --------------------------------------------------------------------------------
                bool isCustomProperty(string key) => !mDocumentPropertyNameInfo.ContainsKey(key);

                // 康煕部首からCjk統合漢字への変換されたものを返す
                IEnumerable<string> KangxiRadicalsToCjkUnifiedIdeographs(IEnumerable<string> texts)
                {
                    // converted records whether any character in any string was replaced, so when
                    // nothing matched the caller gets back the very sequence it passed in rather
                    // than the rebuilt copy.
                    bool converted = false;

                    var outputList = new List<string>();

                    foreach (var text in texts)
                    {
                        // The pattern "." visits each char except a newline, one UTF-16 code unit
                        // at a time, and the map is looked up by that unit's numeric value; a hit
                        // is replaced by the mapped value cast to a single char, and anything else
                        // is kept as it is.
                        outputList.Add(Regex.Replace(text, ".", (hit) =>
                        {
                            int code = hit.Groups[0].Value[0];
                            if (KangxiRadicalsToCjkUnifiedIdeographsMap.ContainsKey(code))
                            {
                                converted = true;
                                return ((char)KangxiRadicalsToCjkUnifiedIdeographsMap[code]).ToString();
                            }

                            return hit.Groups[0].Value;
                        }));
                    }

                    if (!converted)
                    {
                        return texts;
                    }

                    return outputList;
                }

                // --------------------------------------------------------------------------------
                // PDFファイル名
                var pdfFileName = "";
                // -pf must be present with a value and must name an existing file; a missing
                // switch gives code 3 and a missing file code 4. Neither is checked until the
                // cleanup branch above has been passed.
                if (mapSwitch.ContainsKey(SWITCH_PDF_FILENAME) && 0 < mapSwitch[SWITCH_PDF_FILENAME].Count)
                {
                    pdfFileName = mapSwitch[SWITCH_PDF_FILENAME][0];

                    if (!File.Exists(pdfFileName))
                    {
                        Result(4, "指定されたPDFファイルは存在しません。 {0}", pdfFileName);
                        return;
                    }
                }
                else
                {
                    Result(3, "PDFファイルが指定されていません。");
                    return;
                }

                // --------------------------------------------------------------------------------
                // 出力ユーザーデータファイル名
                var outputUserDataFileName = "";
                // An empty name means no -ouf; several later steps test its Length to choose
                // between the combined data file and separate text files, and to decide how many
                // modes and areas are needed.
                if (mapSwitch.ContainsKey(SWITCH_OUTPUT_USER_DATA_FILENAME) && 0 < mapSwitch[SWITCH_OUTPUT_USER_DATA_FILENAME].Count)
                {
                    outputUserDataFileName = mapSwitch[SWITCH_OUTPUT_USER_DATA_FILENAME][0];
                }

                // --------------------------------------------------------------------------------
                // ページ分割テキスト
                Regex paginationRegex = null;
                // The pattern is compiled once here; any failure to build it, such as an
                // unbalanced parenthesis, gives code 11. A non-null regex also makes -tem and -tea
                // parsed even without -tef, and later switches page splitting from -pnp to text
                // matching.
                if (mapSwitch.ContainsKey(SWITCH_PAGINATION_TEXT_MATCHING) && 0 < mapSwitch[SWITCH_PAGINATION_TEXT_MATCHING].Count)
                {
                    try
                    {
                        paginationRegex = new Regex(mapSwitch[SWITCH_PAGINATION_TEXT_MATCHING][0]);
                    }
                    catch
                    {
                        Result(11, "ページ分割テキストの正規表現でエラーが発生しました。 {0}", mapSwitch[SWITCH_PAGINATION_TEXT_MATCHING][0]);
                        return;
                    }
                }

                // --------------------------------------------------------------------------------
                // カスタムプロパティファイル名
                var outputCustomPropertyFileName = "";
                // With -ouf this value only switches on the CustomProperty block, so any non-empty
                // text works; without -ouf it names the file the custom entries are written to.
                if (mapSwitch.ContainsKey(SWITCH_OUTPUT_CUSTOM_PROPERTY) && 0 < mapSwitch[SWITCH_OUTPUT_CUSTOM_PROPERTY].Count)
                {
                    outputCustomPropertyFileName = mapSwitch[SWITCH_OUTPUT_CUSTOM_PROPERTY][0];
                }

                // --------------------------------------------------------------------------------
                // カスタムプロパティ追加
                var addCustomProperty = new Dictionary<string, string>();
                if (mapSwitch.ContainsKey(SWITCH_ADD_CUSTOM_PROPERTY) && 0 < mapSwitch[SWITCH_ADD_CUSTOM_PROPERTY].Count)
                {
                    var list = mapSwitch[SWITCH_ADD_CUSTOM_PROPERTY];

                    // Values are taken in pairs, name then value; a last name without a value is
                    // dropped by the break, and a repeated name keeps its last value. For example
                    // -acp a 1 b 2 a 3 gives a=3 and b=2, and -acp a 1 b gives only a=1.
                    for (int j = 0; j < list.Count; j += 2)
                    {
                        var key = (j < list.Count) ? list[j] : null;
                        var value = ((j + 1) < list.Count) ? list[j + 1] : null;
                        if (key == null || value == null) break;

                        addCustomProperty[key] = value;
                    }
                }

                // --------------------------------------------------------------------------------
                // カスタムプロパティ削除
                var removeCustomProperty = new List<string>();
                if (mapSwitch.ContainsKey(SWITCH_REMOVE_CUSTOM_PROPERTY) && 0 < mapSwitch[SWITCH_REMOVE_CUSTOM_PROPERTY].Count)
                {
                    // The parser's list is used directly; names that are not present in the PDF
                    // are skipped later without error.
                    removeCustomProperty = mapSwitch[SWITCH_REMOVE_CUSTOM_PROPERTY];
                }

                // --------------------------------------------------------------------------------
                // テキスト抽出ファイル名
                var textExtractionFileNames = new List<string>();
                if (mapSwitch.ContainsKey(SWITCH_TEXT_EXTRACTION_FILENAME) && 0 < mapSwitch[SWITCH_TEXT_EXTRACTION_FILENAME].Count)
                {
                    // Also used directly; its count sets how many page, mode and area entries are
                    // needed when -ouf is absent.
                    textExtractionFileNames = mapSwitch[SWITCH_TEXT_EXTRACTION_FILENAME];
                }

                // --------------------------------------------------------------------------------
                // テキスト抽出ページ
                var textExtractionPageNos = new List<int>();
                // Page numbers are read only when -tef was given; otherwise the list stays empty
                // even if -tep was passed.
                if (0 < textExtractionFileNames.Count)
                {
                    // テキスト抽出ファイル名が指定されている時に有効

                    // テキスト抽出ページの解析
                    if (mapSwitch.ContainsKey(SWITCH_TEXT_EXTRACTION_PAGE_NO) && 0 < mapSwitch[SWITCH_TEXT_EXTRACTION_PAGE_NO].Count)
                    {
                        foreach (var textExtractionPageNo in mapSwitch[SWITCH_TEXT_EXTRACTION_PAGE_NO])
                        {
                            // Every value must parse as an integer of at least 1, otherwise code 5
                            // stops the run; duplicates are kept, because each position is paired
                            // with the -tef name at the same index.
                            if (int.TryParse(textExtractionPageNo, out int tepNo) && 0 < tepNo)
                            {
                                textExtractionPageNos.Add(tepNo);
                            }
                            else
                            {
                                Result(5, "テキスト抽出ページは1以上の整数を指定してください。 {0}", textExtractionPageNo);
                                return;
                            }
                        }
                    }

                    // テキスト抽出ページNo指定が テキスト抽出ファイル名指定より少ない場合は足りない分を個数に追加する
                    if (outputUserDataFileName.Length <= 0 && textExtractionPageNos.Count < textExtractionFileNames.Count)
                    {
                        int n = 1;
                        if (0 < textExtractionPageNos.Count)
                        {
                            // A sorted copy is used so the pages already given keep their order;
                            // only its highest value is taken, as the number before the first
                            // added page.
                            var sortInfo = new List<int>(textExtractionPageNos);
                            sortInfo.Sort();
                            n = sortInfo[sortInfo.Count - 1] + 1;
                        }

                        foreach (var index in Library.Standard.Range(textExtractionFileNames.Count - textExtractionPageNos.Count))
                        {
                            textExtractionPageNos.Add(n++);
                        }
                    }
                }

                // --------------------------------------------------------------------------------
                // テキスト抽出モード
                var textExtractionModes = new List<TextExtractionMode>();
                // Modes are needed for -tef and also for text-matched splitting, which uses only
                // the first one.
                if (0 < textExtractionFileNames.Count || paginationRegex != null)
                {
                    // テキスト抽出ファイル名が指定されている時に有効

                    // テキスト抽出モードの解析テキスト抽出
                    if (mapSwitch.ContainsKey(SWITCH_TEXT_EXTRACTION_MODE) && 0 < mapSwitch[SWITCH_TEXT_EXTRACTION_MODE].Count)
                    {
                        foreach (var textExtractionMode in mapSwitch[SWITCH_TEXT_EXTRACTION_MODE])
                        {
                            // Matching is case-insensitive, so "Line", "TEXT" and "textPosition"
                            // are all accepted; any other value stops the run with code 6 and
                            // names that value.
                            switch (textExtractionMode.ToLower())
                            {
                                case "line":
                                    textExtractionModes.Add(TextExtractionMode.Line);
                                    break;
                                case "text":
                                    textExtractionModes.Add(TextExtractionMode.Text);
                                    break;
                                case "textposition":
                                    textExtractionModes.Add(TextExtractionMode.TextPosition);
                                    break;
                                default:
                                    Result(6, "指定されたテキスト抽出モードは使用できません。 {0}", textExtractionMode);
                                    return;
                            }
                        }
                    }

                    // テキスト抽出モード指定がテキスト抽出ファイル名指定より少ない場合は足りない分を追加する
                    var n = (0 < outputUserDataFileName.Length) ? textExtractionPageNos.Count : textExtractionFileNames.Count;
                    if (textExtractionModes.Count < n)
                    {
                        foreach (var index in Library.Standard.Range(n - textExtractionModes.Count))
                        {
                            textExtractionModes.Add(TextExtractionMode.Line);
                        }
                    }
                }

                // --------------------------------------------------------------------------------
                // テキスト抽出範囲
                var textExtractionAreas = new List<List<TextExtractionArea>>();
                if (0 < textExtractionFileNames.Count || paginationRegex != null)
                {
                    // テキスト抽出ファイル名が指定されている時に有効

                    // テキスト抽出範囲の解析
                    if (mapSwitch.ContainsKey(SWITCH_TEXT_EXTRACTION_AREA) && 0 < mapSwitch[SWITCH_TEXT_EXTRACTION_AREA].Count)
                    {
                        // A single value may hold several sets of four numbers. Each match becomes
                        // one rectangle in millimetres, and a page keeps text that falls in any of
                        // them. For example, "109 30 58 24 9 15 70 35" gives two areas. A value
                        // that is not made only of such sets, such as "1 2 3" or "-1 2 3 4", gives code 7.
                        var regex = new Regex(@"\s*(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)");
                        // Each -tea value yields one list of areas, and the position of the value
                        // matches the position of a -tef name, or of a -tep page when -ouf is
                        // given.
                        foreach (var textExtractionArea in mapSwitch[SWITCH_TEXT_EXTRACTION_AREA])
                        {
                            var areaInfo = new List<TextExtractionArea>();

                            try
                            {
                                foreach (Match match in regex.Matches(textExtractionArea))
                                {
                                    areaInfo.Add(new TextExtractionArea()
                                    {
                                        X = float.Parse(match.Groups[1].Value),
                                        Y = float.Parse(match.Groups[2].Value),
                                        Width = float.Parse(match.Groups[3].Value),
                                        Height = float.Parse(match.Groups[4].Value)
                                    });
                                }
                                // After the sets are removed, any text left that is not blank
                                // means stray characters, a partial set or a sign. For example "1
                                // 2 3" gives no match and "1 2 3 4 5" leaves "5"; both become code
                                // 7 through the catch, which also covers float.Parse failures.
                                if (0 == areaInfo.Count || 0 < regex.Replace(textExtractionArea, "").Trim().Length)
                                {
                                    throw new FormatException(textExtractionArea);
                                }
                            }
                            catch
                            {
                                Result(7, "テキスト抽出範囲は4つの数値(単位はmm)で指定してください。(4つの数値を1セットとして複数セット指定可能) {0}", textExtractionArea);
                                return;
                            }

                            // A value with no complete set was already rejected, so every list
                            // added here holds at least one area, and null is reserved for the
                            // padding below.
                            textExtractionAreas.Add(areaInfo);
                        }
                    }

                    // テキスト抽出範囲指定がテキスト抽出ファイル名指定より少ない場合は足りない分を追加する
                    var n = (0 < outputUserDataFileName.Length) ? textExtractionPageNos.Count : textExtractionFileNames.Count;
                    if (textExtractionAreas.Count < n)
                    {
                        foreach (var index in Library.Standard.Range(n - textExtractionAreas.Count))
                        {
                            textExtractionAreas.Add(null);
                        }
                    }
                }

                // --------------------------------------------------------------------------------
                // ページ分割ベースファイル名
                var paginationBaseFileName = "";
                // A blank or whitespace-only name disables splitting, because the split step tests
                // it with IsNullOrWhiteSpace.
                if (mapSwitch.ContainsKey(SWITCH_PAGINATION_BASE_FILENAME) && 0 < mapSwitch[SWITCH_PAGINATION_BASE_FILENAME].Count)
                {
                    paginationBaseFileName = mapSwitch[SWITCH_PAGINATION_BASE_FILENAME][0];
                }

                // --------------------------------------------------------------------------------
                // ページ分割ページ
                var paginationPageNos = new List<int>();
                // Each value must be an integer of at least 1, else code 8. Duplicates are dropped
                // because each value marks the start of a part, and a repeated start would give an
                // empty range. The values are replaced later when -pntm is given.
                if (mapSwitch.ContainsKey(SWITCH_PAGINATION_PAGE_NO) && 0 < mapSwitch[SWITCH_PAGINATION_PAGE_NO].Count)
                {
                    foreach (var paginationPageNo in mapSwitch[SWITCH_PAGINATION_PAGE_NO])
                    {
                        if (int.TryParse(paginationPageNo, out int ppNo) && 0 < ppNo)
                        {
                            if (!paginationPageNos.Contains(ppNo))
                            {
                                paginationPageNos.Add(ppNo);
                            }
                        }
                        else
                        {
                            Result(8, "ページ分割ページは1以上の整数を指定してください。 {0}", paginationPageNo);
                            return;
                        }
                    }
                }

                // --------------------------------------------------------------------------------
                if (debug)
                {
                    // Dumps the settled lists after padding, so the log shows the value each
                    // position will actually use, with null standing for the whole page.
                    debugLog.WriteLine("textExtractionFileNames");
                    foreach (var t in textExtractionFileNames)
                    {
                        debugLog.WriteLine("{0}", t);
                    }
                    debugLog.WriteLine("");

                    debugLog.WriteLine("textExtractionPageNos");
                    foreach (var t in textExtractionPageNos)
                    {
                        debugLog.WriteLine("{0}", t);
                    }
                    debugLog.WriteLine("");

                    debugLog.WriteLine("textExtractionModes");
                    foreach (var t in textExtractionModes)
                    {
                        debugLog.WriteLine("{0}", t);
                    }
                    debugLog.WriteLine("");

                    debugLog.WriteLine("textExtractionAreasInfos");
                    foreach (var t in textExtractionAreas)
                    {
                        if (t == null)
                        {
                            debugLog.WriteLine("null");
                        }
                        else
                        {
                            foreach (var area in t)
                            {
                                debugLog.WriteLine("{0} {1} {2} {3}", area.X, area.Y, area.Width, area.Height);
                            }
                        }
                        debugLog.WriteLine("");
                    }

                    debugLog.WriteLine("paginationBaseFileName: {0}", paginationBaseFileName);
                    debugLog.WriteLine("paginationPageNos: {0}", string.Join(" ", paginationPageNos));
                    debugLog.WriteLine("");
                }

                // --------------------------------------------------------------------------------
                // 束ねPDFファイル
                var bundlePdfFileName = "";
                // Only the name is read here; whether the file exists decides later between
                // merging into it and copying the source to it.
                if (mapSwitch.ContainsKey(SWITCH_BUNDLE_PDF_FILENAME) && 0 < mapSwitch[SWITCH_BUNDLE_PDF_FILENAME].Count)
                {
                    bundlePdfFileName = mapSwitch[SWITCH_BUNDLE_PDF_FILENAME][0];
                }

                // 束ね位置
                var bundlePosition = BundlePosition.Tail;
                if (mapSwitch.ContainsKey(SWITCH_BUNDLE_POSITION) && 0 < mapSwitch[SWITCH_BUNDLE_POSITION].Count)
                {
                    var switchValue = mapSwitch[SWITCH_BUNDLE_POSITION][0];
                    // Case-insensitive like the mode switch; any value other than head or tail
                    // gives code 12.
                    switch (switchValue.ToLower())
                    {
                        case "head":
                            bundlePosition = BundlePosition.Head;
                            break;
                        case "tail":
                            bundlePosition = BundlePosition.Tail;
                            break;
                        default:
                            Result(12, "指定された束ね位置は使用できません。 {0}", switchValue);
                            return;
                    }
                }

                // --------------------------------------------------------------------------------
                // 康煕部首からCJK統合漢字に変換
                var kangxiToCJK = true;
                if (mapSwitch.ContainsKey(SWITCH_KANGXI_TO_CJK) && 0 < mapSwitch[SWITCH_KANGXI_TO_CJK].Count)
                {
                    // Only "on", "true" or "1", in any case, keep the conversion on; any other
                    // value, such as "off" or "no", turns it off. Without the switch it is on.
                    var switchValue = mapSwitch[SWITCH_KANGXI_TO_CJK][0].ToLower();
                    if (switchValue == "on" || switchValue == "true" || switchValue == "1")
                    {
                        kangxiToCJK = true;
                    }
                    else
                    {
                        kangxiToCJK = false;
                    }
                }

                // --------------------------------------------------------------------------------
                var textExtractor = new org.pdfclown.tools.TextExtractor();

                FileStream pdfFs = null;
                // Only an IOException of exactly that type, such as a sharing violation, makes the
                // attempt report false so Library.Standard.Retry can try again; subclasses such as
                // FileNotFoundException are not caught here and end in the outer catch as code 99.
                Library.Standard.Retry(() =>
                {
                    try
                    {
                        pdfFs = new FileStream(pdfFileName, FileMode.Open, FileAccess.Read);

                        if (debug)
                        {
                            debugLog.ElapsedWriteLine("PDFファイル読み込み [{0}]", pdfFileName);
                        }
                    }
                    catch (IOException ioe) when (ioe.GetType() == typeof(IOException)) // pdfFsが開かれてないとき
                    {
                        return false;
                    }

                    return true;
                });
                // pdfFs stays null only when no attempt opened the stream, and that is reported as
                // code 9 naming the file.
                if (pdfFs == null)
                {
                    Result(9, "読み込みリトライ回数を超えました。指定されたPDFファイルは読み込めませんでした。 '{0}'", pdfFileName);

                    if (debug)
                    {
                        debugLog.WriteLine("");
                    }
                    return;
                }

                // --------------------------------------------------------------------------------
                string tempStandardFileName = null, tempIncrementalFileName = null, tempBundleFileName = null;
                bool standardSaveCompleted = false, incrementalSaveCompleted = false, bundleSaveCompleted = false;

                // Holds the name of the split output when splitting produced exactly one file;
                // that file is later replaced by a copy of the whole source, as it is after any
                // property save.
                string paginationResultIs1FileName = null;

                // Returns one string per extracted text string of the page, taken from the
                // extractor's default area, sorted for Line and in stored order otherwise. With
                // areas given, strings whose top-left corner lies outside every area are dropped.
                // TextPosition prefixes each text with its X and Y in millimetres to two decimals,
                // so a string at 283.46 and 85.04 points becomes "100.00", a tab, "30.00", a tab
                // and its text.
                IEnumerable<string> ExtractTexts(org.pdfclown.documents.contents.IContentContext context, TextExtractionMode textExtractionMode, IEnumerable<TextExtractionArea> targetAreas = null)
                {
                    // テキスト抽出のソート判定
                    switch (textExtractionMode)
                    {
                        case TextExtractionMode.Line:
                            textExtractor.Sorted = true;
                            break;
                        case TextExtractionMode.Text:
                        case TextExtractionMode.TextPosition:
                            textExtractor.Sorted = false;
                            break;
                        default:
                            textExtractor.Sorted = true;
                            break;
                    }

                    IList<org.pdfclown.documents.contents.ITextString> textStrings = textExtractor.Extract(context)[org.pdfclown.tools.TextExtractor.DefaultArea];

                    var outputText = new List<string>();

                    switch (textExtractionMode)
                    {
                        case TextExtractionMode.Line:
                        case TextExtractionMode.Text:
                            foreach (var textString in textStrings)
                            {
                                if (targetAreas != null)
                                {
                                    // フィルタリング処理を行う
                                    if (!IsInTextExtractionAreas(textString, targetAreas))
                                    {
                                        continue;
                                    }
                                }
                                // Line and Text keep only the string's text; the position is used
                                // only for the area filter.
                                outputText.Add(textString.Text);
                            }
                            break;
                        case TextExtractionMode.TextPosition:
                            foreach (var textString in textStrings)
                            {
                                if (targetAreas != null)
                                {
                                    // フィルタリング処理を行う
                                    if (!IsInTextExtractionAreas(textString, targetAreas))
                                    {
                                        continue;
                                    }
                                }

                                outputText.Add(string.Format("{0:0.00}\t{1:0.00}\t{2}", PointToMillimeter((float)textString.Box.Value.X), PointToMillimeter((float)textString.Box.Value.Y), textString.Text));
                            }
                            break;
                    }
                    return outputText;
                }

                // pdfFs is disposed together with the PDF Clown file at the end of these blocks;
                // the copy onto pdfFileName waits until after them, since the stream holds that
                // file open until then.
                using (pdfFs)
                {
                    using (var file = new org.pdfclown.files.File(new org.pdfclown.bytes.Stream(pdfFs)))
                    {
                        // All edits below go through this object, so the additions and removals
                        // are seen by the property outputs, are copied into every split part and
                        // are written when the document is saved.
                        var information = file.Document.Information;

                        // プロパティ追加
                        foreach (var (key, value) in addCustomProperty)
                        {
                            // The name is stored byte-per-char through toPdfStringUtf8, so a
                            // non-ASCII name such as a Japanese one can be read back by
                            // fromPdfStringUtf8; an existing entry with the same name is replaced.
                            information[new org.pdfclown.objects.PdfName(toPdfStringUtf8(key))] = value;
                        }

                        // プロパティ削除
                        var deleteCount = 0;
                        // deleteCount counts only names that were actually present, so asking to
                        // remove names the file lacks does not by itself cause the PDF to be saved
                        // again.
                        foreach (var key in removeCustomProperty)
                        {
                            var pdfKey = new org.pdfclown.objects.PdfName(toPdfStringUtf8(key));
                            if (information.ContainsKey(pdfKey))
                            {
                                information.Remove(pdfKey);
                                ++deleteCount;
                            }
                        }

                        // Strips carriage returns and line feeds from property values so that each
                        // entry stays on a single output line.
                        var regex = new Regex(@"[\r\n]+");

                        // --------------------------------------------------------------------------------
                        // ユーザーデータファイル
                        if (0 < outputUserDataFileName.Length)
                        {
                            createFolderIfNotExists(outputUserDataFileName);
                            using (var writer = new StreamWriter(outputUserDataFileName, append: false, encoding: Encoding.GetEncoding("Shift_JIS")))
                            {
                                // The first line always names the source PDF exactly as it was
                                // given on the command line.
                                writer.WriteLine("FileName\t{0}", pdfFileName);

                                if (0 < outputCustomPropertyFileName.Length)
                                {
                                    writer.WriteLine("CustomProperty");
                                    foreach (var (pdfKey, pdfValue) in information)
                                    {
                                        var key = fromPdfStringUtf8(pdfKey.ToString());
                                        if (isCustomProperty(key))
                                        {
                                            writer.WriteLine("\t{0}\t{1}", key, regex.Replace(pdfValue.ToString(), ""));
                                        }
                                    }
                                }

                                // PageCount is written whether or not text is extracted.
                                writer.WriteLine("PageCount\t{0}", file.Document.Pages.Count);

                                if (0 < textExtractionFileNames.Count)
                                {
                                    writer.WriteLine("Pages");

                                    // Without -tep every page number from 1 up to the page count
                                    // is listed.
                                    var tepNos = (0 < textExtractionPageNos.Count) ? textExtractionPageNos : Library.Standard.Range(1, file.Document.Pages.Count + 1);

                                    foreach (var (index, tepNo) in Library.Standard.Enumerate(tepNos))
                                    {
                                        var pageNo = tepNo;
                                        var pageIndex = pageNo - 1;

                                        // Modes and areas are read by position only when -tep was
                                        // given; when all pages are listed the mode is always Line
                                        // and the whole page is used, so -tem and -tea have no
                                        // effect then.
                                        var textExtractionMode = ((0 < textExtractionPageNos.Count) ? textExtractionModes[index] : TextExtractionMode.Line);
                                        var targetAreas = (0 < textExtractionPageNos.Count) ? textExtractionAreas[index] : null;

                                        // Page numbers beyond the document are skipped without a
                                        // line or an error, so the file can list fewer pages than
                                        // were asked for.
                                        if (file.Document.Pages.Count < pageNo) continue;

                                        if (debug)
                                        {
                                            var page = file.Document.Pages[pageIndex];

                                            debugLog.WriteLine("pageNo: {0}", pageNo);
                                            debugLog.WriteLine("pageIndex: {0}", pageIndex);
                                            debugLog.WriteLine("page.Width: {0}", page.Size.Width);
                                            debugLog.WriteLine("page.Height: {0}", page.Size.Height);
                                            debugLog.WriteLine("page.Width (mm): {0}", PointToMillimeter((float)page.Size.Width));
                                            debugLog.WriteLine("page.Height (mm): {0}", PointToMillimeter((float)page.Size.Height));
                                            debugLog.WriteLine("");
                                        }

                                        // The page number line is written before the text, so a
                                        // page with no extracted text still gets a Text line; for
                                        // Line mode it holds just "[!CrLf]", for Text mode
                                        // nothing.
                                        writer.WriteLine("\t{0}", pageNo);

                                        // フィルタリング処理
                                        IEnumerable<string> lines = ExtractTexts(file.Document.Pages[pageIndex], textExtractionMode, targetAreas);

                                        // Logs every character as four hex digits before any
                                        // conversion, so the log shows the raw code points the
                                        // extractor produced.
                                        if (debug)
                                        {
                                            foreach (var line in lines)
                                            {
                                                for (int i = 0; i < line.Length; i++)
                                                {
                                                    debugLog.WriteLine("{0:x4}", (int)line[i]);
                                                }
                                            }
                                        }

                                        if (kangxiToCJK)
                                        {
                                            // Conversion runs after the area filter, so areas are
                                            // tested against positions only, never against
                                            // converted characters.
                                            lines = KangxiRadicalsToCjkUnifiedIdeographs(lines);
                                        }

                                        // Line and TextPosition join the strings with the marker
                                        // "[!CrLf]" and add one more at the end, while Text joins
                                        // with "[!Tab]" and adds none. For example strings "A" and
                                        // "B" give "A[!CrLf]B[!CrLf]" or "A[!Tab]B", which keeps
                                        // each page's text on one line of the file.
                                        string data = "";
                                        switch (textExtractionMode)
                                        {
                                            case TextExtractionMode.Line:
                                            case TextExtractionMode.TextPosition:
                                                {
                                                    var kaigyoChar = "[!CrLf]";

                                                    data = string.Join(kaigyoChar, lines) + kaigyoChar;
                                                }
                                                break;
                                            case TextExtractionMode.Text:
                                                data = string.Join("[!Tab]", lines);
                                                break;
                                        }

                                        writer.WriteLine("\t\tText\t{0}", data);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // --------------------------------------------------------------------------------
                            // カスタムプロパティファイル
                            if (0 < outputCustomPropertyFileName.Length)
                            {
                                // Writes one name, tab, value line per custom entry, in the order
                                // the information dictionary yields them.
                                createFolderIfNotExists(outputCustomPropertyFileName);
                                using (var writer = new StreamWriter(outputCustomPropertyFileName, append: false, encoding: Encoding.GetEncoding("Shift_JIS")))
                                {
                                    foreach (var (pdfKey, pdfValue) in information)
                                    {
                                        var key = fromPdfStringUtf8(pdfKey.ToString());
                                        if (isCustomProperty(key))
                                        {
                                            writer.WriteLine("{0}\t{1}", key, regex.Replace(pdfValue.ToString(), ""));
                                        }
                                    }
                                }
                            }

                            // --------------------------------------------------------------------------------
                            // テキスト抽出ファイル
                            foreach (var (index, fileName) in Library.Standard.Enumerate(textExtractionFileNames))
                            {
                                var pageNo = textExtractionPageNos[index];
                                var pageIndex = pageNo - 1;

                                var textExtractionMode = textExtractionModes[index];
                                var targetAreas = textExtractionAreas[index];

                                // A page past the end skips this name entirely, so no file is
                                // created for it and any older file with that name is left as it
                                // was.
                                if (file.Document.Pages.Count < pageNo) continue;

                                if (debug)
                                {
                                    var page = file.Document.Pages[pageIndex];

                                    debugLog.WriteLine("pageNo: {0}", pageNo);
                                    debugLog.WriteLine("pageIndex: {0}", pageIndex);
                                    debugLog.WriteLine("page.Width: {0}", page.Size.Width);
                                    debugLog.WriteLine("page.Height: {0}", page.Size.Height);
                                    debugLog.WriteLine("page.Width (mm): {0}", PointToMillimeter((float)page.Size.Width));
                                    debugLog.WriteLine("page.Height (mm): {0}", PointToMillimeter((float)page.Size.Height));
                                    debugLog.WriteLine("");
                                }

                                // Each text file is created or overwritten in Shift_JIS, after its
                                // folder has been created.
                                createFolderIfNotExists(fileName);
                                using (var writer = new StreamWriter(fileName, append: false, encoding: Encoding.GetEncoding("Shift_JIS")))
                                {
                                    // フィルタリング処理
                                    IEnumerable<string> lines = ExtractTexts(file.Document.Pages[pageIndex], textExtractionMode, targetAreas);

                                    if (kangxiToCJK)
                                    {
                                        lines = KangxiRadicalsToCjkUnifiedIdeographs(lines);
                                    }

                                    switch (textExtractionMode)
                                    {
                                        case TextExtractionMode.Line:
                                        case TextExtractionMode.TextPosition:
                                            // Line and TextPosition write one string per line;
                                            // Text writes all strings on one tab-joined line.
                                            foreach (var line in lines)
                                            {
                                                writer.WriteLine(line);
                                            }
                                            break;
                                        case TextExtractionMode.Text:
                                            writer.WriteLine(string.Join("\t", lines));
                                            break;
                                    }
                                }
                            }
                        }

                        // --------------------------------------------------------------------------------
                        // ページ分割
                        if (!string.IsNullOrWhiteSpace(paginationBaseFileName))
                        {
                            var capturedInfo = new Dictionary<int, string[]>();
                            if (paginationRegex != null)
                            {
                                // Text matching uses only the first mode and the first area list
                                // for every page, however many were given.
                                var type = (0 < textExtractionModes.Count ? textExtractionModes[0] : TextExtractionMode.Line);
                                var areas = (0 < textExtractionAreas.Count) ? textExtractionAreas[0] : null;

                                //----------------------------------------
                                foreach (var (pageIndex, page) in Library.Standard.Enumerate(file.Document.Pages, 0))
                                {
                                    IEnumerable<string> lines = ExtractTexts(page, type, areas);

                                    if (kangxiToCJK)
                                    {
                                        lines = KangxiRadicalsToCjkUnifiedIdeographs(lines);
                                    }

                                    // フィルタリング処理
                                    foreach (var line in lines)
                                    {
                                        var match = paginationRegex.Match(line);
                                        if (!match.Success) continue;

                                        var info = new List<string>();
                                        foreach (Group group in match.Groups)
                                        {
                                            info.Add(group.Value);
                                        }
                                        // Keyed by page number, so when several lines on one page
                                        // match, the captures of the last one are kept.
                                        capturedInfo[pageIndex + 1] = info.ToArray();
                                    }
                                }

                                // The pages that matched replace any -pnp values, so with -pntm
                                // the starts of the parts are only the matching pages.
                                paginationPageNos.Clear();
                                paginationPageNos.AddRange(capturedInfo.Keys);
                            }

                            // ページ分割で先頭ページ(一番小さいページ)指定がなければ追加
                            if (!paginationPageNos.Contains(1))
                            {
                                paginationPageNos.Add(1);
                            }

                            // ページ分割で 終端ページ+1 指定がなければ追加
                            if (!paginationPageNos.Contains(file.Document.Pages.Count + 1))
                            {
                                // Adding the page count plus one makes the last part end at the
                                // last page, since each part stops before the next number in the
                                // list.
                                paginationPageNos.Add(file.Document.Pages.Count + 1);
                            }

                            // ページ番号を昇順に変更
                            paginationPageNos.Sort();

                            if (debug)
                            {
                                debugLog.WriteLine("ページ分割");
                                debugLog.WriteLine("paginationPageNos: {0}", string.Join(", ", paginationPageNos));
                                debugLog.WriteLine("");
                            }

                            // beforePageNo is 0 only for the first entry, which just becomes the
                            // start of the first part; each later entry closes the part that began
                            // at beforePageNo.
                            var fileCount = 0;
                            var beforePageNo = 0;
                            foreach (var pageNo in paginationPageNos)
                            {
                                // A start beyond the last page ends the loop. For example 10 pages
                                // with -pnp 15 gives 1, 11, 15: the part for pages 1 to 10 is
                                // written, then the start 11 stops the loop.
                                if (file.Document.Pages.Count < beforePageNo) break;

                                if (beforePageNo == 0)
                                {
                                    beforePageNo = pageNo;
                                }
                                else
                                {
                                    // Path.GetTempFileName creates the file at once, and it is
                                    // registered for cleanup before the save, so it is removed
                                    // even if the save fails.
                                    var tempFileName = Path.GetTempFileName();
                                    temporaryFileNames.Add(tempFileName);

                                    //----------------------------------------
                                    string fileName = null;
                                    if (paginationRegex == null)
                                    {
                                        // Without a pattern the start page is added before the
                                        // extension: new.pdf with start page 3 becomes new_3.pdf
                                        // in the same folder.
                                        fileName = Library.IO.Path.Combine(Path.GetDirectoryName(paginationBaseFileName), Path.GetFileNameWithoutExtension(paginationBaseFileName) + "_" + beforePageNo + Path.GetExtension(paginationBaseFileName));
                                    }
                                    else
                                    {
                                        // Each "$" followed by digits is replaced by that capture
                                        // group of the part's start page, and "$$" by one "$". A
                                        // start page with no match, such as page 1 added as a
                                        // boundary, gives an empty string, and a group number out
                                        // of range leaves the token as written. For example
                                        // pattern No\.(\d+) with a line "No.17" on page 4 turns
                                        // out_$1.pdf into out_17.pdf for the part starting at page
                                        // 4.
                                        fileName = Regex.Replace(paginationBaseFileName, @"\$(\d+|\$)", m =>
                                        {
                                            if (m.Groups[1].Value == "$") return "$";

                                            try
                                            {
                                                if (capturedInfo.ContainsKey(beforePageNo))
                                                {
                                                    return capturedInfo[beforePageNo][int.Parse(m.Groups[1].Value)];
                                                }

                                                return "";
                                            }
                                            catch
                                            {
                                                ;
                                            }

                                            return m.Groups[0].Value;
                                        });

                                        // リプレス内容が空白の時は pfPdfFilename からファイル名を取得して使用する
                                        var replacedFileName = Path.GetFileNameWithoutExtension(fileName).Trim();
                                        if (replacedFileName.Length == 0)
                                        {
                                            replacedFileName = Path.GetFileNameWithoutExtension(pdfFileName);
                                        }
                                        fileName = Library.IO.Path.Combine(Path.GetDirectoryName(fileName), replacedFileName + Path.GetExtension(fileName));

                                        // ページpdfファイル名(ひな形)と同じになった または 既に存在している時は、ベースファイル名に分割後のページ番号が付与される
                                        if (fileName == paginationBaseFileName || File.Exists(fileName))
                                        {
                                            fileName = Library.IO.Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_" + beforePageNo + Path.GetExtension(fileName));
                                        }
                                    }

                                    // Overwritten for every part and cleared after the loop when
                                    // more than one part was written.
                                    paginationResultIs1FileName = fileName;

                                    if (debug)
                                    {
                                        debugLog.WriteLine("tempFileName: {0}", tempFileName);
                                        debugLog.WriteLine("paginationPdfFileName: {0}", fileName);
                                        debugLog.WriteLine("beforePageNo: {0}", beforePageNo);
                                        debugLog.WriteLine("pageNo: {0}", pageNo);
                                        debugLog.WriteLine("");
                                    }

                                    // Extracts the pages from beforePageNo up to the page before
                                    // pageNo, converted to zero-based indexes, into a new
                                    // document.
                                    var pageDocument = new org.pdfclown.tools.PageManager(file.Document).Extract(beforePageNo - 1, pageNo - 1);

                                    // 拡張情報
                                    var pageDocumentInformation = pageDocument.Information;
                                    // Copies every information entry, including the -acp additions
                                    // and without the -rcp removals, so each part carries the same
                                    // properties as the edited source.
                                    foreach (var (pdfKey, pdfValue) in information)
                                    {
                                        pageDocumentInformation[pdfKey] = pdfValue;
                                    }

                                    // The part is saved to its temporary file first and copied to
                                    // its final name only when that save succeeded; a failed save
                                    // or copy gives code 10 and stops the run, leaving parts
                                    // already written in place.
                                    bool saveCompleted = false;
                                    try
                                    {
                                        // Each part is written in full to its temporary file,
                                        // independent of the source file.
                                        pageDocument.File.Save(tempFileName, org.pdfclown.files.SerializationModeEnum.Standard);
                                        saveCompleted = true;
                                    }
                                    catch
                                    {
                                        ;
                                    }

                                    try
                                    {
                                        if (saveCompleted)
                                        {
                                            // 成功した時だけコピー
                                            Library.IO.File.Copy(tempFileName, fileName, Library.IO.File.BehaviorWhenFileExists.Overwrite);
                                        }
                                        else
                                        {
                                            // 強制的に失敗
                                            throw new Exception();
                                        }
                                    }
                                    catch
                                    {
                                        Result(10, "PDFファイルの保存に失敗しました。 '{0}'", fileName);
                                        // Returning from inside the using blocks still disposes
                                        // both streams and runs the finally block, so the
                                        // temporary files made so far are still handed to cleanup.
                                        return;
                                    }

                                    beforePageNo = pageNo;
                                    ++fileCount;
                                }
                            }

                            // ページ分割が2ファイル以上になった時はリセット
                            if (1 < fileCount)
                            {
                                paginationResultIs1FileName = null;
                            }
                        }

                        // --------------------------------------------------------------------------------
                        // 束ね
                        if (!string.IsNullOrWhiteSpace(bundlePdfFileName))
                        {
                            // An existing bundle file is opened with the same retry as the source
                            // and the source pages are added to it; when it does not exist nothing
                            // happens here, and the source is copied to that name after the
                            // streams close.
                            if (File.Exists(bundlePdfFileName))
                            {
                                tempBundleFileName = Path.GetTempFileName();
                                temporaryFileNames.Add(tempBundleFileName);

                                FileStream bundlePdfFs = null;
                                Library.Standard.Retry(() =>
                                {
                                    try
                                    {
                                        bundlePdfFs = new FileStream(bundlePdfFileName, FileMode.Open, FileAccess.Read);

                                        if (debug)
                                        {
                                            debugLog.ElapsedWriteLine("束ねPDFファイル読み込み [{0}]", bundlePdfFileName);
                                        }
                                    }
                                    catch (IOException ioe) when (ioe.GetType() == typeof(IOException)) // pdfFsが開かれてないとき
                                    {
                                        return false;
                                    }

                                    return true;
                                });
                                // Reported with the same code 9 as for the source, naming the
                                // bundle file; the source has not been saved at this point, though
                                // text files and split parts already written stay in place.
                                if (bundlePdfFs == null)
                                {
                                    Result(9, "読み込みリトライ回数を超えました。指定されたPDFファイルは読み込めませんでした。 '{0}'", bundlePdfFileName);

                                    if (debug)
                                    {
                                        debugLog.WriteLine("");
                                    }
                                    return;
                                }

                                using (bundlePdfFs)
                                {
                                    using (var bundleFile = new org.pdfclown.files.File(new org.pdfclown.bytes.Stream(bundlePdfFs)))
                                    {
                                        var pm = new org.pdfclown.tools.PageManager(bundleFile.Document);

                                        // Head adds the source document's pages at index 0 and
                                        // Tail appends them. The bundle is saved to a temporary
                                        // file, and bundleSaveCompleted tells the later step
                                        // whether to copy it.
                                        switch (bundlePosition)
                                        {
                                            case BundlePosition.Head:
                                                pm.Add(0, file.Document);
                                                break;
                                            case BundlePosition.Tail:
                                                pm.Add(file.Document);
                                                break;
                                        }

                                        // A failed save is not reported here; it leaves
                                        // bundleSaveCompleted false, which turns into code 10
                                        // after the streams are closed.
                                        try
                                        {
                                            bundleFile.Save(tempBundleFileName, org.pdfclown.files.SerializationModeEnum.Standard);
                                            bundleSaveCompleted = true;
                                        }
                                        catch
                                        {
                                            ;
                                        }
                                    }
                                }
                            }
                        }

                        // --------------------------------------------------------------------------------
                        // プロパティ追加か削除が指定されている時
                        if (0 < addCustomProperty.Count || 0 < deleteCount)
                        {
                            tempStandardFileName = Path.GetTempFileName();
                            tempIncrementalFileName = Path.GetTempFileName();
                            temporaryFileNames.Add(tempStandardFileName);
                            temporaryFileNames.Add(tempIncrementalFileName);

                            if (debug)
                            {
                                debugLog.WriteLine("tempStandardFileName: {0}", tempStandardFileName);
                                debugLog.WriteLine("tempIncrementalFileName: {0}", tempIncrementalFileName);
                            }

                            try
                            {
                                file.Save(tempIncrementalFileName, org.pdfclown.files.SerializationModeEnum.Standard);
                                incrementalSaveCompleted = true;

                                if (debug)
                                {
                                    debugLog.WriteLine("インクリメンタルモード保存: OK");
                                }
                            }
                            catch
                            {
                                ;
                            }
                        }
                    }
                }

                // --------------------------------------------------------------------------------
                if (!string.IsNullOrWhiteSpace(tempIncrementalFileName) && !string.IsNullOrWhiteSpace(tempStandardFileName))
                {
                    try
                    {
                        if (debug)
                        {
                            debugLog.WriteLine("standardSaveCompleted: {0}", standardSaveCompleted);
                            debugLog.WriteLine("incrementalSaveCompleted: {0}", incrementalSaveCompleted);
                        }

                        if (incrementalSaveCompleted)
                        {
                            // Overwrites the original with the saved copy; the single-part and
                            // bundle copies below read pdfFileName, so they pick up this updated
                            // file.
                            Library.IO.File.Copy(tempIncrementalFileName, pdfFileName, Library.IO.File.BehaviorWhenFileExists.Overwrite);

                            if (debug)
                            {
                                debugLog.WriteLine("インクリメンタルモードによる保存: {0} → {1}", tempIncrementalFileName, pdfFileName);
                            }
                        }
                        else
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        Result(10, "PDFファイルの保存に失敗しました。 '{0}'", pdfFileName);
                        return;
                    }
                }

                // --------------------------------------------------------------------------------
                // ページ分割
                if (!string.IsNullOrWhiteSpace(paginationResultIs1FileName))
                {
                    if (debug)
                    {
                        debugLog.WriteLine("ページ分割結果が1ファイルだった");
                        debugLog.WriteLine("paginationResultIs1FileName: {0}", paginationResultIs1FileName);
                        debugLog.WriteLine("");
                    }

                    try
                    {
                        Library.IO.File.Copy(pdfFileName, paginationResultIs1FileName, Library.IO.File.BehaviorWhenFileExists.Overwrite);
                    }
                    catch
                    {
                        Result(10, "PDFファイルの保存に失敗しました。 '{0}'", paginationResultIs1FileName);
                        return;
                    }
                }

                // --------------------------------------------------------------------------------
                // 束ね
                if (!string.IsNullOrWhiteSpace(bundlePdfFileName))
                {
                    if (debug)
                    {
                        debugLog.WriteLine("束ねPDFファイル名が指定されている");
                        debugLog.WriteLine("bundlePdfFileName: {0}", bundlePdfFileName);
                        debugLog.WriteLine("");
                    }

                    // No temporary bundle name means the bundle file did not exist, so the source,
                    // including any property edits saved above, is copied to that name to create
                    // it.
                    if (string.IsNullOrWhiteSpace(tempBundleFileName))
                    {
                        if (debug)
                        {
                            debugLog.WriteLine("束ね一時ファイル名が指定されていない");
                            debugLog.WriteLine("{0} → {1}", pdfFileName, bundlePdfFileName);
                            debugLog.WriteLine("");
                        }

                        try
                        {
                            Library.IO.File.Copy(pdfFileName, bundlePdfFileName, Library.IO.File.BehaviorWhenFileExists.Overwrite);
                        }
                        catch
                        {
                            Result(10, "PDFファイルの保存に失敗しました。 '{0}'", bundlePdfFileName);
                            return;
                        }
                    }
                    else
                    {
                        if (debug)
                        {
                            debugLog.WriteLine("束ね一時ファイル名が指定されている");
                            debugLog.WriteLine("bundleSaveCompleted: {0}", bundleSaveCompleted);
                            debugLog.WriteLine("");
                        }

                        try
                        {
                            // The merged temporary file is copied over the bundle file only if its
                            // save succeeded; otherwise the forced exception turns into code 10
                            // naming the bundle file.
                            if (bundleSaveCompleted)
                            {
                                // 成功した時だけコピー
                                Library.IO.File.Copy(tempBundleFileName, bundlePdfFileName, Library.IO.File.BehaviorWhenFileExists.Overwrite);
                            }
                            else
                            {
                                // 強制的に失敗
                                throw new Exception();
                            }
                        }
                        catch
                        {
                            Result(10, "PDFファイルの保存に失敗しました。 '{0}'", bundlePdfFileName);
                            return;
                        }
                    }
                }

                // --------------------------------------------------------------------------------
                Result(0, "");
                return;
            }
            catch (Exception e)
            {
                // Any exception not handled above ends here; its text is put on one line by
                // turning CRLF, LF and CR into spaces, so the result file keeps the code on the
                // first line and the whole message on the second.
                Result(99, "例外が発生しました。 {0}", e.ToString().Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " "));

                if (debug)
                {
                    debugLog.WriteLine("");
                }

                return;
            }
            finally
            {
                // 一時ファイル削除の別プロセスを実行しておく
                if (0 < temporaryFileNames.Count)
                {
                    try
                    {
                        var tempFileNamesFileName = Path.GetTempFileName();

                        // 一時ファイル名をファイルに出力
                        using (var writer = new StreamWriter(tempFileNamesFileName))
                        {
                            foreach (var fileName in temporaryFileNames)
                            {
                                writer.WriteLine(fileName);
                            }
                            // The list file holds one temporary name per line and, last, its own
                            // name, so the cleanup run removes the list file as well.
                            writer.WriteLine(tempFileNamesFileName);
                        }

                        // -removetemoraryfilenamelistfilename パラメーターで別プロセス起動。パラメーターから出力した一時ファイルのリストファイルを削除
                        var executableFileName = Assembly.GetExecutingAssembly().Location;
                        // Starts this same executable with only the list-file and delay switches,
                        // plus -debug when set, which the cleanup branch in Main handles before
                        // the -pf check. The process is not waited for: the using block disposes
                        // the Process object at once while the child keeps running, and its delay
                        // gives this run time to exit and release its files.
                        var startInfo = new ProcessStartInfo()
                        {
                            FileName = executableFileName,
                            Arguments = string.Format(@"-{0} ""{1}"" -{2} {3}{4}", SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME, tempFileNamesFileName, SWITCH_REMOVE_TEMPORARY_FILE_DELAY, RemoveTemporaryFileDelay, debug ? " -debug" : ""),
                            UseShellExecute = false,
                        };

                        if (debug)
                        {
                            debugLog.WriteLine("一時ファイル削除用プロセス実行: {0} {1}", startInfo.FileName, startInfo.Arguments);
                        }

                        using (Process.Start(startInfo))
                        {
                            ;
                        }
                    }
                    catch
                    {
                        ;
                    }
                }
            }
        }
        /// <summary>
        /// Formats the message with its parameters, writes the code and, if non-empty, the message
        /// as CRLF-ended lines in Shift_JIS to the result file when one was named, prints the
        /// message when non-empty, and sets the process exit code. It does not stop the run; every
        /// caller returns right after. For example Result(4, "...{0}", "a.pdf") writes "4" and then
        /// the message ending in "a.pdf".
        /// </summary>
        private static void Result(int exitCode, string message, params object[] param)
        {
            // The message is always treated as a format string, even with no parameters, so braces
            // in its literal text would be read as placeholders; values such as file names and
            // exception text are passed as parameters instead.
            message = string.Format(message, param);

            if (0 < mResultFileName.Length)
            {
                string directory = Path.GetDirectoryName(mResultFileName);
                // The result file's folder is created when it does not exist, the same way
                // createFolderIfNotExists does for output files.
                if (0 < directory.Length)
                {
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                }

                // The first line is always the exit code, so a caller reading the result file can
                // take the code from line one and any message from line two.
                var resultText = exitCode.ToString() + "\r\n";
                if (0 < message.Length)
                {
                    resultText += message + "\r\n";
                }

                try
                {
                    // The file is overwritten on each call, and a write failure is ignored so that
                    // the exit code is still set.
                    File.WriteAllText(mResultFileName, resultText, Encoding.GetEncoding("Shift_JIS"));
                }
                catch
                {
                    ;
                }
            }

            if (0 < message.Length)
            {
                Console.WriteLine(message);
            }

            // The last call decides the process's exit code, replacing the 0 set at the start of
            // Main.
            Environment.ExitCode = exitCode;
        }
    }
}
