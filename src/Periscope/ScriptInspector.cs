/*
 * Finds the script language and source code of a Grasshopper document object by matching names and
 * using reflection. GetCode tries three stages in order: string members with known names on a
 * script component, then a recursive reflective search through code-named and container-named
 * members, then a scan of the object's GH_Archive XML for plain, Base64 and embedded Base64
 * payloads. Candidates are judged by SourceScore, a keyword heuristic with an acceptance threshold
 * of 4. Exceptions from reflection, serialisation or decoding are swallowed, so a failing member
 * or payload is simply skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Grasshopper.Kernel;
using GH_IO;
using GH_IO.Serialization;

namespace Periscope
{
    internal static class ScriptInspector
    {
        /// <summary>
        /// Members named in CodeNames count only if their string value scores as code; members
        /// named in ContainerNames are searched recursively for code.
        /// </summary>
        private static readonly string[] CodeNames = { "Code", "ScriptCode", "SourceCode", "CodeString", "ScriptText", "Source", "Text" };
        private static readonly string[] ContainerNames = { "ScriptSource", "Script", "Source", "Editor", "Document" };

        /// <summary>
        /// Matches on the lower-cased full type name or a display name of "Cluster" in any case; a
        /// null object returns false.
        /// </summary>
        public static bool IsCluster(IGH_DocumentObject obj)
        {
            if (obj == null) return false;
            Type type = obj.GetType();
            string full = (type.FullName ?? type.Name).ToLowerInvariant();
            return full.Contains("gh_cluster") || full.EndsWith(".cluster") || string.Equals(obj.Name, "Cluster", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only components qualify. The test concatenates the type name, assembly name and display
        /// name, so a component whose Name is "My Script" passes through the "script" substring
        /// alone.
        /// </summary>
        public static bool IsScript(IGH_DocumentObject obj)
        {
            if (!(obj is IGH_Component) || obj == null) return false;
            Type type = obj.GetType();
            string text = ((type.FullName ?? type.Name) + " " + type.Assembly.GetName().Name + " " + obj.Name).ToLowerInvariant();
            return text.Contains("scriptcomponent") || text.Contains("script component") || text.Contains("c# script") ||
                   text.Contains("csharp") || text.Contains("python") || text.Contains("ghpython") || text.Contains("rhincode") || text.Contains("script");
        }

        /// <summary>
        /// Python is tested before C# and VB, so text containing both "python" and "csharp" gives
        /// "Python". A null object yields a string of just spaces, which falls through to "Script".
        /// </summary>
        public static string GetLanguage(IGH_DocumentObject obj)
        {
            string text = (obj?.GetType().FullName + " " + obj?.GetType().Assembly.GetName().Name + " " + obj?.Name).ToLowerInvariant();
            if (text.Contains("python") || text.Contains("ghpython") || text.Contains("zuipythoncomponent")) return "Python";
            if (text.Contains("csharp") || text.Contains("c#")) return "C#";
            if (text.Contains("vb") || text.Contains("visualbasic")) return "VB";
            return "Script";
        }

        /// <summary>
        /// Returns trimmed source or null. A hit from GetDirectScriptCode is returned without being
        /// scored, so even an empty string ends the search there.
        /// </summary>
        public static string GetCode(IGH_DocumentObject obj)
        {
            if (obj == null) return null;

            // Do not read script source from an arbitrary property such as
            // Component.Source or a description text.  Those can contain
            // localised labels or the language name selected for an editor.
            string direct = GetDirectScriptCode(obj);
            if (direct != null) return direct.Trim();

            // One visited set is shared by the whole recursion, so each reference object is
            // inspected at most once and reference cycles end.
            string code = Extract(obj, 0, new HashSet<object>());

            if (LooksLikeCode(code)) return code.Trim();

            // Many Grasshopper components do not expose the script through a normal
            // CLR property.  Serialize the component to XML and search for the
            // script payload instead.  This lets Python components opened in
            // Periscope show their source as well.
            try
            {
                // Only GH_ISerializable objects can be written to the archive; anything else skips
                // straight to returning null.
                GH_Archive archive = new GH_Archive();
                GH_ISerializable serialisable = obj as GH_ISerializable;
                if (serialisable != null && archive.AppendObject(serialisable, "Object"))
                {
                    string xml = archive.Serialize_Xml();
                    string xmlScript = ExtractSerializedScript(xml);
                    if (LooksLikeCode(xmlScript)) return xmlScript.Trim();
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns null for objects that are not script components. For each name, the property is
        /// tried before a field with the same name, and the first string value found wins, whatever
        /// its content.
        /// </summary>
        private static string GetDirectScriptCode(IGH_DocumentObject obj)
        {
            if (obj == null || !IsScript(obj)) return null;

            Type type = obj.GetType();

            // Only properties/fields that commonly store the actual code are
            // allowed at this level.  General text properties are ignored.
            foreach (string name in new[] { "Code", "ScriptCode", "SourceCode", "CodeString", "ScriptText" })
            {
                try
                {
                    var property = type.GetProperty(name,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                    // Indexers are skipped because GetValue without index arguments cannot read
                    // them.
                    if (property != null && property.GetIndexParameters().Length == 0)
                    {
                        object value = property.GetValue(obj);
                        if (value is string text) return text;
                    }
                }
                catch { }

                try
                {
                    var field = type.GetField(name,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                    object value = field?.GetValue(obj);
                    if (value is string text) return text;
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Recursion stops once depth exceeds 5, so the top object plus five nested levels are
        /// examined. A string argument is returned as it is, which lets the container loop score
        /// values reached through properties or fields.
        /// </summary>
        private static string Extract(object value, int depth, HashSet<object> visited)
        {
            if (value == null || depth > 5 || value is string) return value as string;
            if (!value.GetType().IsValueType && !visited.Add(value)) return null;

            Type type = value.GetType();

            foreach (string name in CodeNames)
            {
                try
                {
                    var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (property == null || property.GetIndexParameters().Length != 0) continue;
                    object result = property.GetValue(value);
                    if (result is string text && LooksLikeCode(text)) return text;
                }
                catch { }

                try
                {
                    var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    object result = field?.GetValue(value);
                    if (result is string text && LooksLikeCode(text)) return text;
                }
                catch { }
            }

            // A container member may hold any object. If the member is missing, field?.GetValue
            // gives null, and Extract returns null at once.
            foreach (string name in ContainerNames)
            {
                try
                {
                    var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (property == null || property.GetIndexParameters().Length != 0) continue;
                    string text = Extract(property.GetValue(value), depth + 1, visited);
                    if (LooksLikeCode(text)) return text;
                }
                catch { }

                try
                {
                    var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    string text = Extract(field?.GetValue(value), depth + 1, visited);
                    if (LooksLikeCode(text)) return text;
                }
                catch { }
            }

            // Some C# script components keep source in parts rather than a single Code property.
            try
            {
                // Only properties are read here. Non-blank parts are joined with a blank line
                // between them and returned without scoring; for example, UsingCode and ScriptCode
                // become "using ...", an empty line, then the body.
                string[] parts = { "UsingCode", "ScriptCode", "AdditionalCode" };
                List<string> values = new List<string>();
                foreach (string name in parts)
                {
                    var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    string text = property?.GetValue(value) as string;
                    if (!string.IsNullOrWhiteSpace(text)) values.Add(text);
                }
                if (values.Count > 0) return string.Join(Environment.NewLine + Environment.NewLine, values);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Each element's Value, which includes the text of all its descendants, is tried as plain
        /// text, as a whole Base64 string and as text with embedded Base64 runs. The
        /// highest-scoring form is kept, and ties keep the first one found. A final scan of the raw
        /// XML catches payloads split across markup.
        /// </summary>
        private static string ExtractSerializedScript(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml)) return null;

            string best = null;
            int bestScore = 0;

            // Normal XML properties.
            try
            {
                XDocument doc = XDocument.Parse(xml);
                foreach (XElement el in doc.Descendants())
                {
                    string candidate = el.Value?.Trim();
                    if (string.IsNullOrWhiteSpace(candidate)) continue;

                    foreach (string form in new[]
                    {
                        candidate,
                        DecodeMaybeBase64(candidate),
                        DecodeEmbeddedBase64(candidate)
                    })
                    {
                        int score = SourceScore(form);
                        if (score > bestScore) { best = form; bestScore = score; }
                    }
                }
            }
            catch { }

            // Grasshopper also writes large byte arrays or item payloads that are
            // stored as Base64 text.  Search the complete XML for embedded payloads.
            string embedded = DecodeEmbeddedBase64(xml);
            // The replacement needs a strictly higher score than the best element candidate, and
            // the result still has to pass the final threshold check.
            if (SourceScore(embedded) > bestScore) best = embedded;

            return SourceScore(best) >= 4 ? best : null;
        }

        /// <summary>
        /// Scans for runs of Base64-alphabet characters; the loop runs one index past the end so
        /// that a run reaching the end of the string is still processed. Runs shorter than 80
        /// characters are ignored.
        /// </summary>
        private static string DecodeEmbeddedBase64(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;

            const int minimumRawBase64Chars = 80;
            string best = null;
            int bestScore = 0;

            int start = -1;
            for (int i = 0; i <= value.Length; i++)
            {
                bool candidateChar = i < value.Length && (char.IsLetterOrDigit(value[i]) || value[i] == '+' || value[i] == '/' || value[i] == '=');
                if (candidateChar)
                {
                    if (start < 0) start = i;
                    continue;
                }

                if (start >= 0)
                {
                    int length = i - start;
                    if (length >= minimumRawBase64Chars)
                    {
                        string raw = value.Substring(start, length);

                        // XML payloads are often split by whitespace, but when
                        // scanning inside an element value we may capture trailing
                        // XML/nearby text.  Try a few suffixes and trim to Base64
                        // block granularity before decoding.
                        int skip = 0;
                        // Up to 48 leading characters are dropped one at a time, and each suffix
                        // is cut to a multiple of 4. For a 130-character run, skip 0 decodes 128
                        // characters, skip 3 decodes 124, and skip 47 decodes 80. Letters outside
                        // ASCII also count as run characters; such runs fail to decode and are
                        // skipped.
                        while (skip < Math.Min(48, raw.Length))
                        {
                            string suffix = raw.Substring(skip);
                            int trim = suffix.Length - (suffix.Length % 4);
                            if (trim >= minimumRawBase64Chars)
                            {
                                string decoded = DecodeMaybeBase64(suffix.Substring(0, trim));
                                int score = SourceScore(decoded);
                                if (score > bestScore)
                                {
                                    best = decoded;
                                    bestScore = score;
                                }
                            }
                            skip++;
                        }
                    }
                    start = -1;
                }
            }

            return bestScore >= 4 ? best : null;
        }

        /// <summary>
        /// True only for text longer than 80 characters in which more than 90 percent are
        /// Base64-alphabet characters; for example, 100 characters with 95 such characters gives
        /// true.
        /// </summary>
        private static bool LooksEncoded(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            int base64Chars = text.Count(c => char.IsLetterOrDigit(c) || c == '+' || c == '/' || c == '=');
            return text.Length > 80 && base64Chars > text.Length * 0.9;
        }

        /// <summary>
        /// Invalid Base64 throws and yields null. The bytes are tried as UTF-8 and then as
        /// little-endian UTF-16, and the first form scoring at least 4 is returned.
        /// </summary>
        private static string DecodeMaybeBase64(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;

            try
            {
                byte[] bytes = Convert.FromBase64String(value.Trim());

                // PNG preview images are also Base64 strings.  Do not decode
                // those as text, otherwise binary image bytes are treated as code.
                if (bytes.Length >= 8 &&
                    bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
                    return null;

                string utf8 = Encoding.UTF8.GetString(bytes);
                if (SourceScore(utf8) >= 4) return utf8;

                if (bytes.Length >= 2)
                {
                    string utf16 = Encoding.Unicode.GetString(bytes);
                    if (SourceScore(utf16) >= 4) return utf16;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Text shorter than 12 characters, or with fewer than 92 percent printable characters (CR,
        /// LF, tab, or space and above except DEL), scores 0, which stops most decoded binary. For
        /// example, "import rhinoscriptsyntax as rs\ndef f(x): return x" scores 2 + 4 = 6 and
        /// passes, while "using System;" alone scores 2 and fails.
        /// </summary>
        private static int SourceScore(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Length < 12) return 0;

            int printable = text.Count(c => c == '\r' || c == '\n' || c == '\t' || (c >= ' ' && c != (char)127));
            if (printable < text.Length * 0.92) return 0;

            string lower = text.ToLowerInvariant();
            int score = 0;

            if (lower.Contains("runscript")) score += 5;
            if (lower.Contains("script_instance")) score += 5;
            if (lower.Contains("using ")) score += 2;
            if (lower.Contains("class ")) score += 2;
            if (lower.Contains("public ") || lower.Contains("private ")) score += 1;

            // Python indicators.
            if (lower.Contains("def ")) score += 4;
            if (lower.Contains("import ")) score += 2;

            // Grasshopper C#/VB Script indicators.
            if (lower.Contains("gh_scriptinstance") || lower.Contains("grasshopper script")) score += 4;
            if (lower.Contains(";") && (lower.Contains("{") || lower.Contains("}"))) score += 2;

            // One extra point is given for multi-line text longer than 80 characters.
            if ((lower.Contains("\n") || lower.Contains("\r")) && text.Length > 80) score++;

            return score;
        }

        /// <summary>
        /// Uses the same threshold of 4 as the inline checks elsewhere in this class.
        /// </summary>
        private static bool LooksLikeCode(string text)
        {
            return SourceScore(text) >= 4;
        }
    }
}
