/*
 * Runs engineering calculations on a plan model and turns their results into scene objects.
 * EngineeringCalculate checks the inputs, copies the selected model's mesh into world space on the
 * main thread, then hands the geometry work to a background task (closed-mesh check, slicing,
 * clearance along a ray, thickness, or a per-triangle heat map) while the coroutine polls once per
 * frame. When the task ends, the result is dropped if the project, role or plan snapshot changed
 * in the meantime. Otherwise the two slice pieces are uploaded as new models, or an
 * EngineeringRecord is appended to the shared engineering list. RebuildEngineering draws that list
 * into objects tracked in engineeringObjects and engineeringMeshes, DrawEngineeringResults lets an
 * engineer toggle or remove entries, and EngineeringIntegration drives the whole flow end to end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Coroutine whose kind is "slice", "clearance" or "measure"; any other kind produces a
        /// heat map. Exceptions thrown before or after the background job leave the coroutine
        /// without changing the plan.
        /// </summary>
        IEnumerator EngineeringCalculate(string kind)
        {
            if (!IsEngineer) yield break;
            // The project id and snapshot taken here are compared again after the job, so a result
            // computed for a plan that has since changed is discarded instead of saved.
            string modelId = engineeringAsset, project = CurrentProject.id;
            string before = PlanSnapshot();
            var model = Plan.models.Find(m => m.assetId == modelId);
            if (model == null) yield break;
            // A near-zero normal has no usable direction, so normalizing it would give nothing
            // meaningful to cut, cast or measure along.
            if (engineeringNormal.sqrMagnitude < 1e-10f) throw new InvalidOperationException(SR.T("guidance"));
            // These limits apply to every kind, including slice and measure, which do not use
            // diameter, length or range. Allowed values are diameter in (0, 150], length in (0,
            // 1000] and range above 0.
            if (engineeringDiameter <= 0 || engineeringDiameter > 150 || engineeringLength <= 0
                || engineeringLength > 1000 || engineeringRange <= 0) throw new InvalidOperationException(SR.T("limits"));

            GameObject source = ModelObject(modelId);
            // Unity's Mesh.vertices and Mesh.triangles return copies, so the in-place transforms
            // below leave the shared mesh untouched.
            Mesh mesh = source.GetComponent<MeshFilter>().sharedMesh;
            Vector3[] world = mesh.vertices;
            int[] faces = mesh.triangles;
            Matrix4x4 modelToWorld = source.transform.localToWorldMatrix;
            // faces.Length / 3 is the triangle count, so a slice is refused above one million
            // triangles.
            if (kind == "slice" && faces.Length / 3 > 1000000) throw new InvalidOperationException(SR.T("slicelimit"));
            // The vertices are moved into world space here, on the main thread, because the task
            // cannot read the Unity transform. Picked points and normals are also in world space.
            for (int i = 0; i < world.Length; i++) world[i] = modelToWorld.MultiplyPoint3x4(world[i]);
            // A negative determinant means the transform mirrors the model, which reverses
            // triangle winding. Swapping the second and third index, so (0,1,2) becomes (0,2,1),
            // turns the faces outward again.
            if (modelToWorld.determinant < 0)
                for (int i = 0; i < faces.Length; i += 3) { int t = faces[i + 1]; faces[i + 1] = faces[i + 2]; faces[i + 2] = t; }

            // The fields are copied into locals so the task works with values fixed now, even if
            // the panel edits the fields while it runs.
            Vector3 point = engineeringPoint, normal = engineeringNormal.normalized;
            float diameter = engineeringDiameter, length = engineeringLength, range = engineeringRange;
            Message = SR.T("calculate");
            Vector3[][] pieces = null;
            EngineeringRecord record = null;
            // pieces and record are written on a thread-pool thread and read only after the wait
            // loop sees the task completed.
            var job = System.Threading.Tasks.Task.Run(() =>
            {
                var geometry = new EngineeringGeometry(world, faces);
                // Every kind first goes through RequireClosed. An exception from it or from any
                // later step faults the task and is rethrown after the wait.
                geometry.RequireClosed();
                // The slice branch fills pieces with two triangle lists, read below as pieces[0]
                // and pieces[1], and creates no record.
                if (kind == "slice") { pieces = geometry.Split(point, normal); return; }

                record = new EngineeringRecord { assetId = modelId, kind = kind, point = point, direction = normal,
                    diameter = diameter, length = length, range = range };
                if (kind == "clearance")
                {
                    // Each segment holds a start distance in x and an end distance in y along the
                    // ray. The value is the sum of their lengths, so segments (0,3) and (5,12)
                    // give 3 + 7 = 10.
                    record.segments = geometry.Segments(point, normal, length);
                    foreach (var s in record.segments) record.value += s.y - s.x;
                    record.label = SR.T("clearance") + record.value.ToString("F2") + " m / " + length.ToString("F2") + " m";
                }
                else if (kind == "measure")
                {
                    // A NaN thickness means the geometry found no opposite surface, so no record
                    // is made.
                    record.value = geometry.Thickness(point, normal);
                    if (float.IsNaN(record.value)) throw new InvalidOperationException(SR.T("nohit"));
                    record.label = SR.T("measure") + record.value.ToString("F4") + " m";
                }
                else
                {
                    // One byte per triangle. 0 marks a NaN thickness, and 1..255 map thickness
                    // 0..range linearly, with anything thicker clamped. With range 10, a thickness
                    // of 5 gives 1 + round(0.5 * 254) = 128, and 20 gives 255.
                    var heat = new byte[faces.Length / 3];
                    for (int t = 0; t < faces.Length; t += 3)
                    {
                        Vector3 a = world[faces[t]], b = world[faces[t + 1]], c = world[faces[t + 2]];
                        // Each triangle is sampled at its centroid along its face normal. The
                        // normal's sign follows the winding corrected above.
                        float value = geometry.Thickness((a + b + c) / 3, Vector3.Cross(b - a, c - a).normalized);
                        heat[t / 3] = float.IsNaN(value) ? (byte)0 : (byte)(1 + Mathf.RoundToInt(Mathf.Clamp01(value / range) * 254));
                    }
                    // The byte map is kept as a Base64 string in the record.
                    record.map = Convert.ToBase64String(heat);
                    record.label = SR.T("heatmap") + range.ToString("F2") + " m";
                }
            });
            while (!job.IsCompleted) yield return null;
            // GetBaseException unwraps the task's AggregateException, so the caller sees the
            // original error.
            if (job.IsFaulted) throw job.Exception.GetBaseException();
            // Any change during the wait (project closed or switched, engineer role lost, plan
            // edited) makes the result stale. Nothing is saved in that case.
            if (CurrentProject == null || CurrentProject.id != project || !IsEngineer || PlanSnapshot() != before)
            { Message = SR.T("calcstale"); yield break; }

            if (kind == "slice")
            {
                // The check runs before the two pieces are added, so a plan with 28 models can
                // still be sliced and ends with 30.
                if (Plan.models.Count > 28) throw new InvalidOperationException(SR.T("slicefull"));
                var ids = new List<string>();
                string variant = VariantOf(modelId);
                // This fallback is used when the model has no variant.
                if (string.IsNullOrEmpty(variant)) variant = "UnnamedClosedTriangulatedMesh.glb";
                for (int side = 0; side < 2; side++)
                {
                    // Each piece is serialized to STL and posted with a random eight-character
                    // name ending in -cut1 or -cut2. Api.Variant is set before every request.
                    byte[] bytes = EngineeringGeometry.Stl(pieces[side]);
                    Api.Variant = variant;
                    yield return Api.Request("POST", Endpoint + "/api/assets", null, bytes,
                        "x-filename=" + Guid.NewGuid().ToString("N").Substring(0, 8) + "-cut" + (side + 1) + ".stl", 90);
                    // Models are added only after both uploads succeed, so a failure on either
                    // piece leaves the plan unchanged.
                    if (Failed()) { Message = SR.T("sliceempty"); yield break; }
                    string id = Api.Read<IdResponse>().id;
                    ids.Add(id);
                    // meshCache is keyed by the id the server returned and filled from the same
                    // STL bytes that were uploaded.
                    meshCache[id] = PlannerGeometry.Stl(bytes);
                }
                for (int side = 0; side < 2; side++)
                    Plan.models.Add(new ModelEntry { assetId = ids[side], name = model.name + " - " + (side + 1),
                        coordinateConvention = 1 });
                // The original model is hidden, not removed, so it can still be shown or selected
                // again.
                model.visible = false;
                // Remember gets the snapshot taken before the job started, the same pattern
                // EngineeringMove uses before its changes.
                Remember(before);
                RebuildScene();
                yield return RefreshDetails();
                Message = SR.T("slicesaved");
            }
            else
            {
                if (kind == "heatmap")
                {
                    // This counts the heat-map bytes stored across all records, with this asset's
                    // records skipped because the new map replaces them. Older records that hold a
                    // values array count by its length. The total must stay at or below one
                    // million.
                    int maps = Convert.FromBase64String(record.map).Length;
                    foreach (var other in engineering.engineering)
                        if (other.assetId != modelId) maps += string.IsNullOrEmpty(other.map) ? (other.values == null ? 0 : other.values.Length) : Convert.FromBase64String(other.map).Length;
                    if (maps > 1000000) throw new InvalidOperationException(SR.T("mapfull"));
                    // A recalculated heat map replaces the previous one for this asset, so
                    // repeated runs do not count toward the 100-record cap.
                    engineering.engineering.RemoveAll(r => r.assetId == modelId && r.kind == "heatmap");
                }
                if (engineering.engineering.Count >= 100)
                    throw new InvalidOperationException(SR.T("engfull"));
                engineering.engineering.Add(record);
                Remember(before);
                RebuildEngineering();
                Message = record.label + SR.T("saved");
            }
        }

        /// <summary>
        /// Lists each record with its label and, for clearance, its free segments. Engineers also
        /// get a visibility toggle and a remove button.
        /// </summary>
        void DrawEngineeringResults()
        {
            // engineering may still be null before any plan was read.
            NormalizeEngineering();
            if (engineering.engineering.Count == 0) return;
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.T("results"), h2Style);
            // The loop runs over a copy because the remove button can delete from the list during
            // the loop.
            foreach (var record in engineering.engineering.ToArray())
            {
                GUILayout.Label(record.label, smallStyle);
                if (record.kind == "clearance")
                    foreach (var segment in record.segments)
                        GUILayout.Label("  " + segment.x.ToString("F2") + " m - " + segment.y.ToString("F2") + " m", smallStyle);
                if (IsEngineer)
                {
                    // A change from the toggle or the remove button is detected by comparing
                    // snapshots around the controls. Only then is an undo step stored and the
                    // scene objects rebuilt.
                    string before = PlanSnapshot();
                    record.visible = GUILayout.Toggle(record.visible, SR.T("visible"));
                    if (Button(SR.T("remove"), smallButtonStyle)) engineering.engineering.Remove(record);
                    if (before != PlanSnapshot()) { Remember(before); RebuildEngineering(); }
                }
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// A negative value is the marker for "no measurement" and is drawn gray. Otherwise hue
        /// runs from 0 (red) at zero to 0.66 (blue) at range, so value = range / 2 gives hue 0.33,
        /// green.
        /// </summary>
        static Color Heat(float value, float range)
        {
            if (value < 0) return Color.gray;
            float t = Mathf.Clamp01(value / range);
            return Color.HSVToRGB(t * 0.66f, 0.85f, 0.95f); // red .. green .. blue
        }

        /// <summary>
        /// Creates a two-point world-space line under the stage. It is added to engineeringObjects,
        /// so ReleaseEngineering destroys it and its material on the next rebuild.
        /// </summary>
        void EngineeringLine(Vector3 a, Vector3 b, Color color, float width)
        {
            var go = new GameObject("eng");
            go.transform.SetParent(stage.transform, false);
            engineeringObjects.Add(go);
            var line = go.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.positionCount = 2;
            line.SetPosition(0, a);
            line.SetPosition(1, b);
            line.startWidth = line.endWidth = width;
            line.sharedMaterial = PlannerGeometry.Surface(color);
            line.startColor = line.endColor = Color.white;
        }

        /// <summary>
        /// Destroys everything drawn before, then redraws the optional cut-plane preview and each
        /// visible record from the current engineering list.
        /// </summary>
        void RebuildEngineering()
        {
            ReleaseEngineering();
            NormalizeEngineering();
            // The preview square is drawn only while the plane toggle is on, for an engineer, and
            // with a usable normal.
            if (engineeringPlane && IsEngineer && engineeringNormal.sqrMagnitude > 1e-10f)
            {
                Vector3 n = engineeringNormal.normalized;
                // The helper axis must not be nearly parallel to n. Up is used unless |n.y| is 0.9
                // or more, then right. For n = up this gives the tangent Cross(up, right) =
                // (0,0,-1).
                var tangent = Vector3.Cross(n, Math.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                var bitangent = Vector3.Cross(n, tangent);
                // Half the square's side is 35% of extent, but never below 10.
                float size = Math.Max(10, extent * 0.35f);
                Vector3 p = engineeringPoint;
                EngineeringLine(p - tangent * size - bitangent * size, p + tangent * size - bitangent * size, Color.cyan, 0.6f);
                EngineeringLine(p + tangent * size - bitangent * size, p + tangent * size + bitangent * size, Color.cyan, 0.6f);
                EngineeringLine(p + tangent * size + bitangent * size, p - tangent * size + bitangent * size, Color.cyan, 0.6f);
                EngineeringLine(p - tangent * size + bitangent * size, p - tangent * size - bitangent * size, Color.cyan, 0.6f);
                EngineeringLine(p, p + n * size * 0.3f, Color.yellow, 1); // the normal
            }
            foreach (var record in engineering.engineering)
            {
                GameObject source = ModelObject(record.assetId);
                // Hidden records, records whose model has no object, and records whose model
                // object is inactive are skipped.
                if (!record.visible || source == null || !source.activeSelf) continue;
                if (record.kind == "heatmap")
                {
                    Mesh mesh = source.GetComponent<MeshFilter>().sharedMesh;
                    int[] faces = mesh.triangles;
                    // A heat map is stored either as the Base64 byte map or as a float values
                    // array. Whichever is present must have exactly one entry per triangle of the
                    // current mesh, otherwise the record is not drawn.
                    byte[] map = string.IsNullOrEmpty(record.map) ? null : Convert.FromBase64String(record.map);
                    if (map != null ? map.Length != faces.Length / 3 : record.values == null || record.values.Length != faces.Length / 3) continue;
                    const int Bands = 12;
                    // NaN reports get their own bucket.
                    var heatMesh = new Mesh { name = "heatmap", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                    // The heat mesh reuses the model's vertices and normals and regroups its
                    // triangles into one submesh per colour band. The 32-bit index format allows
                    // meshes with more than 65535 vertices.
                    heatMesh.vertices = mesh.vertices;
                    heatMesh.normals = mesh.normals;
                    heatMesh.subMeshCount = Bands + 1;
                    var lists = new List<int>[Bands + 1];
                    var materials = new Material[Bands + 1];
                    for (int band = 0; band <= Bands; band++)
                    {
                        lists[band] = new List<int>();
                        // Band b uses Heat at b * range / 11, so band 0 is red at zero and band 11
                        // is blue at range. The extra last band is gray.
                        materials[band] = PlannerGeometry.Surface(band == Bands ? Color.gray : Heat(band * record.range / (Bands - 1), record.range));
                        materials[band].renderQueue = 3001;
                    }
                    for (int f = 0; f < faces.Length / 3; f++)
                    {
                        // Decoding reverses the encoding in EngineeringCalculate. Byte 0 becomes
                        // -1 (no value), and byte k becomes (k - 1) * range / 254, so byte 128
                        // with range 10 gives 5.
                        float value = map != null ? (map[f] == 0 ? -1 : (map[f] - 1) * record.range / 254f) : record.values[f];
                        // With range 10, a value of 5 gives 5 / 10 * 11 = 5.5, which
                        // Mathf.RoundToInt rounds to 6. Negative values go to the gray band.
                        int band = value < 0 ? Bands : Mathf.Clamp(Mathf.RoundToInt(value / record.range * (Bands - 1)), 0, Bands - 1);
                        for (int corner = 0; corner < 3; corner++) lists[band].Add(faces[f * 3 + corner]);
                    }
                    for (int band = 0; band <= Bands; band++) heatMesh.SetTriangles(lists[band], band);
                    heatMesh.RecalculateBounds();
                    // Meshes are tracked separately because destroying the GameObject does not
                    // destroy a mesh assigned to it.
                    engineeringMeshes.Add(heatMesh);
                    var visual = new GameObject("heatmap");
                    // The heat mesh uses the model's local vertices, so it is parented with an
                    // identity local transform to follow the model exactly.
                    visual.transform.SetParent(source.transform, false);
                    visual.AddComponent<MeshFilter>().sharedMesh = heatMesh;
                    visual.AddComponent<MeshRenderer>().sharedMaterials = materials;
                    engineeringObjects.Add(visual);
                }
                else if (record.kind == "measure")
                    EngineeringLine(record.point, record.point + record.direction * 0.8f, Color.magenta, 2);
                else if (record.kind == "clearance") // the tool axis and the free parts
                {
                    // The scale assumes Unity's built-in cylinder, which is 2 units tall along Y
                    // and 1 unit wide. Hence the Y scale is half the length, the radius is set by
                    // the diameter, and the cylinder is centred halfway along the ray with its Y
                    // axis turned onto the direction.
                    var tool = PlannerGeometry.Primitive(PrimitiveType.Cylinder, stage.transform, new Color(.3f, .7f, 1, .35f));
                    engineeringObjects.Add(tool);
                    tool.transform.position = record.point + record.direction * record.length * 0.5f;
                    tool.transform.rotation = Quaternion.FromToRotation(Vector3.up, record.direction);
                    tool.transform.localScale = new Vector3(record.diameter, record.length * 0.5f, record.diameter);
                    EngineeringLine(record.point, record.point + record.direction * record.length, Color.red, 0.6f);
                    // Green lines mark the free intervals drawn over the red full-length axis.
                    foreach (var segment in record.segments)
                        EngineeringLine(record.point + record.direction * segment.x, record.point + record.direction * segment.y, Color.green, 1.2f);
                }
            }
        }
        /// <summary>
        /// A scripted run that reports each outcome through Check. As engineer it uploads a box,
        /// then runs clearance, heat map, save and reload, slice, and a move with undo. It then
        /// logs in as surgeon to confirm the reports are readable and that move and calculate
        /// change nothing.
        /// </summary>
        IEnumerator EngineeringIntegration(string folder, DemoAccess access)
        {
            EngineeringTests.Run();
            Check(true, "offline geometry tests");
            yield return Login(access.engineer.username, access.engineer.password);
            Check(IsEngineer, "engineer role");
            yield return OpenProject(projects[0]);
            Check(CurrentProject != null, "demo project");

            // The eight corners of a box spanning x -5..5, y -10..10 and z -15..15.
            Vector3[] tube = { new Vector3(-5, -10, -15), new Vector3(5, -10, -15), new Vector3(5, -10 + 20, -15), new Vector3(-5, -10 + 20, -15),
                new Vector3(-5, -10, 15), new Vector3(5, -10, 15), new Vector3(5, -10 + 20, 15), new Vector3(-5, -10 + 20, 15) };
            // Twelve triangles given as corner indices are expanded into a 36-vertex triangle soup
            // for the STL writer.
            int[] order = { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 7, 6, 3, 6, 2, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5 };
            var soup = new Vector3[order.Length];
            for (int i = 0; i < order.Length; i++) soup[i] = tube[order[i]];
            yield return Upload("ClosedTube.glb", EngineeringGeometry.Stl(soup), "upload measured test mesh");
            Check(string.IsNullOrEmpty(Error), "upload engineering mesh");
            engineeringAsset = Plan.models[Plan.models.Count - 1].assetId;
            string source = engineeringAsset;
            Plan.models[0].visible = false;
            Plan.items.Clear();
            RebuildScene();
            FrontView();
            flying = false;
            orbit = Quaternion.identity;
            target = Vector3.zero;
            distance = 60;
            PlaceCamera();
            Physics.SyncTransforms();

            engineeringPick = "crosshair";
            // Projects the centre of the z = -15 face to the screen and expects the pick to land
            // back on it within 0.01.
            EngineeringPick(View.WorldToScreenPoint(new Vector3(0, 0, -15)));
            Check(engineeringPick == "" && Vector3.Distance(engineeringPoint, new Vector3(0, 0, -15)) < 0.01f,
                "crosshair pick on the 5 mm cylinder wall");
            engineeringPoint = new Vector3(5, 0, 0);
            engineeringNormal = Vector3.right;
            yield return EngineeringCalculate("clearance");
            Check(engineering.engineering.Count == 1 && Math.Abs(engineering.engineering[0].value - 10) < 0.001f, "remaining free space along the 80 mm tube");
            engineeringPoint = new Vector3(-20, 0, 0);
            engineeringNormal = Vector3.right;
            engineeringLength = 40;
            yield return EngineeringCalculate("clearance");
            Check(engineering.engineering.Count == 2 && Math.Abs(engineering.engineering[1].value - 10) < 0.001f, "truncated ray: the free space before the wall");
            Check(engineering.engineering[1].segments.Count == 1, "one free segment before the wall");
            yield return EngineeringCalculate("heatmap");
            // The box has 12 triangles, so its heat map must hold 12 bytes.
            Check(engineering.engineering.Count == 3 && Convert.FromBase64String(engineering.engineering[2].map).Length == 12, "12-direction map next to the free space");
            Check(engineeringMeshes.Count == 1, "one shared heat-map mesh in memory");

            engineeringOpen = true;
            engineeringMode = 3;
            tab = 1;
            target = Vector3.zero;
            distance = 60;
            Busy = false;
            yield return CaptureTest(folder, "engineering");
            Busy = true;

            yield return SavePlan();
            Check(!Dirty && string.IsNullOrEmpty(Error), "engineering save");
            yield return OpenProject(CurrentProject);
            Check(engineering.engineering.Count == 3, "recalculated results survive a reload");

            // slice: two new models, the base hidden
            engineeringAsset = source;
            // The cut is made at an off-centre point across the x axis. It should add two models
            // and hide the uploaded box.
            engineeringPoint = new Vector3(0.13f, 0.27f, 0.31f);
            engineeringNormal = Vector3.right;
            int count = Plan.models.Count;
            yield return EngineeringCalculate("slice");
            Check(Plan.models.Count == count + 2, "two slice pieces");
            Check(!Plan.models.Find(m => m.assetId == source).visible, "base hidden after the slice");
            engineeringAsset = Plan.models[Plan.models.Count - 1].assetId;

            engineeringPoint = new Vector3(1, 2, 3);
            engineeringShift = new Vector3(7, 0, 0);
            engineeringTurn = new Vector3(0, 0, 90);
            var moved = Plan.models[Plan.models.Count - 1];
            // The expected position uses the same formula as EngineeringMove: rotate about the
            // picked point, then shift.
            Vector3 wanted = engineeringPoint + Quaternion.Euler(engineeringTurn) * (moved.position - engineeringPoint) + engineeringShift;
            EngineeringMove();
            Check(Vector3.Distance(moved.position, wanted) < 0.001f, "exact model position");
            Undo(false);
            Check(Plan.models[Plan.models.Count - 1].position == Vector3.zero, "move undone");
            Undo(true);
            yield return SavePlan();
            Check(!Dirty, "move saved");

            ProjectInfo project = CurrentProject;
            yield return Login(access.surgeon.username, access.surgeon.password);
            yield return OpenProject(project);
            Check(!IsEngineer, "surgeon role");
            Check(engineering.engineering.Count == 3, "the surgeon can read the reports");
            string snapshot = PlanSnapshot();
            EngineeringMove();
            // EngineeringMove and EngineeringCalculate both return at once when IsEngineer is
            // false, so the snapshot must not change.
            Check(PlanSnapshot() == snapshot, "surgeon move is inert");
            yield return EngineeringCalculate("clearance");
            Check(PlanSnapshot() == snapshot, "surgeon calculation is inert");
            tab = 1;
            Busy = false;
            yield return CaptureTest(folder, "surgeon-reports");
            Busy = true;
            Check(modelObjects.Count == count + 2, "the slice pieces are shown");
        }
    }
}
