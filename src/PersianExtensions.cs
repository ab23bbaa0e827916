using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Persian text for NGUI labels, which draw left to right and do not join letters: Persian() turns
/// logical text into joined presentation forms in visual order, DePersian() turns that back.
/// </summary>
public static class PersianExtensions
{
    // Base letter, its isolated form, and whether it joins the next letter. Joining letters have
    // isolated, final, initial and medial forms at consecutive codes.
    private static readonly CharacterMapInfo[] Map = new[]
    {
        Entry('\u0627', 0xFE8D, false), Entry('\u0622', 0xFE81, false), Entry('\u0623', 0xFE83, false),
        Entry('\u0628', 0xFE8F, true), Entry('\u067E', 0xFB56, true), Entry('\u062A', 0xFE95, true),
        Entry('\u062B', 0xFE99, true), Entry('\u062C', 0xFE9D, true), Entry('\u0686', 0xFB7A, true),
        Entry('\u062D', 0xFEA1, true), Entry('\u062E', 0xFEA5, true), Entry('\u062F', 0xFEA9, false),
        Entry('\u0630', 0xFEAB, false), Entry('\u0631', 0xFEAD, false), Entry('\u0632', 0xFEAF, false),
        Entry('\u0698', 0xFB8A, false), Entry('\u0633', 0xFEB1, true), Entry('\u0634', 0xFEB5, true),
        Entry('\u0635', 0xFEB9, true), Entry('\u0636', 0xFEBD, true), Entry('\u0637', 0xFEC1, true),
        Entry('\u0638', 0xFEC5, true), Entry('\u0639', 0xFEC9, true), Entry('\u063A', 0xFECD, true),
        Entry('\u0641', 0xFED1, true), Entry('\u0642', 0xFED5, true), Entry('\u06A9', 0xFB8E, true),
        Entry('\u0643', 0xFED9, true), Entry('\u06AF', 0xFB92, true), Entry('\u0644', 0xFEDD, true),
        Entry('\u0645', 0xFEE1, true), Entry('\u0646', 0xFEE5, true), Entry('\u0648', 0xFEED, false),
        Entry('\u0624', 0xFE85, false), Entry('\u0647', 0xFEE9, true), Entry('\u0629', 0xFE93, false),
        Entry('\u06CC', 0xFBFC, true), Entry('\u064A', 0xFEF1, true), Entry('\u0649', 0xFEEF, false),
        Entry('\u0626', 0xFE89, true),
        // Zero-width non-joiner: kept, and the letters around it stay apart.
        new CharacterMapInfo { Base = '\u200C', First = '\u200C', Midle = '\u200C', End = '\u200C', Single = '\u200C', IsCharacterBreaker = true, IsSpace = true }
    };

    private static readonly Dictionary<char, CharacterMapInfo> ByBase = Map.ToDictionary(m => m.Base);
    private static readonly Dictionary<char, char> ToBase = Map.SelectMany(m => new[] { m.Single, m.End, m.First, m.Midle }.Distinct().Select(form => (form, m.Base)))
                                                               .ToDictionary(p => p.form, p => p.Base);

    private static CharacterMapInfo Entry(char letter, int single, bool joinsNext)
    {
        return new CharacterMapInfo
        {
            Base = letter, Single = (char)single, End = (char)(single + 1),
            First = (char)(joinsNext ? single + 2 : single), Midle = (char)(joinsNext ? single + 3 : single + 1),
            IsCharacterBreaker = !joinsNext
        };
    }

    /// <summary>Shaped, visual-order text. Text that already holds presentation forms is returned as it is.</summary>
    public static string Persian(this string text)
    {
        if (text.Any(IsPresentationForm))
            return text;
        return PerLine(text, line => Visual(new string(line.Select((c, i) => Shape(line, i)).ToArray())));
    }

    /// <summary>Logical text with base letters, from the output of Persian().</summary>
    public static string DePersian(this string text)
    {
        return PerLine(text, line => new string(Visual(line).Select(c => ToBase.TryGetValue(c, out var b) ? b : c).ToArray()));
    }

    /// <summary>The lines joined by single spaces, each trimmed, empty ones dropped.</summary>
    public static string SingleLine(this string text)
    {
        return string.Join(" ", text.Split('\r', '\n').Select(line => line.Trim()).Where(line => line.Length > 0));
    }

    /// <summary>True for a non-empty name of English letters, digits, '_' and Persian letters.</summary>
    public static bool ValidPersian(this string text)
    {
        return text.Length > 0 && text.All(c => c < 128 ? char.IsLetterOrDigit(c) || c == '_' : ByBase.TryGetValue(c, out var m) && !m.IsSpace);
    }

    private static char Shape(string line, int i)
    {
        CharacterMapInfo m;
        if (!ByBase.TryGetValue(line[i], out m) || m.IsSpace)
            return line[i];
        var joinsPrevious = i > 0 && JoinsNext(line[i - 1]);
        var joinsNext = JoinsNext(line[i]) && i + 1 < line.Length && ByBase.TryGetValue(line[i + 1], out var next) && !next.IsSpace;
        return joinsPrevious ? (joinsNext ? m.Midle : m.End) : (joinsNext ? m.First : m.Single);
    }

    private static bool JoinsNext(char c)
    {
        return ByBase.TryGetValue(c, out var m) && !m.IsCharacterBreaker && !m.IsSpace;
    }

    // Reverses the line; runs of digits and Latin text (with what lies between them) keep their order.
    private static string Visual(string line)
    {
        var result = new StringBuilder(line.Length);
        for (var i = line.Length - 1; i >= 0; i--)
        {
            if (!IsLeftToRight(line[i]))
            {
                result.Append(Mirror(line[i]));
                continue;
            }
            var start = i;
            for (var k = i - 1; k >= 0 && !IsRightToLeft(line[k]); k--)
                if (IsLeftToRight(line[k]))
                    start = k;
            result.Append(line, start, i - start + 1);
            i = start;
        }
        return result.ToString();
    }

    private static string PerLine(string text, System.Func<string, string> convert)
    {
        return string.Join("\n", text.Split('\n').Select(convert));
    }

    private static bool IsLeftToRight(char c)
    {
        return char.IsDigit(c) || c < 0x0590 && char.IsLetter(c);
    }

    private static bool IsRightToLeft(char c)
    {
        return !char.IsDigit(c) && (c >= 0x0590 && c < 0x0800 || c >= 0xFB1D && c < 0xFE00 || c >= 0xFE70 && c < 0xFF00);
    }

    private static bool IsPresentationForm(char c)
    {
        return c >= 0xFB50 && c < 0xFE00 || c >= 0xFE70 && c < 0xFF00;
    }

    private static char Mirror(char c)
    {
        var i = "()[]{}<>".IndexOf(c);
        return i < 0 ? c : ")(][}{><"[i];
    }
}
