/*
 * Builds hover tooltips and object summaries for a Grasshopper document, and hosts them in a
 * canvas subclass that replaces the default mouse handling with its own selection, panning,
 * zooming, double-click and context-menu logic. The canvas turns each screen position into world
 * coordinates through its viewport, then asks the builder for a preview at that point. Parameter
 * terminals take priority over whole objects. When several objects overlap, the one with the
 * smallest bounds area wins. Each preview carries a key prefixed by its kind, so a parameter, a
 * brief object preview and a detailed object summary of the same item never share a key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Periscope
{
    internal static class HoverPreviewBuilder
    {
        /// <summary>
        /// Returns a terminal hit if one exists; otherwise it returns the smallest-area previewable
        /// object whose bounds contain the point. Any exception becomes null, so a half-loaded
        /// document yields no preview instead of an error.
        /// </summary>
        public static HoverPreviewInfo Find(GH_Document document, PointF world, float terminalRadius)
        {
            if (document == null) return null;
            try
            {
                // The radius is clamped to at least one world unit, so very high zoom levels still
                // leave a usable hit zone around each pivot.
                HoverPreviewInfo terminal = FindTerminal(document, world, Math.Max(1f, terminalRadius));
                if (terminal != null) return terminal;

                // OrderBy is stable, so objects with equal area keep document order and the first
                // one listed wins. Areas below 1 are raised to 1 and therefore tie.
                IGH_DocumentObject obj = document.Objects
                    .Where(x => x != null && x.Attributes != null && IsValidBounds(x.Attributes.Bounds) && x.Attributes.Bounds.Contains(world) && IsPreviewable(x))
                    .OrderBy(x => Math.Max(1f, x.Attributes.Bounds.Width * x.Attributes.Bounds.Height))
                    .FirstOrDefault();
                return obj == null ? null : BuildObject(obj);
            }
            catch { return null; }
        }

        /// <summary>
        /// Uses the same smallest-containing-object rule as Find but skips terminals entirely and
        /// returns the multi-line detailed summary.
        /// </summary>
        public static HoverPreviewInfo FindObjectSummary(GH_Document document, PointF world)
        {
            if (document == null) return null;
            try
            {
                IGH_DocumentObject obj = document.Objects
                    .Where(x => x != null && x.Attributes != null && IsValidBounds(x.Attributes.Bounds) && x.Attributes.Bounds.Contains(world) && IsPreviewable(x))
                    .OrderBy(x => Math.Max(1f, x.Attributes.Bounds.Width * x.Attributes.Bounds.Height))
                    .FirstOrDefault();
                return obj == null ? null : BuildObjectDetailed(obj);
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns the first hit in document order rather than the nearest one. Within each
        /// component, inputs are checked before outputs.
        /// </summary>
        private static HoverPreviewInfo FindTerminal(GH_Document document, PointF world, float radius)
        {
            foreach (IGH_DocumentObject obj in document.Objects)
            {
                IGH_Component component = obj as IGH_Component;
                if (component != null)
                {
                    HoverPreviewInfo input = FindParam(component.Params.Input, "Input", world, radius);
                    if (input != null) return input;
                    HoverPreviewInfo output = FindParam(component.Params.Output, "Output", world, radius);
                    if (output != null) return output;
                }
                else
                {
                    IGH_Param param = obj as IGH_Param;
                    if (param != null)
                    {
                        HoverPreviewInfo direct = BuildParamIfHit(param, "Parameter", world, radius);
                        if (direct != null) return direct;
                    }
                }
            }
            return null;
        }

        private static HoverPreviewInfo FindParam(IEnumerable<IGH_Param> parameters, string direction, PointF world, float radius)
        {
            if (parameters == null) return null;
            foreach (IGH_Param param in parameters)
            {
                HoverPreviewInfo hit = BuildParamIfHit(param, direction, world, radius);
                if (hit != null) return hit;
            }
            return null;
        }

        /// <summary>
        /// A parameter counts as hit when the point lies inside its bounds or within the radius of
        /// its pivot. For example, with radius 4, a pivot at (10,10) and a point at (13,12): 3²+2²
        /// = 13 ≤ 16, so it is a hit.
        /// </summary>
        private static HoverPreviewInfo BuildParamIfHit(IGH_Param param, string direction, PointF world, float radius)
        {
            if (param == null || param.Attributes == null) return null;
            RectangleF b = param.Attributes.Bounds;
            PointF p = param.Attributes.Pivot;
            float dx = p.X - world.X, dy = p.Y - world.Y;
            // Squared distances are compared so that no square root is needed.
            bool hit = (IsValidBounds(b) && b.Contains(world)) || ((dx * dx + dy * dy) <= radius * radius);
            if (!hit) return null;
            string name = DisplayName(param);
            // TypeName and Description are read by reflection, so a parameter that lacks either
            // property simply omits that line.
            string typeName = GetPropertyText(param, "TypeName");
            string description = GetPropertyText(param, "Description");
            StringBuilder text = new StringBuilder();
            text.Append(direction).Append(": ").Append(name);
            if (!string.IsNullOrWhiteSpace(typeName)) text.AppendLine().Append("Type: ").Append(typeName);
            text.AppendLine().Append("Access: ").Append(param.Access);
            if (!string.IsNullOrWhiteSpace(description)) text.AppendLine().Append(description.Trim());
            // The direction is part of the key, so the same parameter reached as an input and as a
            // standalone parameter gives distinct keys.
            return new HoverPreviewInfo { Key = "P:" + param.InstanceGuid + ":" + direction, Text = text.ToString() };
        }

        private static HoverPreviewInfo BuildObject(IGH_DocumentObject obj)
        {
            string name = DisplayName(obj);
            string description = GetPropertyText(obj, "Description");
            StringBuilder text = new StringBuilder();
            text.Append(name);
            // Shows the runtime class name, not a user-facing label.
            text.AppendLine().Append("Type: ").Append(obj.GetType().Name);
            IGH_Component c = obj as IGH_Component;
            if (c != null) text.AppendLine().Append("Inputs: ").Append(c.Params.Input.Count).Append("   Outputs: ").Append(c.Params.Output.Count);
            if (!string.IsNullOrWhiteSpace(description)) text.AppendLine().Append(description.Trim());
            return new HoverPreviewInfo { Key = "O:" + obj.InstanceGuid, Text = text.ToString() };
        }

        /// <summary>
        /// Produces a header, then a numbered INPUTS and OUTPUTS listing for components.
        /// Non-components get only the header lines.
        /// </summary>
        private static HoverPreviewInfo BuildObjectDetailed(IGH_DocumentObject obj)
        {
            // Falls back to the runtime type name when Name is blank, and to "Object" when obj
            // itself is null.
            string name = string.IsNullOrWhiteSpace(obj?.Name) ? (obj?.GetType().Name ?? "Object") : obj.Name;
            string nick = obj?.NickName ?? "";
            string description = GetPropertyText(obj, "Description");
            StringBuilder text = new StringBuilder();
            text.Append(name);
            // The nickname is shown in brackets only when it adds something, meaning it is
            // non-blank and not a case-insensitive repeat of the name.
            if (!string.IsNullOrWhiteSpace(nick) && !string.Equals(nick, name, StringComparison.OrdinalIgnoreCase)) text.Append("  [").Append(nick).Append(']');
            text.AppendLine().Append("Type: ").Append(obj.GetType().Name);
            if (!string.IsNullOrWhiteSpace(description)) text.AppendLine().Append(description.Trim());

            IGH_Component c = obj as IGH_Component;
            if (c != null)
            {
                text.AppendLine()
                    .AppendLine()
                    .AppendLine("──────────────── INPUTS ────────────────");
                // An empty side gets "(none)" so that both section headings always have content
                // below them.
                if (c.Params.Input.Count == 0) text.Append("(none)");
                else for (int i = 0; i < c.Params.Input.Count; i++) AppendParamSummary(text, c.Params.Input[i], i + 1);

                text.AppendLine()
                    .AppendLine()
                    .AppendLine("──────────────── OUTPUTS ───────────────");
                if (c.Params.Output.Count == 0) text.Append("(none)");
                else for (int i = 0; i < c.Params.Output.Count; i++) AppendParamSummary(text, c.Params.Output[i], i + 1);
            }

            // TrimEnd removes the line break left by the last parameter line, so the text ends on
            // content.
            return new HoverPreviewInfo { Key = "OD:" + obj.InstanceGuid, Text = text.ToString().TrimEnd() };
        }

        /// <summary>
        /// Writes one line such as "1. Radius  [R]  —  Number  —  item". Callers pass i + 1, so
        /// index is always at least 1 and the trailing line break is always added.
        /// </summary>
        private static void AppendParamSummary(StringBuilder text, IGH_Param param, int index)
        {
            if (param == null) return;
            string name = !string.IsNullOrWhiteSpace(param.Name) ? param.Name : "Parameter";
            string nick = param.NickName ?? "";
            string typeName = GetPropertyText(param, "TypeName");
            text.Append(index).Append(". ").Append(name);
            if (!string.IsNullOrWhiteSpace(nick) && !string.Equals(nick, name, StringComparison.OrdinalIgnoreCase)) text.Append("  [").Append(nick).Append(']');
            if (!string.IsNullOrWhiteSpace(typeName)) text.Append("  —  ").Append(typeName);
            text.Append("  —  ").Append(param.Access);
            if (index > 0) text.AppendLine();
        }

        /// <summary>
        /// Combines name and nickname. For example, Name "Addition" with NickName "A" gives
        /// "Addition (A)", while a nickname of "addition" is dropped because the comparison ignores
        /// case.
        /// </summary>
        private static string DisplayName(IGH_DocumentObject obj)
        {
            string name = string.IsNullOrWhiteSpace(obj?.Name) ? (obj?.GetType().Name ?? "Object") : obj.Name;
            string nick = obj?.NickName ?? "";
            return string.IsNullOrWhiteSpace(nick) || string.Equals(nick, name, StringComparison.OrdinalIgnoreCase) ? name : name + " (" + nick + ")";
        }

        private static string DisplayName(IGH_Param param)
        {
            string name = !string.IsNullOrWhiteSpace(param?.Name) ? param.Name : "Parameter";
            string nick = param?.NickName ?? "";
            return string.IsNullOrWhiteSpace(nick) || string.Equals(nick, name, StringComparison.OrdinalIgnoreCase) ? name : name + " (" + nick + ")";
        }

        /// <summary>
        /// Looks up a public or non-public instance property by name and returns its ToString. A
        /// missing property, a null value or any reflection failure, such as an ambiguous match,
        /// yields null.
        /// </summary>
        private static string GetPropertyText(object target, string name)
        {
            if (target == null) return null;
            try
            {
                var p = target.GetType().GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                return p?.GetValue(target)?.ToString();
            }
            catch { return null; }
        }

        /// <summary>
        /// Only components, parameters, number sliders and panels produce hover previews or
        /// summaries.
        /// </summary>
        private static bool IsPreviewable(IGH_DocumentObject obj) { return obj is IGH_Component || obj is IGH_Param || obj is GH_NumberSlider || obj is GH_Panel; }
        /// <summary>
        /// Rejects near-zero sizes and NaN or infinite origins, so that degenerate attributes are
        /// never hit-tested.
        /// </summary>
        private static bool IsValidBounds(RectangleF b) { return b.Width > 0.01f && b.Height > 0.01f && !float.IsNaN(b.X) && !float.IsNaN(b.Y) && !float.IsInfinity(b.X) && !float.IsInfinity(b.Y); }
    }

    internal sealed class PeriscopeOriginalCanvas : GH_Canvas
    {
        /// <summary>
        /// _rightPending means the right button is down but has not yet moved 4 pixels.
        /// _suppressDoubleClick and _suppressMouseUp are set together on the second click, so the
        /// events that follow it are ignored.
        /// </summary>
        private bool _selecting, _panning, _rightPending, _suppressDoubleClick, _suppressMouseUp;
        private Point _selectStart, _selectCurrent;
        private Point _panLast, _rightDown;
        private readonly HoverPreviewService _hover;

        public Action<IGH_DocumentObject> SpecialDoubleClick { get; set; }
        public Action SelectionChangedCallback { get; set; }
        public ContextMenuStrip PreviewMenu { get; set; }

        public PeriscopeOriginalCanvas() { _hover = new HoverPreviewService(this); }

        /// <summary>
        /// The base handler is not called, so only the behaviour written here runs on mouse down.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _hover.Hide();
            Focus();
            if (e.Button == MouseButtons.Left)
            {
                // WinForms raises MouseDown with Clicks == 2 before MouseDoubleClick and MouseUp.
                // The double-click is handled here, and the two flags make the later events skip
                // it instead of repeating the action or finishing a selection.
                if (e.Clicks >= 2)
                {
                    _suppressDoubleClick = true;
                    _suppressMouseUp = true;
                    IGH_DocumentObject hit;
                    if (TryGetSpecial(e.Location, out hit)) SpecialDoubleClick?.Invoke(hit);
                }
                else
                {
                    _selecting = true;
                    _selectStart = _selectCurrent = e.Location;
                    // Capturing the mouse keeps move and up events coming even when the drag
                    // leaves the control.
                    Capture = true;
                    Invalidate();
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right press stays undecided. Moving 4 pixels turns it into a pan, and
                // releasing before that opens PreviewMenu.
                _rightPending = true;
                _rightDown = _panLast = e.Location;
                Capture = true;
            }
            else if (e.Button == MouseButtons.Middle)
            {
                _panning = true;
                _panLast = e.Location;
                Capture = true;
                Cursor = Cursors.Hand;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The threshold is measured on each axis separately, matching the 4-pixel
            // click-versus-drag rule in OnMouseUp.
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
                try
                {
                    // The midpoint is shifted by the world distance between the previous and
                    // current cursor positions, so the content moves with the cursor. For example,
                    // old world X 100 and new world X 90 add 10 to the midpoint X.
                    PointF oldWorld = Viewport.UnprojectPoint(_panLast);
                    PointF newWorld = Viewport.UnprojectPoint(e.Location);
                    PointF mid = Viewport.MidPoint;
                    Viewport.MidPoint = new PointF(mid.X + oldWorld.X - newWorld.X, mid.Y + oldWorld.Y - newWorld.Y);
                    // The projection is recomputed so that the next UnprojectPoint uses the new
                    // midpoint.
                    Viewport.ComputeProjection();
                    _panLast = e.Location;
                    Invalidate();
                }
                catch { }
                return;
            }
            if (_selecting)
            {
                _hover.Hide();
                _selectCurrent = e.Location;
                Invalidate();
                return;
            }
            try
            {
                PointF world = Viewport.UnprojectPoint(e.Location);
                // Eight screen pixels are converted to world units. At zoom 2 that is 4 units, and
                // the 0.01 floor prevents division by zero.
                float radius = 8f / Math.Max(0.01f, Viewport.Zoom);
                _hover.Track(e.Location, HoverPreviewBuilder.Find(Document, world, radius));
            }
            catch { _hover.Hide(); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // This consumes the release that belongs to a double-click press, so it neither opens
            // the menu nor makes a selection.
            if (_suppressMouseUp)
            {
                _suppressMouseUp = false;
                Capture = false;
                return;
            }

            // Reached only when the right button was released without moving 4 pixels.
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
                Capture = false;
                Cursor = Cursors.Default;
                return;
            }
            // From here on, only a left-button release that ends a selection drag is handled.
            if (!_selecting || e.Button != MouseButtons.Left) return;
            _selecting = false;
            _selectCurrent = e.Location;
            Capture = false;
            int dx = Math.Abs(_selectCurrent.X - _selectStart.X);
            int dy = Math.Abs(_selectCurrent.Y - _selectStart.Y);
            // A movement under 4 pixels on both axes counts as a click on a single object;
            // anything larger selects by rectangle.
            if (dx < 4 && dy < 4) SelectByClick(e.Location);
            else SelectByRectangle(NormalizeRectangle(_selectStart, _selectCurrent));
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (_suppressDoubleClick)
            {
                _suppressDoubleClick = false;
                return;
            }

            // Reached only when OnMouseDown did not already handle the double-click, since in that
            // case the flag returns early above.
            if (e.Button != MouseButtons.Left) return;
            IGH_DocumentObject hit;
            if (TryGetSpecial(e.Location, out hit)) SpecialDoubleClick?.Invoke(hit);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            _hover.Hide();
            if (Document == null) return;
            try
            {
                PointF anchorWorld = Viewport.UnprojectPoint(e.Location);
                // Every wheel event zooms by a fixed 15% step in or out, regardless of the size of
                // Delta.
                float factor = e.Delta > 0 ? 1.15f : 1f / 1.15f;
                float zoom = Viewport.Zoom * factor;
                // Zoom is clamped to the range 0.01 to 8. For example, 7.5 × 1.15 = 8.625 is
                // stored as 8.
                Viewport.Zoom = Math.Max(0.01f, Math.Min(8f, zoom));
                Viewport.ComputeProjection();
                // After zooming, the world point under the cursor has moved. Shifting the midpoint
                // by the difference keeps the anchor point fixed under the cursor.
                PointF newWorld = Viewport.UnprojectPoint(e.Location);
                PointF mid = Viewport.MidPoint;
                Viewport.MidPoint = new PointF(mid.X + anchorWorld.X - newWorld.X, mid.Y + anchorWorld.Y - newWorld.Y);
                Viewport.ComputeProjection();
                Invalidate();
            }
            catch { }
        }

        protected override void OnMouseLeave(EventArgs e) { _hover.Hide(); base.OnMouseLeave(e); }
        protected override void Dispose(bool disposing) { if (disposing) _hover?.Dispose(); base.Dispose(disposing); }
        /// <summary>
        /// Every key is swallowed without calling the base, so no keyboard shortcut reaches the
        /// canvas.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) { e.Handled = true; e.SuppressKeyPress = true; }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!_selecting) return;
            Rectangle r = NormalizeRectangle(_selectStart, _selectCurrent);
            // Rectangles below the click threshold are not drawn, so a simple click shows no
            // flicker.
            if (r.Width < 4 && r.Height < 4) return;
            // A translucent fill with alpha 28 leaves the objects underneath visible.
            using (Brush fill = new SolidBrush(Color.FromArgb(28, 80, 140, 210)))
                e.Graphics.FillRectangle(fill, r);
            using (Pen pen = new Pen(Color.FromArgb(80, 120, 190)))
                e.Graphics.DrawRectangle(pen, r);
        }

        private void SelectByClick(Point location)
        {
            if (Document == null) return;
            // Holding Ctrl or Shift keeps the existing selection and toggles the clicked object.
            // Without a modifier, the selection is cleared first, so clicking empty space
            // deselects everything.
            bool add = (Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
            IGH_DocumentObject hit;
            TryGetObject(location, out hit);
            if (!add) Document.DeselectAll();
            if (hit != null && hit.Attributes != null)
            {
                if (add && hit.Attributes.Selected) hit.Attributes.Selected = false;
                else hit.Attributes.Selected = true;
            }
            // The callback runs even when nothing was hit, because the selection may still have
            // been cleared.
            SelectionChangedCallback?.Invoke();
        }

        /// <summary>
        /// The screen rectangle is converted to world space, and every object whose bounds merely
        /// intersect it becomes selected. In add mode objects are only added, never toggled off.
        /// </summary>
        private void SelectByRectangle(Rectangle screenRect)
        {
            if (Document == null) return;
            bool add = (Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
            PointF a = Viewport.UnprojectPoint(new PointF(screenRect.Left, screenRect.Top));
            PointF b = Viewport.UnprojectPoint(new PointF(screenRect.Right, screenRect.Bottom));
            // The corners are re-sorted after unprojection, so the rectangle stays valid even if
            // the projection flips an axis.
            RectangleF world = RectangleF.FromLTRB(Math.Min(a.X,b.X), Math.Min(a.Y,b.Y), Math.Max(a.X,b.X), Math.Max(a.Y,b.Y));
            if (!add) Document.DeselectAll();
            foreach (IGH_DocumentObject obj in Document.Objects)
                if (obj != null && obj.Attributes != null && IsValidBounds(obj.Attributes.Bounds) && obj.Attributes.Bounds.IntersectsWith(world))
                    obj.Attributes.Selected = true;
            SelectionChangedCallback?.Invoke();
        }

        private bool TryGetSpecial(Point location, out IGH_DocumentObject hit)
        {
            hit = null;
            IGH_DocumentObject obj;
            if (!TryGetObject(location, out obj)) return false;
            // Only clusters and script objects are handed on by double-click; other objects are
            // ignored.
            if (obj is GH_Cluster || ScriptInspector.IsScript(obj))
            {
                hit = obj;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the smallest-area object containing the point, like the hover builder. Unlike the
        /// builder, it accepts any object with valid bounds, not only previewable kinds.
        /// </summary>
        private bool TryGetObject(Point location, out IGH_DocumentObject hit)
        {
            hit = null;
            if (Document == null) return false;
            try
            {
                PointF world = Viewport.UnprojectPoint(location);
                hit = Document.Objects
                    .Where(x => x != null && x.Attributes != null && IsValidBounds(x.Attributes.Bounds) && x.Attributes.Bounds.Contains(world))
                    .OrderBy(x => Math.Max(1f, x.Attributes.Bounds.Width * x.Attributes.Bounds.Height))
                    .FirstOrDefault();
                return hit != null;
            }
            catch { return false; }
        }

        /// <summary>
        /// This duplicates the builder's bounds test, because that one is private to the other
        /// class.
        /// </summary>
        private static bool IsValidBounds(RectangleF b) { return b.Width > 0.01f && b.Height > 0.01f && !float.IsNaN(b.X) && !float.IsNaN(b.Y) && !float.IsInfinity(b.X) && !float.IsInfinity(b.Y); }
        /// <summary>
        /// Orders the corners so that a drag in any direction gives a non-negative width and
        /// height.
        /// </summary>
        private static Rectangle NormalizeRectangle(Point a, Point b) { return Rectangle.FromLTRB(Math.Min(a.X,b.X), Math.Min(a.Y,b.Y), Math.Max(a.X,b.X), Math.Max(a.Y,b.Y)); }
    }
}
