/*
 * Serializable plan data for Unity's JsonUtility. A PlanDocument holds free notes, one
 * ReferenceFrame, the CT view settings, the loaded model entries and the placed plan items. Paint
 * strokes are kept apart in a PaintBundle, which PaintEnvelope nests under a "plan" field.
 * ReferenceFrame turns three picked points into a validity test and a rotation. The file also
 * holds account and user records and a few string constants.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace OfficePlanner
{
    // --- План ------------------------------------------------------------
    // Сцена проекта для JsonUtility. Имена полей не совпадают с "paint" (PaintBundle)
    // и "engineering" (EngineeringBundle): PlanSnapshot склеивает три объекта в один.

    [Serializable] public class PlanDocument
    {
        public string notes = "";
        public ReferenceFrame frame = new ReferenceFrame();
        public CtSettings ct = new CtSettings();
        public List<ModelEntry> models = new List<ModelEntry>();
        public List<PlanItem> items = new List<PlanItem>();
    }

    /// <summary>
    /// Frame from three picked points: lateral - origin is +x, superior - origin (made square to x) is +y.
    /// </summary>
    [Serializable] public class ReferenceFrame
    {
        public bool defined, hasOrigin, hasLateral, hasSuperior;
        public Vector3 origin, lateral, superior;

        /// <summary>
        /// The frame is valid only when both arms from the origin are longer than 1 unit and the
        /// unit arms are not close to parallel. The cross product of two unit vectors has the sine
        /// of their angle as its length, so 0.05 rejects angles under about 2.9 degrees. Example:
        /// origin (0,0,0), lateral (10,0,0), superior (0,0.5,0) fails, because the superior arm is
        /// only 0.5 long.
        /// </summary>
        public bool Valid
        {
            get
            {
                Vector3 x = lateral - origin, y = superior - origin;
                return x.magnitude > 1f && y.magnitude > 1f && Vector3.Cross(x.normalized, y.normalized).magnitude > 0.05f;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                // An unusable frame gives identity rather than a degenerate rotation, so callers
                // always get a well-formed quaternion.
                if (!Valid) return Quaternion.identity;
                Vector3 x = (lateral - origin).normalized, y = superior - origin;
                // Removes the part of the superior arm that lies along x, so y ends up square to
                // x. Example: x = (1,0,0) and a superior arm of (3,4,0) give (0,4,0), which
                // normalizes to (0,1,0).
                y = (y - x * Vector3.Dot(y, x)).normalized;
                // LookRotation puts local +z on x×y and local +y on y. Local +x then lands on
                // y×(x×y), which equals x for unit perpendicular vectors. The rotation therefore
                // sends +x to lateral, +y to superior and +z to their cross product.
                return Quaternion.LookRotation(Vector3.Cross(x, y), y);
            }
        }
    }

    [Serializable] public class CtSettings
    {
        public string assetId = "", planeId = "";
        public bool open, docked = true, sync = true, contours = true, projections;
        public float step = 1f, width = 2000f, level = 400f, lineWidth = 2f, alpha = 1f, zoom = 1f, panX, panY, panelWidth = 420f;
        public float windowX = 80f, windowY = 80f, windowW = 480f, windowH = 560f;
        public Vector3 patientPosition, patientRotation;
    }

    [Serializable] public class ModelEntry
    {
        public string assetId = "", name = "";
        /// <summary>0: CT axes, 1: as loaded, 2: turned 180 degrees about z.</summary>
        public int coordinateConvention;
        public Vector3 position, rotation, color;
        public float scale = 1f, opacity = 1f;
        public bool visible = true, customColor, ctContour, ctProjection, registered;
    }

    [Serializable] public class PlanItem
    {
        public const string LINE = "ruler";
        /// <summary>
        /// Every new item gets a fresh 32-hex-digit id, in GUID "N" format without hyphens. When
        /// JsonUtility reads an item whose JSON holds an id, the stored id overwrites this default.
        /// </summary>
        public string id = Guid.NewGuid().ToString("N"), type = "", label = "";
        public Vector3 position, rotation, end, color;
        public bool visible = true, customColor, useFrame, ctContour = true, ctProjection;
        public float diameter, length = 40f, thickness = 1f, inclination, anteversion;
        public int cutMode;
    }

    [Serializable] public class PaintStroke
    {
        /// <summary>
        /// Strokes use the same id scheme as plan items. A fresh id is only kept when the JSON
        /// being read has none.
        /// </summary>
        public string id = Guid.NewGuid().ToString("N"), assetId = "", note = "";
        public int mode;
        public float width;
        public Vector3 color;
        public bool visible = true;
        public List<Vector3> points = new List<Vector3>();
    }

    [Serializable] public class PaintBundle { public List<PaintStroke> paint = new List<PaintStroke>(); }
    /// <summary>
    /// The wrapper makes JSON shaped as {"plan":{"paint":[...]}} read straight into a PaintBundle.
    /// </summary>
    [Serializable] public class PaintEnvelope { public PaintBundle plan; }

    [Serializable] public class AccountInfo
    {
        public string id, username, role, full_name, public_id, access;
        public bool mfa_enabled;
    }

    [Serializable] public class UserInfo { public string id, username, role; }

    public static class GenIcon { public const string X = "X"; }
    /// <summary>The client's own version: the same as Planner.ClientVersion.</summary>
    public static class MiVersion { public const string App = "2.7.1"; }
    public static class AssetKind { public const string DicomSeries = "dicom-series"; }
}
