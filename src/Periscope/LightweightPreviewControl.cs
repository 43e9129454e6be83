/*
 * Draws a pan-and-zoom sketch of a Grasshopper document inside a WinForms control and lets the
 * user select objects or, in safe-open mode, mark heavy components to disable on open. The
 * constructor snapshots each object that has attributes into a PreviewObject and each
 * source-to-target param link into a PreviewWire, then computes world bounds. Painting, hit
 * testing and zooming read only those snapshots through the shared _scale/_offset transform. Mouse
 * handlers run a small state machine of panning, a pending right click and rubber-band selection,
 * and raise SelectionChanged or DisableOnOpenChanged for the host. Hover summaries go through a
 * HoverPreviewService that the control owns and disposes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using Point = System.Drawing.Point;

namespace Periscope
{
    /// <summary>
    /// Holds the snapshot lists, the view transform and the mouse state. Screen and world
    /// coordinates meet only in WorldToScreen and ScreenToWorld.
    /// </summary>
    internal sealed class LightweightPreviewControl : Control
    {
        private readonly GH_Document _document;
        /// <summary>
        /// One entry per document object that has attributes, in document order. Painting follows
        /// this order, so later objects paint over earlier ones.
        /// </summary>
        private readonly List<PreviewObject> _objects = new List<PreviewObject>();
        /// <summary>
        /// Endpoints are copied once as world-space pivots when the control is built. Moving
        /// objects in the document afterwards does not move these wires.
        /// </summary>
        private readonly List<PreviewWire> _wires = new List<PreviewWire>();
        /// <summary>
        /// Selection by instance id. SetSelection filters ids against _objects; group clicks add
        /// whatever ids the group reports.
        /// </summary>
        private readonly HashSet<Guid> _selectedIds = new HashSet<Guid>();
        private readonly ConnectionGraph _graph;
        private readonly HoverPreviewService _hover;
        /// <summary>
        /// Default nicknames keyed by ComponentGuid, so EmitObject runs at most once per component
        /// type. A failed lookup is stored as "" and is not retried.
        /// </summary>
        private readonly Dictionary<Guid, string> _defaultNickNames = new Dictionary<Guid, string>();
        /// <summary>
        /// Icons keyed by ComponentGuid, or by instance id when that is empty. A null result is
        /// stored too, so the reflection lookup runs once per key.
        /// </summary>
        private readonly Dictionary<Guid, Bitmap> _iconCache = new Dictionary<Guid, Bitmap>();

        /// <summary>
        /// Safe-open mode switches to the dark palette and makes left clicks and drags toggle
        /// disable-on-open marks instead of selecting. It also disables double-click dialogs and
        /// shows heavy-component hover text.
        /// </summary>
        private readonly bool _safeOpenMode;
        /// <summary>
        /// Filled by HeavyComponentAnalyzer only in safe-open mode and left empty otherwise. Every
        /// heavy-candidate check therefore fails outside that mode.
        /// </summary>
        private readonly Dictionary<Guid, HeavyComponentInfo> _heavyInfo;
        /// <summary>
        /// Ids the user marked. The toggle and SetDisableOnOpen paths add only ids that are in
        /// _heavyInfo, have an IGH_ActiveObject source and are not locked.
        /// </summary>
        private readonly HashSet<Guid> _disableOnOpenIds = new HashSet<Guid>();
        /// <summary>
        /// Ids to frame with the outer highlight. SetSafeOpenHighlight filters them the same way as
        /// the disable-on-open marks.
        /// </summary>
        private readonly HashSet<Guid> _safeOpenHighlightIds = new HashSet<Guid>();

        /// <summary>
        /// Area FitAll frames. CalculateWorldBounds falls back to 0,0,100,100, so this rectangle
        /// never has zero size.
        /// </summary>
        private RectangleF _worldBounds;
        /// <summary>
        /// View transform: screen = world * _scale + offset. Every zoom path recomputes the offsets
        /// so that a chosen world point stays where it should be.
        /// </summary>
        private float _scale = 1.0f;
        private float _offsetX;
        private float _offsetY;
        /// <summary>
        /// True during a middle-button drag, or a right-button drag once it has passed the 4-pixel
        /// threshold. Any button release ends it.
        /// </summary>
        private bool _panning;
        /// <summary>
        /// Right button is down but has not yet moved 4 pixels on either axis. Releasing in this
        /// state opens PreviewMenu instead of panning.
        /// </summary>
        private bool _rightPending;
        /// <summary>
        /// A rubber band is in progress from the last left press. OnMouseUp decides whether it was
        /// a click or a drag.
        /// </summary>
        private bool _selecting;
        /// <summary>
        /// Set by a left double-click in safe-open mode. The release that follows the double-click
        /// event then does not toggle the object a second time, after the first click of the pair
        /// has already toggled it.
        /// </summary>
        private bool _suppressNextSafeMouseUp;
        private Point _panLast;
        /// <summary>
        /// Press position that the right-drag threshold is measured from.
        /// </summary>
        private Point _rightDown;
        /// <summary>
        /// Rubber-band corners in client pixels. They can be in any order until NormalizeRectangle
        /// sorts them.
        /// </summary>
        private Point _selectStart;
        private Point _selectCurrent;

        public event EventHandler SelectionChanged;
        public event EventHandler DisableOnOpenChanged;
        public ContextMenuStrip PreviewMenu { get; set; }
        public int ObjectCount => _objects.Count;
        public int SelectedCount => _selectedIds.Count;
        public int SafeOpenHighlightCount => _safeOpenHighlightIds.Count;
        public int DisableOnOpenCount => _disableOnOpenIds.Count;
        /// <summary>
        /// Exposes the live set rather than a copy. Changing the selection while a caller
        /// enumerates it throws an InvalidOperationException.
        /// </summary>
        public IEnumerable<Guid> SelectedIds => _selectedIds;
        public IEnumerable<Guid> DisableOnOpenIds => _disableOnOpenIds;

        /// <summary>
        /// Heavy analysis runs once here, so the set of disable candidates is fixed for the
        /// control's lifetime.
        /// </summary>
        public LightweightPreviewControl(GH_Document document, bool safeOpenMode = false)
        {
            _document = document;
            _graph = new ConnectionGraph(document);
            _safeOpenMode = safeOpenMode;
            // Outside safe-open mode the empty dictionary makes every _heavyInfo.ContainsKey check
            // false.
            _heavyInfo = safeOpenMode
                ? HeavyComponentAnalyzer.Analyze(document)
                : new Dictionary<Guid, HeavyComponentInfo>();
            _hover = new HoverPreviewService(this);
            BackColor = safeOpenMode
                ? Color.FromArgb(58, 59, 64)
                : Color.FromArgb(212, 212, 212);
            TabStop = true;
            // UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer give flicker-free owner
            // drawing. ResizeRedraw repaints the whole control on resize, because the legend and
            // grid depend on ClientSize.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer,
                true);
            // FitAll is not called here. The view stays at scale 1 with zero offset until the host
            // calls FitAll after the control has a real size, since FitAll ignores clients of 10
            // pixels or less.
            BuildPreviewData();
        }

        /// <summary>
        /// Builds _objects first, then _wires, then _worldBounds. CalculateWorldBounds needs the
        /// finished list, and markup bounds must be replaced before it runs.
        /// </summary>
        private void BuildPreviewData()
        {
            foreach (IGH_DocumentObject obj in _document.Objects)
            {
                // Objects without attributes have no bounds or pivot to draw, so they are skipped
                // entirely and cannot be selected.
                if (obj?.Attributes == null)
                    continue;

                GH_Scribble scribble = obj as GH_Scribble;
                // A scribble shows its own text, or "Scribble" when the text is blank. Other
                // objects go through GetDisplayName.
                string name = scribble != null
                    ? string.IsNullOrWhiteSpace(scribble.Text) ? "Scribble" : scribble.Text
                    : GetDisplayName(obj);

                PreviewObject preview = new PreviewObject
                {
                    Id = obj.InstanceGuid,
                    Bounds = GetBounds(obj),
                    IsGroup = obj.GetType().Name == "GH_Group",
                    IsScribble = scribble != null,
                    IsDisabled = obj is IGH_ActiveObject active && active.Locked,
                    Kind = GetKind(obj),
                    Source = obj,
                    Name = name
                };

                GH_Markup markup = obj as GH_Markup;
                // Markup bounds come from the strokes themselves. When they can't be read, the
                // GetBounds result from the attributes is kept and MarkupUsesPivot stays false.
                if (markup != null && TryGetMarkupBounds(markup, out RectangleF markupBounds, out bool usePivot))
                {
                    preview.Bounds = markupBounds;
                    preview.MarkupUsesPivot = usePivot;
                }

                _objects.Add(preview);
            }

            // Wires are read from the document again rather than from _objects. A wire can
            // therefore join params whose owners were skipped above, as long as both params have
            // attributes.
            BuildWires();
            CalculateWorldBounds();
        }

        /// <summary>
        /// Order decides ties: markup, panel and slider types are tested before the cluster and
        /// script checks, and cluster is tested before script, so an object matching both counts as
        /// a cluster.
        /// </summary>
        private static PreviewObjectKind GetKind(IGH_DocumentObject obj)
        {
            if (obj is GH_Markup) return PreviewObjectKind.Sketch;
            if (obj is GH_Panel) return PreviewObjectKind.Panel;
            if (obj is GH_NumberSlider) return PreviewObjectKind.NumberSlider;
            if (ScriptInspector.IsCluster(obj)) return PreviewObjectKind.Cluster;
            if (ScriptInspector.IsScript(obj)) return PreviewObjectKind.Script;
            return PreviewObjectKind.Standard;
        }

        /// <summary>
        /// Builds the label and extra lines. For example, a slider with custom name "Radius" and
        /// values 0, 2.5, 10 gives "Number Slider (Radius)\n0   2.5   10". A panel named "In" with
        /// text "a\nb\nc\nd" gives "Panel (In)\na\nb\nc\n…".
        /// </summary>
        private string GetDisplayName(IGH_DocumentObject obj)
        {
            // The type name stands in when Name is blank, so the base label is never empty.
            string name = !string.IsNullOrWhiteSpace(obj.Name) ? obj.Name : obj.GetType().Name;
            string nick = obj.NickName ?? "";
            string custom = GetCustomName(obj, name, nick);

            if (obj is GH_NumberSlider slider)
            {
                string sliderName = GetSliderCustomName(slider, custom);
                string displayName = string.IsNullOrWhiteSpace(sliderName)
                    ? "Number Slider"
                    : "Number Slider (" + sliderName + ")";
                string values = GetSliderValues(slider);
                // The value line is dropped when any of min, value or max can't be read.
                return string.IsNullOrWhiteSpace(values) ? displayName : displayName + "\n" + values;
            }

            if (obj is GH_Panel panel)
            {
                string panelName = string.IsNullOrWhiteSpace(custom)
                    ? "Panel"
                    : "Panel (" + custom + ")";
                string text = GetPanelText(panel);
                if (string.IsNullOrWhiteSpace(text)) return panelName;

                // Replaces "\r\n" before lone "\r", so a Windows line break becomes one "\n"
                // rather than two.
                string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
                // Shows at most three text lines, plus an ellipsis line when more exist.
                List<string> shown = lines.Take(3).ToList();
                if (lines.Length > 3) shown.Add("…");
                return panelName + "\n" + string.Join("\n", shown);
            }

            // Plain objects show "Name (custom)" only when GetCustomName found a nickname that
            // differs from the default.
            return string.IsNullOrWhiteSpace(custom) ? name : name + " (" + custom + ")";
        }

        /// <summary>
        /// Returns the nickname only when the user changed it. If the type's default nickname is
        /// "X", nick "X" gives null and nick "Y" gives "Y". When no default is known, the nickname
        /// is compared with the name instead. Both comparisons are ordinal, so a change of case
        /// counts as custom.
        /// </summary>
        private string GetCustomName(IGH_DocumentObject obj, string name, string nick)
        {
            if (string.IsNullOrWhiteSpace(nick)) return null;

            Guid componentGuid = obj.ComponentGuid;
            string defaultNickName;
            if (!_defaultNickNames.TryGetValue(componentGuid, out defaultNickName))
            {
                try
                {
                    // EmitObject creates a fresh instance of the component type only to read its
                    // default nickname. Any failure, or a null result, becomes "" so the name
                    // comparison below applies.
                    defaultNickName = Grasshopper.Instances.ComponentServer.EmitObject(componentGuid)?.NickName ?? "";
                }
                catch
                {
                    defaultNickName = "";
                }
                _defaultNickNames[componentGuid] = defaultNickName;
            }

            if (!string.IsNullOrWhiteSpace(defaultNickName) &&
                string.Equals(nick, defaultNickName, StringComparison.Ordinal))
                return null;

            if (string.IsNullOrWhiteSpace(defaultNickName) &&
                string.Equals(nick, name, StringComparison.Ordinal))
                return null;

            return nick;
        }

        /// <summary>
        /// Keeps the custom name when it is not one of the generic labels. Otherwise it probes the
        /// slider, and the object in its "Slider" property, for a set of name-like properties in
        /// order. The first string that is not blank and not "Slider" or "Number Slider" (any case)
        /// wins.
        /// </summary>
        private static string GetSliderCustomName(GH_NumberSlider slider, string current)
        {
            if (!string.IsNullOrWhiteSpace(current) &&
                !string.Equals(current, "Slider", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(current, "Number Slider", StringComparison.OrdinalIgnoreCase))
                return current;

            // GetPropertyValue returns null when "Slider" is missing, and the null candidate is
            // skipped in the loop below.
            var candidates = new object[] { slider, GetPropertyValue(slider, "Slider") };
            string[] names = { "NickName", "Nickname", "Name", "Label", "Title" };

            foreach (object candidate in candidates)
            {
                if (candidate == null) continue;
                foreach (string n in names)
                {
                    object value = GetPropertyValue(candidate, n);
                    string text = value as string;
                    if (text != null &&
                        !string.IsNullOrWhiteSpace(text) &&
                        !string.Equals(text, "Slider", StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(text, "Number Slider", StringComparison.OrdinalIgnoreCase))
                        return text;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads min, value and max from the inner "Slider" object if present, else from the slider
        /// itself. All three must succeed. Decimal places are optional: with 2 decimals, 0, 2.5 and
        /// 10 give "0   2.5   10", joined by three spaces.
        /// </summary>
        private static string GetSliderValues(GH_NumberSlider slider)
        {
            object s = GetPropertyValue(slider, "Slider") ?? slider;
            // && short-circuits, so value is looked for only after min is found, and max only
            // after value.
            if (!(TryGetDouble(s, new[] { "Minimum", "Min" }, out double min) &&
                  TryGetDouble(s, new[] { "Value", "CurrentValue" }, out double value) &&
                  TryGetDouble(s, new[] { "Maximum", "Max" }, out double max)))
                return null;

            int? decimals = TryGetInt(s, new[] { "DecimalPlaces", "Decimals", "Precision" });
            return $"{FormatSliderNumber(min, decimals)}   {FormatSliderNumber(value, decimals)}   {FormatSliderNumber(max, decimals)}";
        }

        /// <summary>
        /// The first name whose property is non-null and converts with invariant culture wins. A
        /// failed conversion moves on to the next name, and value is 0 when none succeeds.
        /// </summary>
        private static bool TryGetDouble(object target, string[] names, out double value)
        {
            value = 0.0;
            foreach (string n in names)
            {
                object o = GetPropertyValue(target, n);
                if (o == null) continue;
                try { value = Convert.ToDouble(o, System.Globalization.CultureInfo.InvariantCulture); return true; }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Values outside 0 to 12 are skipped, like failed conversions, and the next name is tried.
        /// Null means no usable precision.
        /// </summary>
        private static int? TryGetInt(object target, string[] names)
        {
            foreach (string n in names)
            {
                object o = GetPropertyValue(target, n);
                if (o == null) continue;
                try
                {
                    int v = Convert.ToInt32(o, System.Globalization.CultureInfo.InvariantCulture);
                    if (v >= 0 && v <= 12) return v;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Without a precision it keeps about five significant digits. 123.456 has floor(log10)=2,
        /// so places = 2 and the result is "123.46". 0.5 has floor(log10)=-1, so places = 5 and the
        /// result is "0.5". Values of 1e6 and above, or below 1e-4, use scientific form, so 1234567
        /// gives "1.2346E+6".
        /// </summary>
        private static string FormatSliderNumber(double value, int? decimals)
        {
            // NaN and infinities are printed as-is because Log10 and the custom formats below
            // don't apply to them.
            if (double.IsNaN(value) || double.IsInfinity(value)) return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Values within 1e-15 of zero print as "0" and never reach the scientific branch.
            if (Math.Abs(value) < 1e-15) return "0";

            if (decimals.HasValue)
            {
                // The precision is clamped to 0 to 12. The '#' digits drop trailing zeros, so 2.50
                // with 2 decimals shows "2.5".
                int d = Math.Max(0, Math.Min(12, decimals.Value));
                string fixedFormat = d == 0 ? "0" : "0." + new string('#', d);
                return value.ToString(fixedFormat, System.Globalization.CultureInfo.InvariantCulture);
            }

            double abs = Math.Abs(value);
            if (abs >= 1e6 || abs < 1e-4) return value.ToString("0.####E+0", System.Globalization.CultureInfo.InvariantCulture);

            // 4 - floor(log10(abs)) gives five significant digits, never fewer than zero places
            // and capped at ten.
            int places = Math.Max(0, 4 - (int)Math.Floor(Math.Log10(abs)));
            places = Math.Min(10, places);
            return value.ToString(places == 0 ? "0" : "0." + new string('#', places), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a public or non-public instance property by name. A missing property, a null
        /// target or any exception from lookup or getter all yield null.
        /// </summary>
        private static object GetPropertyValue(object target, string name)
        {
            if (target == null) return null;
            try
            {
                return target.GetType()
                    .GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.GetValue(target);
            }
            catch { return null; }
        }

        /// <summary>
        /// Tries UserText, Text and Content in that order and takes the first non-empty string.
        /// Only then does it fall back to the first item of the panel's volatile data as a string.
        /// </summary>
        private static string GetPanelText(GH_Panel panel)
        {
            if (panel == null) return null;

            Type type = panel.GetType();
            string[] names = { "UserText", "Text", "Content" };
            foreach (string name in names)
            {
                try
                {
                    PropertyInfo prop = type.GetProperty(name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    string value = prop?.GetValue(panel) as string;
                    if (!string.IsNullOrEmpty(value)) return value;
                }
                catch { }
            }

            try
            {
                return panel.VolatileData?.AllData(true)?.FirstOrDefault()?.ToString();
            }
            catch { return null; }
        }

        /// <summary>
        /// Walks each component's inputs and each standalone param, so wires are recorded from the
        /// receiving side only. The shared key set keeps one wire per source-target pair across the
        /// whole document.
        /// </summary>
        private void BuildWires()
        {
            HashSet<string> keys = new HashSet<string>();
            foreach (IGH_DocumentObject obj in _document.Objects)
            {
                if (obj is IGH_Component component)
                {
                    foreach (IGH_Param input in component.Params.Input)
                        AddParamWires(input, keys);
                }
                else if (obj is IGH_Param param)
                {
                    AddParamWires(param, keys);
                }
            }
        }

        /// <summary>
        /// Both endpoints are param pivots, not grip points. A target without attributes or sources
        /// adds nothing, and sources without attributes are skipped.
        /// </summary>
        private void AddParamWires(IGH_Param target, HashSet<string> keys)
        {
            if (target?.Attributes == null || target.Sources == null) return;
            PointF toPoint = target.Attributes.Pivot;

            foreach (IGH_Param source in target.Sources)
            {
                if (source?.Attributes == null) continue;
                // The key joins source and target instance ids, so the same source listed twice on
                // one input still draws a single wire.
                string key = source.InstanceGuid + "_" + target.InstanceGuid;
                if (!keys.Add(key)) continue;

                _wires.Add(new PreviewWire
                {
                    A = source.Attributes.Pivot,
                    B = toPoint
                });
            }
        }

        /// <summary>
        /// Uses the attribute bounds unless they are 0.1 units or less wide or tall, or have a NaN
        /// corner. In that case a 90×40 box centred on the pivot is used: a pivot at (100, 50)
        /// gives (55, 30, 90, 40).
        /// </summary>
        private static RectangleF GetBounds(IGH_DocumentObject obj)
        {
            RectangleF bounds = obj.Attributes.Bounds;
            if (bounds.Width > 0.1f && bounds.Height > 0.1f &&
                !float.IsNaN(bounds.X) && !float.IsNaN(bounds.Y))
                return bounds;

            PointF p = obj.Attributes.Pivot;
            return new RectangleF(p.X - 45f, p.Y - 20f, 90f, 40f);
        }

        /// <summary>
        /// Groups, scribbles and sketches are left out, so large annotations do not stretch the
        /// fitted view. If only those exist, all objects are used, and an empty document gets
        /// 0,0,100,100.
        /// </summary>
        private void CalculateWorldBounds()
        {
            List<PreviewObject> real = _objects
                .Where(x => !x.IsGroup && !x.IsScribble && x.Kind != PreviewObjectKind.Sketch)
                .ToList();
            if (real.Count == 0) real = _objects.ToList();
            if (real.Count == 0)
            {
                _worldBounds = new RectangleF(0, 0, 100, 100);
                return;
            }

            float left = real.Min(x => x.Bounds.Left);
            float top = real.Min(x => x.Bounds.Top);
            float right = real.Max(x => x.Bounds.Right);
            float bottom = real.Max(x => x.Bounds.Bottom);
            // A zero-width or zero-height extent also falls back to the default, keeping FitAll's
            // divisions meaningful.
            _worldBounds = right > left && bottom > top
                ? RectangleF.FromLTRB(left, top, right, bottom)
                : new RectangleF(0, 0, 100, 100);
        }

        /// <summary>
        /// Leaves 50 pixels on each side. For an 800×600 client and 1400×500 world bounds, xScale =
        /// 700/1400 = 0.5 and yScale = 500/500 = 1, so the scale is 0.5, clamped to 0.02 to 3. The
        /// world centre is then placed at the client centre.
        /// </summary>
        public void FitAll()
        {
            // A client of 10 pixels or less would give zero or negative scales, so the view is
            // left unchanged.
            if (ClientSize.Width <= 10 || ClientSize.Height <= 10) return;
            float xScale = (ClientSize.Width - 100f) / Math.Max(1, _worldBounds.Width);
            float yScale = (ClientSize.Height - 100f) / Math.Max(1, _worldBounds.Height);
            _scale = Clamp(Math.Min(xScale, yScale), 0.02f, 3.0f);
            float cx = _worldBounds.Left + _worldBounds.Width / 2f;
            float cy = _worldBounds.Top + _worldBounds.Height / 2f;
            _offsetX = ClientSize.Width / 2f - cx * _scale;
            _offsetY = ClientSize.Height / 2f - cy * _scale;
            Invalidate();
        }

        /// <summary>
        /// Frames the selected real components, or every selected object when only groups,
        /// scribbles or sketches are selected. An empty selection leaves the view unchanged.
        /// </summary>
        public void ZoomSelected()
        {
            List<PreviewObject> focus = _objects
                .Where(x => _selectedIds.Contains(x.Id) && !x.IsGroup && !x.IsScribble && x.Kind != PreviewObjectKind.Sketch)
                .ToList();
            if (focus.Count == 0)
                focus = _objects.Where(x => _selectedIds.Contains(x.Id)).ToList();
            ZoomToObjects(focus);
        }

        public void ZoomSafeOpenHighlight()
        {
            if (!_safeOpenMode || _safeOpenHighlightIds.Count == 0) return;
            ZoomToObjects(_objects.Where(x => _safeOpenHighlightIds.Contains(x.Id)).ToList());
        }

        public void ZoomDisableOnOpen()
        {
            if (!_safeOpenMode || _disableOnOpenIds.Count == 0) return;
            ZoomToObjects(_objects.Where(x => _disableOnOpenIds.Contains(x.Id)).ToList());
        }

        /// <summary>
        /// Like FitAll but with a 70-pixel margin per side and a maximum scale of 4. Math.Max(1, …)
        /// prevents division by zero when the focus box has zero width or height.
        /// </summary>
        private void ZoomToObjects(List<PreviewObject> focus)
        {
            if (focus == null || focus.Count == 0 || ClientSize.Width <= 10 || ClientSize.Height <= 10) return;

            float left = focus.Min(x => x.Bounds.Left);
            float top = focus.Min(x => x.Bounds.Top);
            float right = focus.Max(x => x.Bounds.Right);
            float bottom = focus.Max(x => x.Bounds.Bottom);
            RectangleF r = RectangleF.FromLTRB(left, top, right, bottom);

            float xScale = (ClientSize.Width - 140f) / Math.Max(1, r.Width);
            float yScale = (ClientSize.Height - 140f) / Math.Max(1, r.Height);
            _scale = Clamp(Math.Min(xScale, yScale), 0.02f, 4.0f);
            _offsetX = ClientSize.Width / 2f - (r.Left + r.Width / 2f) * _scale;
            _offsetY = ClientSize.Height / 2f - (r.Top + r.Height / 2f) * _scale;
            Invalidate();
        }

        /// <summary>
        /// Ids not in _objects are dropped. SelectionChanged is raised and the control repaints
        /// even when the selection did not change.
        /// </summary>
        public void SetSelection(IEnumerable<Guid> ids)
        {
            var valid = new HashSet<Guid>(_objects.Select(x => x.Id));
            _selectedIds.Clear();
            if (ids != null)
            {
                foreach (Guid id in ids)
                    if (valid.Contains(id)) _selectedIds.Add(id);
            }
            RaiseSelectionChanged();
            Invalidate();
        }

        /// <summary>
        /// Counts matches without touching the selection or the view.
        /// </summary>
        public int CountComponentMatches(string query, ComponentSearchOptions options)
        {
            if (string.IsNullOrWhiteSpace(query)) return 0;
            return _objects.Count(x =>
                x?.Source != null &&
                ComponentSearch.GetHits(x.Source, query, options).Count > 0);
        }

        /// <summary>
        /// Replaces the selection with all matches and raises SelectionChanged even when none
        /// match. It zooms only when something matched, so the view stays put on zero results.
        /// </summary>
        public int FindComponents(string query, ComponentSearchOptions options)
        {
            if (string.IsNullOrWhiteSpace(query)) return 0;
            List<PreviewObject> matches = _objects
                .Where(x =>
                    x?.Source != null &&
                    ComponentSearch.GetHits(x.Source, query, options).Count > 0)
                .ToList();
            _selectedIds.Clear();
            foreach (PreviewObject match in matches) _selectedIds.Add(match.Id);
            RaiseSelectionChanged();
            Invalidate();
            if (matches.Count > 0) ZoomSelected();
            return matches.Count;
        }

        public void SelectAll()
        {
            _selectedIds.Clear();
            foreach (PreviewObject obj in _objects) _selectedIds.Add(obj.Id);
            RaiseSelectionChanged();
            Invalidate();
        }

        /// <summary>
        /// Unlike the other selection methods, this one raises no event when nothing was selected.
        /// </summary>
        public void ClearSelection()
        {
            if (_selectedIds.Count == 0) return;
            _selectedIds.Clear();
            RaiseSelectionChanged();
            Invalidate();
        }

        /// <summary>
        /// _graph was built from the document at construction. The expanded set replaces the
        /// selection, and it may hold ids absent from _objects.
        /// </summary>
        public void SelectConnected(ConnectionDirection direction)
        {
            if (_selectedIds.Count == 0) return;
            HashSet<Guid> expanded = _graph.Expand(_selectedIds, direction);
            _selectedIds.Clear();
            foreach (Guid id in expanded) _selectedIds.Add(id);
            RaiseSelectionChanged();
            Invalidate();
        }

        private void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Layers are grid, wires, objects in list order, legend, then the rubber band on top.
        /// Groups draw only an outline, so their members stay visible.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // HighSpeed turns antialiasing off for cheaper drawing.
            g.SmoothingMode = SmoothingMode.HighSpeed;
            DrawGrid(g);
            DrawWires(g);
            foreach (PreviewObject obj in _objects)
                DrawObject(g, obj);
            DrawLegend(g);

            if (_selecting)
            {
                // The drag can go in any direction, so the corners are sorted before drawing.
                Rectangle rect = NormalizeRectangle(_selectStart, _selectCurrent);
                if (_safeOpenMode)
                {
                    using (Brush fill = new SolidBrush(Color.FromArgb(28, 255, 0, 210))) g.FillRectangle(fill, rect);
                    using (Pen pen = new Pen(Color.FromArgb(255, 0, 210), 2f)) g.DrawRectangle(pen, rect);
                }
                else
                {
                    using (Brush fill = new SolidBrush(Color.FromArgb(35, 135, 190, 75))) g.FillRectangle(fill, rect);
                    using (Pen pen = new Pen(Color.FromArgb(105, 155, 55))) g.DrawRectangle(pen, rect);
                }
            }
        }

        /// <summary>
        /// The swatches repeat the fills in DrawObject; a change of colour there must be copied
        /// here. Entries run left to right, each advancing by its text width plus 22 pixels: a
        /// 12-pixel swatch and the gaps around the label.
        /// </summary>
        private void DrawLegend(Graphics g)
        {
            string[] labels = { "Component", "Cluster", "Script", "Panel", "Number Slider", "Disabled" };
            Color[] colors =
            {
                Color.FromArgb(245, 245, 245),
                Color.FromArgb(203, 174, 132),
                Color.FromArgb(226, 211, 237),
                Color.FromArgb(246, 225, 132),
                Color.FromArgb(165, 205, 235),
                Color.FromArgb(145, 145, 145)
            };

            int x = 10;
            int y = 10;
            // The font is created and disposed on each paint, sized from the control font's
            // family.
            using (Font font = new Font(Font.FontFamily, 8.5f))
            {
                Color textColor = _safeOpenMode ? Color.FromArgb(225, 225, 225) : Color.FromArgb(55, 55, 55);
                for (int i = 0; i < labels.Length; i++)
                {
                    using (Brush fill = new SolidBrush(colors[i])) g.FillRectangle(fill, x, y + 2, 12, 12);
                    using (Pen pen = new Pen(Color.FromArgb(105, 105, 105))) g.DrawRectangle(pen, x, y + 2, 12, 12);
                    using (Brush text = new SolidBrush(textColor)) g.DrawString(labels[i], font, text, x + 17, y);
                    x += 22 + (int)g.MeasureString(labels[i], font).Width;
                }

                // Only safe-open mode adds the framed swatch for disable targets, using the same
                // colour as the frame in DrawObject.
                if (_safeOpenMode)
                {
                    x += 4;
                    using (Pen pen = new Pen(Color.FromArgb(255, 0, 210), 3f)) g.DrawRectangle(pen, x, y + 2, 12, 12);
                    using (Brush text = new SolidBrush(textColor)) g.DrawString("Disable targets", font, text, x + 17, y);
                }
            }
        }

        /// <summary>
        /// Draws a 50-unit world grid. It is skipped below scale 0.15, and again when lines would
        /// sit under 12 pixels apart, which makes the real cut-off scale 0.24. At scale 0.2, lines
        /// would be 10 pixels apart, so nothing is drawn.
        /// </summary>
        private void DrawGrid(Graphics g)
        {
            if (_scale < 0.15f) return;
            float world50 = 50f * _scale;
            if (world50 < 12f) return;
            PointF tl = ScreenToWorld(new Point(0, 0));
            PointF br = ScreenToWorld(new Point(ClientSize.Width, ClientSize.Height));
            // Starts from the multiple of 50 at or before the top-left corner, so lines stay
            // aligned to world multiples of 50 while panning.
            float x0 = (float)Math.Floor(tl.X / 50f) * 50f;
            float y0 = (float)Math.Floor(tl.Y / 50f) * 50f;
            using (Pen pen = new Pen(_safeOpenMode ? Color.FromArgb(82, 83, 88) : Color.FromArgb(195, 195, 195)))
            {
                for (float x = x0; x <= br.X; x += 50f)
                    g.DrawLine(pen, WorldToScreen(new PointF(x, tl.Y)), WorldToScreen(new PointF(x, br.Y)));
                for (float y = y0; y <= br.Y; y += 50f)
                    g.DrawLine(pen, WorldToScreen(new PointF(tl.X, y)), WorldToScreen(new PointF(br.X, y)));
            }
        }

        /// <summary>
        /// Each wire is a cubic Bezier with horizontal tangents at both ends. The control distance
        /// is 45% of the horizontal span, at least 20 pixels: endpoints at x=100 and x=300 give 90.
        /// </summary>
        private void DrawWires(Graphics g)
        {
            using (Pen pen = new Pen(_safeOpenMode ? Color.FromArgb(155, 155, 160) : Color.FromArgb(135, 135, 135)))
            {
                foreach (PreviewWire wire in _wires)
                {
                    PointF a = WorldToScreen(wire.A);
                    PointF b = WorldToScreen(wire.B);
                    // Coarse cull on the endpoints' box. See WireMayBeVisible.
                    if (!WireMayBeVisible(a, b)) continue;
                    float control = Math.Max(20f, Math.Abs(b.X - a.X) * 0.45f);
                    g.DrawBezier(pen, a, new PointF(a.X + control, a.Y), new PointF(b.X - control, b.Y), b);
                }
            }
        }

        /// <summary>
        /// Skips objects more than 100 pixels outside the client. Groups draw as outline plus
        /// label, scribbles as text, and sketches as strokes. Everything else is a filled box with
        /// an icon, text and safe-open frames.
        /// </summary>
        private void DrawObject(Graphics g, PreviewObject obj)
        {
            RectangleF r = WorldRectToScreen(obj.Bounds);
            RectangleF viewport = new RectangleF(-100, -100, ClientSize.Width + 200, ClientSize.Height + 200);
            if (!r.IntersectsWith(viewport)) return;
            bool selected = _selectedIds.Contains(obj.Id);

            if (obj.IsGroup)
            {
                using (Pen pen = new Pen(selected ? Color.FromArgb(100, 155, 45) : Color.FromArgb(145, 145, 145), selected ? 3f : 1.5f))
                    g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                // Group labels need at least 50×20 pixels on screen.
                if (r.Width > 50 && r.Height > 20)
                    DrawText(g, obj.Name, new RectangleF(r.X + 4, r.Y + 2, r.Width - 8, 20),
                        selected ? Color.FromArgb(75, 125, 35) : Color.FromArgb(80, 80, 80));
                return;
            }

            if (obj.IsScribble)
            {
                Color c = selected ? Color.FromArgb(75, 125, 35) : Color.FromArgb(65, 65, 65);
                // Scribble text is clipped to its screen box and omitted when that box is under
                // 12×8 pixels.
                if (r.Width >= 12 && r.Height >= 8)
                    using (Brush b = new SolidBrush(c)) g.DrawString(obj.Name, Font, b, r);
                if (selected)
                    using (Pen p = new Pen(Color.FromArgb(100, 155, 45), 2f)) g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
                return;
            }

            if (obj.Kind == PreviewObjectKind.Sketch && obj.Source is GH_Markup markup)
            {
                DrawMarkup(g, markup, selected);
                return;
            }

            // The fill and border by kind match the legend swatches.
            Color fill = obj.Kind == PreviewObjectKind.Cluster ? Color.FromArgb(203, 174, 132)
                       : obj.Kind == PreviewObjectKind.Script ? Color.FromArgb(226, 211, 237)
                       : obj.Kind == PreviewObjectKind.Panel ? Color.FromArgb(246, 225, 132)
                       : obj.Kind == PreviewObjectKind.NumberSlider ? Color.FromArgb(165, 205, 235)
                       : Color.FromArgb(245, 245, 245);
            Color border = obj.Kind == PreviewObjectKind.Cluster ? Color.FromArgb(130, 92, 55)
                         : obj.Kind == PreviewObjectKind.Script ? Color.FromArgb(125, 80, 155)
                         : obj.Kind == PreviewObjectKind.Panel ? Color.FromArgb(175, 145, 45)
                         : obj.Kind == PreviewObjectKind.NumberSlider ? Color.FromArgb(55, 115, 160)
                         : Color.FromArgb(105, 105, 105);

            // Locked objects override the kind colours. A selected locked object keeps the grey
            // fill and gets only the green border.
            if (obj.IsDisabled)
            {
                fill = Color.FromArgb(145, 145, 145);
                border = Color.FromArgb(75, 75, 75);
            }
            if (selected)
            {
                if (!obj.IsDisabled) fill = Color.FromArgb(198, 224, 151);
                border = Color.FromArgb(100, 155, 45);
            }

            Color textColor = obj.IsDisabled ? Color.FromArgb(235, 235, 235) : Color.FromArgb(45, 45, 45);

            using (Brush b = new SolidBrush(fill)) g.FillRectangle(b, r);
            using (Pen p = new Pen(border, selected ? 2f : 1f)) g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);

            float textLeft = r.X + 4f;
            float textWidth = Math.Max(1f, r.Width - 8f);
            // Icons appear only at scale 0.35 or more, on boxes of at least 64×22 pixels, and
            // never on panels or sliders, whose text layout uses the full width.
            if (_scale >= .35f && r.Width >= 64 && r.Height >= 22 &&
                obj.Kind != PreviewObjectKind.Panel && obj.Kind != PreviewObjectKind.NumberSlider)
            {
                Bitmap icon = GetObjectIcon(obj);
                if (icon != null)
                {
                    // The icon size is the box height minus 6, kept between 12 and 20. A 22-pixel
                    // box gives 16, a 30-pixel box gives 20. The text is then shifted right by the
                    // icon plus 4 pixels.
                    float iconSize = Math.Min(20f, Math.Max(12f, r.Height - 6f));
                    g.DrawImage(icon, new RectangleF(r.X + 4f, r.Y + (r.Height - iconSize) / 2f, iconSize, iconSize));
                    textLeft += iconSize + 4f;
                    textWidth = Math.Max(1f, r.Right - 4f - textLeft);
                }
            }
            // Below 40×16 pixels no text is drawn at all.
            if (r.Width >= 40 && r.Height >= 16)
            {
                if (obj.Kind == PreviewObjectKind.Panel)
                    DrawPanelText(g, obj.Name,
                        new RectangleF(r.X + 5, r.Y + 3, Math.Max(1, r.Width - 10), Math.Max(1, r.Height - 6)), textColor);
                else if (obj.Kind == PreviewObjectKind.NumberSlider)
                    DrawSliderText(g, obj.Name, new RectangleF(r.X + 4, r.Y + 1, Math.Max(1, r.Width - 8), Math.Max(1, r.Height - 2)), textColor);
                else
                    DrawText(g, obj.Name,
                        new RectangleF(textLeft, r.Y + 2, textWidth, Math.Max(1, r.Height - 4)), textColor);
            }

            // The disable-target frame sits 1 pixel outside the box. It needs the same conditions
            // as a toggle plus an actual mark, so a mark is never shown on a locked object.
            if (_safeOpenMode && !obj.IsDisabled &&
                obj.Source is IGH_ActiveObject && _heavyInfo.ContainsKey(obj.Id) &&
                _disableOnOpenIds.Contains(obj.Id))
            {
                using (Pen heavyPen = new Pen(Color.FromArgb(255, 0, 210), 4f))
                    g.DrawRectangle(heavyPen, r.X - 1, r.Y - 1, r.Width + 2, r.Height + 2);
            }

            // The highlight frame sits 5 pixels out, so it stays visible around a disable-target
            // frame on the same object.
            if (_safeOpenMode && !obj.IsDisabled && _safeOpenHighlightIds.Contains(obj.Id))
            {
                using (Pen highlightPen = new Pen(Color.FromArgb(255, 225, 0), 4f))
                    g.DrawRectangle(highlightPen, r.X - 5, r.Y - 5, r.Width + 10, r.Height + 10);
            }
        }

        /// <summary>
        /// Icons are shared by component type through the cache key. The Icon_24x24 property is
        /// read by reflection, and anything that is not a Bitmap, or throws, caches null.
        /// </summary>
        private Bitmap GetObjectIcon(PreviewObject obj)
        {
            if (obj?.Source == null) return null;
            Guid key = obj.Source.ComponentGuid != Guid.Empty ? obj.Source.ComponentGuid : obj.Id;
            if (_iconCache.TryGetValue(key, out Bitmap cached)) return cached;

            Bitmap icon = null;
            try
            {
                object value = obj.Source.GetType()
                    .GetProperty("Icon_24x24", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.GetValue(obj.Source);
                icon = value as Bitmap;
            }
            catch { }

            _iconCache[key] = icon;
            return icon;
        }

        /// <summary>
        /// Expects the "title\nvalues" form from GetDisplayName. With no value line, or a box under
        /// 14 pixels tall, it draws only the title through DrawText. Otherwise the title takes 52%
        /// of the height, and the values take the rest with a 1-pixel overlap in a smaller font.
        /// </summary>
        private void DrawSliderText(Graphics g, string text, RectangleF rect, Color color)
        {
            if (string.IsNullOrEmpty(text)) return;
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            if (lines.Length < 2 || rect.Height < 14)
            {
                DrawText(g, lines[0], rect, color);
                return;
            }

            float titleH = rect.Height * .52f;
            using (Brush b = new SolidBrush(color))
            using (StringFormat f = new StringFormat
            { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoClip })
            {
                // The title font is 90% of the control font, at least 6.5 points. The values font
                // below is 75%, at least 6 points.
                using (Font titleFont = new Font(Font.FontFamily, Math.Max(6.5f, Font.Size * .9f)))
                    g.DrawString(lines[0], titleFont, b, new RectangleF(rect.X, rect.Y, rect.Width, titleH), f);
                using (Font valueFont = new Font(Font.FontFamily, Math.Max(6.0f, Font.Size * .75f)))
                    g.DrawString(lines[1], valueFont, b, new RectangleF(rect.X, rect.Y + titleH - 1, rect.Width, rect.Height - titleH + 1), f);
            }
        }

        /// <summary>
        /// Panel text is anchored top-left and, unlike DrawText, clipped to the box with an
        /// ellipsis, so the multi-line preview reads like the panel.
        /// </summary>
        private void DrawPanelText(Graphics g, string text, RectangleF rect, Color color)
        {
            if (string.IsNullOrEmpty(text)) return;
            using (Brush b = new SolidBrush(color))
            using (StringFormat f = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.EllipsisCharacter })
                g.DrawString(text, Font, b, rect, f);
        }

        /// <summary>
        /// Finds the snapshot by reference to learn the pivot choice TryGetMarkupBounds made, so
        /// strokes land where the bounds used for hit testing say. Any exception falls back to
        /// outlining the attribute bounds.
        /// </summary>
        private void DrawMarkup(Graphics g, GH_Markup markup, bool selected)
        {
            try
            {
                PreviewObject preview = _objects.FirstOrDefault(x => ReferenceEquals(x.Source, markup));
                PointF pivot = markup.Attributes?.Pivot ?? PointF.Empty;
                bool pivotRelative = preview != null ? preview.MarkupUsesPivot : false;

                Color markupColour = Color.FromArgb(70, 70, 70);
                float sourceWidth = 2f;
                // Only GH_MarkupAttributes carry stroke colour and width. Otherwise dark grey at
                // width 2 is used.
                if (markup.Attributes is GH_MarkupAttributes markupAttributes)
                {
                    markupColour = markupAttributes.Properties.Colour;
                    sourceWidth = Math.Max(1f, markupAttributes.Properties.Width);
                }

                // Stroke width follows zoom, clamped to 1 to 12 pixels: width 2 at scale 0.25
                // gives 0.5, which is raised to 1.
                float width = Math.Max(1f, Math.Min(12f, sourceWidth * _scale));
                using (Pen pen = new Pen(selected ? Color.FromArgb(100, 155, 45) : markupColour, width))
                {
                    foreach (Polyline mark in markup.Marks)
                    {
                        // Graphics.DrawLines needs at least two points, so empty or one-point
                        // strokes are skipped.
                        if (mark == null || mark.Count < 2) continue;
                        PointF[] points = new PointF[mark.Count];
                        for (int i = 0; i < mark.Count; i++)
                        {
                            float worldX = (float)mark[i].X + (pivotRelative ? pivot.X : 0f);
                            float worldY = (float)mark[i].Y + (pivotRelative ? pivot.Y : 0f);
                            points[i] = WorldToScreen(new PointF(worldX, worldY));
                        }
                        g.DrawLines(pen, points);
                    }
                }
            }
            catch
            {
                RectangleF r = WorldRectToScreen(markup.Attributes.Bounds);
                using (Pen p = new Pen(selected ? Color.FromArgb(100, 155, 45) : Color.FromArgb(80, 80, 80), selected ? 2f : 1f))
                    g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
            }
        }

        /// <summary>
        /// Stroke points may be stored absolute or relative to the pivot. Both readings are built,
        /// and the one whose centre lies nearer the attribute bounds' centre wins; ties keep the
        /// absolute reading. Without points, or on any exception, it returns false and the
        /// attribute bounds stay in use.
        /// </summary>
        private static bool TryGetMarkupBounds(GH_Markup markup, out RectangleF bounds, out bool usePivot)
        {
            bounds = RectangleF.Empty;
            usePivot = false;

            try
            {
                var points = new List<PointF>();
                foreach (Polyline mark in markup.Marks)
                    if (mark != null)
                        foreach (Point3d p in mark)
                            points.Add(new PointF((float)p.X, (float)p.Y));

                if (points.Count == 0) return false;

                RectangleF rawBounds = BoundsOf(points);
                PointF pivot = markup.Attributes?.Pivot ?? PointF.Empty;
                RectangleF pivotBounds = new RectangleF(
                    rawBounds.X + pivot.X,
                    rawBounds.Y + pivot.Y,
                    rawBounds.Width,
                    rawBounds.Height);

                // Use whichever interpretation lands closer to Attributes.Bounds.
                float rawScore = CenterDistanceSquared(rawBounds, markup.Attributes?.Bounds ?? RectangleF.Empty);
                // When the attribute bounds are empty, both scores are 0, so the raw reading is
                // chosen.
                float pivotScore = CenterDistanceSquared(pivotBounds, markup.Attributes?.Bounds ?? RectangleF.Empty);
                usePivot = pivotScore < rawScore;
                bounds = usePivot ? pivotBounds : rawBounds;

                // Width and height are raised to at least 1 unit, so a perfectly straight stroke
                // still contains points for FindHitObject.
                if (bounds.Width < 1f) bounds.Width = 1f;
                if (bounds.Height < 1f) bounds.Height = 1f;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Callers must pass at least one point, since Min and Max throw on an empty list.
        /// </summary>
        private static RectangleF BoundsOf(List<PointF> points)
        {
            float left = points.Min(p => p.X);
            float top = points.Min(p => p.Y);
            float right = points.Max(p => p.X);
            float bottom = points.Max(p => p.Y);
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Returns 0 for an empty reference rectangle, so neither reading wins on distance.
        /// </summary>
        private static float CenterDistanceSquared(RectangleF a, RectangleF b)
        {
            if (b.IsEmpty) return 0f;
            float dx = (a.Left + a.Width / 2f) - (b.Left + b.Width / 2f);
            float dy = (a.Top + a.Height / 2f) - (b.Top + b.Height / 2f);
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Centred single-box text with ellipsis trimming. NoClip lets glyphs run past the box edge
        /// instead of being cut.
        /// </summary>
        private void DrawText(Graphics g, string text, RectangleF rect, Color color)
        {
            if (string.IsNullOrEmpty(text)) return;
            using (Brush b = new SolidBrush(color))
            using (StringFormat f = new StringFormat
            { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoClip })
                g.DrawString(text, Font, b, rect, f);
        }

        /// <summary>
        /// In safe-open mode double-clicks open nothing; a left one only sets the suppress flag.
        /// Otherwise a left double-click on a script opens its code, and on a cluster previews its
        /// contents, both as modal dialogs.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (_safeOpenMode)
            {
                if (e.Button == MouseButtons.Left)
                    _suppressNextSafeMouseUp = true;
                return;
            }

            if (e.Button != MouseButtons.Left) return;

            // Uses the same smallest-box hit rule as clicks, so an object inside a group is
            // reached rather than the group.
            PreviewObject hit = FindHitObject(ScreenToWorld(e.Location));
            if (hit?.Source == null) return;

            if (hit.Kind == PreviewObjectKind.Script)
            {
                using (ScriptCodeWindow window = new ScriptCodeWindow(hit.Source, hit.Name))
                    window.ShowDialog(FindForm());
            }
            else if (hit.Kind == PreviewObjectKind.Cluster && hit.Source is GH_Cluster cluster)
            {
                PreviewCluster(cluster);
            }
        }

        /// <summary>
        /// Reads the cluster's inner document and shows it in a nested preview. The title prefers a
        /// nickname other than "Cluster", then the name, then "Cluster". Errors are shown in a
        /// message box and not allowed out of the mouse handler.
        /// </summary>
        private void PreviewCluster(GH_Cluster cluster)
        {
            try
            {
                var clusterDocument = cluster?.Document("");
                if (clusterDocument == null)
                {
                    MessageBox.Show("Cluster contents could not be read.",
                        "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                string rawNick = cluster.NickName?.Trim();
                string rawName = cluster.Name?.Trim();
                string title = !string.IsNullOrWhiteSpace(rawNick) &&
                               !string.Equals(rawNick, "Cluster", StringComparison.OrdinalIgnoreCase)
                               ? rawNick
                               : !string.IsNullOrWhiteSpace(rawName)
                                   ? rawName
                                   : "Cluster";
                using (ClusterPreviewWindow window = new ClusterPreviewWindow(clusterDocument, title))
                    window.ShowDialog(FindForm());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Periscope",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Hides the hover first and takes focus, so the wheel and keys reach this control. Capture
        /// keeps move and up events coming when the pointer leaves the control. The right button
        /// only arms a pan, the middle button pans at once, and the left button always starts a
        /// rubber band that the release later treats as a click or a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _hover.Hide();
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Right)
            {
                _rightPending = true;
                _panLast = _rightDown = e.Location;
                Capture = true;
            }
            else if (e.Button == MouseButtons.Middle)
            {
                _panning = true;
                _panLast = e.Location;
                Cursor = Cursors.Hand;
                Capture = true;
            }
            else if (e.Button == MouseButtons.Left)
            {
                _selecting = true;
                _selectCurrent = _selectStart = e.Location;
                Capture = true;
                Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Once the right button moves 4 pixels on either axis it becomes a pan. _panLast is
            // reset here, so the first few pixels of movement are not applied as a jump.
            if (_rightPending && (Math.Abs(e.X - _rightDown.X) >= 4 || Math.Abs(e.Y - _rightDown.Y) >= 4))
            {
                _rightPending = false;
                _panning = true;
                _panLast = e.Location;
                Cursor = Cursors.Hand;
            }

            if (_panning)
            {
                _hover.Hide();
                // Panning moves the offsets by the raw pixel delta, so the content follows the
                // pointer one-to-one at any scale.
                _offsetX += e.X - _panLast.X;
                _offsetY += e.Y - _panLast.Y;
                _panLast = e.Location;
                Invalidate();
                return;
            }
            if (_selecting)
            {
                _hover.Hide();
                _selectCurrent = e.Location;
                Invalidate();
                return;
            }

            // With no drag active, hover text is refreshed. Safe-open mode substitutes
            // heavy-component details where they apply.
            PointF world = ScreenToWorld(e.Location);
            _hover.Track(e.Location, _safeOpenMode
                ? GetSafeOpenHover(world)
                : HoverPreviewBuilder.FindObjectSummary(_document, world));
        }

        /// <summary>
        /// Checks run in order: a pending right click opens the menu, then any active pan ends on
        /// any button, then only a left release finishes a rubber band.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && _rightPending)
            {
                _rightPending = false;
                Capture = false;
                PreviewMenu?.Show(this, e.Location);
                return;
            }
            if (_panning)
            {
                _panning = false;
                Cursor = Cursors.Default;
                Capture = false;
                return;
            }
            if (!_selecting || e.Button != MouseButtons.Left) return;
            _selecting = false;
            _selectCurrent = e.Location;
            Capture = false;

            // Movement under 4 pixels on both axes counts as a click, anything more as a
            // rectangle.
            int dx = Math.Abs(_selectCurrent.X - _selectStart.X);
            int dy = Math.Abs(_selectCurrent.Y - _selectStart.Y);
            if (_safeOpenMode)
            {
                // Consumes the flag set by a safe-open double-click and repaints to clear the
                // rubber band without toggling.
                if (_suppressNextSafeMouseUp)
                {
                    _suppressNextSafeMouseUp = false;
                    Invalidate();
                    return;
                }
                if (dx < 4 && dy < 4)
                    ToggleDisableOnOpen(e.Location);
                else
                    ToggleDisableOnOpenRectangle(NormalizeRectangle(_selectStart, _selectCurrent));
                Invalidate();
                return;
            }

            // Ctrl or Shift makes the click or rectangle add to, or toggle within, the current
            // selection.
            bool additive = (ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
            if (dx < 4 && dy < 4)
                SelectByClick(e.Location, additive);
            else
                SelectByRectangle(NormalizeRectangle(_selectStart, _selectCurrent), additive);
            Invalidate();
        }

        /// <summary>
        /// Zooms by 15% per notch around the cursor. The world point under the pointer is captured
        /// first and the offsets are solved so it stays there. At scale 1, zero offset and cursor
        /// (200, 100), the new scale is 1.15 and offsetX = 200 − 230 = −30, so 200×1.15 − 30 = 200.
        /// The limits are 0.01 to 8, wider than FitAll's.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            _hover.Hide();
            base.OnMouseWheel(e);
            PointF before = ScreenToWorld(e.Location);
            _scale = Clamp(_scale * (e.Delta > 0 ? 1.15f : 1f / 1.15f), 0.01f, 8f);
            _offsetX = e.X - before.X * _scale;
            _offsetY = e.Y - before.Y * _scale;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _hover.Hide();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The control owns the hover service created in the constructor and disposes it with
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _hover?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only unlocked active objects found by the heavy analysis can be marked. Clicks elsewhere
        /// change nothing and raise no event.
        /// </summary>
        private void ToggleDisableOnOpen(Point screenPoint)
        {
            PreviewObject hit = FindHitObject(ScreenToWorld(screenPoint));
            if (hit == null || hit.IsDisabled || !(hit.Source is IGH_ActiveObject) || !_heavyInfo.ContainsKey(hit.Id))
                return;

            if (_disableOnOpenIds.Contains(hit.Id)) _disableOnOpenIds.Remove(hit.Id);
            else _disableOnOpenIds.Add(hit.Id);
            DisableOnOpenChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// All candidates touching the rectangle change together. If any of them is unmarked, all
        /// become marked; only when every one is already marked are they all unmarked. A drag over
        /// one marked and two unmarked objects marks all three.
        /// </summary>
        private void ToggleDisableOnOpenRectangle(Rectangle screenRect)
        {
            PointF a = ScreenToWorld(new Point(screenRect.Left, screenRect.Top));
            PointF b = ScreenToWorld(new Point(screenRect.Right, screenRect.Bottom));
            RectangleF world = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
            List<PreviewObject> targets = _objects
                .Where(x => !x.IsDisabled && x.Source is IGH_ActiveObject && _heavyInfo.ContainsKey(x.Id) && x.Bounds.IntersectsWith(world))
                .ToList();
            if (targets.Count == 0) return;

            bool enableAll = !targets.All(x => _disableOnOpenIds.Contains(x.Id));
            foreach (PreviewObject item in targets)
            {
                if (enableAll) _disableOnOpenIds.Add(item.Id); else _disableOnOpenIds.Remove(item.Id);
            }
            DisableOnOpenChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing outside safe-open mode or for null ids, and silently skips ids that fail
        /// the candidate test. Otherwise DisableOnOpenChanged is raised even if no id changed.
        /// </summary>
        public void SetDisableOnOpen(IEnumerable<Guid> ids, bool disabled)
        {
            if (!_safeOpenMode || ids == null) return;
            HashSet<Guid> valid = new HashSet<Guid>(
                _objects.Where(x => !x.IsDisabled && x.Source is IGH_ActiveObject && _heavyInfo.ContainsKey(x.Id)).Select(x => x.Id));
            foreach (Guid id in ids)
            {
                if (!valid.Contains(id)) continue;
                if (disabled) _disableOnOpenIds.Add(id); else _disableOnOpenIds.Remove(id);
            }
            DisableOnOpenChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        /// <summary>
        /// Replaces the highlight set with the valid candidates and repaints. No event is raised,
        /// and null ids simply clear it.
        /// </summary>
        public void SetSafeOpenHighlight(IEnumerable<Guid> ids)
        {
            if (!_safeOpenMode) return;
            _safeOpenHighlightIds.Clear();
            if (ids != null)
            {
                HashSet<Guid> valid = new HashSet<Guid>(
                    _objects.Where(x => !x.IsDisabled && x.Source is IGH_ActiveObject && _heavyInfo.ContainsKey(x.Id)).Select(x => x.Id));
                foreach (Guid id in ids)
                    if (valid.Contains(id)) _safeOpenHighlightIds.Add(id);
            }
            Invalidate();
        }

        /// <summary>
        /// Falls back to the general object summary unless the point hits an unlocked active object
        /// that has heavy info. In that case it lists the name, nickname, component type and each
        /// input and output with type and access.
        /// </summary>
        private HoverPreviewInfo GetSafeOpenHover(PointF world)
        {
            PreviewObject hit = FindHitObject(world);
            IGH_DocumentObject obj = hit?.Source;
            HeavyComponentInfo info;
            if (obj == null || hit.IsDisabled || !(obj is IGH_ActiveObject) || !_heavyInfo.TryGetValue(hit.Id, out info))
                return HoverPreviewBuilder.FindObjectSummary(_document, world);

            StringBuilder text = new StringBuilder();
            string name = !string.IsNullOrWhiteSpace(obj.Name) ? obj.Name : obj.GetType().Name;
            string nick = obj.NickName ?? "";
            text.Append(name);
            // The nickname is added in brackets only when it differs from the name ignoring case.
            if (!string.IsNullOrWhiteSpace(nick) && !string.Equals(nick, name, StringComparison.OrdinalIgnoreCase))
                text.Append("  [").Append(nick).Append(']');
            text.AppendLine().Append("Component Type: ").Append(info.ComponentType);

            if (obj is IGH_Component component)
            {
                text.AppendLine().AppendLine().Append("INPUTS");
                text.AppendLine().AppendLine("────────────────────────");
                if (component.Params.Input.Count == 0) text.AppendLine().Append("(none)");
                else foreach (IGH_Param param in component.Params.Input) AppendSafeParamInfo(text, param);
                text.AppendLine().AppendLine().Append("OUTPUTS");
                text.AppendLine().AppendLine("────────────────────────");
                if (component.Params.Output.Count == 0) text.AppendLine().Append("(none)");
                else foreach (IGH_Param param in component.Params.Output) AppendSafeParamInfo(text, param);
            }
            else if (obj is IGH_Param singleParam)
            {
                text.AppendLine().AppendLine().Append("PARAMETER");
                text.AppendLine().AppendLine("────────────────────────");
                AppendSafeParamInfo(text, singleParam);
            }

            // The trailing newline from the last param line is trimmed.
            return new HoverPreviewInfo { Key = "H:" + hit.Id, Text = text.ToString().TrimEnd() };
        }

        /// <summary>
        /// Writes one line per param as "• Name [nick]   Type   Access", for example "• Radius [R]
        /// Number   Item".
        /// </summary>
        private static void AppendSafeParamInfo(StringBuilder text, IGH_Param param)
        {
            if (param == null) return;
            string name = !string.IsNullOrWhiteSpace(param.Name) ? param.Name : "Parameter";
            string nick = param.NickName ?? "";
            string type = GetSafeParamType(param);
            text.Append("• ").Append(name);
            if (!string.IsNullOrWhiteSpace(nick) && !string.Equals(nick, name, StringComparison.OrdinalIgnoreCase))
                text.Append(" [").Append(nick).Append(']');
            if (!string.IsNullOrWhiteSpace(type)) text.Append("   ").Append(type);
            text.Append("   ").Append(GetAccessText(param.Access)).AppendLine();
        }

        private static string GetSafeParamType(IGH_Param param)
        {
            if (param == null) return null;
            string type = param.GetType().Name;
            // Drops a leading "Param_", so a type named Param_Number shows as "Number".
            if (type.StartsWith("Param_", StringComparison.OrdinalIgnoreCase)) type = type.Substring(6);
            return type;
        }

        /// <summary>
        /// Any access value other than list or tree is shown as "Item".
        /// </summary>
        private static string GetAccessText(GH_ParamAccess access)
        {
            switch (access)
            {
                case GH_ParamAccess.item: return "Item";
                case GH_ParamAccess.list: return "List";
                case GH_ParamAccess.tree: return "Tree";
                default: return "Item";
            }
        }

        /// <summary>
        /// Without modifiers a click clears first, so clicking empty space clears the selection.
        /// Hitting a group edge selects its members rather than the group itself. With a modifier,
        /// a group whose members are all selected is deselected, and a single object is toggled.
        /// SelectionChanged is raised on every click.
        /// </summary>
        private void SelectByClick(Point screenPoint, bool additive)
        {
            PreviewObject hit = FindHitObject(ScreenToWorld(screenPoint));
            if (!additive) _selectedIds.Clear();
            if (hit != null)
            {
                if (hit.IsGroup && hit.Source is GH_Group group)
                {
                    HashSet<Guid> ids = GetGroupObjectIds(group);
                    // When the group reports no members, the non-group objects whose boxes lie
                    // fully inside the group's box are used instead.
                    if (ids.Count == 0)
                    {
                        foreach (PreviewObject obj in _objects)
                            if (!obj.IsGroup && hit.Bounds.Contains(obj.Bounds))
                                ids.Add(obj.Id);
                    }

                    // An empty id set never counts as all selected, so it falls into the add
                    // branch, which adds nothing.
                    bool allSelected = ids.Count > 0 && ids.All(id => _selectedIds.Contains(id));
                    if (additive && allSelected)
                    {
                        foreach (Guid id in ids) _selectedIds.Remove(id);
                    }
                    else
                    {
                        foreach (Guid id in ids) _selectedIds.Add(id);
                    }
                }
                else if (additive && _selectedIds.Contains(hit.Id)) _selectedIds.Remove(hit.Id);
                else _selectedIds.Add(hit.Id);
            }
            RaiseSelectionChanged();
        }

        /// <summary>
        /// Reads ObjectIDs by reflection and keeps only Guid items. A missing property or any
        /// exception gives an empty set, which triggers the containment fallback above.
        /// </summary>
        private static HashSet<Guid> GetGroupObjectIds(GH_Group group)
        {
            var ids = new HashSet<Guid>();
            if (group == null) return ids;
            try
            {
                PropertyInfo prop = group.GetType().GetProperty("ObjectIDs",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object value = prop?.GetValue(group);
                if (value is System.Collections.IEnumerable enumerable)
                {
                    foreach (object item in enumerable)
                        if (item is Guid id) ids.Add(id);
                }
            }
            catch { }
            return ids;
        }

        /// <summary>
        /// Of all boxes containing the point, the smallest area wins, so small objects on top of
        /// larger ones are reachable. Ties keep the earlier object. A group counts only within 7
        /// screen pixels of its edge: at scale 0.5 that is 14 world units, so clicks deep inside a
        /// group reach what it contains.
        /// </summary>
        private PreviewObject FindHitObject(PointF world)
        {
            PreviewObject result = null;
            float best = float.MaxValue;
            foreach (PreviewObject obj in _objects)
            {
                RectangleF r = obj.Bounds;
                if (!r.Contains(world)) continue;
                if (obj.IsGroup)
                {
                    float marginWorld = 7f / Math.Max(_scale, .01f);
                    bool nearEdge = Math.Abs(world.X - r.Left) <= marginWorld || Math.Abs(world.X - r.Right) <= marginWorld ||
                                    Math.Abs(world.Y - r.Top) <= marginWorld || Math.Abs(world.Y - r.Bottom) <= marginWorld;
                    if (!nearEdge) continue;
                }
                // Area is floored at 1 so degenerate boxes still compare sensibly.
                float area = Math.Max(1f, r.Width * r.Height);
                if (area < best)
                {
                    result = obj;
                    best = area;
                }
            }
            return result;
        }

        /// <summary>
        /// Selects on any overlap, not full containment, and includes groups, scribbles and
        /// sketches. Without a modifier the selection is replaced; with one it is only added to.
        /// </summary>
        private void SelectByRectangle(Rectangle screenRect, bool additive)
        {
            PointF a = ScreenToWorld(new Point(screenRect.Left, screenRect.Top));
            PointF b = ScreenToWorld(new Point(screenRect.Right, screenRect.Bottom));
            RectangleF world = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
            if (!additive) _selectedIds.Clear();
            foreach (PreviewObject obj in _objects)
                if (obj.Bounds.IntersectsWith(world)) _selectedIds.Add(obj.Id);
            RaiseSelectionChanged();
        }

        /// <summary>
        /// WorldToScreen and ScreenToWorld are exact inverses for the current transform. Every
        /// drawing and hit-testing path goes through them.
        /// </summary>
        private PointF WorldToScreen(PointF p) => new PointF(p.X * _scale + _offsetX, p.Y * _scale + _offsetY);
        private PointF ScreenToWorld(Point p) => new PointF((p.X - _offsetX) / _scale, (p.Y - _offsetY) / _scale);
        /// <summary>
        /// Min and max keep left above right and top above bottom after the transform.
        /// </summary>
        private RectangleF WorldRectToScreen(RectangleF r)
        {
            PointF a = WorldToScreen(new PointF(r.Left, r.Top));
            PointF b = WorldToScreen(new PointF(r.Right, r.Bottom));
            return RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }
        /// <summary>
        /// Keeps a wire when the box around its two endpoints comes within 100 pixels of the client
        /// area.
        /// </summary>
        private bool WireMayBeVisible(PointF a, PointF b)
        {
            float left = Math.Min(a.X, b.X), right = Math.Max(a.X, b.X);
            float top = Math.Min(a.Y, b.Y), bottom = Math.Max(a.Y, b.Y);
            return right >= -100 && bottom >= -100 && left <= ClientSize.Width + 100 && top <= ClientSize.Height + 100;
        }
        private static Rectangle NormalizeRectangle(Point a, Point b) => Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        /// <summary>
        /// Returns min below the range, max above it, and the value otherwise.
        /// </summary>
        private static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        /// <summary>
        /// Snapshot of one document object. Bounds are world coordinates; for markup they are
        /// stroke bounds, and MarkupUsesPivot tells DrawMarkup to offset stroke points by the
        /// pivot. Source is kept for drawing, searching, icons and dialogs.
        /// </summary>
        private sealed class PreviewObject
        {
            public Guid Id;
            public RectangleF Bounds;
            public string Name;
            public bool IsGroup;
            public bool IsScribble;
            public bool IsDisabled;
            public PreviewObjectKind Kind;
            public IGH_DocumentObject Source;
            public bool MarkupUsesPivot;
        }

        /// <summary>
        /// One wire from a source param's pivot (A) to a target param's pivot (B), in world
        /// coordinates.
        /// </summary>
        private struct PreviewWire
        {
            public PointF A;
            public PointF B;
        }
    }
}
