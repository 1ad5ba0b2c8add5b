/*
 * Holds the engineering panel and its state handling, plus the layout of the guided-tour card. The
 * panel edits engineeringPoint, engineeringNormal, the tool sizes and the move offsets through
 * EngineeringNumber and EngineeringVector. Their raw text is kept in engineeringText until a pick,
 * a model change or a reset clears it, and the panel starts calculations, picks or moves.
 * EngineeringPick turns a click into a point and normal on the selected model. ReadEngineering and
 * NormalizeEngineering keep the engineering bundle non-null, and ReleaseEngineering destroys the
 * objects, materials and meshes made for results. EngineeringMove turns and shifts a model about
 * the chosen point and drops that model's records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// current is the position of this step among the steps that can be shown, and known is
        /// their total. With five steps, step 2 unavailable and tourIndex 3, known is 4 and current
        /// is 3.
        /// </summary>
        void DrawTourCard(TourStep step, float appear)
        {
            int current = 0;
            int known = 0;
            for (int index = 0; index < tour.Length; index++)
                if (index == tourIndex || TourAvailable(index))
                {
                    known++;
                    if (index <= tourIndex) current++;
                }
            // The step is last when no later step is available. The main button then finishes the
            // guide.
            bool last = true;
            for (int index = tourIndex + 1; index < tour.Length; index++)
                if (TourAvailable(index)) { last = false; break; }

            float cardWidth = Mobile ? W - 24f : 380f;
            float textWidth = cardWidth - 44f;
            GUIStyle stepStyle = new GUIStyle(sectionStyle)
            {
                padding = new RectOffset(0, 0, 0, 0),
                wordWrap = false
            };
            GUIStyle titleStyle = new GUIStyle(h2Style)
            {
                fontSize = 19,
                wordWrap = true,
                padding = new RectOffset(0, 0, 0, 0)
            };
            GUIStyle textStyle = new GUIStyle(bodyStyle)
            {
                wordWrap = true,
                padding = new RectOffset(0, 0, 0, 0)
            };
            textStyle.normal.textColor = Theme.TextMuted;
            string number = Lang.T("STEP " + current + " OF " + known).ToUpperInvariant();
            string title = Lang.T(step.title);
            string explanation = Lang.T(step.text);
            float titleHeight = titleStyle.CalcHeight(new GUIContent(title), textWidth);
            float textHeight = textStyle.CalcHeight(new GUIContent(explanation), textWidth);
            // The card height is the sum of fixed gaps plus the measured heights of the wrapped
            // title and text at textWidth.
            float cardHeight = 18f + 30f + titleHeight + 8f + textHeight + 18f + 42f + 22f;
            float x = (W - cardWidth) * 0.5f;
            float y = (H - cardHeight) * 0.5f;
            // On mobile the card is docked above the status bar. Otherwise, with a spotlight, it
            // tries below, above, right and left of it in that order, each needing the card size
            // plus 26 of room. If none fits, the centred position is kept.
            if (Mobile) y = H - StatusBar - cardHeight - 12f;
            else if (tourHasSpot)
            {
                Rect spot = tourSpot;
                float below = H - StatusBar - spot.yMax;
                float above = spot.y - 16f;
                float beside = W - spot.xMax;
                float leftSpace = spot.x;
                if (below >= cardHeight + 18f + 8f)
                {
                    x = spot.center.x - cardWidth * 0.5f;
                    y = spot.yMax + 18f;
                }
                else if (above >= cardHeight + 18f + 8f)
                {
                    x = spot.center.x - cardWidth * 0.5f;
                    y = spot.y - 18f - cardHeight;
                }
                else if (beside >= cardWidth + 18f + 8f)
                {
                    x = spot.xMax + 18f;
                    y = spot.center.y - cardHeight * 0.5f;
                }
                else if (leftSpace >= cardWidth + 18f + 8f)
                {
                    x = spot.x - 18f - cardWidth;
                    y = spot.center.y - cardHeight * 0.5f;
                }
            }
            // Clamping keeps a 12 margin. The Max keeps the upper bound from falling under the
            // lower one when the card is larger than the screen.
            x = Mathf.Clamp(x, 12f, Mathf.Max(12f, W - cardWidth - 12f));
            y = Mathf.Clamp(y, 12f, Mathf.Max(12f, H - StatusBar - cardHeight - 8f));
            // Over 0.22 s after a step change, the card slides up 10 and fades in.
            float shown = Animate ? Mathf.Clamp01((Time.unscaledTime - tourStepAt) / 0.22f) : 1f;
            y += (1f - shown) * 10f;
            Rect card = new Rect(x, y, cardWidth, cardHeight);
            tourCard = card;

            Color stored = GUI.color;
            // Alpha is the lower of the card's appear value and a fade from 0.35 to 1.
            GUI.color = new Color(1f, 1f, 1f, Mathf.Min(appear, 0.35f + 0.65f * shown));
            // Shapes are painted only on Repaint events. Labels and buttons run on every event so
            // they still receive input.
            if (Event.current.type == EventType.Repaint)
            {
                RoundRect(new Rect(card.x - 2f, card.y + 6f, card.width + 4f, card.height + 6f), new Color(0f, 0f, 0f, 0.35f), 18f);
                RoundRect(card, Theme.CardBorder, 16f);
                RoundRect(new Rect(card.x + 1f, card.y + 1f, card.width - 2f, card.height - 2f), Theme.Card, 15f);
                // The progress bar's width is the fraction current / known of the text width, at
                // least 24.
                RoundRect(new Rect(card.x + 22f, card.y + 1f, Mathf.Max(24f, textWidth * current / Mathf.Max(1, known)), 3f), Theme.Accent, 2f);
            }
            float drawY = card.y + 22f;
            GUI.Label(new Rect(card.x + 22f, drawY, textWidth, 16f), number, stepStyle);
            float pageDotX = card.xMax - 22f;
            // Dots are laid out right to left with gaps of 5. The current step's dot is 18 wide,
            // the others 7, and dots up to the current step use the accent colour.
            for (int page = known - 1; page >= 0; page--)
            {
                float width = page == current - 1 ? 18 : 7;
                pageDotX -= width;
                if (Event.current.type == EventType.Repaint) RoundRect(new Rect(pageDotX, drawY + 4f, width, 7f), page < current ? Theme.Accent : Theme.Tint(Theme.TextDim, 0.5f), 3.5f);
                pageDotX -= 5f;
            }
            drawY += 26f;
            GUI.Label(new Rect(card.x + 22f, drawY, textWidth, titleHeight), title, titleStyle);
            drawY += titleHeight + 8f;
            GUI.Label(new Rect(card.x + 22f, drawY, textWidth, textHeight), explanation, textStyle);
            drawY += textHeight + 18f;
            tourDrawing = true;
            Rect actions = new Rect(card.x + 22f, drawY, textWidth, 42f);
            float mainWidth = Mathf.Max(118f, accentStyle.CalcSize(new GUIContent(Lang.T(last ? "Finish guide" : "Next step"))).x + 28f);
            if (ButtonAt(new Rect(actions.xMax - mainWidth, actions.y, mainWidth, actions.height), last ? "Finish guide" : "Next", accentStyle)) TourMove(1);
            float previousWidth = Mathf.Max(96f, ghostStyle.CalcSize(new GUIContent(Lang.T("Back"))).x + 24f);
            // Back is offered only after the first shown step.
            if (current > 1 && ButtonAt(new Rect(actions.xMax - mainWidth - 8f - previousWidth, actions.y, previousWidth, actions.height), "Back", ghostStyle)) TourMove(-1);
            // Skip takes the width left of the other buttons, capped at 150.
            if (TourActive && ButtonAt(new Rect(actions.x - 6f, actions.y, Mathf.Min(150f, actions.width - mainWidth - previousWidth - 14f), actions.height), "Skip guide", textButtonStyle)) EndTour(false);
            tourDrawing = false;
            // GUI.color is restored so the tint does not carry over to later GUI drawing.
            GUI.color = stored;
        }

        /// <summary>
        /// Guarantees a non-null bundle and list, which every loop over engineering.engineering
        /// relies on.
        /// </summary>
        void NormalizeEngineering()
        {
            if (engineering == null) engineering = new EngineeringBundle();
            if (engineering.engineering == null) engineering.engineering = new List<EngineeringRecord>();
        }

        /// <summary>
        /// A missing answer or plan yields an empty bundle rather than null.
        /// </summary>
        void ReadEngineering()
        {
            EngineeringEnvelope answer = Api.Read<EngineeringEnvelope>();
            engineering = answer == null || answer.plan == null ? new EngineeringBundle() : answer.plan;
            NormalizeEngineering();
        }

        /// <summary>
        /// Materials are destroyed along with their objects. SetActive(false) hides each object at
        /// once because Destroy only takes effect at the end of the frame. Meshes are destroyed
        /// separately because destroying a GameObject leaves its assigned mesh alive.
        /// </summary>
        void ReleaseEngineering()
        {
            foreach (GameObject item in engineeringObjects)
                if (item != null)
                {
                    foreach (Renderer renderer in item.GetComponentsInChildren<Renderer>())
                        foreach (Material material in renderer.sharedMaterials)
                            if (material != null) Destroy(material);
                    item.SetActive(false);
                    Destroy(item);
                }
            engineeringObjects.Clear();
            foreach (Mesh mesh in engineeringMeshes) Destroy(mesh);
            engineeringMeshes.Clear();
        }

        /// <summary>
        /// Resets every piece of engineering state, including the selected asset, pick mode, panel
        /// flags and cached field text.
        /// </summary>
        void ClearEngineering()
        {
            ReleaseEngineering();
            engineering = new EngineeringBundle();
            engineeringPick = "";
            engineeringAsset = "";
            engineeringOpen = false;
            engineeringPlane = false;
            engineeringText.Clear();
        }

        /// <summary>
        /// The typed text is kept per label so partial input survives between frames. A comma is
        /// read as a decimal point, so "2,5" yields 2.5. Unparsable, NaN, infinite or
        /// larger-than-100000 input returns the previous value unchanged.
        /// </summary>
        float EngineeringNumber(string label, float value)
        {
            GUILayout.Label(label, smallStyle);
            string text;
            if (!engineeringText.TryGetValue(label, out text)) text = value.ToString("", System.Globalization.CultureInfo.InvariantCulture);
            text = GUILayout.TextField(text);
            engineeringText[label] = text;
            float parsed;
            return float.TryParse(text.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsed) && !float.IsNaN(parsed) && !float.IsInfinity(parsed) && Mathf.Abs(parsed) <= 100000f ? parsed : value;
        }

        /// <summary>
        /// Draws one EngineeringNumber field per axis, each keyed by the label plus the axis
        /// letter.
        /// </summary>
        Vector3 EngineeringVector(string label, Vector3 value)
        {
            GUILayout.BeginHorizontal();
            for (int axis = 0; axis < 3; axis++)
            {
                GUILayout.BeginVertical();
                value[axis] = EngineeringNumber(label + "" + "xyz"[axis], value[axis]);
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();
            return value;
        }

        /// <summary>
        /// Arms a pick and switches off the other click tools (paint, measuring, placing) so the
        /// next click goes to EngineeringPick.
        /// </summary>
        void BeginEngineeringPick(string mode)
        {
            if (!IsEngineer) return;
            engineeringPick = mode;
            paintTool = 0;
            measuring = false;
            placeMode = false;
            pickFrame = -1;
            Message = "" + mode + "";
        }

        /// <summary>
        /// Raycasts only against the selected model's MeshCollider, up to 100000 units. A miss
        /// keeps the pick mode armed. A hit stores the point and normal, disarms the mode, and in
        /// "single" mode starts a measure right away.
        /// </summary>
        void EngineeringPick(Vector2 screen)
        {
            if (!IsEngineer)
            {
                engineeringPick = "";
                return;
            }
            GameObject item = ModelObject(engineeringAsset);
            if (item == null) return;
            RaycastHit hit;
            if (!item.GetComponent<MeshCollider>().Raycast(View.ScreenPointToRay(screen), out hit, 100000f))
            {
                Message = "";
                return;
            }
            engineeringPoint = hit.point;
            engineeringNormal = hit.normal.normalized;
            string mode = engineeringPick;
            engineeringPick = "";
            // Cached field text is cleared so the fields show the newly picked values instead of
            // the old text.
            engineeringText.Clear();
            if (mode == "single") Run(EngineeringCalculate("measure"));
            else Message = "";
        }

        /// <summary>
        /// Applies the same world-space transform and mirrored-winding swap as
        /// EngineeringCalculate, but builds the geometry on the calling thread. It throws when the
        /// model has no scene object.
        /// </summary>
        EngineeringGeometry CaptureEngineering(string id)
        {
            GameObject item = ModelObject(id);
            if (item == null) throw new InvalidOperationException("");
            Mesh source = item.GetComponent<MeshFilter>().sharedMesh;
            Vector3[] vertices = source.vertices;
            int[] triangles = source.triangles;
            for (int index = 0; index < vertices.Length; index++)
                vertices[index] = item.transform.TransformPoint(vertices[index]);
            if (item.transform.localToWorldMatrix.determinant < 0f)
                for (int index = 0; index < triangles.Length; index += 3)
                {
                    int next = triangles[index + 1];
                    triangles[index + 1] = triangles[index + 2];
                    triangles[index + 2] = next;
                }
            return new EngineeringGeometry(vertices, triangles);
        }

        /// <summary>
        /// Modes are 0 for slice with the plane preview, 1 for move, 2 for clearance, and 3 for
        /// single measure and heat map.
        /// </summary>
        void DrawEngineeringPanel()
        {
            if (!IsEngineer) return;
            engineeringOpen = Foldout("", engineeringOpen, "");
            if (!engineeringOpen) return;
            GUILayout.BeginVertical(cardStyle);
            if (Plan.models.Count == 0)
            {
                GUILayout.Label("", smallStyle);
                GUILayout.EndVertical();
                return;
            }
            // If the selected asset is no longer in the plan, selection falls back to the first
            // model.
            if (!Plan.models.Exists(delegate(ModelEntry m) { return m.assetId == engineeringAsset; })) engineeringAsset = Plan.models[0].assetId;
            // Each name gets its 1-based index so models with the same name stay distinct for the
            // Array.IndexOf lookup in the choice callback.
            string[] names = Plan.models.ConvertAll<string>(delegate(ModelEntry m) { return m.name + "" + (Plan.models.IndexOf(m) + 1); }).ToArray();
            int selected = Plan.models.FindIndex(delegate(ModelEntry m) { return m.assetId == engineeringAsset; });
            ChoiceField("", names[selected], names, "", delegate(string name) { engineeringAsset = Plan.models[Array.IndexOf(names, name)].assetId; engineeringText.Clear(); });
            engineeringMode = Segmented(engineeringMode, new string[] { "", "", "", "" }, 38f);
            GUILayout.Label(engineeringMode == 0 ? "" : engineeringMode == 1 ? "" : engineeringMode == 2 ? "" : "", h2Style);
            // Puts the point at the centre of the model renderer's bounds. Any value set outside
            // the fields is followed by clearing engineeringText, otherwise the cached old text
            // would keep showing and be parsed back.
            if (Button("", smallButtonStyle)) { GameObject modelObject = ModelObject(engineeringAsset); Renderer modelRenderer = modelObject == null ? null : modelObject.GetComponent<Renderer>(); if (modelRenderer != null) { engineeringPoint = modelRenderer.bounds.center; engineeringText.Clear(); } }
            if (Button("", ghostStyle)) BeginEngineeringPick("solve");
            engineeringPoint = EngineeringVector("", engineeringPoint);
            if (engineeringMode == 0 || engineeringMode == 2) engineeringNormal = EngineeringVector("", engineeringNormal);
            if (engineeringMode == 2 && Button("", smallButtonStyle)) { engineeringNormal = -engineeringNormal; engineeringText.Clear(); }
            if (engineeringMode == 0)
            {
                // The scene is rebuilt so the cut-plane preview appears or disappears at once.
                if (Button(engineeringPlane ? "" : "", ghostStyle)) { engineeringPlane = !engineeringPlane; RebuildEngineering(); }
                GUILayout.Label("", smallStyle);
                if (Button("", accentStyle)) Run(EngineeringCalculate("slice"));
            }
            if (engineeringMode == 1)
            {
                GUILayout.Label("", h2Style);
                engineeringShift = EngineeringVector("", engineeringShift);
                engineeringTurn = EngineeringVector("  xyz", engineeringTurn);
                if (Button("", ghostStyle)) EngineeringMove();
            }
            if (engineeringMode == 2)
            {
                GUILayout.Label("", h2Style);
                engineeringDiameter = EngineeringNumber("", engineeringDiameter);
                engineeringLength = EngineeringNumber("", engineeringLength);
                GUILayout.Label("", smallStyle);
                if (Button("", accentStyle)) Run(EngineeringCalculate("clearance"));
            }
            if (engineeringMode == 3)
            {
                GUILayout.Label("", h2Style);
                GUILayout.Label("", smallStyle);
                if (Button("", ghostStyle)) BeginEngineeringPick("single");
                engineeringRange = EngineeringNumber("", engineeringRange);
                GUILayout.Label(" " + engineeringRange.ToString("0.00") + "", smallStyle);
                if (Button("", accentStyle)) Run(EngineeringCalculate("heatmap"));
            }
            GUILayout.Label("", smallStyle);
            GUILayout.EndVertical();
        }

        /// <summary>
        /// The model is rotated about engineeringPoint and then shifted. With point (1,2,3), the
        /// model at the origin, a turn of 90° about z and a shift of (7,0,0), the offset (-1,-2,-3)
        /// becomes (2,-1,-3), then (3,1,0), then (10,1,0).
        /// </summary>
        void EngineeringMove()
        {
            if (!IsEngineer) return;
            ModelEntry model = Plan.models.Find(delegate(ModelEntry m) { return m.assetId == engineeringAsset; });
            if (model == null) return;
            string backup = PlanSnapshot();
            Quaternion rotation = Quaternion.Euler(engineeringTurn);
            model.position = engineeringPoint + rotation * (model.position - engineeringPoint) + engineeringShift;
            // The turn is applied on the left, in world axes, after the model's existing rotation.
            model.rotation = (rotation * Quaternion.Euler(model.rotation)).eulerAngles;
            // Every record of this model is removed, since it was computed for the old pose.
            engineering.engineering.RemoveAll(delegate(EngineeringRecord r) { return r.assetId == model.assetId; });
            Remember(backup);
            RebuildScene();
            Message = "";
        }

    }
}
