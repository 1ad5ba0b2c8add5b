/*
 * Draws the CT panel of the planner with Unity IMGUI. It has an empty-state card for choosing or
 * linking DICOM data, a docked or floating CT window with slice, zoom and pan controls, and
 * orientation tags on the rendered slice. Picking a file, a path or a listed asset starts
 * coroutines through Run (ImportCt, AttachCt, AttachProjectCt), which replace Plan.ct, load the
 * volume and bind the plane before saving. Window and content drawing share fields such as
 * ctImageRect, ctZoom, ctViewPan and ctPinned, plus the ctGeneration/ctRendered pair that marks
 * the image as out of date. Undo works by taking PlanSnapshot before a change and passing it to
 * Remember afterwards.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        private void DrawCtEmpty()
        {
            // Non-engineers get only a message and a reload button, so they never reach the
            // import, link or source controls below.
            if (!IsEngineer)
            {
                GUILayout.BeginVertical(cardStyle);
                EmptyState("设计师还未准备\n模型检查所需的\nCT数据", "在上方选择工程后，\n可以查看该设计师导出的\nCT DICOM检查结果");
                // The reload is handed to ConfirmDiscard as a callback rather than started
                // directly, so OpenProject runs only when that callback is invoked.
                if (Button("重新载入工程", ghostStyle, GUILayout.Height(44f))) ConfirmDiscard(() => Run(OpenProject(CurrentProject)));
                GUILayout.EndVertical();
                return;
            }
            GUILayout.BeginVertical(cardStyle);
            EmptyState("将CT DICOM切片放到工程中", "选择序列目录（内含.dcm切片，任意子目录均可）或单个DICOM切片文件。导入后将以CT数据存储在本地工程中，并默认投射到每个房间模型及人体模型上了解各构件在临床环境中的实际真实视角与各构件的空间关系；如该项目已保存好了CT数据，可直接点击查看CT数据");
            if (Button("选择DICOM序列…", accentStyle, GUILayout.Height(48))) PickCtFile();
            GUILayout.Label("也可以粘贴路径，或在下方链接已有的数据源", smallStyle);
            GUILayout.EndVertical();
            DrawCtPending();
            DrawCtSeriesChoice();
            // The card appears when the plan already names a CT asset or another DicomSeries asset
            // exists. The loop skips the currently attached id, so the linked series is never
            // offered again.
            if (!string.IsNullOrEmpty(Plan.ct.assetId) || Array.Exists(assets, a => a.kind == AssetKind.DicomSeries && a.id != Plan.ct.assetId))
            {
                GUILayout.BeginVertical(cardStyle);
                foreach (var asset in assets)
                    if (asset.kind == AssetKind.DicomSeries && asset.id != Plan.ct.assetId && Button(Shorten("可用：" + asset.name, 40), ghostStyle))
                        Run(AttachCt(asset.id));
                if (!string.IsNullOrEmpty(Plan.ct.assetId) && Button("显示已有CT数据", ghostStyle)) Run(LoadCt());
                if (IconButton(GenIcon.X, "取消显示已存储的CT数据", dangerStyle, GUILayout.Height(42))) AskDeleteCt();
                GUILayout.EndVertical();
            }
            // The fold state lives in a field because IMGUI redraws every frame and would
            // otherwise forget it.
            ctOtherOpen = Foldout("其他数据源", ctOtherOpen);
            if (ctOtherOpen)
            {
                BeginFold("D");
                DrawCtSources();
                EndFold();
            }
        }

        private void DrawCtSources()
        {
            GUILayout.BeginVertical(insetStyle);
            GUILayout.Label("来源", smallStyle);
            ctSource = GUILayout.TextField(ctSource ?? "", GUILayout.MinWidth(20), GUILayout.ExpandWidth(true));
            // The import kind depends only on whether the text names an existing directory. Any
            // other text, including a path that does not exist, is imported as "dicom-file".
            if (Button("使用路径", ghostStyle)) Run(ImportCt(Directory.Exists(ctSource) ? "dicom-folder" : "dicom-file"));
            if (ctVolume != null && Button("换一个切片或序列…", ghostStyle)) PickCtFile();
            // Re-picking and linking other series are offered here only once a volume has loaded.
            if (ctVolume != null)
                foreach (var asset in assets)
                    if (asset.kind == AssetKind.DicomSeries && asset.id != Plan.ct.assetId && Button(Shorten("链接：" + asset.name, 40), ghostStyle))
                        Run(AttachCt(asset.id));
            GUILayout.EndVertical();
        }

        private void DrawCtSeriesChoice()
        {
            // The card shows whenever ctSeries has entries and the user is an engineer. Cancel
            // hides it by setting an empty array, which the length check treats the same as null.
            if (ctSeries == null || ctSeries.Length == 0 || !IsEngineer) return;
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("找到多个序列", h2Style);
            GUILayout.Label(Shorten(ctSource ?? "", 60), smallStyle);
            foreach (var series in ctSeries)
                if (Button(Shorten(Or(series.description, "（无描述）"), 34) + "  " + series.count + " 切片", listRowStyle))
                    Run(ImportCt("dicom-series", series.uid));
            if (Button("取消", textButtonStyle)) ctSeries = new CtSeries[0];
            GUILayout.EndVertical();
        }

        private void PickCtFile()
        {
            var picked = NativeFile.PickCt();
            if (string.IsNullOrEmpty(picked)) return;
            // A .dcm or .dicom file, matched case-insensitively, is kept as a single file. Any
            // other picked path is replaced by its folder, e.g. "scans/IM0001" becomes "scans" and
            // is then imported as "dicom-folder" if that folder exists.
            ctSource = picked.EndsWith(".dcm", StringComparison.OrdinalIgnoreCase) || picked.EndsWith(".dicom", StringComparison.OrdinalIgnoreCase) ? picked : Path.GetDirectoryName(picked);
            // Clearing ctSeries stops a series list from an earlier folder from showing against
            // the new source.
            ctSeries = new CtSeries[0];
            Run(ImportCt(Directory.Exists(ctSource) ? "dicom-folder" : "dicom-file"));
        }

        private void CtColorControls(PlanItem item)
        {
            bool custom = GUILayout.Toggle(item.customColor, "");
            // Toggling custom colour marks the plan dirty and rebuilds the items at once. The
            // picker below only appears while the custom colour is on.
            if (custom != item.customColor) { item.customColor = custom; Dirty = true; RebuildItems(); }
            if (!item.customColor) return;
            ColorField("", new Color(item.color.x, item.color.y, item.color.z), color =>
            {
                // Only RGB is stored, so any alpha chosen in the picker is dropped.
                item.color = new Vector3(color.r, color.g, color.b);
                Dirty = true;
                RebuildItems();
            });
        }

        private IEnumerator AttachCt(string id)
        {
            // The snapshot is taken before Plan.ct is replaced. The new CtSettings resets every
            // other CT field, such as window layout and step, to its defaults.
            var before = PlanSnapshot();
            Plan.ct = new CtSettings { assetId = id, open = true };
            // Every model's registered flag is cleared, so none counts as aligned to the newly
            // attached volume.
            foreach (var model in Plan.models) model.registered = false;
            yield return LoadCt();
            if (ctVolume != null) BindCtPlane();
            // Remember runs even when LoadCt left no volume, while plane binding and saving happen
            // only when a volume exists.
            Remember(before);
            if (ctVolume != null) yield return SaveCtLink("");
        }

        private IEnumerator SaveCtLink(string done)
        {
            // Non-engineers only get the message and the plan is not saved.
            if (!IsEngineer)
            {
                Message = done + "";
                yield break;
            }
            yield return SavePlan();
            Message = string.IsNullOrEmpty(Error) ? done + "" : done + "";
        }

        private IEnumerator AttachProjectCt()
        {
            // Auto-attach runs only when no volume is loaded and the plan has CT settings with no
            // asset id.
            if (ctVolume != null || Plan.ct == null || !string.IsNullOrEmpty(Plan.ct.assetId)) yield break;
            // FindLast picks the last DicomSeries in the assets array order.
            var found = Array.FindLast(assets, a => a.kind == AssetKind.DicomSeries);
            if (found == null) yield break;
            var before = PlanSnapshot();
            Plan.ct = new CtSettings { assetId = found.id };
            yield return LoadCt();
            if (ctVolume == null)
            {
                // On a failed load the settings go back to defaults, so assetId is empty again and
                // a later call can retry.
                Plan.ct = new CtSettings();
                yield break;
            }
            BindCtPlane();
            // Only engineers record the undo step and save. For others the attachment stays in
            // memory only.
            if (IsEngineer)
            {
                Remember(before);
                yield return SavePlan();
            }
        }

        private void DrawCtWindow()
        {
            if (!CtVisible) return;
            var c = Plan.ct;
            // Size is clamped to at least 300×380 and at most the screen width and the height
            // between the bars, e.g. a stored windowW of 200 draws at 300.
            float w = Mathf.Clamp(c.windowW, 300f, W), h = Mathf.Clamp(c.windowH, 380f, H - TopBar - StatusBar);
            var rect = c.docked
                ? new Rect(W - CtDockWidth, TopBar, CtDockWidth, H - TopBar - StatusBar)
                : new Rect(Mathf.Clamp(c.windowX, 0f, W - w), Mathf.Clamp(c.windowY, TopBar, H - StatusBar - h), w, h);
            ctWindowRect = rect;
            // Settings are serialised before drawing and compared at the end, so any change this
            // frame (move, resize, close) sets Dirty and bumps ctGeneration to force a re-render.
            var before = JsonUtility.ToJson(c);
            if (c.docked)
            {
                GUI.DrawTexture(rect, panelTexture);
                CursorGlow(rect);
                GUI.DrawTexture(new Rect(rect.x, rect.y, 1, rect.height), lineTexture);
                GUI.BeginGroup(rect);
                DrawCtContents(rect.width, rect.height);
                GUI.EndGroup();
            }
            else
            {
                // The drag handle is the top 30px minus 50px at the right, so the × button stays
                // clickable. The rect GUI.Window returns after a drag is written back to
                // windowX/windowY.
                rect = GUI.Window(704, rect, id => { tipInWindow = true; DrawCtContents(rect.width, rect.height); tipInWindow = false; GUI.DragWindow(new Rect(0, 0, rect.width - 50, 30)); }, "");
                c.windowX = rect.x;
                c.windowY = rect.y;
            }

            // The docked grip is a 10px strip straddling the left edge. The floating grip is a
            // 16px square in the bottom-right corner.
            var grip = c.docked ? new Rect(rect.x - 5, rect.y, 10, rect.height) : new Rect(rect.xMax - 20, rect.yMax - 20, 16, 16);
            if (c.docked) GUI.DrawTexture(new Rect(rect.x - 2, rect.y + rect.height * 0.5f - 24, 4, 48), lineTexture);
            else { var oldColor = GUI.color; GUI.color = Theme.TextDim; GUI.DrawTexture(new Rect(grip.x + 6, grip.y + 6, 8, 8), dotTexture); GUI.color = oldColor; }
            var eventNow = Event.current;
            // A press on the grip records the start mouse position and rect, and later drags are
            // measured from these rather than from the previous frame.
            if (eventNow.type == EventType.MouseDown && grip.Contains(eventNow.mousePosition)) { ctResizing = true; ctResizeStart = eventNow.mousePosition; ctResizeRect = rect; eventNow.Use(); }
            if (ctResizing && eventNow.type == EventType.MouseDrag)
            {
                // Docked, dragging left widens the panel, e.g. width 400 dragged 50px left gives
                // 450. The maximum leaves SideWidth+240 for the rest of the screen but never drops
                // below 300.
                if (c.docked) c.panelWidth = Mathf.Clamp(ctResizeRect.width - (eventNow.mousePosition.x - ctResizeStart.x), 300f, Mathf.Max(300f, W - SideWidth - 240f));
                else { c.windowW = Mathf.Clamp(ctResizeRect.width + eventNow.mousePosition.x - ctResizeStart.x, 300f, W - rect.x); c.windowH = Mathf.Clamp(ctResizeRect.height + eventNow.mousePosition.y - ctResizeStart.y, 380f, H - StatusBar - rect.y); }
                eventNow.Use();
            }
            // Any mouse-up ends resizing, even one released away from the grip.
            if (eventNow.type == EventType.MouseUp) ctResizing = false;
            if (before != JsonUtility.ToJson(c)) { Dirty = true; ctGeneration++; }
        }

        private void DrawCtContents(float width, float height)
        {
            GUIStyle Seg(bool on) => new GUIStyle(on ? accentStyle : ghostStyle) { fontSize = 13, wordWrap = false, clipping = TextClipping.Overflow, padding = new RectOffset(4, 4, 0, 0), margin = new RectOffset(0, 0, 0, 0) };
            var c = Plan.ct;
            float y = c.docked ? 14 : 10;
            var plane = BoundCtPlane;
            // offset is the bound plane's signed distance along its own normal; it drives the chip
            // and the slider below.
            float offset = plane == null ? 0f : Vector3.Dot(new CtPlane(plane).normal, plane.position);
            GUI.Label(new Rect(14, y, 90, 28), "CT数据", new GUIStyle(h2Style) { wordWrap = false, padding = new RectOffset(0, 0, 2, 2) });
            var overlayTool = new GUIStyle(ctOverlay ? accentStyle : ghostStyle) { fontSize = 13, padding = new RectOffset(8, 8, 0, 0), margin = new RectOffset(0, 0, 0, 0) };
            // The overlay toggle only appears at widths of 380 or more. Its width is min(150,
            // width−264), e.g. 136 at width 400.
            if (width >= 380) if (ButtonAt(new Rect(108, y, Mathf.Min(150, width - 108 - 156), 30), ctOverlay ? "纵览视图 ON" : "纵览视图", overlayTool)) SetCtOverlay(!ctOverlay);
            if (plane != null) GUI.Label(new Rect(width - 150, y + 3, 96, 24), offset.ToString("0.0") + "cm", chipStyle);
            // Closing only clears c.open; DrawCtWindow's JSON comparison then marks the plan
            // dirty.
            if (ButtonAt(new Rect(width - 46, y, 34, 30), "×", new GUIStyle(ghostStyle) { padding = new RectOffset(0, 0, 0, 2), fontSize = 18, margin = new RectOffset(0, 0, 0, 0) })) c.open = false;

            DrawCtViewButtons(new Rect(12, y + 38, width - 24, 38));

            float yPrev = y + 84;
            if (ButtonAt(new Rect(12, yPrev, 44, 36), "‹", new GUIStyle(ghostStyle) { fontSize = 18, padding = new RectOffset(0, 0, 0, 2) })) MoveCt(-c.step);
            if (ButtonAt(new Rect(width - 56, yPrev, 44, 36), "›", new GUIStyle(ghostStyle) { fontSize = 18, padding = new RectOffset(0, 0, 0, 2) })) MoveCt(c.step);
            if (plane != null && c.sync)
            {
                // The slider range is the volume centre projected on the normal ± half the
                // diameter, e.g. centre 10 and diameter 30 give −5..25, which covers the volume at
                // any orientation.
                float centerOffset = Vector3.Dot(new CtPlane(plane).normal, CtPatientToWorld.MultiplyPoint3x4(ctVolume.Center));
                float half = ctVolume.Diameter * 0.5f;
                float shown = GUI.HorizontalSlider(new Rect(66, yPrev + 8, width - 132, 20), offset, centerOffset - half, centerOffset + half);
                if (!Mathf.Approximately(shown, offset))
                {
                    // The snapshot is taken only on the first change of a drag and remembered on
                    // mouse-up, so a whole drag becomes one undo step.
                    if (sliceBefore == null) sliceBefore = PlanSnapshot();
                    CtPlane.Move(plane, shown - offset);
                    RebuildItems();
                }
            }
            if (sliceBefore != null && Event.current.type == EventType.MouseUp) { Remember(sliceBefore); sliceBefore = null; }

            float yView = yPrev + 44;
            // Three equal segments with two 8px gaps, e.g. width 400 gives (400−40)/3 = 120 each.
            float segW = (width - 24 - 16) / 3f;
            if (ButtonAt(new Rect(12, yView, segW, 32), "跟随切片", Seg(ctPinned)) && !ctPinned) PinCt(true);
            if (ButtonAt(new Rect(12 + segW + 8, yView, segW, 32), "跟随视口", Seg(!ctPinned)) && ctPinned) PinCt(false);
            if (ButtonAt(new Rect(12 + (segW + 8) * 2, yView, segW, 32), "重置视野", Seg(false))) ResetCtView();
            float yZoom = yView + 40;
            GUI.Label(new Rect(14, yZoom, 74, 24), "缩放", new GUIStyle(smallStyle) { wordWrap = false });
            bool allowed = GUI.enabled;
            // Zoom is disabled while pinned, and GUI.enabled is restored afterwards so later
            // controls are unaffected.
            GUI.enabled = allowed && !ctPinned;
            // The slider works in log2 space (zoom 4 reads as 2), so each doubling from 1 up to
            // CtMaxZoom takes equal travel. Slider zoom keeps the view centre fixed
            // (Vector2.zero).
            float logZoom = Mathf.Log(ctZoom, 2f);
            float zoom = GUI.HorizontalSlider(new Rect(88, yZoom + 6, Mathf.Max(40, width - 88 - 82), 20), logZoom, 0, Mathf.Log(CtMaxZoom, 2f));
            if (!Mathf.Approximately(zoom, logZoom)) SetCtZoom(Mathf.Pow(2, zoom), Vector2.zero);
            GUI.enabled = allowed;
            // The chip shows one decimal below 10 (×2.5) and whole numbers from 10 up (×12).
            GUI.Label(new Rect(width - 76, yZoom, 64, 24), "×" + ctZoom.ToString(ctZoom < 10 ? "0.0" : "0"), chipStyle);

            DrawCtNoteTools(new Rect(12, yZoom + 32, width - 24, 32));
            float imageY = yZoom + 32 + 40;
            // The image is square and as large as the width or the height left after 80px for the
            // status lines allows, with a minimum of 40.
            float side = Mathf.Max(40, Mathf.Min(width - 24, height - imageY - 80));
            ctCanvasSide = side;
            ctImageRect = new Rect((width - side) * 0.5f, imageY, side, side);
            DrawCtImage(ctImageRect);
            DrawCtNotes(ctImageRect);
            var e = Event.current;
            // Use() changes an event's type to Used, so any event CtNoteInput consumes is skipped
            // by the scroll and drag handling below.
            if (!Busy) CtNoteInput(ctImageRect);
            if (ctImageRect.Contains(e.mousePosition) && !Busy)
            {
                if (e.type == EventType.ScrollWheel)
                {
                    // The direction comes from whichever axis moved more, so horizontal trackpad
                    // scrolling also works.
                    float direction = Mathf.Abs(e.delta.y) > Mathf.Abs(e.delta.x) ? e.delta.y : e.delta.x;
                    if (e.alt)
                    {
                        if (ctPinned) Message = "锁定后不能缩放。";
                        else
                        {
                            // Alt+wheel zooms about the point under the cursor.
                            var keep = new Vector2((e.mousePosition.x - ctImageRect.x) / side - 0.5f, 0.5f - (e.mousePosition.y - ctImageRect.y) / side);
                            // keep is the cursor position relative to the image centre in
                            // −0.5..0.5 with y pointing up. Each notch multiplies zoom by 1.2, and
                            // a positive delta divides by it instead.
                            SetCtZoom(ctZoom * Mathf.Pow(1.2f, -Mathf.Sign(direction)), keep);
                        }
                    }
                    else if (direction != 0) MoveCt(-Mathf.Sign(direction) * c.step);
                    e.Use();
                }
                // Presses over the image are consumed so they don't reach other controls.
                if (e.type == EventType.MouseDown) e.Use();
                if (e.type == EventType.MouseDrag)
                {
                    // Pixel deltas become view units through (CtBaseSpan/ctZoom)/side. The y delta
                    // is negated because GUI y grows downward, and the pan is subtracted so the
                    // image follows the cursor.
                    if (!ctPinned) { ctViewPan -= new Vector2(e.delta.x, -e.delta.y) / side * (CtBaseSpan / ctZoom); ClampCtPan(); InvalidateCt(); }
                    e.Use();
                }
            }

            bool stale = ctRendered != ctGeneration;
            // The status and dot colour report three states in priority order: no sync, render
            // pending, then the overlay mode.
            string status = !c.sync ? "没有绑定任何切片对象" : stale ? "正在渲染…" : (ctOverlay ? "这个视图的位置与大小和切片一致" : "切片由透明变为黑白并不代表模型重建了同步视图");
            Dot(new Rect(14, ctImageRect.yMax + 13, 8, 8), !c.sync ? Theme.Warning : stale ? Theme.TextDim : Theme.Accent);
            GUI.Label(new Rect(28, ctImageRect.yMax + 6, width - 40, 24), status, new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Overflow });
            // The hint depends on ctNoteTool values 1 and 2. Any other value falls back to text
            // chosen by the pinned state.
            GUI.Label(new Rect(14, height - 32, width - 28, 26), ctNoteTool == 1 ? "点添加轮廓，拖动滑块，双击删除" : ctNoteTool == 2 ? "涂所在位置会出现黄色半透明画笔  ·  右键/Shift抹去" : (ctPinned ? "滚轮逐层给该页笔记批量生成一笔" : "修改直接对准确切体积生效"), new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Overflow });
        }

        private void KeepPreviousSlice()
        {
            // The copy texture is created lazily at CtImageSize RGBA32. Graphics.CopyTexture needs
            // ctTexture to match that size and a compatible format.
            if (ctPrevTexture == null) ctPrevTexture = new Texture2D(CtImageSize, CtImageSize, TextureFormat.RGBA32, false, false);
            Graphics.CopyTexture(ctTexture, ctPrevTexture);
            ctFadeStart = Time.unscaledTime;
        }

        private void DrawCtImage(Rect image)
        {
            RoundRect(image, Color.black, 10);
            if (ctTexture != null)
            {
                // The new slice fades in over 0.14s over the kept one, e.g. 0.07s after
                // KeepPreviousSlice it draws at alpha 0.5.
                float a = Mathf.Clamp01((Time.unscaledTime - ctFadeStart) / 0.14f);
                if (a < 1 && ctPrevTexture != null) GUI.DrawTexture(image, ctPrevTexture, ScaleMode.StretchToFill, true, 0, Color.white, 0, 10);
                GUI.DrawTexture(image, ctTexture, ScaleMode.StretchToFill, true, 0, new Color(1, 1, 1, a), 0, 10);
            }
            // While a render is pending and animation is on, a scan bar sweeps the image once
            // every 1/0.9 seconds.
            if (ctRendered != ctGeneration && Animate)
            {
                float bar = image.y + Mathf.Repeat(Time.unscaledTime * 0.9f, 1) * image.height;
                RoundRect(new Rect(image.x + 6, bar - 1, image.width - 12, 2), Theme.Tint(Theme.Section, 0.7f), 1);
                RoundRect(new Rect(image.x + 6, bar - 10, image.width - 12, 10), Theme.Tint(Theme.Section, 0.08f), 4);
            }
            // Side tags and the ruler need a rendered texture and a positive shown span.
            if (ctTexture != null && ctShownSpan > 0)
            {
                DrawCtSides(image);
                DrawCtRuler(image);
            }
        }

        private static string SideName(Vector3 d)
        {
            // The axis with the largest magnitude wins, with ties going to x and then y, and its
            // sign picks the label. For example, (0.2, −0.9, 0.3) selects y, negative, giving
            // "人前".
            float x = Mathf.Abs(d.x), y = Mathf.Abs(d.y), z = Mathf.Abs(d.z);
            if (x >= y && x >= z) return d.x > 0 ? "人右" : "人左";
            if (y >= z) return d.y > 0 ? "人后" : "人前";
            return d.z > 0 ? "足部" : "头部";
        }

        private void DrawCtSides(Rect image)
        {
            // MultiplyVector ignores translation, so the inverse matrix turns the shown plane's
            // world u/v directions into patient-space directions.
            var toPatient = CtPatientToWorld.inverse;
            var pu = toPatient.MultiplyVector(ctShownPlane.u);
            var pv = toPatient.MultiplyVector(ctShownPlane.v);
            var style = new GUIStyle(smallStyle) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, wordWrap = false, padding = new RectOffset(0, 0, 0, 0) };
            void Tag(Vector2 center, string text)
            {
                // Each tag is a pill 14px wider than its text and 20px tall, centred on the given
                // point.
                float width = style.CalcSize(new GUIContent(text)).x + 14;
                var r = new Rect(center.x - width * 0.5f, center.y - 10, width, 20);
                RoundRect(r, new Color(0, 0, 0, 0.45f), 9);
                GUI.Label(r, text, style);
            }
            style.normal.textColor = new Color(1, 1, 1, 0.85f);
            // +u labels the right edge and −u the left. +v labels the top and −v the bottom.
            Tag(new Vector2(image.xMax - 28, image.center.y), SideName(pu));
            Tag(new Vector2(image.x + 28, image.center.y), SideName(-pu));
            Tag(new Vector2(image.center.x, image.y + 16), SideName(pv));
            Tag(new Vector2(image.center.x, image.yMax - 16), SideName(-pv));
        }
    }
}
