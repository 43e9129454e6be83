/*
 * Shows a script component's source in a read-only, non-wrapping monospace text box, with the
 * language from ScriptInspector shown in the title. When no code can be read, it shows a fallback
 * message and skips syntax highlighting.
 */
using Grasshopper.Kernel;
using System.Windows.Forms;
using Drawing = System.Drawing;

namespace Periscope
{
    internal sealed class ScriptCodeWindow : Form
    {
        public ScriptCodeWindow(IGH_DocumentObject obj, string displayName)
        {
            string language = ScriptInspector.GetLanguage(obj);
            string code = ScriptInspector.GetCode(obj);
            Text = "Periscope - " + language + " - " + displayName;
            Icon = PeriscopeIcons.FormIcon;
            Width = 900;
            Height = 700;
            MinimumSize = new Drawing.Size(600, 400);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            var editor = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                WordWrap = false,
                BorderStyle = BorderStyle.None,
                BackColor = Drawing.Color.FromArgb(248, 248, 248),
                Font = new Drawing.Font("Consolas", 10),
                DetectUrls = false,
                Text = code ?? "Code could not be read from this script component."
            };
            Controls.Add(editor);

            // Highlight only after the window is visible.  Changing RichTextBox
            // colours/fonts while its handle is being created can cause unstable
            // painting or a native crash on some machines.
            if (code != null) Shown += (s, e) =>
            {
                ScriptSyntaxHighlighter.Apply(editor, language);
                // After highlighting, the caret and scroll position are reset to the start of the
                // code.
                editor.Select(0, 0);
                editor.ScrollToCaret();
            };
        }
    }
}
