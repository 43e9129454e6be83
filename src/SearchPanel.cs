/*
 * Turns the search box and the search-type radio group into search requests for subscribers. Text
 * edits arrive buffered by 350 ms, and both text changes and type changes go through RaiseSearch
 * to every handler added by AddSearchHandler.
 */
using System;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System.Windows.Forms;
using System.Drawing;

public sealed partial class SearchPanel : XtraUserControl {
    public delegate void SearchHandler( string searchText, SearchPanel.SearchMode mode );

    SearchPanel.SearchHandler searchHandler;

    public void AddSearchHandler( SearchPanel.SearchHandler handler ) {
        SearchPanel.SearchHandler current = searchHandler;
        SearchPanel.SearchHandler previous;
        do {
            previous = current;
            SearchPanel.SearchHandler combined = (SearchPanel.SearchHandler)System.Delegate.Combine( previous, handler );
            current = System.Threading.Interlocked.CompareExchange( ref searchHandler, combined, previous );
        }
        while ( (object)current != (object)previous );
    }

    public void RemoveSearchHandler( SearchPanel.SearchHandler handler ) {
        SearchPanel.SearchHandler current = searchHandler;
        SearchPanel.SearchHandler previous;
        do {
            previous = current;
            SearchPanel.SearchHandler remaining = (SearchPanel.SearchHandler)System.Delegate.Remove( previous, handler );
            current = System.Threading.Interlocked.CompareExchange( ref searchHandler, remaining, previous );
        }
        while ( (object)current != (object)previous );
    }

    /// <summary>
    /// Reports whether the inner editor is actively editing, not whether this control holds focus.
    /// </summary>
    public override bool Focused {
        get {
            return this.searchEdit.IsEditorActive;
        }
    }

    /// <summary>
    /// Any exception is swallowed, so a bad stored value leaves the controls as they were.
    /// </summary>
    public void LoadSettings() {
        try {
            this.searchTypeGroup.EditValue = Periscope.Properties.Settings.Default.searchType;
            searchEdit.Text = Periscope.Properties.Settings.Default.searchCriteria;
        } catch ( Exception ) {}
    }
    public void SaveSettings() {
        try {
            // If EditValue is not a boxed int, the cast throws and neither value is saved.
            Periscope.Properties.Settings.Default.searchType = (int)this.searchTypeGroup.EditValue;
            Periscope.Properties.Settings.Default.searchCriteria = searchEdit.Text;
        } catch ( Exception ) {}
    }

    public void ClearSearchText() {
        this.searchEdit.Text = string.Empty;
    }

    void OnSearchTextChanged( object sender, EventArgs e ) {
        UpdateHighlight();
        RaiseSearch();
    }
    void OnSearchTypeChanged( object sender, EventArgs e ) {
        RaiseSearch();
    }

    /// <summary>
    /// Radio values are cast straight to SearchMode: Song 0, Genre 1, Artist 2, Camelot 3. Question
    /// marks are removed, so "who?" is sent as "who".
    /// </summary>
    void RaiseSearch() {
        SearchPanel.SearchMode mode = (SearchPanel.SearchMode)this.searchTypeGroup.EditValue;
        if ( searchHandler != null ) {
            string searchText = this.searchEdit.Text.Replace( "?", string.Empty );
            searchHandler( searchText, mode );
        }
    }

    /// <summary>
    /// Only the Up button, which is created on the left side, clears the text.
    /// </summary>
    void OnSearchButtonClick( object sender, ButtonPressedEventArgs e ) {
        if ( e.Button.IsLeft ) {
            ClearSearchText();
        }
    }
    /// <summary>
    /// KeyDown fires before the key changes the text, so this colour can lag by one key until the
    /// buffered change event runs.
    /// </summary>
    void OnSearchKeyDown( object sender, KeyEventArgs e ) {
        UpdateHighlight();
    }

    void UpdateHighlight() {
        if ( this.searchEdit.Text.Length == 0 ) {
            this.searchEdit.ResetBackColor();
            return;
        }
        this.searchEdit.BackColor = Color.LightYellow;
    }
}
