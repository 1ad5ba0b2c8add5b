/*
 * Draws and hit-tests the date and choice popups, switches the CT view modes and keeps the CT
 * section quad and gradient backdrop in the scene. It also runs eased effects: camera flights,
 * model fade-ins and stroke flashes. CalendarClick and DrawCalendar share popupRect, popupMonth
 * and CalendarStart, so clicks map onto the same Monday-first grid that was drawn. The CT setters
 * change ctIn3d, ctPlaneOnly and the Plan.ct flags, then call ApplyModelOpacity and InvalidateCt;
 * UpdateCtQuad reads those flags to choose the quad's texture and size. FlyTo, NoteModelShown and
 * FlashStroke only record a start time. StepFly and UpdateSceneEffects advance from
 * Time.unscaledTime on each call and retire finished effects. Project thumbnails are fetched
 * lazily per server stamp and uploaded for the open project.
 */
using System;
using UnityEngine;

namespace OfficePlanner
{
    // Popups, CT view modes, scene effects and project thumbnails.
    public partial class Planner
    {
        // Header arrows step the month or year; a grid cell or the today row picks a date.
        void CalendarClick(Vector2 p)
        {
            // The header band sits 8 pixels below the popup top and is PopupHeader tall. A click
            // in its middle, between the arrow zones, changes nothing.
            Rect r = popupRect;
            float headY = r.y + 8;
            if (p.y < headY + PopupHeader)
            {
                // Outer arrows jump a year, inner ones step a month.
                if (p.x < r.x + PopupHeader) popupMonth = popupMonth.AddYears(-1);
                else if (p.x < r.x + 84) popupMonth = popupMonth.AddMonths(-1);
                else if (p.x > r.xMax - PopupHeader) popupMonth = popupMonth.AddYears(1);
                else if (p.x > r.xMax - 84) popupMonth = popupMonth.AddMonths(1);
                return;
            }
            // The grid begins 26 pixels below the header, leaving room for the weekday row, and 14
            // pixels in from the left, the same origin DrawCalendar uses.
            float gridY0 = headY + PopupHeader + 26;
            float gridX0 = r.x + 14f;
            if (p.y >= gridY0 && p.y < gridY0 + 228)
            {
                // Floor division gives the cell, and a column outside 0 to 6 is ignored. Example:
                // row 1, column 2 picks CalendarStart plus 9 days.
                int col = Mathf.FloorToInt((p.x - gridX0) / CalendarCell);
                int row = Mathf.FloorToInt((p.y - gridY0) / CalendarCell);
                if (col >= 0 && col < 7) PickDate(CalendarStart().AddDays(row * 7 + col));
                return;
            }
            // A click at least 6 pixels below the grid picks today. The 6-pixel band right under
            // the grid does nothing.
            if (p.y >= gridY0 + 228 + 6) PickDate(DateTime.Today);
        }

        DateTime CalendarStart()
        {
            // Shifting DayOfWeek by 6 modulo 7 makes Monday 0 and Sunday 6. The grid therefore
            // starts on the Monday on or before popupMonth. Example: a Wednesday gives lead 2, and
            // a Sunday gives lead 6.
            int lead = ((int)popupMonth.DayOfWeek + 6) % 7;
            return popupMonth.AddDays(-lead);
        }

        // The date grid or the searchable list. While a floating panel or the undocked
        // CT window is shown, the popup is drawn as its own window on top.
        void DrawPopup()
        {
            if (popupKind == PopupKind.None) return;

            // The popup is positioned before either drawing path uses popupRect.
            LayoutPopup();
            // When a floating panel or the undocked CT window is showing, the popup becomes its
            // own window and is raised to the front each pass.
            if (FloatingShown || CtVisible && !Plan.ct.docked && !OverlayOpen) {
                GUI.Window(PopupWindowId, popupRect, PopupWindow, "", GUIStyle.none);
                GUI.BringWindowToFront(PopupWindowId);
                return;
            }

            GUI.Box(popupRect, "", cardStyle);
            var mouse = Event.current.mousePosition;
            if (popupKind == PopupKind.Choice) DrawChoice(mouse);
            else DrawCalendar(mouse);
        }

        // Window body: the panel is drawn from the window's own origin, then the rect is restored.
        void PopupWindow(int id)
        {
            if (popupKind == PopupKind.None) return;
            // Window contents use window-local coordinates, so popupRect is moved to the origin
            // for the shared drawing code. It is restored afterwards, keeping the screen-space
            // rect for click handling.
            Rect saved = popupRect;
            popupRect = new Rect(0, 0, saved.width, saved.height);
            GUI.Box(popupRect, "", cardStyle);
            Vector2 mouse = Event.current.mousePosition;
            if (popupKind == PopupKind.Choice) DrawChoice(mouse);
            else DrawCalendar(mouse);
            popupRect = saved;
        }

        void DrawChoice(Vector2 mouse)
        {
            Rect r = popupRect;
            // Outside menu mode, a filter line shows the typed text. When empty, it shows the
            // title plus a placeholder.
            if (!popupMenu)
            {
                Rect field = new Rect(r.x + 10f, r.y + 8, r.width - 20, CalendarCell);
                RoundRect(field, Theme.Field, 9);
                bool empty = popupFilter.Length == 0;
                var filter = new GUIStyle(empty ? placeholderStyle : bodyStyle)
                { alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0), fontSize = 14 };
                // The caret is visible for the first half of every second of unscaled time, so it
                // blinks.
                string caret = Mathf.Repeat(Time.unscaledTime, 1f) < 0.5f ? SR.D("popup.caret", 206) : "";
                GUI.Label(new Rect(field.x + 12, field.y, field.width - 24, field.height),
                    empty ? popupTitle + SR.D("popup.placeholder", 138) : popupFilter + caret, filter);
            }

            // With no matching options, a single no-match line is drawn instead of rows.
            if (popupShown.Count == 0)
            {
                GUI.Label(new Rect(r.x + 16f, r.y + 8 + PopupHeader, r.width - 32, PopupRow),
                    SR.D("popup.noMatch", 226), new GUIStyle(smallStyle) { alignment = TextAnchor.MiddleLeft });
                return;
            }

            var label = new GUIStyle(bodyStyle) { alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) };
            // At most 8 rows are drawn, starting at the popupFirst scroll offset.
            for (int i = 0; i < 8 && popupFirst + i < popupShown.Count; i++)
            {
                string option = popupShown[popupFirst + i];
                Rect row = new Rect(r.x + 8, r.y + 8 + PopupTop + i * PopupRow,
                    r.width - 16f, 34f);
                // The current value gets an accent-tinted fill and a check mark; otherwise hover
                // gets a lighter fill.
                bool chosen = option == popupCurrent;
                if (chosen) RoundRect(row, Theme.Tint(Theme.Accent, 0.22f), 8);
                else if (row.Contains(mouse)) RoundRect(row, Theme.GhostHover, 8);

                GUI.Label(new Rect(row.x + 12, row.y, row.width - 40f, row.height), option, label);
                if (chosen)
                    GUI.Label(new Rect(row.xMax - 28, row.y, 20, row.height), SR.D("popup.chosen", 189),
                        new GUIStyle(label) { normal = { textColor = Theme.Section } });
            }

            // The scrollbar appears only past 8 options. Its thumb covers 8 out of the total on a
            // 280-pixel track, never under 24. Example: 20 options give a 112-pixel thumb, and
            // popupFirst 6 puts it at (280 − 112) × 6 / 12 = 84.
            if (popupShown.Count > 8)
            {
                float trackH = 280;
                float barH = Mathf.Max(24, trackH * 8 / popupShown.Count);
                float barY = trackH > barH ? (trackH - barH) * popupFirst / Mathf.Max(1, popupShown.Count - 8) : 0;
                RoundRect(new Rect(r.xMax - 7, r.y + 12 + PopupTop + barY, 4, barH), Theme.GhostBorder, 2);
            }
        }

        void DrawCalendar(Vector2 mouse)
        {
            Rect r = popupRect;
            float headY = r.y + 8;
            var nav = new GUIStyle(bodyStyle) { alignment = TextAnchor.MiddleCenter, fontSize = 16, padding = new RectOffset(0, 0, 0, 0) };
            nav.normal.textColor = Theme.Section;
            // The four arrows are year back, month back, month forward and year forward, drawn at
            // fixed offsets from the popup edges.
            string[] arrows = { SR.D("popup.yearBack", 137), SR.D("popup.monthBack", 179), SR.D("popup.monthForward", 109), SR.D("popup.yearForward", 151) };
            float[] ax = { r.x + 8, r.x + 48, r.xMax - 84, r.xMax - PopupHeader };
            for (int i = 0; i < 4; i++)
            {
                Rect arrow = new Rect(ax[i], headY + 4, PopupRow, 34f);
                if (arrow.Contains(mouse)) RoundRect(arrow, Theme.GhostHover, 8);
                GUI.Label(arrow, arrows[i], nav);
            }
            GUI.Label(new Rect(r.x + 84, headY, r.width - 168, PopupHeader),
                Lang.T(MonthNames[popupMonth.Month - 1]) + SR.D("popup.monthYearSep", 197) + popupMonth.Year.ToString(), new GUIStyle(h2Style) { alignment = TextAnchor.MiddleCenter, fontSize = 16, padding = new RectOffset(0, 0, 0, 0) });

            float top = headY + PopupHeader + 26;
            float left = r.x + 14f;
            var weekday = new GUIStyle(smallStyle) { alignment = TextAnchor.MiddleCenter, padding = new RectOffset(0, 0, 0, 0) };
            for (int c = 0; c < 7; c++) GUI.Label(new Rect(left + c * CalendarCell, headY + PopupHeader, CalendarCell, 24),
                WeekDays[c], weekday);

            // The current value is parsed as a registry date. If parsing fails, no cell is marked
            // as chosen.
            bool chosen = TryRegistryDate(popupCurrent, out DateTime picked);
            DateTime cell = CalendarStart();
            var dayNumber = new GUIStyle(bodyStyle) { alignment = TextAnchor.MiddleCenter, padding = new RectOffset(0, 0, 0, 0) };
            // Six rows of seven cells always cover any month from the Monday start. Cells of the
            // neighbouring months are drawn dimmed.
            for (int row = 0; row < 6; row++)
            for (int col = 0; col < 7; col++)
            {
                Rect dot = new Rect(left + col * CalendarCell + 2, top + row * CalendarCell + 2, 34f, 34f);
                bool inMonth = cell.Month == popupMonth.Month;
                bool current = chosen && cell == picked.Date;
                bool today = cell == DateTime.Today;
                if (current) RoundRect(dot, Theme.Accent, 9);
                else if (dot.Contains(mouse)) RoundRect(dot, Theme.GhostHover, 9);
                // Today, when it isn't the chosen date, gets a ring: a Section fill overlaid by a
                // Card fill inset by 1.5 pixels.
                if (today && !current)
                {
                    RoundRect(dot, Theme.Section, 9);
                    RoundRect(new Rect(dot.x + 1.5f, dot.y + 1.5f, dot.width - 3, dot.height - 3), Theme.Card, 8);
                }

                var txt = new GUIStyle(dayNumber);
                // The chosen day is white on accent, and days outside the month are dimmed.
                // Columns 5 and 6, Saturday and Sunday in a Monday-first grid, use the muted
                // colour.
                txt.normal.textColor = current ? Color.white
                    : !inMonth ? Theme.Tint(Theme.TextDim, 0.55f)
                    : col >= 5 ? Theme.TextMuted : Theme.Text;
                if (current || today) txt.fontStyle = FontStyle.Bold;
                GUI.Label(dot, cell.Day.ToString(), txt);
                cell = cell.AddDays(1);
            }

            // The today row sits 8 pixels below the grid; its click zone in CalendarClick starts 6
            // pixels below.
            Rect todayRow = new Rect(r.x + 14f, top + 228 + 8, r.width - 28, CalendarCell);
            RoundRect(todayRow, todayRow.Contains(mouse) ? Theme.GhostHover : Theme.Ghost, 9);
            GUI.Label(todayRow, SR.D("popup.todayPrefix", 2) + DateTime.Today.ToString(SR.D("popup.todayFormat", 44)),
                new GUIStyle(bodyStyle) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, padding = new RectOffset(0, 0, 0, 0) });
        }

        // ------------------------------------------------------------------
        // CT view modes, backdrop, camera flight and scene effects
        // (model fades and stroke flash)
        // ------------------------------------------------------------------

        // Which x-ray mode the view menu reports.
        int CtOnModelMode => !ctIn3d ? 2 : ctPlaneOnly ? 1 : 0;

        // Effects play unless switched off or during a self-test.
        bool Animate => Effects && !selfTesting;

        // True while the loaded CT volume is the open model.
        bool CtActive => CurrentProject != null && Plan.ct != null && (Plan.ct.open || ctIn3d)
            && ctVolume != null && ctLoadedId == Plan.ct.assetId;

        // Overlay mode of the view menu: 0 = on the model, 1 = plane only, 2 = off.
        public void ShowCtOnModel(bool on) { SetCtOnModel(on ? 0 : 2); }

        public void SetCtOnModel(int mode)
        {
            // Modes outside 0 to 2 are ignored. That covers the −1 OpenCtOnModelMenu passes for an
            // unknown label.
            if (mode < 0 || mode > 2) return;
            // Showing the volume needs both a loaded volume and CT data. Mode 2, off, is always
            // allowed.
            if (mode != 2 && (ctVolume == null || Plan.ct == null))
            {
                Message = SR.D("ct.none", 184);
                return;
            }
            ctIn3d = mode != 2;
            ctPlaneOnly = mode == 1;
            // The section plane is bound the first time the volume goes into 3D.
            if (ctIn3d && BoundCtPlane == null) BindCtPlane();
            // Opacity is reapplied because ModelAlpha depends on ctIn3d.
            ApplyModelOpacity();
            InvalidateCt();
            Message = mode == 1 ? SR.D("view.xrayLife", 21) : mode == 0 ? SR.D("ctplane.onmodelNote", 217) : SR.D("view.off", 123);
        }

        void OpenCtOnModelMenu(Rect anchor)
        {
            // The picked label is mapped back to its index in CtOnModelModes.
            OpenMenu(anchor, CtOnModelModes, CtOnModelModes[CtOnModelMode],
                value => SetCtOnModel(System.Array.IndexOf(CtOnModelModes, value)));
        }

        // Open or close the CT window over the plan.
        public void SetCtWindow(bool on)
        {
            // Closing needs only CT data. Opening also needs a loaded volume.
            if (Plan.ct == null || on && ctVolume == null) { Message = SR.D("ctWindow.noVolume", 118); return; }
            Plan.ct.open = on;
            if (on && BoundCtPlane == null) BindCtPlane();
            InvalidateCt();
            Message = on ? SR.D("view.navOn", 85) : SR.D("view.navOff", 161);
        }

        // Makes every model see-through while the volume is shown in 3D; the choice is remembered.
        public void SetModelSeeThrough(bool on)
        {
            modelSeeThrough = on;
            // A failure to store the preference is ignored, so the toggle still applies for this
            // session.
            try { PlayerPrefs.SetInt(SR.D("pref.modelSeeThrough", 254), on ? 1 : 0); PlayerPrefs.Save(); }
            catch { }
            ApplyModelOpacity();
            Message = on ? SR.D("view.seeThroughOn", 106) : SR.D("view.seeThroughOff", 170);
        }

        public void SetCtOverlay(bool on)
        {
            ctOverlay = on;
            // Turning the overlay on also turns the contours on.
            if (on && Plan.ct != null) Plan.ct.contours = true;
            InvalidateCt();
            Message = on ? SR.D("view.ctOverlayOn", 251) : SR.D("view.ctOverlayOff", 114);
        }

        // Opacity a model renders at: capped while see-through over the volume.
        float ModelAlpha(ModelEntry model) =>
            ctIn3d && modelSeeThrough ? Mathf.Min(model.opacity, SeeThrough) : model.opacity;

        void ApplyModelOpacity()
        {
            foreach (ModelEntry m in Plan.models)
                if (modelObjects.TryGetValue(m.assetId, out var obj) && obj != null)
                {
                    // The alpha is written to the shared material, so every renderer using that
                    // material changes too. Models without a scene object are skipped.
                    Material mat = obj.GetComponent<Renderer>().sharedMaterial;
                    Color c = mat.color;
                    c.a = ModelAlpha(m);
                    mat.color = c;
                }
        }

        // The CT section as a quad in the scene, shown while the volume is open in 3D.
        void UpdateCtQuad()
        {
            // The quad is hidden whenever the volume isn't shown in 3D, no section texture exists,
            // the shown span is not positive, or no project is open.
            if (!ctIn3d || !CtActive || ctTexture == null || ctShownSpan <= 0 || CurrentProject == null)
            {
                if (ctQuad != null) ctQuad.SetActive(false);
                return;
            }
            // The quad is built once: four vertices filled in later, corner UVs, and two
            // triangles, 0-2-1 and 1-2-3.
            if (ctQuad == null)
            {
                ctQuad = new GameObject(SR.D("ctquad.name", 137));
                ctQuad.transform.SetParent(stage.transform, false);
                ctQuadMesh = new Mesh { name = SR.D("ctquad.name", 117) };
                ctQuadMesh.vertices = new[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
                ctQuadMesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                ctQuadMesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
                ctQuad.AddComponent<MeshFilter>().sharedMesh = ctQuadMesh;
                var shader = Shader.Find(SR.D("shader.unlitTransparent", 245));
                // Render queue 2900 puts the quad after opaque geometry but ahead of the default
                // transparent queue of 3000.
                ctQuadMaterial = new Material(shader) { renderQueue = 2900 };
                ctQuad.AddComponent<MeshRenderer>().sharedMaterial = ctQuadMaterial;
            }
            // The quad is re-parented if the stage object changed since it was built.
            if (ctQuad.transform.parent != stage.transform) ctQuad.transform.SetParent(stage.transform, false);
            ctQuad.SetActive(true);
            // Plane-only mode draws a tinted plane instead of the section picture.
            bool bake = ct3dReady && !ctPlaneOnly;
            // Plane-only mode uses a plain white texture tinted translucent blue. Otherwise the
            // baked 3D texture is used once ready, and the 2D section texture before that.
            ctQuadMaterial.mainTexture = ctPlaneOnly ? Texture2D.whiteTexture : bake ? ct3dTexture : ctTexture;
            ctQuadMaterial.color = ctPlaneOnly ? new Color(0.23f, 0.76f, 0.94f, 0.28f) : Color.white;
            CtPlane plane = ctShownPlane;
            // The span is halved to get the distance from the centre to each edge. Example: span
            // 100 with pan (10, 0) runs from −40 to 60 along u and from −50 to 50 along v.
            float span = (bake ? ct3dSpan : ctShownSpan) * 0.5f;
            Vector2 pan = bake ? ct3dPan : ctShownPan;
            if (ctPlaneOnly)
            {
                // The plane spans a fixed share of the volume's diameter around its origin.
                span = Mathf.Max(1f, ctVolume.Diameter * 0.3f);
                pan = Vector2.zero;
            }
            ctQuadMesh.vertices = new[]
            {
                plane.origin + plane.u * (pan.x - span) + plane.v * (pan.y - span),
                plane.origin + plane.u * (pan.x + span) + plane.v * (pan.y - span),
                plane.origin + plane.u * (pan.x - span) + plane.v * (pan.y + span),
                plane.origin + plane.u * (pan.x + span) + plane.v * (pan.y + span)
            };
            // Bounds are recalculated because the vertices moved; stale bounds could get the quad
            // culled wrongly.
            ctQuadMesh.RecalculateBounds();
        }

        // The section picture is on screen (2D or 3D).
        bool CtQuadShown => ctQuad != null && ctQuad.activeSelf && ctQuadMaterial != null &&
            (ctQuadMaterial.mainTexture == ctTexture || ctQuadMaterial.mainTexture == ct3dTexture);

        // The x-ray overlay is on screen (the plane alone).
        bool CtPlaneShown => ctQuad != null && ctQuad.activeSelf && ctQuadMaterial != null &&
            ctQuadMaterial.mainTexture == Texture2D.whiteTexture;

        // Gradient backdrop: a quad that fills the frame at a fixed distance in front of
        // the camera, drawn before everything else while a project is open.
        void UpdateBackdrop()
        {
            // Nothing happens without a camera.
            if (View == null) return;
            if (backdrop == null)
            {
                backdrop = new GameObject(SR.D("backdrop.name", 121));
                backdropMesh = new Mesh { name = SR.D("backdrop.name", 65) };
                backdropMesh.vertices = new[]
                {
                    new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0),
                    new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0)
                };
                backdropMesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                backdropMesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
                backdrop.AddComponent<MeshFilter>().sharedMesh = backdropMesh;
                // Render queue 1000 is Unity's background queue, so the backdrop draws before
                // everything else.
                backdropMaterial = new Material(Shader.Find(SR.D("shader.unlit", 212))) { renderQueue = 1000 };
                backdrop.AddComponent<MeshRenderer>().sharedMaterial = backdropMaterial;
            }

            var top = Color.Lerp(Theme.Scene, Theme.Card, 0.55f);
            var bottom = Color.Lerp(Theme.Scene, Theme.BackgroundDeep, 0.6f);
            // Rebuilt when the theme colours change.
            if (backdropTexture == null || top != backdropTop || bottom != backdropBottom)
            {
                backdropTop = top;
                backdropBottom = bottom;
                if (backdropTexture == null)
                {
                    backdropTexture = new Texture2D(4, 128, TextureFormat.RGBA32, false)
                    { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                }
                // Faint accent tint toward the top.
                var halo = Theme.Tint(Theme.Accent, 1f);
                for (int y = 0; y < 128; y++)
                for (int x = 0; x < 4; x++)
                {
                    // Smoothstep, t²(3 − 2t), eases the gradient from the bottom colour to the top
                    // colour. Alpha is forced to 1.
                    float t = y / 127f;
                    var c = Color.Lerp(bottom, top, t * t * (3 - 2 * t));
                    // The accent halo starts above 55% of the height. It reaches 0.05 × 0.9 = 4.5%
                    // at the top row, and 2.5% at t = 0.8.
                    c = Color.Lerp(c, halo, 0.05f * Mathf.Clamp01((t - 0.55f) * 2f));
                    c.a = 1;
                    backdropTexture.SetPixel(x, y, c);
                }
                backdropTexture.Apply();
                backdropMaterial.mainTexture = backdropTexture;
            }

            // Colours are still updated while no project is open, but the quad is hidden and not
            // moved.
            bool shown = CurrentProject != null;
            backdrop.SetActive(shown);
            if (!shown) return;
            // The quad sits at least 1 unit in front of the camera. Its height fills the view:
            // twice the orthographic size, or 2·depth·tan(fov/2), which is about 1.155 at depth 1
            // and a 60° field of view.
            float depth = Mathf.Max(View.nearClipPlane * 4, 1f);
            float height = View.orthographic
                ? 2 * View.orthographicSize
                : 2 * depth * Mathf.Tan(View.fieldOfView * 0.5f * Mathf.Deg2Rad);
            backdrop.transform.SetPositionAndRotation(View.transform.position + View.transform.forward * depth, View.transform.rotation);
            // Scaling 2% past the frame hides the edges.
            backdrop.transform.localScale = new Vector3(height * View.aspect * 1.02f, height * 1.02f, 1);
        }

        // Ease the view onto a spot. Instant when motion is off.
        void FlyTo(Vector3 goal, float range, Quaternion turn)
        {
            // Any pending view shift is folded into the target, rotated by the current orbit, so
            // the flight starts from where the view actually is.
            target += orbit * new Vector3(viewShift.x, viewShift.y, 0);
            viewShift = Vector2.zero;
            // With effects off, the view jumps straight to the goal and any flight in progress
            // stops.
            if (!Animate)
            {
                target = goal;
                distance = range;
                orbit = turn;
                flying = false;
                return;
            }
            flyFromTarget = target;
            flyFromDistance = distance;
            flyFromOrbit = orbit;
            flyToTarget = goal;
            flyToDistance = range;
            flyToOrbit = turn;
            flyStart = Time.unscaledTime;
            flying = true;
        }

        void StepFly()
        {
            if (!flying) return;
            // A flight lasts 0.45 seconds with smoothstep easing. Example: after 0.1125 seconds
            // the raw progress is 0.25 and the eased value 0.15625.
            float t = Mathf.Clamp01((Time.unscaledTime - flyStart) / .45f);
            t = t * t * (3 - 2 * t);
            target = Vector3.Lerp(flyFromTarget, flyToTarget, t);
            distance = Mathf.Lerp(flyFromDistance, flyToDistance, t);
            orbit = Quaternion.Slerp(flyFromOrbit, flyToOrbit, t);
            if (t >= 1) flying = false;
        }

        // First sight of a model this project: let the fade have it.
        void NoteModelShown(string assetId)
        {
            // A model fades in only the first time its asset id is seen. With effects off it is
            // recorded but never faded.
            if (shownModels.Contains(assetId)) return;
            shownModels.Add(assetId);
            if (Animate) modelFade[assetId] = Time.unscaledTime;
        }

        void FlashStroke(int index)
        {
            flashStroke = index;
            flashStart = Time.unscaledTime;
        }

        // Eased effect players: model fades (to each model's opacity) and the stroke
        // flash. Each retires itself once it has finished.
        void UpdateSceneEffects()
        {
            if (modelFade.Count > 0)
            {
                // Finished keys are collected and removed after the loop, because changing a
                // dictionary while enumerating it throws.
                var done = new System.Collections.Generic.List<string>();
                foreach (var pair in modelFade)
                {
                    // Each model eases from alpha 0 to its ModelAlpha over 0.6 seconds. A model
                    // with no entry or no scene object still retires on time.
                    float t = Mathf.Clamp01((Time.unscaledTime - pair.Value) / 0.6f);
                    t = t * t * (3 - 2 * t);
                    ModelEntry model = Plan.models.Find(mm => mm.assetId == pair.Key);
                    if (model != null && modelObjects.TryGetValue(pair.Key, out var obj) && obj != null)
                    {
                        Material mat = obj.GetComponent<Renderer>().sharedMaterial;
                        Color c = mat.color;
                        c.a = ModelAlpha(model) * t;
                        mat.color = c;
                    }
                    if (t >= 1) done.Add(pair.Key);
                }
                foreach (string key in done) modelFade.Remove(key);
            }

            // A flash index past the current stroke count is dropped, since its stroke no longer
            // exists.
            if (flashStroke >= PaintCount) flashStroke = -1;
            if (flashStroke >= 0)
            {
                float age = Time.unscaledTime - flashStart;
                bool finished = age > 1.2f;
                // The flash pulses as |sin(2.5π·age)| fading linearly to zero over 1.2 seconds,
                // giving three pulses. Example: at age 0.2 the factor is 1 × 0.833, a 62.5% blend
                // toward white.
                float k = finished ? 0 : Mathf.Abs(Mathf.Sin(age * Mathf.PI * 2.5f)) * (1 - age / 1.2f);
                Color baseCol = StrokeColor(Strokes[flashStroke]);
                if (flashStroke == selectedStroke) baseCol = Color.Lerp(baseCol, Color.white, .4f);
                // Stroke objects are matched by their 1-based number. The name is either exactly
                // the prefix plus number, or that followed by the segment separator.
                string prefix = SR.D("paint.objectPrefix", 232) + (flashStroke + 1);
                foreach (var obj in paintObjects)
                {
                    if (obj == null) continue;
                    if (obj.name != prefix && !obj.name.StartsWith(prefix + SR.D("paint.segmentSep", 23))) continue;
                    foreach (var rend in obj.GetComponentsInChildren<Renderer>())
                    {
                        Material mat = rend.sharedMaterial;
                        if (mat == null) continue;
                        Color c = Color.Lerp(baseCol, Color.white, k * 0.75f);
                        // Each material keeps its own alpha, so the flash never changes
                        // transparency.
                        c.a = mat.color.a;
                        mat.color = c;
                    }
                }
                // On the last pass the factor is 0, so the stroke's base colour is written back
                // before the flash ends.
                if (finished) flashStroke = -1;
            }
        }

        void ClearSceneExtras()
        {
            // All CT modes, flight, flash, fades and measuring are reset, and the CT quad is
            // hidden.
            ctIn3d = false;
            ctPlaneOnly = false;
            ctOverlay = false;
            flying = false;
            flashStroke = -1;
            modelFade.Clear();
            measuring = false;
            measureHasStart = false;
            measureHoverValid = false;
            if (ctQuad != null) ctQuad.SetActive(false);
        }

        // ------------------------------------------------------------------
        // Project thumbnails
        // ------------------------------------------------------------------

        Texture2D ThumbnailFor(ProjectInfo project)
        {
            ProjectExtra extra = ExtraOf(project);
            thumbs.TryGetValue(project.id, out Texture2D tex);
            thumbStamps.TryGetValue(project.id, out long have);
            // The cached texture is returned at once, and may be null. A fetch starts when the
            // server stamp is positive, differs from the stamp last fetched and isn't already
            // loading. A missing stamp counts as 0, so the first positive stamp triggers a fetch.
            if (extra.thumbnail > 0 && have != extra.thumbnail && !thumbLoading.Contains(project.id))
                StartCoroutine(FetchThumbnail(project.id, extra.thumbnail));
            return tex;
        }

        System.Collections.IEnumerator FetchThumbnail(string id, long stamp)
        {
            thumbLoading.Add(id);
            // The request uses its own PlannerApi set to the shared base URL and token.
            var request = new PlannerApi { BaseUrl = Api.BaseUrl, Token = Api.Token };
            yield return request.Request(SR.D("http.get", 66), SR.D("thumb.path", 193) + id + SR.D("thumb.file", 122));
            thumbLoading.Remove(id);
            // The stamp is stored even when the request fails. The same stamp isn't fetched again
            // until the server reports a new one.
            thumbStamps[id] = stamp;
            if (!string.IsNullOrEmpty(request.Error) || request.Bytes == null) yield break;
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            // If the bytes don't decode as an image, the new texture is destroyed and the cache is
            // left unchanged.
            if (!tex.LoadImage(request.Bytes)) { Destroy(tex); yield break; }
            // Any previous texture for the project is destroyed before being replaced.
            if (thumbs.TryGetValue(id, out var old) && old != null) Destroy(old);
            thumbs[id] = tex;
        }

        // Uploads a fresh thumbnail of the open project unless it is pinned.
        void QueueThumbnail()
        {
            // Nothing is uploaded for a manager, with no project or no models loaded, or while an
            // upload is running. A project whose thumbnail is pinned is skipped too.
            if (IsManager || CurrentProject == null || modelObjects.Count == 0 || thumbUploading) return;
            if (ExtraOf(CurrentProject).thumbnail_fixed == 1) return;
            StartCoroutine(UploadThumbnail(CurrentProject));
        }
    }
}
