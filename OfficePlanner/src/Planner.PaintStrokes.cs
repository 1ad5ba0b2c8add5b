/*
 * Keeps the paint strokes of the current plan and turns them into scene objects, and also holds
 * ruler drawing, a segment clip, role checks and variant lists. Stroke points are stored in the
 * local space of the model root they were drawn on and are converted to world space whenever they
 * are drawn, previewed or hit-tested. A stroke starts with a snapshot at pen-down
 * (`PaintPointer`), gains spaced points while the pointer moves, and on release is appended,
 * recorded for undo, rebuilt and followed by `ApplyCut`. Every display object is thrown away and
 * recreated by `RebuildPaint` after any change. Undo snapshots splice the plan, paint and
 * engineering JSON into one string, and `PlanRestore` reads all three back out of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>CT 视图的横向刻度尺——贴在图像底边内侧。单位：米。
        /// 挑不超过图像宽度 28% 的最大档位作为刻度长度（1/2/5/10/20/50/100/200）。</summary>
        void DrawCtRuler(Rect image)
        {
            // Pixels per unit, from the image width and the span `ctShownSpan` shown across it.
            float pxPerMm = image.width / ctShownSpan;
            float[] stops = { 1f, 2f, 5f, 10f, 20f, 50f, 100f, 200f };
            float major = stops[0];
            // Keeps the largest stop that fits 28% of the width, or 1 if none does. For example, a
            // 500-pixel image showing 50 units gives 10 px per unit and a 140-pixel limit, so the
            // stop is 10 and the bar is 100 pixels.
            foreach (float s in stops) if (s * pxPerMm <= image.width * 0.28f) major = s;
            float majorPx = major * pxPerMm;
            if (majorPx < 18f) return;              // 范围太小就不画了
            float left = image.x + 16f;
            float top = image.yMax - 34f;   // 固定高度，与缩放级别解耦
            var ink = new Color(1, 1, 1, 0.85f);
            // A translucent dark backing, then the bar and its two end ticks in near-white.
            RoundRect(new Rect(left - 6f, top - 18f, majorPx + 12f, 30f), new Color(0, 0, 0, .4f), 8f);
            RoundRect(new Rect(left, top + 3f, majorPx, 2f), ink, 1f);
            RoundRect(new Rect(left, top - 2f, 2f, 10f), ink, 1f);
            RoundRect(new Rect(left + majorPx - 2f, top - 2f, 2f, 10f), ink, 1f);
            var style = new GUIStyle(smallStyle) { alignment = TextAnchor.MiddleCenter, wordWrap = false,
                padding = new RectOffset(0, 0, 0, 0), fontSize = 11 };
            style.normal.textColor = ink;
            GUI.Label(new Rect(left, top - 17f, majorPx, 14f), major.ToString("0.##") + " 米", style);
        }

        /// <summary>编辑视图的下/左边缘刻度尺——平面图的绝对坐标直尺。
        /// area 是图像矩形，leftMm/topMm 是图像左缘与顶缘在世界（图纸）坐标下的 X / -Z；perMm 是每毫米的像素数。</summary>
        void DrawEdgeRulers(Rect area, float perMm, float leftMm, float topMm)
        {
            // Zero, negative, infinite or NaN scales would give an endless or empty tick loop, so
            // nothing is drawn.
            if (perMm <= 0f || float.IsInfinity(perMm) || float.IsNaN(perMm)) return;
            float[] stops = { 1f, 2f, 5f, 10f, 20f, 50f, 100f, 200f, 500f, 1000f };
            float major = stops[stops.Length - 1];
            // The major step is the first stop at least 56 pixels apart; if none reaches that, it
            // stays at 1000.
            foreach (float s in stops) if (s * perMm >= 56f) { major = s; break; }
            // The minor step is a tenth of the major step when major ticks are at least 110 pixels
            // apart, otherwise a fifth. For example, at 3 px per unit the major step is 20 (60
            // pixels) and the minor step is 4.
            float minor = major / (major * perMm >= 110f ? 10f : 5f);

            var fillInk = new Color(0, 0, 0, .45f);
            var ticksInk = new Color(1, 1, 1, .8f);
            var minorInk = new Color(1, 1, 1, .45f);
            var centreLabel = new GUIStyle(smallStyle) { fontSize = 10, wordWrap = false, clipping = TextClipping.Overflow,
                padding = new RectOffset(0, 0, 0, 0), alignment = TextAnchor.MiddleCenter };
            centreLabel.normal.textColor = ticksInk;
            var leftLabel = new GUIStyle(centreLabel) { alignment = TextAnchor.MiddleLeft };
            // The bottom band spans the full width, and the 30-wide left band stops above it so
            // the corner is shared only once.
            Rect bottomRule = new Rect(area.x, area.yMax - RulerBand, area.width, RulerBand);
            Rect leftRule = new Rect(area.x, area.y, 30f, area.height - RulerBand);
            GUI.DrawTexture(bottomRule, Texture2D.whiteTexture, ScaleMode.StretchToFill,
                true, 0, fillInk, 0, 0);
            GUI.DrawTexture(leftRule, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, fillInk, 0, 0);

            // 水平刻度（在图像底边条带内）
            float lastMm = leftMm + area.width / perMm;
            // Starts at the first multiple of the minor step at or right of the left edge.
            for (float a = Mathf.Ceil(leftMm / minor) * minor; a <= lastMm; a += minor)
            {
                float x = area.x + (a - leftMm) * perMm;
                // Ticks under the left band are skipped.
                if (x < leftRule.xMax + 2f) continue;
                // `a` builds up float error as steps are added, so a tick counts as major when it
                // lies within 1% of a minor step from a multiple of the major step.
                bool isMajor = Mathf.Abs(Mathf.Round(a / major) * major - a) < minor * .01f;
                GUI.DrawTexture(new Rect(x - .5f, area.yMax - (isMajor ? 10f : 5f), 1f, (isMajor ? 10f : 5f)),
                    Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, isMajor ? ticksInk : minorInk, 0, 0);
                if (isMajor) GUI.Label(new Rect(x - 24f, bottomRule.y + 1f, 48f, 12f), Mathf.Round(a).ToString("0.## m"), centreLabel);
            }
            // 垂直刻度（在图像左边条带内）
            float floorMm = topMm - area.height / perMm;
            // Runs downward from the top edge, because y on screen grows as the world value falls.
            for (float a = Mathf.Floor(topMm / minor) * minor; a >= floorMm; a -= minor)
            {
                float y = area.y + (topMm - a) * perMm;
                // Ticks that would overlap the bottom band are skipped.
                if (y > bottomRule.y - 2f) continue;
                bool isMajor = Mathf.Abs(Mathf.Round(a / major) * major - a) < minor * .01f;
                GUI.DrawTexture(new Rect(area.x, y - .5f, isMajor ? 10f : 5f, 1f), Texture2D.whiteTexture, ScaleMode.StretchToFill,
                    true, 0f, isMajor ? ticksInk : minorInk, 0f, 0f);
                // Labels closer than 8 pixels to the top edge are left out so they are not cut
                // off.
                if (isMajor && y > area.y + 8f) GUI.Label(new Rect(area.x + 11f, y - 7f, RulerBand, 14f),
                    Mathf.Round(a).ToString("0.## m"), leftLabel);
            }
            GUI.Label(new Rect(area.x + 2f, bottomRule.y + 1f, leftRule.width - 4f, 20f), "米", centreLabel);
        }

        /// <summary>CT 视图里的一个世界点 → 边长为 side 的图像内的像素坐标。</summary>
        Vector2 SliceScreen(Vector2 p, float side)
        {
            // Maps the pan centre to the middle of the image and flips y. For example, with pan
            // (0,0), span 10 and side 400, the point (2.5, 2.5) lands at (300, 100).
            p = (p - ctShownPan) / ctShownSpan;
            return new Vector2((p.x + .5f) * side, (.5f - p.y) * side);
        }

        /// <summary>Liang-Barsky：把一段剪到截面方框 [0,size]² 里；在里面返回真。</summary>
        static bool ClipCt(ref Vector2 a, ref Vector2 b, float size)
        {
            float t0 = 0f, t1 = 1f;
            Vector2 d = b - a;
            // Each pair of `p` and `q` entries stands for one edge: left, right, the y = 0 edge
            // and the y = size edge.
            float[] p = { -d.x, d.x, -d.y, d.y };
            float[] q = { a.x, size - a.x, a.y, size - a.y };
            for (int i = 0; i < 4; i++)
            {
                // A segment parallel to an edge lies wholly outside when it starts beyond that
                // edge.
                if (Mathf.Abs(p[i]) < 1e-8f) { if (q[i] < 0f) return false; continue; }
                float t = q[i] / p[i];
                // Negative `p` means the segment enters across this edge, which raises `t0`;
                // positive means it leaves, which lowers `t1`.
                if (p[i] < 0f) t0 = Mathf.Max(t0, t); else t1 = Mathf.Min(t1, t);
                if (t0 > t1) return false;
            }
            // `b` is set first because both ends are computed from the original `a`.
            b = a + d * t1;
            a = a + d * t0;
            return true;
        }

        /// <summary>
        /// `Strokes` aliases the bundle's list, and `PaintCount` treats a missing list as empty.
        /// </summary>
        List<PaintStroke> Strokes => paintBundle.paint;
        public int PaintCount => Strokes == null ? 0 : Strokes.Count;
        string PlanSnapshot()
        {   string planJson = JsonUtility.ToJson(Plan), paintJson = JsonUtility.ToJson(paintBundle);
            string engJson = JsonUtility.ToJson(engineering);
            // Splices three JSON objects into one: the plan's closing brace, both of the paint's
            // braces and the engineering data's opening brace are dropped. For example, {"a":1},
            // {"paint":[]} and {"e":2} become {"a":1,"paint":[],"e":2}.
            return planJson.Substring(0, planJson.Length - 1) + "," + paintJson.Substring(1, paintJson.Length - 2) + "," + engJson.Substring(1); }
        void PlanRestore(string snapshot)
        { Plan = JsonUtility.FromJson<PlanDocument>(snapshot); paintBundle = JsonUtility.FromJson<PaintBundle>(snapshot) ?? new PaintBundle();
            engineering = JsonUtility.FromJson<EngineeringBundle>(snapshot) ?? new EngineeringBundle(); NormalizeEngineering(); NormalizePlan(); }

        /// <summary>老方案（没有 plan 载荷）的涂鸦自动补成空结构，其它模块照常工作。</summary>
        void ReadPaint()
        {
            PaintEnvelope envelope = null;
            // Any exception from the read is swallowed, leaving `envelope` null, so plans without
            // a paint payload get an empty bundle.
            try { envelope = Api.Read<PaintEnvelope>(); } catch { }
            paintBundle = envelope == null || envelope.plan == null ? new PaintBundle() : envelope.plan;
            NormalizePaint();
        }

        void NormalizePaint()
        {
            // Makes the bundle, its list and each stroke's point list non-null, because the rest
            // of this code reads `points.Count` without checking for null.
            if (paintBundle == null) paintBundle = new PaintBundle();
            if (paintBundle.paint == null) paintBundle.paint = new List<PaintStroke>();
            foreach (PaintStroke st in paintBundle.paint)
                if (st.points == null) st.points = new List<Vector3>();
        }

        public int PaintObjectCount => paintObjects.Count;
        Color PaintColor => new Color(paintColor.x, paintColor.y, paintColor.z);
        static Color StrokeColor(PaintStroke stroke) => new Color(stroke.color.x, stroke.color.y, stroke.color.z);

        /// <summary>资产 id → 场景里的模型根对象；没有就返回 null。
        /// 涂鸦点存模型根节点的局部坐标，同一个模型内部的相对位置不随旋转/缩放漂移。</summary>
        GameObject ModelObject(string assetId) =>
            assetId != null && modelObjects.TryGetValue(assetId, out var g) ? g : null;

        ModelEntry ModelOf(GameObject obj)
        {
            // A reverse lookup by scanning: only an object that is itself a registered model root
            // matches, so a hit on a child collider returns null.
            foreach (var pair in modelObjects)
                if (pair.Value == obj)
                    return Plan.models.Find(m => m.assetId == pair.Key);
            return null;
        }

        Vector3 StrokeWorldPoint(PaintStroke stroke, int index)
        {
            GameObject obj = ModelObject(stroke.assetId);
            // When the model is gone, the stored point is used as a world position unchanged.
            return obj == null ? stroke.points[index] : obj.transform.TransformPoint(stroke.points[index]);
        }

        Vector3 StrokeAnchor(PaintStroke stroke) =>
            stroke.points.Count == 0 ? center : StrokeWorldPoint(stroke, stroke.points.Count / 2);

        /// <summary>销毁当前显示的涂鸦对象并释放贴面网格。</summary>
        void ReleasePaintObjects()
        {
            foreach (GameObject obj in paintObjects) DestroyObject(obj, false);
            paintObjects.Clear();
            // The patch meshes come from `BuildSurfaceMark` and are tracked in `paintMeshes`, so
            // they are destroyed here along with the objects.
            foreach (Mesh mesh in paintMeshes) if (mesh != null) UnityEngine.Object.Destroy(mesh);
            paintMeshes.Clear();
        }

        void ClearPaint()
        {
            ReleasePaintObjects();
            // Also drops the preview and any half-drawn stroke with its pending snapshot.
            if (paintPreview != null) { DestroyObject(paintPreview, false); paintPreview = null; paintLine = null; }
            activeStroke = null;
            paintBefore = null;
            selectedStroke = -1;
            paintBundle = new PaintBundle();   // 只清内存里的图层
        }

        /// <summary>按当前笔迹重建全部可见涂鸦的显示对象。</summary>
        public void RebuildPaint()
        {
            // Starts from nothing every time, so the display always matches the current list,
            // selection and visibility.
            ReleasePaintObjects();
            if (Strokes == null) return;
            for (int i = 0; i < Strokes.Count; i++)
            {
                PaintStroke stroke = Strokes[i];
                if (stroke == null || stroke.points == null || stroke.points.Count == 0 || !stroke.visible) continue;
                // The selected stroke is drawn 40% of the way toward white.
                Color visibleColor = i == selectedStroke
                    ? Color.Lerp(StrokeColor(stroke), Color.white, .4f) : StrokeColor(stroke);
                float width = Mathf.Max(.2f, stroke.width);
                if (stroke.mode == 1)
                {
                    GameObject patch = BuildSurfaceMark(stroke, visibleColor, i + 1);
                    // A surface patch can fail (no model, no mesh, no triangles near the points);
                    // the stroke then falls back to a line.
                    if (patch != null) { paintObjects.Add(patch); continue; }
                }
                // 线条涂鸦：挂在舞台下，用世界坐标。
                GameObject o = new GameObject("涂鸦" + (i + 1));
                o.transform.SetParent(stage.transform, false);
                // A single point cannot form a line, so it becomes a sphere whose diameter equals
                // the width.
                if (stroke.points.Count == 1)
                {
                    o.transform.position = StrokeWorldPoint(stroke, 0);
                    PlannerGeometry.Primitive(PrimitiveType.Sphere, o.transform, visibleColor).transform.localScale = Vector3.one * width;
                }
                else
                {
                    LineRenderer line = o.AddComponent<LineRenderer>();
                    line.useWorldSpace = true;
                    line.positionCount = stroke.points.Count;
                    for (int p = 0; p < stroke.points.Count; p++) line.SetPosition(p, StrokeWorldPoint(stroke, p));
                    line.startWidth = line.endWidth = width;
                    line.numCapVertices = 4;
                    line.numCornerVertices = 4;
                    line.sharedMaterial = PlannerGeometry.Surface(visibleColor);
                }
                paintObjects.Add(o);
            }
        }

        /// <summary>把笔迹附近的模型三角形复制出来、沿法线略微抬起，作为贴面涂鸦挂在模型下（模型局部空间）。</summary>
        GameObject BuildSurfaceMark(PaintStroke stroke, Color color, int number)
        {
            GameObject parent = ModelObject(stroke.assetId);
            // The mesh must be on the model root itself, because the stroke points are stored in
            // that root's local space.
            if (parent == null) return null;
            MeshFilter source = parent.GetComponent<MeshFilter>();
            if (source == null || source.sharedMesh == null) return null;
            Mesh mesh = source.sharedMesh;
            // Unity's `vertices`, `normals` and `triangles` properties return copies, so they are
            // read once here.
            Vector3[] vertices = mesh.vertices;
            if (vertices.Length == 0) return null;
            Vector3[] normals = mesh.normals;
            int[] sourceTriangles = mesh.triangles;
            // Only the x part of the root's scale is used, floored at 0.0001 to avoid dividing by
            // zero.
            float scale = Mathf.Max(.0001f, Mathf.Abs(parent.transform.lossyScale.x));
            // 笔宽是世界米数——按根节点缩放换算成局部空间的搜索半径和偏移。
            float searchRadius = Mathf.Max(.6f, stroke.width) / scale;
            // For example, width 1 at scale 2 gives a local search radius of 0.5 (0.6 is the
            // minimum width used) and a lift of 0.05.
            float lift = Mathf.Max(.05f, stroke.width * .1f) / scale;   // 面片离几何面的抬升距离
            // The cell size equals the search radius, so any point within the radius of a vertex
            // lies in that vertex's cell or in one of its 26 neighbours.
            Dictionary<long, List<Vector3>> grid = new Dictionary<long, List<Vector3>>();   // 笔迹点的空间哈希
            foreach (Vector3 point in stroke.points)
            {
                long cell = CellKey(point, searchRadius);
                if (!grid.TryGetValue(cell, out List<Vector3> bucket)) { bucket = new List<Vector3>(); grid[cell] = bucket; }
                bucket.Add(point);
            }
            float searchSquare = searchRadius * searchRadius;
            bool[] near = new bool[vertices.Length];
            for (int v = 0; v < vertices.Length; v++) near[v] = NearStroke(grid, vertices[v], searchRadius, searchSquare);
            Dictionary<int, int> map = new Dictionary<int, int>();
            List<Vector3> outVertices = new List<Vector3>(), outNormals = new List<Vector3>();
            List<int> outTriangles = new List<int>();
            bool hasNormals = normals != null && normals.Length == vertices.Length;
            for (int t = 0; t + 2 < sourceTriangles.Length; t += 3)
            {
                // A triangle is copied when any of its corners is near the stroke.
                if (!near[sourceTriangles[t]] && !near[sourceTriangles[t + 1]] && !near[sourceTriangles[t + 2]]) continue;
                for (int corner = 0; corner < 3; corner++)
                {
                    int sourceIndex = sourceTriangles[t + corner];
                    // `map` turns source vertex indices into output indices, so triangles that
                    // share a vertex in the source also share it in the copy.
                    if (!map.TryGetValue(sourceIndex, out int target))
                    {
                        target = outVertices.Count;
                        map[sourceIndex] = target;
                        // Without a normal for every vertex, each vertex is lifted straight up
                        // instead.
                        Vector3 normal = hasNormals ? normals[sourceIndex] : Vector3.up;
                        outVertices.Add(vertices[sourceIndex] + normal * lift);
                        outNormals.Add(normal);
                    }
                    outTriangles.Add(target);
                }
            }
            if (outTriangles.Count == 0) return null;
            Mesh markMesh = new Mesh { name = "涂鸦面片" };
            // The default 16-bit index format cannot address more than 65535 vertices, so 32-bit
            // indices are used for larger patches.
            if (outVertices.Count > 65000) markMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            markMesh.SetVertices(outVertices);
            markMesh.SetNormals(outNormals);
            markMesh.SetTriangles(outTriangles, 0);
            markMesh.RecalculateBounds();
            // Tracked so that `ReleasePaintObjects` can destroy the mesh.
            paintMeshes.Add(markMesh);
            GameObject o = new GameObject("贴面涂鸦" + number + "面");
            // Local placement keeps the copied vertices lined up with the model under any later
            // move, turn or scale.
            o.transform.SetParent(parent.transform, false);
            o.AddComponent<MeshFilter>().sharedMesh = markMesh;
            o.AddComponent<MeshRenderer>().sharedMaterial = PlannerGeometry.Surface(color);
            return o;
        }

        /// <summary>均匀空间哈希的格子键：整数坐标，冲突可接受（结果只做精确距离判定，误判只是多摸几个近点）。</summary>
        static long CellKey(Vector3 point, float cellSize)
        {
            long x = (long)Mathf.Floor(point.x / cellSize), y = (long)Mathf.Floor(point.y / cellSize), z = (long)Mathf.Floor(point.z / cellSize);
            // Cell coordinates are floored to integers and mixed with three large multipliers;
            // `NearStroke` must compute keys exactly the same way.
            return x * 73856093L ^ y * 19349663L ^ z * 83492791L;
        }

        static bool NearStroke(Dictionary<long, List<Vector3>> grid, Vector3 vertex, float cellSize, float radiusSquare)
        {
            long xa = (long)Mathf.Floor(vertex.x / cellSize), ya = (long)Mathf.Floor(vertex.y / cellSize), za = (long)Mathf.Floor(vertex.z / cellSize);
            // Searches the 27 cells around the vertex and stops at the first stroke point within
            // the radius.
            for (long cx = xa - 1; cx <= xa + 1; cx++)
                for (long cy = ya - 1; cy <= ya + 1; cy++)
                    for (long cz = za - 1; cz <= za + 1; cz++)
                        if (grid.TryGetValue(cx * 73856093L ^ cy * 19349663L ^ cz * 83492791L, out List<Vector3> bucket))
                            foreach (Vector3 p in bucket)
                                if ((p - vertex).sqrMagnitude <= radiusSquare) return true;
            return false;
        }

        void PaintPointer(Vector2 position, int phase)
        {
            if (IsManager) return;   // 管理者只能看不能改涂鸦
            if (paintTool == 2)   // 擦除只在按下时生效
            {
                // Erasing acts on pointer-down only; other phases are ignored while the eraser is
                // active.
                if (phase == 0) EraseAt(position);
                return;
            }
            // Release is handled before the raycast, so letting go anywhere, even off every model,
            // still ends the stroke.
            if (phase == 2) { FinishStroke(); return; }
            if (!Physics.Raycast(View.ScreenPointToRay(position), out RaycastHit hit)) return;
            ModelEntry entry = ModelOf(hit.collider.gameObject);
            // Hits on anything other than a registered model root are ignored.
            if (entry == null) return;
            if (phase == 0)
            {
                // No new stroke is started once the list holds `MaxStrokes` strokes.
                if (PaintCount >= MaxStrokes)
                {
                    Message = "涂鸦已达 " + MaxStrokes + " 笔上限，请先清除一些。";
                    return;
                }
                // The snapshot is taken before the stroke exists and is recorded for undo only if
                // the stroke is kept.
                paintBefore = PlanSnapshot();
                activeStroke = new PaintStroke
                {
                    assetId = entry.assetId,
                    color = paintColor,
                    width = paintWidth,
                    note = paintNote ?? "",
                    mode = paintShape
                };
                BeginPreview();
            }
            if (activeStroke == null || activeStroke.assetId != entry.assetId) return;   // 一笔只能留在起笔的那件模型上
            // The point is lifted off the surface along its normal by at least 0.15, or 0.55 of
            // the width if that is larger, so the line is not buried in the model.
            AddStrokePoint(hit.collider.gameObject, hit.point + hit.normal * Mathf.Max(0.15f, activeStroke.width * 0.55f));
        }

        /// <summary>在当前笔上记一个点（存成模型局部坐标），离上一点太近就忽略。</summary>
        void AddStrokePoint(GameObject obj, Vector3 world)
        {
            List<Vector3> list = activeStroke.points;
            if (list.Count >= MaxStrokePoints) return;   // 一笔最多 MaxStrokePoints 点
            // A new point is only kept when it is at least 0.4 (or half the width, if larger) away
            // from the last one, measured in world space.
            if (list.Count > 0 && Vector3.Distance(obj.transform.TransformPoint(list[list.Count - 1]), world)
                                  < Mathf.Max(0.4f, activeStroke.width * 0.5f)) return;
            list.Add(obj.transform.InverseTransformPoint(world));
            UpdatePreview(obj);
        }

        void BeginPreview()
        {
            // The preview object is created once and then reused for every stroke.
            if (paintPreview == null)
            {
                paintPreview = new GameObject("涂鸦缓存");
                paintPreview.transform.SetParent(stage.transform, false);   // 临时预览
                paintLine = paintPreview.AddComponent<LineRenderer>();
                paintLine.useWorldSpace = true;
            }
            Material oldMaterial = paintLine.sharedMaterial;
            paintLine.sharedMaterial = PlannerGeometry.Surface(PaintColor);
            // The new material is assigned before the old one is destroyed, so the renderer never
            // refers to a destroyed material.
            if (oldMaterial != null) UnityEngine.Object.Destroy(oldMaterial);
            paintLine.startWidth = paintLine.endWidth = Mathf.Max(.2f, paintWidth);
            paintLine.numCapVertices = 4;
            paintLine.numCornerVertices = 4;
            paintLine.positionCount = 0;
            paintPreview.SetActive(true);
        }

        void UpdatePreview(GameObject obj)
        {
            if (paintLine == null || activeStroke == null) return;
            List<Vector3> pts = activeStroke.points;
            paintLine.positionCount = pts.Count;
            // Every point is converted again from the model's local space, so the preview follows
            // the model.
            for (int i = 0; i < pts.Count; i++) paintLine.SetPosition(i, obj.transform.TransformPoint(pts[i]));
        }

        void FinishStroke()
        {
            if (activeStroke == null) return;
            PaintStroke done = activeStroke;
            activeStroke = null;
            if (paintPreview != null) paintPreview.SetActive(false);
            // A stroke with no points is thrown away together with its snapshot.
            if (done.points.Count == 0) { paintBefore = null; return; }
            Strokes.Add(done);
            selectedStroke = Strokes.Count - 1;
            // The snapshot from pen-down becomes the undo point, so undo removes the whole stroke.
            if (paintBefore != null) Remember(paintBefore);
            paintBefore = null;
            RebuildPaint();
            ApplyCut();
            Message = "已涂鸦：" + (string.IsNullOrEmpty(done.note) ? "（无备注）" : done.note) + "。右上角显示协作组员的共同更改。";
        }

        void EraseAt(Vector2 position)
        {
            int best = -1;
            float distance = float.MaxValue;
            // Finds the visible stroke whose screen-projected point lies closest to the press;
            // points behind the camera are skipped.
            for (int i = 0; i < PaintCount; i++)
            {
                PaintStroke stroke = Strokes[i];
                // 不可见的笔不响应擦除
                if (stroke.points == null || !stroke.visible) continue;
                for (int p = 0; p < stroke.points.Count; p++)
                {
                    Vector3 screen = View.WorldToScreenPoint(StrokeWorldPoint(stroke, p));
                    if (screen.z <= 0f) continue;
                    float d = Vector2.Distance(position, new Vector2(screen.x, screen.y));
                    if (d < distance) { distance = d; best = i; }
                }
            }
            // Too far means more than 30 pixels or 4.5% of the screen height, whichever is larger;
            // for example, about 48.6 pixels on a 1080-pixel screen.
            if (best < 0 || distance > Mathf.Max(30f, Screen.height * 0.045f)) { Message = "没有可擦除的涂鸦。"; return; }
            RemoveStroke(best);
        }

        /// <summary>是否还有可见的涂鸦。</summary>

        bool AnyMarkShown
        { get { for (int i = 0; i < PaintCount; i++) if (Strokes[i].visible) return true; return false; } }

        void SetAllMarksVisible(bool visible)
        {
            string before = PlanSnapshot();
            for (int i = 0; i < PaintCount; i++) Strokes[i].visible = visible;
            // If every stroke already had the requested visibility, no undo point is recorded and
            // nothing is rebuilt.
            if (before == PlanSnapshot()) return;   // 没有一条线要改
            Remember(before);
            RebuildPaint();
            Message = visible ? "已设为全部可见。" : "已设为全部不可见。";
        }

        /// <summary>删除一笔涂鸦并记撤销点（整块快照，和擦除/撤销一致）。</summary>
        public void RemoveStroke(int index)
        {
            if (IsManager) return;
            if (index < 0 || index >= PaintCount) return;
            string before = PlanSnapshot();
            string note = Strokes[index].note;
            Strokes.RemoveAt(index);
            // Keeps the selection on the same stroke when an earlier one is removed, for example 3
            // becomes 2. If the selected stroke itself goes, the selection passes to the next
            // stroke, or to the last one, or to -1 when the list is empty.
            if (index < selectedStroke) selectedStroke--;
            if (selectedStroke >= Strokes.Count) selectedStroke = Strokes.Count - 1;
            Remember(before);
            RebuildPaint();
            Message = "已清除" + (string.IsNullOrEmpty(note) ? "一条涂鸦。" : "涂鸦：" + note + "。");
        }

        public void FocusStroke(int index)
        {
            // A stroke with no points has no anchor to focus on.
            if (index < 0 || index >= PaintCount || Strokes[index].points.Count == 0) return;
            selectedStroke = index;
            SetPivot(StrokeAnchor(Strokes[index]));
            // Rebuilt so that the newly selected stroke is drawn lightened.
            RebuildPaint();
        }

        bool IsManager => User != null && User.role == "manager";
        /// <summary>
        /// Admins count as engineers unless their role is `manager`.
        /// </summary>
        bool IsEngineer => !IsManager && User != null && (User.role == "engineer" || IsAdmin);

        IEnumerator ChangeVariant(string action, string name, string newName = "")
        {
            yield return Api.Request("POST", Endpoint + "/variant",
                new VariantChange { action = action, name = name, new_name = newName }, null, null, 90, null);
            // After a failed request nothing local is changed.
            if (Failed()) yield break;
            if (action == "rename")
            {
                // A renamed variant keeps its place on either side of the comparison.
                if (compareLeft == name) compareLeft = newName;
                if (compareRight == name) compareRight = newName;
            }
            if (action == "delete")
            {
                // 删除后先退出对比，再重新打开项目。
                if (compareOn) SetCompare(false);
                DeleteDraft();
                // After a delete the project is opened again from scratch, instead of only
                // refreshing its details.
                yield return OpenProject(CurrentProject);
            }
            else
            {
                yield return RefreshDetails();
                // Expands the variant that was just created or renamed (by its new name), or the
                // one acted on otherwise.
                variantOpen[action == "create" || action == "rename" ? newName : name] = true;   // 新建出来的就自动展开，省一次点击
                variantNewName = "";
            }
        }

        /// <summary>资产所属的变体；资产夹直接决定变体，不必另外给资产登记属于哪个变体。</summary>
        string VariantOf(string assetId)
        {
            AssetInfo asset = Array.Find(assets, a => a.id == assetId);
            // An unknown asset or one without a folder belongs to the unnamed default variant, the
            // empty string.
            return asset != null && !string.IsNullOrEmpty(asset.folder) ? asset.folder : "";
        }

        static string VariantTitle(string folder) =>
            !string.IsNullOrEmpty(folder) ? folder : "默认";

        /// <summary>按 #N 数字序编号；没有编号的沉到列表最后但相互稳定。</summary>
        static int VariantOrder(string folder)
        {
            int n;
            // The first character is skipped and the rest must parse as an integer: "#3" gives 3,
            // while "", a single character or "#x" give `int.MaxValue`.
            return string.IsNullOrEmpty(folder) || folder.Length <= 1 || !int.TryParse(folder.Substring(1), out n) ? int.MaxValue : n;
        }

        Color ModelColor(int index)
        {
            ModelEntry entry = Plan.models[index];
            // Models without a custom colour cycle through `DefaultModelColors` by their index.
            return entry.customColor ? new Color(entry.color.x, entry.color.y, entry.color.z) : DefaultModelColors[index % DefaultModelColors.Length];
        }

        List<string> Variants()
        {
            // Starts from a copy of the workspace's variant list, or an empty one.
            List<string> variants = new List<string>(workspace == null || workspace.variants == null ? new string[0] : workspace.variants);
            foreach (ModelEntry entry in Plan.models)   // 方案里用到的变体也要进列表
            { string folder = VariantOf(entry.assetId); if (!variants.Contains(folder)) variants.Add(folder); }
            foreach (AssetInfo asset in assets)   // 截图资产所在的资产夹也算变体
                if (asset.kind == "screenshot") { string folder = asset.folder ?? ""; if (!variants.Contains(folder)) variants.Add(folder); }
            variants.Sort((a, b) =>
            { int order = VariantOrder(a).CompareTo(VariantOrder(b)); return order == 0 ? string.CompareOrdinal(a, b) : order; });
            return variants;
        }
    }
}
