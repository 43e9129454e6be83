/*
 * Shows a Grasshopper document in a resizable preview form with a bottom button bar and a search
 * bar. The search bar's callbacks, the buttons and the keyboard shortcuts all act on the preview:
 * fitting, zooming to the selection, selecting everything and searching components. Zoom Selected
 * is enabled only while the preview reports a selection. Escape hides the search bar if it is
 * visible and otherwise closes the form. Each resize of the bottom bar re-runs the button layout,
 * which keeps two buttons anchored left and two anchored right.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Periscope;

internal sealed class ClusterPreviewWindow : Form
{
    private readonly GH_Document _document;
    private readonly string _clusterName;
    private readonly LightweightPreviewControl _preview;
    private readonly ComponentSearchBar _search;
    private readonly Button _clusterTreeButton;
    private readonly Button _findButton;
    private readonly Button _zoomSelectedButton;

    /// <summary>
    /// The cluster name appears in the title and is passed to the Cluster Tree dialog when that
    /// button is clicked.
    /// </summary>
    public ClusterPreviewWindow(GH_Document document, string clusterName)
    {
        _document = document;
        _clusterName = clusterName;

        Text = $"Periscope (Speed) - Cluster Preview - {clusterName}";
        Icon = PeriscopeIcons.FormIcon;
        Width = 1100;
        Height = 750;
        MinimumSize = new Size(760, 450);
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        // KeyPreview lets the form's KeyDown handler see keys before the focused child control
        // does, so the shortcuts work while the preview or the search bar has focus.
        KeyPreview = true;

        _preview = new LightweightPreviewControl(document, safeOpenMode: false)
        {
            Dock = DockStyle.Fill
        };

        Controls.Add(_preview);

        Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 52 };

        _clusterTreeButton = new Button { Text = "Cluster Tree", Width = 92, Height = 30, Top = 11, Left = 10 };
        _findButton = new Button { Text = "Find", Width = 58, Height = 30, Top = 11 };
        Button zoomExtents = new Button { Text = "Zoom Extents", Width = 100, Height = 30, Top = 11 };
        // This button starts disabled because nothing is selected yet; the SelectionChanged
        // handler below enables it.
        _zoomSelectedButton = new Button { Text = "Zoom Selected", Width = 105, Height = 30, Top = 11, Enabled = false };

        bottom.Controls.AddRange(new Control[] { _clusterTreeButton, _findButton, zoomExtents, _zoomSelectedButton });
        Controls.Add(bottom);
        // Docked controls lay out in reverse z-order, so sending the bar to the back keeps the
        // fill-docked preview from extending under it.
        bottom.SendToBack();

        // Both callbacks forward the query and its options to the preview, one to count matches
        // and one to find them.
        _search = new ComponentSearchBar(
            (query, options) => _preview.CountComponentMatches(query, options),
            (query, options) => _preview.FindComponents(query, options));
        Controls.Add(_search);
        // Bringing the search bar to the front keeps it drawn above the preview and the button
        // bar.
        _search.BringToFront();

        bottom.Resize += delegate
        {
            PositionButtons(bottom, zoomExtents);
        };
        // Called once here so the buttons are placed before any resize has happened.
        PositionButtons(bottom, zoomExtents);

        _clusterTreeButton.Click += delegate
        {
            // The using block disposes the tree window once its modal dialog returns.
            using (ClusterTreeWindow tree = new ClusterTreeWindow(_document, _clusterName))
            {
                tree.ShowDialog(this);
            }
        };

        _findButton.Click += delegate
        {
            _search.ShowSearch();
        };

        zoomExtents.Click += delegate
        {
            _preview.FitAll();
        };

        _zoomSelectedButton.Click += delegate
        {
            _preview.ZoomSelected();
        };

        _preview.SelectionChanged += delegate
        {
            _zoomSelectedButton.Enabled = _preview.SelectedCount > 0;
        };

        KeyDown += delegate (object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F)
            {
                _search.ShowSearch();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Escape is handled in two stages: the first press dismisses an open search bar, and a
            // later press closes the window.
            if (e.KeyCode == Keys.Escape)
            {
                if (_search.SearchVisible)
                {
                    _search.HideSearch();
                    _preview.Focus();
                }
                else
                {
                    Close();
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.A)
            {
                _preview.SelectAll();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        };

        // Runs when the form is first displayed, so the fit uses the preview's on-screen size
        // rather than its size during construction.
        Shown += delegate
        {
            _preview.FitAll();
            _preview.Focus();
        };
    }

    /// <summary>
    /// Example: with Cluster Tree at Left 10 and Width 92, Find goes to 102 + 7 = 109. With a panel
    /// client width of 1080, right is 1070, Zoom Selected goes to 1070 - 105 = 965, and Zoom
    /// Extents goes to 965 - 7 - 100 = 858.
    /// </summary>
    private void PositionButtons(Panel bottom, Button zoomExtents)
    {
        _findButton.Left = _clusterTreeButton.Right + 7;
        int right = bottom.ClientSize.Width - 10;
        _zoomSelectedButton.Left = right - _zoomSelectedButton.Width;
        zoomExtents.Left = _zoomSelectedButton.Left - 7 - zoomExtents.Width;
    }
}
