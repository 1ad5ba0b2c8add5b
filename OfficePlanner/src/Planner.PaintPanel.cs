/*
 * Draws the paint side panel, the discussion card and the labels laid over the 3D viewport, all
 * from immediate-mode GUI calls made every frame. The paint panel edits the shared brush state
 * (`paintTool`, `paintColor`, `paintNote`, `paintShape`, `paintWidth`) that pen input later copies
 * into a new stroke. It also edits existing strokes in place: each stroke row takes a whole-plan
 * snapshot before its controls and compares it afterwards, so any edit records an undo point and
 * rebuilds the paint objects. Row deletion is deferred through `strokeToRemove` until the stroke
 * list has been walked. The viewport overlay shows a mode tag, a context hint, rulers,
 * measurements, a brief pivot ring and the notes of visible strokes.
 */
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        void DrawPaintPanel()
        {
            GUILayout.Label(SR.D("aqwYgL29+L2qj3a8ocBs9NzF", 90), h2Style);
            // Nothing can be painted without a model, because pen input only accepts hits on a
            // model root, so the panel stops after a short note.
            if (Plan.models.Count == 0)
            {
                GUILayout.Label(SR.D("lrV8qL6JpPLObWtzE+QflJ6d116CJyIscsLyCw==", 46), smallStyle);
                return;
            }
            GUILayout.Label(SR.D("m7F7qKuIptH23WZpxPF+lYaYx8+VK1RVAcSwA/TKDvYGPAXtqJTARzaLcoAq6LtJrne/vMChwrg9JtN7qyi4jmaEnOWBffL9", 182), smallStyle);
            GUILayout.Space(4f);
            // One preset row per entry in `PaintMeanings`; clicking a row copies its note and
            // colour into the brush and switches to the draw tool.
            for (int i = 0; i < PaintMeanings.Length; i++)
            {
                PaintMeaning meaning = PaintMeanings[i];
                Color colour = Theme.Hex(meaning.rgb);
                // A row is highlighted only while both the note and the colour still match the
                // brush, so editing either one in the extra settings below drops the highlight.
                bool active = paintNote == meaning.note && PaintColor == colour;
                Rect r = GUILayoutUtility.GetRect(100f, 40f);
                if (ButtonAt(r, SR.D("mK1lcKifpta96q5+5Q+Ol6PpyVmIfGyEKjyVVPVzCu28", 236) + meaning.note, active ? listRowActiveStyle : listRowStyle))
                {
                    paintNote = meaning.note;
                    // The brush colour is kept as a `Vector3` (`PaintColor` rebuilds a `Color`
                    // from it with alpha 1), which is also the form new strokes store.
                    paintColor = new Vector3(colour.r, colour.g, colour.b);
                    SetPaintTool(1);
                }
                // The dot is drawn after the button so it sits on top of the row, inset 14 by 12
                // pixels from its corner.
                Dot(new Rect(r.x + 14f, r.y + 12f, 16f, 16f), colour);
            }
            GUILayout.Space(6f);
            // The chosen index becomes `stroke.mode` at pen-down: 1 builds a patch copied from the
            // model surface, and 0 builds a line.
            paintShape = Segmented(paintShape, new[] { SR.D("559QgPAH", 49), SR.D("lqGFi/Hg", 140) }, 40f);
            GUILayout.Label(paintShape == 1 ? SR.D("sPSdWrSOjs4b93At1ju3fH1msqTX2um/4aCF5iVKKf8lx+/HIvyzkTbCaz61Q+bOchSqSon0cN8khMIMccIEoHDRPesm3rtK+bEXzQ==", 209) : SR.D("m7F7qKuIptH23WZpxPF+lYaYx8+VK1RVAcSwA/TSBeMPP0Tgp/aJWFGuYZwi", 46), smallStyle);
            GUILayout.Space(4f);
            GUILayout.BeginHorizontal();
            if (Button(paintTool == 1 ? SR.D("VbKrgsK49KHWetpvZnIMuQ==", 169) : SR.D("kozVRwLLTm5oIdv7wjK3YQ==", 75), paintTool == 1 ? accentStyle : ghostStyle, GUILayout.Height(48f)))
            {
                // Pressing the button of the active tool returns to tool 0 (no tool); otherwise it
                // selects that tool, and `SetPaintTool` may refuse.
                SetPaintTool(paintTool == 1 ? 0 : 1);
            }
            if (Button(paintTool == 2 ? SR.D("dOhnQpoJ0tCygPXi3RJKyA==", 221) : SR.D("nqivx/GcPqOI05k2iHXpfg==", 108), paintTool == 2 ? accentStyle : ghostStyle, GUILayout.Height(48f)))
            {
                // Tool 2 is the eraser; the same toggle rule applies.
                SetPaintTool(paintTool == 2 ? 0 : 2);
            }
            GUILayout.EndHorizontal();
            if (paintTool == 1) GUILayout.Label(SR.D("G4ih1DcWhWpo3tUq/nbl7flXGdq0tulRyeZnDAok8xuDpS5yOEDtcq/KRiNcZsOXZd0hCu6KueU6FPtWNO0HlaabXuXsUrJSezXqT5DM7iMUb9H9czPQMwN/9Dcjgrm7Nb6Yn659dqEDAbgzyAA=", 91), smallStyle);
            if (paintTool == 2) GUILayout.Label(SR.D("KXP/h4Pc4OFzEVvEFCRAkkxfaIV50BEYwDBb/RJt690cCaEw7ZJpyuDwFEd72D9C", 164), smallStyle);
            // `Foldout` returns the new open state, which is kept across frames in
            // `paintMoreOpen`.
            paintMoreOpen = Foldout(SR.D("vGjQp/nAPg==", 237), paintMoreOpen);
            if (paintMoreOpen)
            {
                BeginFold(SR.D("vOPQzxiQwIk=", 216));
                GUILayout.BeginVertical(insetStyle);
                // The colour field writes through a callback instead of a return value, again
                // storing the colour as a `Vector3`.
                ColorField(SR.D("h0ed9Wcf3qHWQ/6j2pn+bg==", 227), PaintColor, color => { paintColor = new Vector3(color.r, color.g, color.b); });
                // The width slider spans 0.5 to 12, and `RebuildPaint` raises any width below 0.2
                // to 0.2.
                paintWidth = Slider(SR.D("tOyeIBEX2Q==", 178), paintWidth, 0.5f, 12f);
                GUILayout.Label(SR.D("kELA+NcJ0ESQuMFrPaa1k/IQ7gjAZKtDEkx34NvlrzY=", 214), smallStyle);
                // The text field needs a non-null string and caps the note at 200 characters.
                paintNote = GUILayout.TextField(paintNote ?? "", 200, GUILayout.MinWidth(20f));
                GUILayout.EndVertical();
                EndFold();
            }

            GUILayout.Space(6f);
            GUILayout.BeginHorizontal();
            SectionTitle(SR.D("VbKrgsK49KHWetpvZnIMuQ==", 169));
            GUILayout.FlexibleSpace();
            Chip(PaintCount.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            if (PaintCount == 0)
            {
                GUILayout.Label(SR.D("AgZQX1cMWFFTDHxCSVlcWAdRJ0QCBHJsKykRbmEuW0xgXUMIeWdIWnVgElx0YSJ7OSshIDYmcVUhAlU2+9lwlerS7uDRn+yzOjBSUzs=", 95), smallStyle);
            }
            else
            {
                // While any stroke is visible the button hides them all; otherwise it shows them
                // all.
                bool shown = AnyMarkShown;
                if (Button(shown ? SR.D("Tz/zEAmHErDRbISrYELm/Q==", 112) : SR.D("RvvcCEN0fN45qAixCNac2g==", 30), ghostStyle))
                {
                    SetAllMarksVisible(!shown);
                }
            }

            // A stroke's buttons wrap to a second line when the tab is too narrow to hold them in one row.
            float toggleRow = 40 + ghostStyle.margin.horizontal * 4
                + ghostStyle.CalcSize(new GUIContent(SR.D("m551ULSppA==", 114))).x
                + ghostStyle.CalcSize(new GUIContent(SR.D("Ue3Kf/UKOA==", 96))).x
                + Mathf.Max(ghostStyle.CalcSize(new GUIContent(SR.D("HQ1Y/8635A==", 103))).x,
                            ghostStyle.CalcSize(new GUIContent(SR.D("HQ1b5MAQ+QY=", 105))).x);
            // The room a stroke row has, after the card and inset padding plus an 8-pixel margin
            // are subtracted from the tab width.
            float strokeWidth = tabContentWidth - cardStyle.padding.horizontal - insetStyle.padding.horizontal - 8f;
            // When the full button row (measured in `toggleRow` above) does not fit, each stroke's
            // buttons break after the second one.
            bool wideEnough = toggleRow <= strokeWidth;

            for (int i = 0; i < PaintCount; i++)
            {
                PaintStroke stroke = Strokes[i];
                // The JSON snapshot of plan, paint and engineering data taken before this row's
                // controls run; it is compared after the row is drawn.
                string before = PlanSnapshot();
                GUILayout.BeginVertical(insetStyle);
                GUILayout.BeginHorizontal();
                Rect dot = GUILayoutUtility.GetRect(24f, 28f, GUILayout.Width(24f));
                Dot(new Rect(dot.x, dot.y + 6f, 16f, 16f), StrokeColor(stroke));
                // The label starts from the 1-based row number, so the first stroke reads 1, and
                // continues with the mode text and the formatted width.
                string label = (i + 1) + SR.D("gtY=", 184) + Lang.T(stroke.mode == 1 ? SR.D("vfbfbYHwo2LLSFU+wtuBWQ==", 228) : SR.D("qp6M0aZdgvX00SjV6HYdBA==", 168)) + SR.D("LZBfA7lvRg==", 23) + stroke.width.ToString(SR.D("WMM=", 198)) + SR.D("QLlN", 237);
                GUIStyle labelStyle = new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false };
                GUILayout.Label(label, labelStyle, GUILayout.MinWidth(40f));
                GUILayout.FlexibleSpace();
                // If the dot (24), the label, the visibility toggle and a 16-pixel slack are wider
                // than the row, the row is closed and a new right-aligned one is opened, so the
                // toggle moves to a second line.
                if (24f + labelStyle.CalcSize(new GUIContent(label)).x
                    + toggleLineStyle.CalcSize(new GUIContent(SR.D("nk+FgM6A4Q==", 218))).x + 16f > strokeWidth)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                }
                // The toggle writes `visible` straight into the stroke; the snapshot comparison
                // below turns that into an undo point and a rebuild.
                stroke.visible = GUILayout.Toggle(stroke.visible, SR.D("Ex6Sb3lOVA==", 243), toggleLineStyle, GUILayout.ExpandWidth(false));
                GUILayout.EndHorizontal();
                stroke.note = GUILayout.TextField(stroke.note ?? "", 200, GUILayout.MinWidth(20f));
                // The callback below runs after the loop has moved on, and a C# `for` variable is
                // one shared variable, so the row index is copied into a local for the lambda to
                // capture.
                int index = i;
                GUILayout.BeginHorizontal();
                if (Button(SR.D("mK1lcKifpta9vbk8h/Wq4Q==", 217), ghostStyle)) FocusStroke(index);
                if (Button(stroke.mode == 1 ? SR.D("CfCNVmCR2+p48hBS/p7pnA==", 13) : SR.D("Qm2gJc0eOUvovOMjbbL1DQ==", 2), ghostStyle))
                {
                    // Switches the stroke between surface-patch mode (1) and line mode (0).
                    stroke.mode = stroke.mode == 1 ? 0 : 1;
                }
                if (!wideEnough) { GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
                // The picker answers later, after this row's snapshot check has already run, so
                // its callback writes `Strokes[index]` directly and calls `RebuildPaint` itself.
                if (Button(SR.D("x1N6mfcrweORGevh4d8cZw==", 90), ghostStyle))
                    OpenPicker(SR.D("DYNGk63/YQ==", 81), StrokeColor(stroke),
                        c => { Strokes[index].color = new Vector3(c.r, c.g, c.b); RebuildPaint(); });
                // Only records which row to delete; removing the stroke now would shorten
                // `Strokes` while this loop still indexes it.
                if (Button(SR.D("SyzJKZqJ0rDmgyW+2ig8oA==", 70), dangerStyle, GUILayout.Width(40f))) strokeToRemove = index;
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                // Any change made by this row's controls records the earlier snapshot via
                // `Remember` and redraws the strokes.
                if (before != PlanSnapshot()) { Remember(before); RebuildPaint(); }
            }
            // The deferred delete runs once the list is no longer being walked, and the marker is
            // reset to -1.
            if (strokeToRemove >= 0) { RemoveStroke(strokeToRemove); strokeToRemove = -1; }
        }

        /// <summary>
        /// Switches between no tool (0), draw (1) and erase (2), and turns off the modes that
        /// compete for pointer input.
        /// </summary>
        void SetPaintTool(int tool)
        {
            // Managers cannot take a paint tool, but they can always return to tool 0.
            if (IsManager && tool > 0) return;
            if (tool > 0 && compareOn) SetCompare(false);
            paintTool = tool;
            if (tool > 0)
            {
                placeMode = false;
                pickFrame = -1;
                measuring = false;
                measureHasStart = false;
                // On mobile the side panel is closed so the viewport is free to receive touches.
                if (Mobile) mobilePanel = false;
            }
            // The status message depends on the tool; for the draw tool it includes the current
            // note, or a placeholder when the note is empty.
            Message = tool == 2 ? SR.D("wRbUkDqHyZbzgTDHHrmv6xs6oNBcs9928fAUgAoXiSc=", 242)
                    : tool == 1 ? SR.D("j13N5hc3DtOt1ZlCAEAbJif6z3pYWNfgEodQkKAcJAC3khDmTzJ90eDQS0kVPxJ2", 148) + (string.IsNullOrEmpty(paintNote) ? SR.D("S4yMnMmdMlA=", 253) : paintNote) + SR.D("HGjJFym6WnE6POBumJEhbGou", 25)
                    : SR.D("pn4yYrcekJWvvmK7lBJav57nAXZl5oxgE/pHtKrdwWz0Vrk6LgkPUis5FKUMM1ZCZ8usRnnA6LYXMny3TySzrm5IZ1LV0aw=", 81);
        }

        /// <summary>
        /// Draws the discussion card and then the comment thread as chat bubbles.
        /// </summary>
        void DrawDiscussion()
        {
            GUILayout.BeginVertical(cardStyle);
            // Only non-managers get the composer; both branches open a horizontal group that the
            // shared refresh button closes.
            if (!IsManager)
            {
                GUILayout.Label(SR.D("khM3fxlTIFGqipKWzsT5dXw9M9wZZ+4oeyo9OWe/hvc=", 122), h2Style);
                // The selected item's label is shown only while `selected` is a valid index into
                // `Plan.items`.
                GUILayout.Label(selected >= 0 && selected < Plan.items.Count ? SR.D("/etaBCwNz+AxlAiF9DXXmPqc9yNCXhB9SX/jEnyQIZA=", 143) + Plan.items[selected].label : SR.D("fo9wpzSNVZ/OIzI365uoNBVc6YJFojpzSAIJnKykUu08p/VJsWjSBflt", 206), smallStyle);
                // The comment text area keeps at most 5000 characters.
                commentText = GUILayout.TextArea(commentText, 5000, GUILayout.MinHeight(84f), GUILayout.MinWidth(20f));
                GUILayout.BeginHorizontal();
                if (Button(SR.D("jg/LiCz/dEmGMqqpI7krdQ==", 103), accentStyle, GUILayout.Height(44f))) Run(PostComment());
            }
            else
            {
                GUILayout.Label(SR.D("r6RPYzBsxX1VNUKJQ+4V+Q==", 123), h2Style);
                GUILayout.BeginHorizontal();
            }
            if (Button(SR.D("eBTS5CLy5tbl8AUwceQ//Q==", 94), ghostStyle, GUILayout.Width(104f), GUILayout.Height(44f))) Run(RefreshDetails());
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            if (comments.Length == 0) EmptyState(SR.D("dW3fbr5UKZrWcDlV4Q6xa3wxCg==", 163), SR.D("0tU5mjRuHugTZlrlTdrwO8lYilKMhyBr/FvFaPNZbxO8WX/AtK6ycKSLKel0Rim0Hvm0rMPKL/G8Ki0Zy4xBtQ==", 197));

            // Called on every draw of the thread, so showing the thread is treated as reading it.
            MarkChatRead();
            // Walks the array from its last element to its first, so the last element is drawn at
            // the top.
            for (int i = comments.Length - 1; i >= 0; i--)
            {
                CommentInfo comment = comments[i];
                // A comment is the user's own when its username equals the signed-in user's; with
                // no user, nothing counts as own.
                bool own = User != null && comment.username == User.username;
                GUILayout.BeginHorizontal();
                // Own bubbles are pushed right by 28 pixels of space before them, and other
                // bubbles get the same space after them (see below).
                if (own) GUILayout.Space(28f);
                GUILayout.BeginVertical(own ? bubbleOwnStyle : bubbleStyle);
                GUILayout.BeginHorizontal();
                Rect badge = GUILayoutUtility.GetRect(28f, 28f, GUILayout.Width(28f));
                // Falls back to the username when the comment has no author name.
                string display = string.IsNullOrEmpty(comment.author) ? comment.username : comment.author;
                Avatar(badge, display);
                GUILayout.Space(6f);
                GUILayout.BeginVertical();
                GUILayout.Label(display, new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Ellipsis }, GUILayout.MinWidth(20f));
                GUILayout.Label(Role(comment.role) + SR.D("fA==", 212) + TimeLabel(comment.created), new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Ellipsis }, GUILayout.MinWidth(20f));
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
                GUILayout.Label(Lang.Keep(comment.body), bodyStyle);
                if (!string.IsNullOrEmpty(comment.item_id))
                {
                    // Comments can point at a plan item by id; the index is looked up again on
                    // every draw, so deleted items are noticed.
                    int discussed = Plan.items.FindIndex(o => o.id == comment.item_id);
                    // The jump button is only built when the item exists, because `&&` skips the
                    // `Button` call otherwise.
                    if (discussed >= 0 && Button(SR.D("1MuZ1g==", 60), textButtonStyle))
                    {
                        // Jumping selects the item, switches to tab 0, moves the view target to
                        // the item and rebuilds the item visuals.
                        selected = discussed; tab = 0; target = Plan.items[discussed].position; RebuildItems();
                    }
                    else if (discussed < 0)
                    {
                        GUILayout.Label(SR.D("XhARe/qnoz8wSaWhd6MFp3OJmQBBL5xbs4dvX848r1I=", 190), smallStyle);
                    }
                }
                // Read receipts are only shown on the user's own comments.
                if (own) GUILayout.Label(ReadReceipt(comment), new GUIStyle(smallStyle) { fontSize = 11 });
                GUILayout.EndVertical();
                if (!own) GUILayout.Space(28f);
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Draws the GUI layer over the 3D viewport in GUI units, which are screen pixels divided
        /// by `Scale`.
        /// </summary>
        void DrawViewLabels()
        {
            // On mobile the open side panel covers the viewport, so nothing is drawn over it.
            if (Mobile && mobilePanel) return;
            Rect vp = new Rect(viewport.x / Scale, viewport.y / Scale, viewport.width / Scale, viewport.height / Scale);
            // With no models and no CT volume, a centred empty-state card is shown instead of
            // rulers and tags.
            if (Plan.models.Count == 0 && ctVolume == null)
            {
                // The card is at most 420 wide, keeps 20 pixels clear on each side, and is placed
                // 32% of the way down.
                float w = Mathf.Min(420f, vp.width - 40f);
                GUILayout.BeginArea(new Rect(vp.x + (vp.width - w) * 0.5f, vp.y + vp.height * 0.32f, w, 220f));
                GUILayout.BeginVertical(cardStyle);
                EmptyState(SR.D("PKQcQBieoSPJRhOWgQbmDD8i", 69), SR.D("MlYx/Y4oxJCYnozpAISSyDVaPShhw6CcxK480zAbwPp3Bg==", 140));
                // The button switches to tab 1 and opens the side panel.
                if (Button(SR.D("UKSqMAZ5Xw==", 201), ghostStyle)) { tab = 1; mobilePanel = true; }
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
            else
            {
                // In compare mode the rulers cover only the left half of the viewport.
                DrawViewRulers(compareOn ? new Rect(vp.x, vp.y, vp.width * 0.5f, vp.height) : vp);
                DrawCompareOverlay(vp);
                // The tag follows a fixed priority: draw tool, erase tool, place mode, angle or
                // distance measuring, then the idle text.
                string tag = paintTool == 1 ? SR.D("cOPMyE06jHgS5dIbDHWz+EM2iSBDKd+aKKyplzUA1xQ=", 166)
                           : paintTool == 2 ? SR.D("QiN+W01z/fz8FsZtvknr3KyHoRxwm1+zrEOipzaV4Go=", 147)
                           : placeMode ? SR.D("3tYpvG4Ez3tRqUqWsAmXEg==", 102)
                           : measuring ? (measureAngle ? SR.D("Ez4Ej1TxzkQ930kztpxVzdSPD1Mt+v9UFv4Q+uQx", 42) : SR.D("5yBpkvqrPihvOy+Moh/m8w==", 118)) : SR.D("U5EstrAEuLpRkJrz10mw6A==", 36);
                // The warning chip style marks any mode that takes over pointer input.
                GUIStyle tagStyle = paintTool > 0 || placeMode || measuring ? chipWarnStyle : chipStyle;
                GUI.Label(new Rect(vp.x + RulerBand + 22f, vp.y + 18f, tagStyle.CalcSize(new GUIContent(tag)).x, 24f), tag, tagStyle);
            }
            // The hint follows the same priority, and for measuring it also tracks the progress:
            // start point not yet set, angle vertex not yet set, and so on; some hints differ
            // between mobile and desktop.
            string hint = placeMode || pickFrame >= 0 ? SR.D("aezeiCDYMggEFA0pqTAWjLF8RId1HdKX4pEsvfbCzCR3kjAH2meGFlDqCJBtuZAP", 44)
                : measuring && measureAngle ? !measureHasStart ? SR.D("PHJ8PNkb7x3wCl5qAb4UFstYn68OyO4H9MnQttOwV2xaLXYQ/T3ypx1t3kxvKcJD", 14)
                : !angleHasVertex ? SR.D("HvB58YTeUmaOU9FLLr8vBq+zDCyz8BRxmtThhfttUzZM0MQFx1qRM0KApJKimSj2y0GV8A==", 100)
                : SR.D("YJBI2ECUS+bivik8+Eb33A==", 133)
                : measuring ? !measureHasStart ? (Mobile ? SR.D("ekYpRFE9HHOhqeN895XHcHNGuKmeYtjghhs1EvmcmP8NPjFNw0dHkVyjnF99VEg1iQV5cjw+coqq9JikGDllMw==", 214) : SR.D("pgjFE2LH9fTbF4KS20qP7Ml0sjSk3HORWj1mgYKkefE9m+9XP3P190z3ZaNuLHxW5f6G5Lf/XgOhDnCTQbvvGw==", 214))
                : SR.D("wVy3vkzLkMRiKazBvTP6hdlT18xIAv20/dI08nH+TSphOF2Mo7B8a/vi9osg9EDx", 89)
                : paintTool == 1 ? SR.D("8v6BuidEGJL48M3cnEWjFn7kMnMf96lC1fz4oly4RyKRDHa6LJ6I8A/crsxP0KhV9KsF1qe9Cqds5bqUT3gadQ==", 20)
                : paintTool == 2 ? SR.D("8v6BuidEGJL48M3cnEWjFn7kMnMf96lC1fz4oly4Ryn6C3G9LvdeFTyWxsavRSJn16v1+Oc490mEt8wrlYUN9Q==", 176)
                : (Mobile ? SR.D("8fxGxg/3LRe0IoKOvixLklheB6WgP2U8XgQjr09YZhw=", 129) : SR.D("Ys7Ani2k/VC3qoGJ1k8KZTdWo8gHcpOK/SmvB+2QtSgJCK2+MJTepkT3v+i39BLw3iZH32niYQLHwLM4+nB8SQ==", 240));
            if (Plan.models.Count > 0)
            {
                GUI.Label(new Rect(vp.x + RulerBand + 22f, vp.y + vp.height - RulerBand - 32f, vp.width - RulerBand - 44f, 26f), hint, new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Ellipsis });
            }
            MeasureKeys();
            DrawMeasurements();
            // In compare mode the measurements are drawn a second time, shifted right by half the
            // viewport, so they also appear over the right-hand view; the GUI matrix is restored
            // afterwards.
            if (compareOn)
            {
                Matrix4x4 prior = GUI.matrix;
                GUI.matrix = prior * Matrix4x4.Translate(new Vector3(vp.width * 0.5f, 0f, 0f));
                DrawMeasurements();
                GUI.matrix = prior;
            }
            DrawViewToolbar(vp);
            // The pivot ring stays visible for 1.6 seconds after `pivotTime`.
            if (Time.unscaledTime - pivotTime < 1.6f)
            {
                Vector3 point = View.WorldToScreenPoint(pivotMark);
                // A depth of zero or less means the point is behind the camera.
                if (point.z > 0f)
                {
                    Color prior = GUI.color;
                    GUI.color = Theme.Section;
                    // Screen space has y growing upward and GUI space has it growing downward, so
                    // y is flipped with `Screen.height` before dividing by `Scale`.
                    GUI.DrawTexture(new Rect(point.x / Scale - IconSize * 0.5f, (Screen.height - point.y) / Scale - IconSize * 0.5f, IconSize, IconSize), ringTexture);
                    GUI.color = prior;
                }
            }
            for (int i = 0; i < PaintCount; i++)
            {
                PaintStroke stroke = Strokes[i];
                // Only visible strokes with points and a non-empty note get an on-screen label,
                // drawn in the stroke's colour at its middle point.
                if (!stroke.visible || stroke.points.Count == 0 || string.IsNullOrEmpty(stroke.note)) continue;
                Vector3 anchor = View.WorldToScreenPoint(StrokeAnchor(stroke));
                if (anchor.z <= 0f) continue;
                GUIStyle noteStyle = new GUIStyle(smallStyle);
                noteStyle.normal.textColor = StrokeColor(stroke);
                GUI.Label(new Rect(anchor.x / Scale + 9f, (Screen.height - anchor.y) / Scale - 12f, 190f, 44f), stroke.note, noteStyle);
            }
            foreach (PlanItem item in Plan.items)
            {
                // Only visible items of one specific type get floating labels.
                if (!item.visible || item.type != SR.D("OAhIzWLegQ==", 220)) continue;
                Vector3 point = View.WorldToScreenPoint(item.position);
                if (point.z <= 0f) continue;
                GUI.Label(new Rect(point.x / Scale + 9f, (Screen.height - point.y) / Scale - 12f, 180f, 44f), item.label, smallStyle);
            }
        }

        // Pixels per world unit follow from the height the camera shows at the pivot distance;
        // an orthographic camera's size gives that height directly.
        float ViewPixelsPerMm()
        {
            // Without a camera it returns 0, and `DrawEdgeRulers` then draws nothing.
            if (View == null) return 0f;
            float visibleHeight = View.orthographic
                ? View.orthographicSize * 2f
                : 2f * distance * Mathf.Tan(View.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // For example, a 1000-pixel-high camera that shows 20 units at `Scale` 1 gives 50
            // pixels per unit; a perspective camera with a 60° field of view at distance 10 shows
            // about 11.55 units.
            return visibleHeight <= 0f ? 0f : View.pixelHeight / visibleHeight / Scale;
        }

        void DrawViewRulers(Rect r)
        {
            // Drawing is limited to repaint events, so layout and input events do no work here.
            if (Event.current.type != EventType.Repaint) return;
            float perMm = ViewPixelsPerMm();
            // The left and top offsets put ruler zero at the centre of `r`, half the width left of
            // it and half the height above it; the 0.0001 floor avoids dividing by zero.
            DrawEdgeRulers(r, perMm, -r.width * 0.5f / Mathf.Max(perMm, 0.0001f), r.height * 0.5f / Mathf.Max(perMm, 0.0001f));
        }
    }
}
