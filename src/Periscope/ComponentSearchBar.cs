/*
 * A find bar, hidden by default, whose text box, three field checkboxes and match-mode list
 * together form the query passed to two callbacks supplied by the owner. Any edit to the text or
 * the options calls the count callback and shows its result. Enter calls the find callback, while
 * Escape or the close button hides the bar and raises SearchClosed. The options are read from the
 * controls on every call, so each callback sees the current state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Periscope
{
    /// <summary>
    /// A compact search bar for finding matching components; counting and selecting
    /// matches are delegated to the owner.
    /// </summary>
    internal sealed class ComponentSearchBar : Panel
    {
        /// <summary>
        /// Both callbacks receive the trimmed query and the current options and return a match
        /// count. Either may be null, which counts as zero matches.
        /// </summary>
        private readonly Func<string, ComponentSearchOptions, int> _countMatches;
        private readonly Func<string, ComponentSearchOptions, int> _findMatches;
        private readonly TextBox _box;
        private readonly Label _status;
        private readonly CheckBox _names;
        private readonly CheckBox _terminals;
        private readonly CheckBox _types;
        private readonly ComboBox _matchMode;

        public ComponentSearchBar(Func<string, ComponentSearchOptions, int> countMatches,
            Func<string, ComponentSearchOptions, int> findMatches)
        {
            _countMatches = countMatches;
            _findMatches = findMatches;
            Dock = DockStyle.Top;
            Height = 66;
            Visible = false;
            BackColor = System.Drawing.SystemColors.Control;

            var find = new Label { Text = "Find:", AutoSize = true, Left = 10, Top = 11 };
            _box = new TextBox { Left = 48, Top = 7, Width = 330, Anchor = AnchorStyles.Top | AnchorStyles.Left };
            _status = new Label { AutoSize = true, Left = 388, Top = 11 };
            _names = new CheckBox { AutoSize = true, Left = 48, Top = 39, Text = "Name / Nickname", Checked = true };
            _terminals = new CheckBox { AutoSize = true, Left = 180, Top = 39, Text = "Input / Output" };
            _types = new CheckBox { AutoSize = true, Left = 290, Top = 39, Text = "Type" };
            var match = new Label { Text = "Match:", AutoSize = true, Left = 360, Top = 40 };
            _matchMode = new ComboBox { Left = 410, Top = 35, Width = 92, DropDownStyle = ComboBoxStyle.DropDownList };
            // Item order matters, because Options treats index 1 as Exact.
            _matchMode.Items.AddRange(new object[] { "Contains", "Exact" });
            _matchMode.SelectedIndex = 0;
            var close = new Button { Text = "×", Width = 30, Height = 26, Top = 6, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            // This first placement uses the panel's default width. The Resize handler below moves
            // the button against the real right edge.
            close.Left = Width - close.Width - 8;

            Controls.AddRange(new Control[] { find, _box, _status, _names, _terminals, _types, match, _matchMode, close });
            Resize += (s, e) => close.Left = ClientSize.Width - close.Width - 8;

            _box.TextChanged += (s, e) => UpdateStatus();
            _names.CheckedChanged += (s, e) => UpdateStatus();
            _terminals.CheckedChanged += (s, e) => UpdateStatus();
            _types.CheckedChanged += (s, e) => UpdateStatus();
            _matchMode.SelectedIndexChanged += (s, e) => UpdateStatus();
            _box.KeyDown += (s, e) =>
            {
                // Setting Handled and SuppressKeyPress keeps Enter and Escape from also being
                // processed as input by the text box.
                if (e.KeyCode == Keys.Enter) { FindNow(); e.Handled = true; e.SuppressKeyPress = true; }
                else if (e.KeyCode == Keys.Escape) { HideSearch(); e.Handled = true; e.SuppressKeyPress = true; }
            };
            close.Click += (s, e) => HideSearch();
        }

        public bool SearchVisible => Visible;

        /// <summary>
        /// Builds a new options object on each read, so a caller that changes it does not affect
        /// the controls.
        /// </summary>
        public ComponentSearchOptions Options => new ComponentSearchOptions
        {
            Names = _names.Checked,
            Terminals = _terminals.Checked,
            TypeNames = _types.Checked,
            Exact = _matchMode.SelectedIndex == 1,
        };

        public void ShowSearch()
        {
            Visible = true;
            BringToFront();
            // The box keeps its text between openings, so the count is refreshed for that text.
            // SelectAll then lets the next keystrokes replace it.
            UpdateStatus();
            _box.Focus();
            _box.SelectAll();
        }

        public void HideSearch()
        {
            Visible = false;
            // Raised only here, so Escape, the close button and direct calls all notify
            // subscribers, but setting Visible elsewhere does not.
            SearchClosed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SearchClosed;

        private void UpdateStatus()
        {
            string q = _box.Text.Trim();
            // An empty or whitespace-only query clears the status and skips the callback.
            if (q.Length == 0) { _status.Text = ""; return; }
            int n = _countMatches?.Invoke(q, Options) ?? 0;
            _status.Text = n == 1 ? "1 match — Enter to select" : $"{n} matches — Enter to select";
        }

        private void FindNow()
        {
            string q = _box.Text.Trim();
            if (q.Length == 0) return;
            int n = _findMatches?.Invoke(q, Options) ?? 0;
            // After a find, the status drops the Enter hint and reads, for example, "3 matches".
            _status.Text = n == 1 ? "1 match" : $"{n} matches";
        }
    }
}
