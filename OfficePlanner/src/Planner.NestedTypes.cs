/*
 * Defines the nested data types of the planner: mostly [Serializable] field-only classes for
 * payloads about projects, CT series, variants, feedback, updates, administration, mail settings
 * and access requests, plus in-memory types for CT render results, toasts, tab layout, tour steps
 * and a small distance-field icon builder. Serialized field names act as payload keys, so renaming
 * a field changes the data it reads and writes. Several array and string fields start as empty
 * values so a freshly constructed object can be read without null checks.
 */
using System;
using System.Net.Mail;
using System.Net.Mime;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Parses project_number as a long and returns 0 when it is null, empty, not an integer or
        /// out of range.
        /// </summary>
        internal static long ProjectNumberValue(ProjectInfo p) { long value; return long.TryParse(p.project_number, out value) ? value : 0; }
        [Serializable]
        class MfaDisableRequest { public string password; public string otp; }
        [Serializable] class BrowserFile { public string name; public string data; public string error; }
        [Serializable] class CtSeries { public string uid; public string description; public int count; }
        [Serializable] class CtSeriesList { public CtSeries[] series; public int ignored; }
        // One computed section; results can arrive out of order, so generation discards stale ones.
        class CtRender
        {
            public int generation;
            public Color32[] pixels, pixels3d;
            public List<CtSegment> lines;
            public CtPlane plane;
            public float span, span3d;
            public Vector2 pan;
        }
        [Serializable] class CtDeleted { public int removed; public int revision; public int moved_files; public string kept_in; }
        [Serializable] class VariantChange { public string action; public string name; public string new_name; }
        [Serializable] class ThumbnailStamp { public long thumbnail; public bool kept; }
        class Toast { public string text; public bool error; public float born; }
        // A small pure-geometry icon made of strokes/fills, so every icon shares one style.
        class IconShape
        {
            public readonly List<Func<Vector2, float>> strokes = new List<Func<Vector2, float>>(); // distance to the line
            public readonly List<Func<Vector2, float>> fills = new List<Func<Vector2, float>>();   // signed distance
            public IconShape Line(float ax, float ay, float bx, float by)
            {
                var a = new Vector2(ax, ay); var d = new Vector2(bx - ax, by - ay);
                // The squared length has a floor of 1e-5, so a zero-length segment avoids division
                // by zero and measures distance to its start point.
                float lengthSq = Mathf.Max(1e-5f, d.sqrMagnitude);
                // t projects the point onto the segment and is clamped to [0, 1], e.g. a (0,0), b
                // (10,0), p (15,3) gives t 1 and a distance of about 5.83.
                strokes.Add(p => { float t = Mathf.Clamp01(Vector2.Dot(p - a, d) / lengthSq); return (p - a - d * t).magnitude; });
                return this;
            }
            public IconShape Path(params float[] points)
            {
                // Points are flat x,y pairs joined in order; 6 values give 2 segments, fewer than
                // 4 give none and an odd trailing value is ignored.
                for (int i = 0; i + 3 < points.Length; i += 2) Line(points[i], points[i + 1], points[i + 2], points[i + 3]);
                return this;
            }
            public IconShape Ring(float cx, float cy, float r)
            {
                Vector2 c = new Vector2(cx, cy);
                strokes.Add(p => Mathf.Abs((p - c).magnitude - r));
                return this;
            }
            // degrees; zero points at +x
            public IconShape Arc(float cx, float cy, float r, float from, float to)
            {
                Vector2 c = new Vector2(cx, cy);
                Vector2 start = c + new Vector2(Mathf.Cos(from * Mathf.Deg2Rad), Mathf.Sin(from * Mathf.Deg2Rad)) * r;
                Vector2 end = c + new Vector2(Mathf.Cos(to * Mathf.Deg2Rad), Mathf.Sin(to * Mathf.Deg2Rad)) * r;
                strokes.Add(p =>
                {
                    float angle = Mathf.Atan2(p.y - c.y, p.x - c.x) * Mathf.Rad2Deg;
                    // The span is wrapped into [0, 360), e.g. from 350 to 10 gives 20, and an
                    // angle of 5 wraps to 15 and counts as on the arc; equal from and to give a
                    // span of 0.
                    float span = Mathf.Repeat(to - from, 360f);
                    if (Mathf.Repeat(angle - from, 360f) <= span) return Mathf.Abs((p - c).magnitude - r);
                    // past either end the stroke is round, so fall back to the nearer endpoint cap
                    return Mathf.Min((p - start).magnitude, (p - end).magnitude);
                });
                return this;
            }
            public IconShape Ellipse(float cx, float cy, float rx, float ry)
            {
                strokes.Add(p =>
                {
                    float u = (p.x - cx) / rx, v = (p.y - cy) / ry;
                    // The normalized radial distance is scaled by the smaller radius; this is
                    // exact for a circle, e.g. radius 4 and a point 6 away give 2, and approximate
                    // otherwise.
                    return Mathf.Abs(Mathf.Sqrt(u * u + v * v) - 1f) * Mathf.Min(rx, ry);
                });
                return this;
            }
            public IconShape Disc(float cx, float cy, float r)
            {
                Vector2 c = new Vector2(cx, cy);
                fills.Add(p => (p - c).magnitude - r);
                return this;
            }
            public IconShape HalfDisc(float cx, float cy, float r)
            {
                Vector2 c = new Vector2(cx, cy);
                // Taking the max of the disc and the half-plane x ≤ cx keeps only the left half of
                // the disc.
                fills.Add(p => Mathf.Max((p - c).magnitude - r, p.x - cx));
                return this;
            }
            public IconShape Box(float x0, float y0, float x1, float y1, float radius)
            {
                strokes.Add(p =>
                {
                    float hw = (x1 - x0) * 0.5f, hh = (y1 - y0) * 0.5f;
                    // Rounded-rectangle distance whose absolute value draws the outline; radius
                    // must not exceed half the width or height. For a box 0..10 with radius 2, the
                    // centre gives dx = dy = -3, outside -3, distance 5.
                    float dx = Mathf.Abs(p.x - (x0 + hw)) - (hw - radius), dy = Mathf.Abs(p.y - (y0 + hh)) - (hh - radius);
                    float outside = new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0);
                    return Mathf.Abs(outside - radius);
                });
                return this;
            }
        }
        [Serializable] class TestReport { public bool passed; public string unity; public string[] checks; public string[] errors; }
        [Serializable]
        class FloatingTab { public int id; public float x, y, w, h; }
        /// <summary>
        /// order and floating start as empty arrays so a new layout can be iterated without null
        /// checks.
        /// </summary>
        [Serializable] class TabLayout { public bool spanMonitors; public int[] order = new int[0]; public FloatingTab[] floating = new FloatingTab[0]; }
        [Serializable] class FeedbackContext { public string version, screen, project, error, resolution, os; }
        [Serializable] class FeedbackRequest { public string kind, body; public FeedbackContext context; }
        [Serializable] class FeedbackItem { public string id, kind, body, status, reply; public long created, updated; }
        [Serializable] class FeedbackList { public FeedbackItem[] feedback = new FeedbackItem[0]; }
        [Serializable] class UpdateManifest { public bool available, force; public string version; }
        class ChangeEntry { public string version, date; public string[] items = new string[0], admin = new string[0], site = new string[0]; }
        [Serializable]
        class PlanDraft
        {
            public int revision;
            /// <summary>
            /// Every string starts empty rather than null.
            /// </summary>
            public string project = "", user = "", server = "", plan = "", planBase = "";
            public long saved;
        }
        [Serializable]
        class AdminUser
        {
            public string id = "", public_id = "", username = "", full_name = "", email = "", role = "", lpu = "", access = "";
            public int active; public long created;
        }
        [Serializable] class AdminLink { public string engineer_id = "", surgeon_id = ""; public long created; }
        [Serializable]
        class AdminInvite
        {
            public string id = "", code = "", role = "", linked_user_id = "";
            public long expires, created; public int max_uses, uses, active;
        }
        [Serializable]
        class AdminUpdate
        {
            public bool available, force; public long bytes, published;
            public string version = "", sha256 = "";
        }
        [Serializable] class AdminMe { public int level; public bool key; public string id = ""; }
        [Serializable] class AdminSnapshot
        {
            public AdminUser[] users = new AdminUser[0];
            public AdminLink[] links = new AdminLink[0];
            public AdminInvite[] invites = new AdminInvite[0];
            public AdminUpdate update = new AdminUpdate();
            public AdminMe me = new AdminMe();
        }
        [Serializable]
        class AdminUserEdit
        {
            public string username = "", full_name = "", email = "", password = "", role = SR.D("", 123), lpu = "", access = "";
            public bool active = true;
        }
        [Serializable]
        class AdminInviteRequest
        {
            public string role = SR.D("", 215), linked_user_id = "";
            /// <summary>
            /// A new invite request defaults to days 30 and max_uses 1 unless set.
            /// </summary>
            public int days = 30, max_uses = 1;
        }
        [Serializable] class AdminLinkRequest { public string first_id = "", second_id = ""; }
        [Serializable]
        class AdminFeedback
        {
            public string id = "", kind = "", body = "", context = "", status = "", reply = "";
            public string username = "", full_name = "", role = "";
            public long created, updated; public int has_screenshot;
        }
        [Serializable] class AdminFeedbackList { public AdminFeedback[] feedback = new AdminFeedback[0]; }
        [Serializable] class AdminFeedbackEdit { public string status = "", reply = ""; }
        [Serializable]
        class AdminMail
        {
            public bool configured, password_configured;
            public string host = "", security = SR.D("", 251), username = "", password = "", sender = "", from_name = "";
            /// <summary>
            /// Port defaults to 587, the standard mail submission port.
            /// </summary>
            public int port = 587;
        }
        [Serializable] class AdminMailTest { public string email = ""; }
        [Serializable]
        class AdminHistoryRow
        {
            public string version = "", sha256 = ""; public long bytes, published; public bool current;
        }
        /// <summary>
        /// current starts as a default AdminUpdate and versions as an empty array, so both can be
        /// read before any data is filled in.
        /// </summary>
        [Serializable] class AdminHistory { public AdminUpdate current = new AdminUpdate(); public AdminHistoryRow[] versions = new AdminHistoryRow[0]; }
        [Serializable] class AdminVersion { public string version = ""; }
        [Serializable]
        class AccessRequest
        {
            public string id, full_name, email, lpu, phone, comment, status;
        }
        [Serializable] class AccessRequests { public AccessRequest[] requests; }
        [Serializable] class AccessRequestStatus { public string status; }
        // A first-run onboarding step: what the step is, and which UI targets it highlights.
        class TourStep
        {
            public string[] targets;
            public string title;
            public string text;
        }
    }
}
