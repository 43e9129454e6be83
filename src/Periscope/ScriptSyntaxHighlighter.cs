using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Periscope
{
    /// <summary>
    /// Colours comments, strings and keywords of Python, C# or VB code in a RichTextBox; any other
    /// language name is coloured as C#.
    /// </summary>
    internal static class ScriptSyntaxHighlighter
    {
        private const string PythonKeywords = "and as assert async await break class continue def del elif else except False finally for from global if import in is lambda None nonlocal not or pass print raise return self True try while with yield";
        private const string CSharpKeywords = "abstract as base bool break byte case catch char class const continue decimal default delegate do double else enum event false finally float for foreach if in int interface internal is long namespace new null object out override private protected public readonly ref return sealed static string struct switch this throw true try typeof uint using var virtual void while";
        private const string VbKeywords = "And As Boolean ByRef ByVal Call Case Class Const Dim Do Double Each Else ElseIf End Exit False For Function Get If Imports In Integer Is Loop Me New Next Not Nothing Of Or Private Protected Public Return Select Set Static String Sub Then To True Try While With";

        public static void Apply(RichTextBox box, string language)
        {
            bool python = language == "Python", vb = language == "VB";
            // "." stops at a line break, so line comments end at the line end; [\s\S] lets block
            // comments and triple-quoted strings span lines.
            string comment = python ? "#.*" : vb ? "'.*|\\bREM\\b.*" : "//.*|/\\*[\\s\\S]*?\\*/";
            string text = python ? "\"\"\"[\\s\\S]*?\"\"\"|'''[\\s\\S]*?'''|\"(\\\\.|[^\"\\\\\\n])*\"|'(\\\\.|[^'\\\\\\n])*'"
                : vb ? "\"([^\"\\n]|\"\")*\""
                : "@\"([^\"]|\"\")*\"|\"(\\\\.|[^\"\\\\\\n])*\"|'(\\\\.|[^'\\\\\\n])*'";
            // The spaces become regex alternation.
            string keywords = (python ? PythonKeywords : vb ? VbKeywords : CSharpKeywords).Replace(' ', '|');
            // At each position the comment and string groups are tried before keywords, so a
            // keyword or "//" inside a string is coloured as part of that string. For VB the match
            // ignores case, so keywords in any case are coloured.
            Regex tokens = new Regex("(?<c>" + comment + ")|(?<s>" + text + ")|\\b(" + keywords + ")\\b", vb ? RegexOptions.IgnoreCase : RegexOptions.None);

            // The whole text first returns to ForeColor, so colours from an earlier pass do not
            // remain.
            box.SelectAll();
            box.SelectionColor = box.ForeColor;
            foreach (Match m in tokens.Matches(box.Text))
            {
                box.Select(m.Index, m.Length);
                box.SelectionColor = m.Groups["c"].Success ? Color.ForestGreen : m.Groups["s"].Success ? Color.Firebrick : Color.Blue;
            }
        }
    }
}
