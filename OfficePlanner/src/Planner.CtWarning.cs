/*
 * Turns the warning text in a CT header into the panel's warning lines. A warning containing
 * FullScaleTag means the volume was reduced: it gets its own message and, for the engineer, a
 * button to load the original file. Any other warning is shown as given.
 */
using UnityEngine;
namespace OfficePlanner
{
    public partial class Planner
    {
        static bool CtWasReduced(string warning) => !string.IsNullOrEmpty(warning) && warning.Contains(FullScaleTag);
        /// <summary>
        /// For an unreduced scan this returns the warning trimmed, or empty when it is null.
        /// </summary>
        static string CtOwnWarning(string warning) => CtWasReduced(warning) ? "" : (warning ?? "").Replace(FullScaleTag, "").Trim();
        void DrawCtWarning(CtHeader header)
        {
            var style = new GUIStyle(smallStyle) { normal = { textColor = Theme.Warning } };
            if (CtWasReduced(header.warning))
            {
                GUILayout.Label("Reduced from " + ctVolume.X + "×" + ctVolume.Y + " to keep the model responsive — pick the original file for a full-fidelity view, registration, and screenshots.", style);
                if (!IsEngineer) { GUILayout.Label("Ask the engineer to load the original file.", smallStyle); return; }
                if (IconButton("i-upload", "Load the original file", accentStyle, GUILayout.Height(44))) { PickCtFile(); return; }
            }
            else if (CtOwnWarning(header.warning).Length > 0) GUILayout.Label(CtOwnWarning(header.warning), style);
        }
    }
}
