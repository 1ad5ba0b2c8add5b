/*
 * Measures distances and angles by clicking on the model and draws them over the 3D view.
 * SetMeasureTool enters or leaves the mode and clears the other tools. MeasurePick advances
 * through one, two or three picks and appends a finished item to Plan.items inside an undo
 * snapshot. DrawMeasurements projects stored items and the live preview into GUI space with
 * GuiPoint, ScreenLine and MeasureLabel. MeasureKeys steps back on Escape, and DrawMeasurePanel
 * lists the items with show, fly-to and remove controls. The same file also holds the modal
 * confirm dialog and small label helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        private void DrawConfirm()
        {
            // With nothing pending the dialog draws nothing, so confirmAction doubles as the open
            // flag.
            if (confirmAction == null) return;
            ReleaseUnderDialog();

            Event e = Event.current;
            bool escape = e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape;
            // Escape is consumed before anything else is drawn, so it acts as Cancel here and
            // reaches no control underneath.
            if (escape) e.Use();

            GUI.DrawTexture(new Rect(0, 0, W, H), SolidOverlay());
            float dw = Mathf.Min(500f, W - 32f);
            // Height grows with the wrapped body text at the inner width dw - 48. Text 120 tall
            // gives 150 + 120 = 270, and anything up to 90 keeps the 240 minimum.
            float dh = Mathf.Max(240f, 150f + subStyle.CalcHeight(new GUIContent(confirmText), dw - 48f));
            GUILayout.BeginArea(new Rect((W - dw) * 0.5f, (H - dh) * 0.5f, dw, dh), cardStyle);
            GUILayout.Label(confirmTitle, new GUIStyle(titleStyle) { fontSize = 22 });
            GUILayout.Label(confirmText, subStyle);
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            bool cancel = Button(confirmNo, ghostStyle, GUILayout.Height(46));
            bool yes = Button(confirmYes, accentStyle, GUILayout.Height(46));
            GUILayout.EndHorizontal();
            GUILayout.EndArea();

            if (cancel || escape)
            {
                // Both callbacks are cleared before the chosen one runs, so a callback that opens
                // a new confirm keeps it instead of having it wiped.
                Action onCancel = confirmCancel;
                confirmAction = null;
                confirmCancel = null;
                if (onCancel != null) onCancel();
            }
            else if (yes)
            {
                Action action = confirmAction;
                confirmAction = null;
                confirmCancel = null;
                action();
            }
        }

        Texture2D SolidOverlay()
        {
            // The 70%-black overlay texture is created on first use and cached in overlay.
            if (overlay == null) overlay = Solid(new Color(0f, 0f, 0f, 0.7f));
            return overlay;
        }

        private static string Role(string role)
        {
            // Two matched values each map to their own result; any other value, null included,
            // gets the third.
            return role == SR.D("", 229) ? SR.D("", 32) : (role == SR.D("", 159) ? SR.D("", 30) : SR.D("", 219));
        }

        private static string TimeLabel(long unix)
        {
            // unix is whole seconds, shown in local time.
            DateTimeOffset d = DateTimeOffset.FromUnixTimeSeconds(unix);
            d = d.ToLocalTime();
            return d.ToString(SR.D("", 243));
        }

        private static string PersonName(string fullName, string username)
        {
            return string.IsNullOrEmpty(fullName) ? username : fullName;
        }

        /// <summary>
        /// A manager is never the initiator, and a missing project or user gives false rather than
        /// throwing.
        /// </summary>
        private bool IsInitiator => !IsManager && CurrentProject != null && User != null && CurrentProject.owner_id == User.id;

        public void SetMeasureTool(bool on)
        {
            SetMeasureTool(on, false);
        }

        public void SetMeasureTool(bool on, bool angle)
        {
            // Managers cannot switch the tool on, but turning it off always goes through.
            if (IsManager && on) return;
            if (on && compareOn) SetCompare(false);
            measuring = on;
            measureAngle = on && angle;
            // All partial picks are dropped whether switching on or off, so a new session never
            // resumes an old start point.
            measureHasStart = false;
            angleHasVertex = false;
            measureHoverValid = false;
            if (on)
            {
                // Entering measuring clears the paint, place, frame-pick and note tools so one
                // click is not taken by two tools.
                paintTool = 0;
                placeMode = false;
                pickFrame = -1;
                ctNoteTool = 0;
                if (Mobile) mobilePanel = false;
            }
            Message = !on ? SR.D("", 176) : (angle ? SR.D("", 174) : SR.D("", 125));
        }

        bool HitModel(Vector2 screen, out Vector3 point)
        {
            point = Vector3.zero;
            RaycastHit hit;
            // Only the first collider hit by the ray counts, and a miss leaves point at zero with
            // false.
            if (!Physics.Raycast(View.ScreenPointToRay(screen), out hit)) return false;
            point = hit.point;
            return true;
        }

        static float AngleAt(Vector3 a, Vector3 vertex, Vector3 b)
        {
            return Vector3.Angle(a - vertex, b - vertex);
        }

        void MeasurePick(Vector2 screen)
        {
            Vector3 point;
            // A miss changes no pick state, so the user can simply click again.
            if (!HitModel(screen, out point))
            {
                Message = SR.D("", 196);
                return;
            }
            if (!measureHasStart)
            {
                measureStart = point;
                measureHasStart = true;
                Message = measureAngle ? SR.D("", 6) : SR.D("", 178);
                return;
            }
            if (measureAngle && !angleHasVertex)
            {
                angleVertex = point;
                angleHasVertex = true;
                Message = SR.D("", 199);
                return;
            }
            // The snapshot is taken before the add so Remember(before) can undo it as one step.
            string before = PlanSnapshot();
            if (measureAngle)
            {
                // The label number is one more than the count of matching items, so three existing
                // items give a fourth label ending in 4.
                int count = Plan.items.FindAll(delegate(PlanItem i) { return i.type == SR.D("", 82); }).Count + 1;
                Plan.items.Add(new PlanItem
                {
                    type = SR.D("", 64), position = measureStart, rotation = angleVertex, end = point,
                    ctContour = false, label = SR.D("", 167) + count
                });
                Message = SR.D("", 59) + AngleAt(measureStart, angleVertex, point).ToString(SR.D("", 237)) + SR.D("", 61);
            }
            else
            {
                int count = Plan.items.FindAll(delegate(PlanItem i) { return i.type == SR.D("", 136); }).Count + 1;
                Plan.items.Add(new PlanItem
                {
                    type = SR.D("", 180), position = measureStart, end = point,
                    label = SR.D("", 165) + count
                });
                Message = SR.D("", 132) + Vector3.Distance(measureStart, point).ToString(SR.D("", 64)) + SR.D("", 143);
            }
            Remember(before);
            RebuildItems();
            // After a finished measurement the picks reset, so the next click starts a fresh one
            // while the tool stays on.
            measureHasStart = false;
            angleHasVertex = false;
            measureHoverValid = false;
        }

        void UpdateMeasureHover(Vector2 screen, bool inside)
        {
            // The hover point is valid only while a start exists and the pointer is inside; a miss
            // also makes it invalid.
            measureHoverValid = measuring && measureHasStart && inside && HitModel(screen, out measureHover);
        }

        Vector2 GuiPoint(Vector3 world, out bool visible)
        {
            Vector3 p = View.WorldToScreenPoint(world);
            // A non-positive z means the point is behind the camera, and callers skip such points.
            visible = p.z > 0f;
            // Screen y counts from the bottom while GUI y counts from the top, so y is flipped
            // before both axes are divided by Scale.
            return new Vector2(p.x / Scale, (Screen.height - p.y) / Scale);
        }

        void ScreenLine(Vector2 a, Vector2 b, float width, Color color)
        {
            Vector2 d = b - a;
            float length = d.magnitude;
            // Segments under 1 long are skipped, so coincident points draw nothing.
            if (length < 1f) return;
            Matrix4x4 saved = GUI.matrix;
            // The matrix is rotated about a so the line can be drawn as an axis-aligned rounded
            // bar from 0 to length. The saved matrix is put back so later GUI drawing is not
            // rotated.
            GUI.matrix = saved *
                Matrix4x4.TRS(new Vector3(a.x, a.y, 0f), Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg), Vector3.one);
            RoundRect(new Rect(0f, -width * 0.5f, length, width), color, width * 0.5f);
            GUI.matrix = saved;
        }

        void MeasureLabel(Vector2 at, string text, bool strong)
        {
            MeasureLabel(at, text, strong, MeasureColor);
        }

        void MeasureLabel(Vector2 at, string text, bool strong, Color tint)
        {
            GUIStyle style = new GUIStyle(smallStyle);
            style.alignment = TextAnchor.MiddleCenter;
            style.wordWrap = false;
            style.fontStyle = FontStyle.Bold;
            style.fontSize = 13;
            style.padding = new RectOffset(0, 0, 0, 0);
            style.normal.textColor = strong ? new Color(0.10f, 0.08f, 0.02f) : Color.white;
            // The pill is 18 wider than the text and 22 tall. It sits 26 above the anchor, which
            // leaves 4 between its bottom and the point.
            float width = style.CalcSize(new GUIContent(text)).x + 18f;
            Rect box = new Rect(at.x - width * 0.5f, at.y - 26f, width, 22f);
            // Strong labels fill with tint behind dark text; others use 60% black behind white
            // text.
            RoundRect(box, strong ? tint : new Color(0f, 0f, 0f, 0.6f), 11f);
            GUI.Label(box, text, style);
        }

        void MeasureDot(Vector2 p, Color color)
        {
            RoundRect(new Rect(p.x - 6f, p.y - 6f, 12f, 12f), new Color(0f, 0f, 0f, 0.55f), 6f);
            RoundRect(new Rect(p.x - 4f, p.y - 4f, 8f, 8f), color, 4f);
        }

        void DrawMeasureSegment(Vector3 a, Vector3 b, bool live)
        {
            bool va, vb;
            Vector2 pa = GuiPoint(a, out va);
            Vector2 pb = GuiPoint(b, out vb);
            // If either end is behind the camera the whole segment and label are skipped.
            if (!va || !vb) return;
            // A wider dark stroke under a thinner coloured one keeps the line readable on any
            // background.
            ScreenLine(pa, pb, 4.5f, new Color(0f, 0f, 0f, 0.45f));
            ScreenLine(pa, pb, 2.2f, live
                ? new Color(MeasureColor.r, MeasureColor.g, MeasureColor.b, 0.8f) : MeasureColor);
            MeasureDot(pa, MeasureColor);
            MeasureDot(pb, MeasureColor);
            // Finished segments get the strong label, and the live preview uses the plain one with
            // a fainter line.
            MeasureLabel((pa + pb) * 0.5f, Vector3.Distance(a, b).ToString(SR.D("", 39)) + SR.D("", 211), !live);
        }

        void DrawAngle(Vector3 a, Vector3 vertex, Vector3 b, bool live)
        {
            bool va, vv, vb;
            Vector2 pa = GuiPoint(a, out va);
            Vector2 pvx = GuiPoint(vertex, out vv);
            Vector2 pb = GuiPoint(b, out vb);
            if (!va || !vv || !vb) return;
            Color color = live
                ? new Color(AngleColor.r, AngleColor.g, AngleColor.b, 0.8f) : AngleColor;
            foreach (Vector2 leg in new[] { pa, pb })
            {
                ScreenLine(pvx, leg, 4.5f, new Color(0f, 0f, 0f, 0.45f));
                ScreenLine(pvx, leg, 2.2f, color);
            }
            Vector2 da = pa - pvx;
            Vector2 db = pb - pvx;
            // The arc radius is 35% of the shorter leg, kept between 12 and 46: legs of 100 and
            // 200 give 35, and a 20 leg gives 7, raised to 12.
            float r = Mathf.Clamp(Mathf.Min(da.magnitude, db.magnitude) * 0.35f, 12f, 46f);
            if (da.sqrMagnitude > 1f && db.sqrMagnitude > 1f)
            {
                float start = Mathf.Atan2(da.y, da.x);
                // DeltaAngle takes the shortest signed turn between the legs, so the 18-step arc
                // always spans the interior angle and never the reflex side.
                float delta = Mathf.DeltaAngle(start * Mathf.Rad2Deg, Mathf.Atan2(db.y, db.x) * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                const int steps = 18;
                for (int i = 0; i < steps; i++)
                {
                    float t0 = start + delta * i / steps;
                    float t1 = start + delta * (i + 1) / steps;
                    ScreenLine(pvx + new Vector2(Mathf.Cos(t0), Mathf.Sin(t0)) * r,
                               pvx + new Vector2(Mathf.Cos(t1), Mathf.Sin(t1)) * r, 2f, color);
                }
            }
            MeasureDot(pa, AngleColor);
            MeasureDot(pvx, AngleColor);
            MeasureDot(pb, AngleColor);
            Vector2 bisector = da.normalized + db.normalized;
            // The bisector is the sum of the two unit legs. When they point opposite ways (near
            // 180°) the sum nearly vanishes and the label falls back to straight down.
            Vector2 at = pvx + (bisector.sqrMagnitude > 0.01f ? bisector.normalized : Vector2.down) * (r + 18f);
            MeasureLabel(at + new Vector2(0f, 13f), AngleAt(a, vertex, b).ToString(SR.D("", 96)) + SR.D("", 127), !live, AngleColor);
        }

        void DrawCtNote3d(PlanItem item)
        {
            Color color = CtNoteTint(item);
            // cutMode 1 draws a circle whose plane comes from item.rotation's right and forward
            // axes. Its radius is the distance from position to end, at least 1.
            if (item.cutMode == 1)
            {
                Quaternion rotation = Quaternion.Euler(item.rotation);
                Vector3 axisU = rotation * Vector3.right;
                Vector3 axisV = rotation * Vector3.forward;
                float r = Mathf.Max(1f, Vector3.Distance(item.position, item.end));
                // topPix tracks the highest visible point of the circle on screen so the label can
                // sit just above it.
                float topPix = float.MaxValue;
                const int n = 48;
                for (int i = 0; i < n; i++)
                {
                    float a0 = i * Mathf.PI * 2f / n, a1 = (i + 1) * Mathf.PI * 2f / n;
                    Vector3 p0 = item.position + (Mathf.Cos(a0) * axisU + Mathf.Sin(a0) * axisV) * r;
                    Vector3 p1 = item.position + (Mathf.Cos(a1) * axisU + Mathf.Sin(a1) * axisV) * r;
                    bool v0, v1;
                    Vector2 q0 = GuiPoint(p0, out v0), q1 = GuiPoint(p1, out v1);
                    // Segments with an end behind the camera are skipped one by one, so a partly
                    // visible circle still draws its visible part.
                    if (!v0 || !v1) continue;
                    topPix = Mathf.Min(topPix, q0.y);
                    ScreenLine(q0, q1, 4.5f, new Color(0f, 0f, 0f, 0.58f));
                    ScreenLine(q0, q1, 2.3f, color);
                }
                bool vc;
                Vector2 c = GuiPoint(item.position, out vc);
                if (vc && ctNoteLabels && !string.IsNullOrEmpty(item.label))
                {
                    MeasureLabel(new Vector2(c.x, topPix - 2f), item.label, true, color);
                }
                return;
            }
            bool va, vb;
            Vector2 a = GuiPoint(item.end, out va);
            Vector2 b = GuiPoint(item.position, out vb);
            if (!va || !vb) return;
            ScreenLine(a, b, 4.5f, new Color(0f, 0f, 0f, 0.58f));
            ScreenLine(a, b, 2.3f, color);
            // The arrow points from end to position. A shaft under 1 long uses up as its direction
            // so the head still has an orientation.
            Vector2 along = (b - a).sqrMagnitude < 1f ? Vector2.up : (b - a).normalized;
            Vector2 side = new Vector2(-along.y, along.x);
            // The two head strokes start 12 back along the shaft and 7 to each side of the tip.
            foreach (Vector2 w in new[] { b - along * 12f + side * 7f, b - along * 12f - side * 7f })
            {
                ScreenLine(w, b, 4.5f, new Color(0f, 0f, 0f, 0.58f));
                ScreenLine(w, b, 2.3f, color);
            }
            if (ctNoteLabels && !string.IsNullOrEmpty(item.label))
            {
                MeasureLabel(a, item.label, true, color);
            }
        }

        void DrawMeasurements()
        {
            // Everything here draws only during Repaint, so layout and input passes cost nothing.
            if (Event.current.type != EventType.Repaint) return;
            foreach (PlanItem item in Plan.items)
            {
                if (!item.visible) continue;
                if (item.type == SR.D("", 37)) DrawMeasureSegment(item.position, item.end, false);
                else if (item.type == SR.D("", 131)) DrawAngle(item.position, item.rotation, item.end, false);
                else if (item.type == SR.D("", 119)) DrawCtNote3d(item);
            }
            // After the stored items, a preview is drawn only while measuring and after the first
            // pick.
            if (!measuring || !measureHasStart) return;
            if (measureAngle)
            {
                // With two picks and a valid hover the full live angle is shown. Otherwise only
                // the picks made so far, and a faint line toward the hover point, are drawn.
                if (angleHasVertex && measureHoverValid) DrawAngle(measureStart, angleVertex, measureHover, true);
                else
                {
                    bool v0;
                    Vector2 p0 = GuiPoint(measureStart, out v0);
                    if (v0) MeasureDot(p0, AngleColor);
                    if (angleHasVertex)
                    {
                        bool vv;
                        Vector2 pv = GuiPoint(angleVertex, out vv);
                        if (vv && v0) { ScreenLine(pv, p0, 2.2f, AngleColor); MeasureDot(pv, AngleColor); }
                    }
                    else if (measureHoverValid)
                    {
                        bool vh;
                        Vector2 ph = GuiPoint(measureHover, out vh);
                        if (vh && v0) ScreenLine(p0, ph, 2.2f, new Color(AngleColor.r, AngleColor.g, AngleColor.b, 0.6f));
                    }
                }
                return;
            }
            if (measureHoverValid) DrawMeasureSegment(measureStart, measureHover, true);
            else
            {
                bool v0;
                Vector2 p0 = GuiPoint(measureStart, out v0);
                if (v0) MeasureDot(p0, MeasureColor);
            }
        }

        void MeasureKeys()
        {
            Event e = Event.current;
            if (!measuring || e.type != EventType.KeyDown || e.keyCode != KeyCode.Escape) return;
            // Escape undoes one stage at a time: first the vertex, then the start, and only with
            // neither does it switch the tool off.
            if (angleHasVertex) { angleHasVertex = false; measureHoverValid = false; Message = SR.D("", 79); }
            else if (measureHasStart) { measureHasStart = false; measureHoverValid = false; Message = SR.D("", 61); }
            else SetMeasureTool(false);
            e.Use();
        }

        void DrawMeasurePanel()
        {
            List<PlanItem> items = new List<PlanItem>();
            foreach (PlanItem item in Plan.items) if (item.type == SR.D("", 197) || item.type == SR.D("", 205)) items.Add(item);

            GUILayout.BeginVertical(cardStyle);
            GUILayout.BeginHorizontal();
            GUILayout.Label(SR.D("", 224), h2Style);
            GUILayout.FlexibleSpace();
            Chip(items.Count.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            GUILayout.Label(SR.D("", 113), smallStyle);
            bool distanceOn = measuring && !measureAngle;
            bool angleOn = measuring && measureAngle;
            if (IconButton(SR.D("", 7), distanceOn ? SR.D("", 37) : SR.D("", 178),
                distanceOn ? accentStyle : ghostStyle, GUILayout.Height(46f))) SetMeasureTool(!distanceOn, false);
            if (IconButton(SR.D("", 232), angleOn ? SR.D("", 158) : SR.D("", 12),
                angleOn ? accentStyle : ghostStyle, GUILayout.Height(46f))) SetMeasureTool(!angleOn, true);
            if (measuring)
            {
                GUILayout.Label(measureAngle
                    ? (!measureHasStart ? SR.D("", 1) : (!angleHasVertex ? SR.D("", 126) : SR.D("", 41)))
                    : (measureHasStart ? SR.D("", 57) : SR.D("", 57)), smallStyle);
            }
            for (int i = 0; i < items.Count; i++)
            {
                PlanItem item = items[i];
                // Each row takes its own snapshot, so a change from the visibility toggle is
                // recorded as an undo step only when the plan text actually differs.
                string before = PlanSnapshot();
                bool isAngle = item.type == SR.D("", 59);
                GUILayout.BeginVertical(insetStyle);
                GUILayout.BeginHorizontal();
                Rect swatch = GUILayoutUtility.GetRect(20f, 28f, GUILayout.Width(20f));
                Dot(new Rect(swatch.x, swatch.y + 8f, 12f, 12f), isAngle ? AngleColor : MeasureColor);
                GUILayout.Label(isAngle
                    ? AngleAt(item.position, item.rotation, item.end).ToString(SR.D("", 45)) + SR.D("", 25)
                    : Vector3.Distance(item.position, item.end).ToString(SR.D("", 82)) + SR.D("", 189),
                    new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false }, GUILayout.MinWidth(40f));
                GUILayout.FlexibleSpace();
                item.visible = GUILayout.Toggle(item.visible, SR.D("", 21), toggleLineStyle, GUILayout.ExpandWidth(false));
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                if (Button(SR.D("", 179), smallButtonStyle, GUILayout.MinWidth(40f)))
                {
                    // Angles are framed on their vertex with twice the longer leg as span, and
                    // distances on their midpoint. Legs of 4 and 10 give a span of 20 and a fly
                    // distance of 60; a span of 5 gives 15, raised to 30.
                    Vector3 focus = isAngle ? item.rotation : (item.position + item.end) * 0.5f;
                    float span = isAngle
                        ? Mathf.Max(Vector3.Distance(item.rotation, item.position), Vector3.Distance(item.rotation, item.end)) * 2f
                        : Vector3.Distance(item.position, item.end);
                    FlyTo(focus, Mathf.Max(30f, span * 3f), orbit);
                }
                // Removal is only noted here and carried out after the loop, so the list is not
                // changed while it is being iterated and laid out.
                if (Button(SR.D("", 16), dangerStyle, GUILayout.Width(36f))) measureToRemove = Plan.items.IndexOf(item);
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                if (before != PlanSnapshot())
                {
                    Remember(before);
                    RebuildItems();
                }
            }
            GUILayout.EndVertical();
            // The bounds check keeps a stale index from throwing. The selection is cleared because
            // indices after the removed item shift down.
            if (measureToRemove >= 0 && measureToRemove < Plan.items.Count)
            {
                string before = PlanSnapshot();
                Plan.items.RemoveAt(measureToRemove);
                selected = -1;
                Remember(before);
                RebuildItems();
            }
            measureToRemove = -1;
        }
    }
}
