/*
 * Filters a string down to the characters on an allow-list: whitespace, listed half- and
 * full-width punctuation, brackets, shapes and arrows, digits, Latin letters, hiragana, katakana,
 * common kanji, 々 and two diamond symbols. Each static pattern piece starts with '|', so
 * concatenating them builds one alternation. StringCheck tests every character against it on its
 * own.
 */
using UnityEngine;
using System.Text.RegularExpressions;

// ===============================================================
/// <summary>
/// 入力欄にテキストを入れたかどうかのチェック
/// </summary>
// ===============================================================

public class InputTextChecker : MonoBehaviour
{
    /// <summary>
    /// 半角スペース
    /// </summary>
    private static string space = "[\\s]";
    
    /// <summary>
    /// 記号｛小｝半角
    /// </summary>
    private static string signSmall = "|[!]|[#]|[$]|[%]|[&]|[=]|[-]|[\\\\]|[|]|[:]|[;]|[_]|[?]|[,]|[/]|[*]|[-]|[+]|[.]";
    
    /// <summary>
    /// 記号｛カッコ｝｛小｝半角
    /// </summary>
    private static string signSmallBrackets = "|[(]|[)]|[{]|[}]|[[]|[]]|[｢]|[｣]|[<]|[>]";
    
    /// <summary>
    /// 記号｛大｝全角
    /// </summary>
    private static string signLarge = "|[！]|[＃]|[＄]|[％]|[＆]|[＝]|[－]|[￥]|[｜]|[：]|[；]|[＿]|[？]|[。]|[、]|[／]|[×]|[＊]|[÷]|[＋]|[－]";

    /// <summary>
    /// 記号｛カッコ｝｛大｝全角
    /// </summary>
    private static string signLargeBrackets = "|[（]|[）]|[「]|[」]|[｛]|[｝]|[［]|[］]|[【]|[】]|[〈]|[〉]|[《]|[》]|[『]|[』]|[〔]|[〕]|[＜]|[＞]|[≪]|[≫]";
    
    /// <summary>
    /// 記号｛大｝全角｛図形｝
    /// </summary>
    private static string signLargeShape = "|[●]|[○]|[◎]|[★]|[☆]|[△]|[▲]|[▽]|[▼]|[□]|[■]|[◇]|[◆]";
    
    /// <summary>
    /// 記号｛大｝全角｛矢印｝
    /// </summary>
    private static string signLargeArrow = "|[↑]|[↓]|[←]|[→]";
    
    /// <summary>
    /// 数字｛半角｝
    /// </summary>
    private static string numberSmall = "|[0-9]";
    
    /// <summary>
    /// 数字｛全角｝
    /// </summary>
    private static string numberLarge = "|[０-９]";

    /// <summary>
    /// アルファベット｛小｝文字｛半角｝
    /// </summary>
    private static string alphabetSmallHalf = "|[a-z]";

    /// <summary>
    /// アルファベット｛大｝文字｛半角｝
    /// </summary>
    private static string alphabetSmallFull = "|[A-Z]";

    /// <summary>
    /// アルファベット｛小｝文字｛全角｝
    /// </summary>
    private static string alphabetLargeHalf = "|[ａ-ｚ]";

    /// <summary>
    /// アルファベット｛大｝文字｛全角｝
    /// </summary>
    private static string alphabetLargeFull = "|[Ａ-Ｚ]";
    
    /// <summary>
    /// ひらがな
    /// </summary>
    private static string hiragana = "|[\u3040-\u309F]";
    
    /// <summary>
    /// カタカナ
    /// </summary>
    private static string katakana = "|[\u30A0-\u30FF]";
    
    /// <summary>
    /// 漢字
    /// </summary>
    private static string kanji = "|[\u4E00-\u9FFF]";
    
    /// <summary>
    /// 漢字記号
    /// </summary>
    private static string kanjiSign = "|[々]";
    
    /// <summary>
    /// iOSの絵文字(ひし形)
    /// </summary>
    private static string iosSign = "|[♢]|[♦]";

    /// <summary>
    /// 正規表現判定用文字列
    /// </summary>
    private static string checkString = space
        + signSmall             + signSmallBrackets     + signLarge               + signLargeBrackets
        + signLargeShape        + signLargeArrow        + numberSmall             + numberLarge
        + alphabetSmallHalf     + alphabetSmallFull     + alphabetLargeHalf       + alphabetLargeFull
        + hiragana              + katakana              + kanji                   + kanjiSign
        + iosSign;

    /// <summary>
    /// Returns the input with every character outside the allow-list dropped and the order kept.
    /// For example, "ab!@" gives "ab!" because '@' appears in no class. An empty input returns an
    /// empty string, and a null input throws at the Length access. Characters outside the basic
    /// plane come in as two UTF-16 halves that match no class, so they are removed.
    /// </summary>
    public static string StringCheck(string inputString)
    {
        // 入力文字列から発見した文字列を格納する
        string foundString = string.Empty;
        
        // 入力文字列から1文字づつ正規表現で判定する。
        for (int i = 0; i < inputString.Length; i++)
        {
            // A fresh one-character string is matched each time, so no pattern can span
            // characters. The whitespace class is the first branch of the alternation, which is
            // why the space piece has no leading '|'.
            if (Regex.IsMatch(inputString[i].ToString(), checkString))
            {
                foundString = foundString + inputString[i];
            }
        }
        return foundString;
    }
}
