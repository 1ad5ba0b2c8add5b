// Stands in for the Unity engine: the camera and its perspective or orthographic projection (nothing is drawn).
namespace UnityEngine
{
    /// <summary>
    /// Maps points between world space, the camera's right/up/forward axes and pixels in pixelRect.
    /// The half-extent of the view is the tangent of half the field of view times depth in
    /// perspective, or the orthographic size, widened by the aspect ratio; nothing is drawn.
    /// </summary>
    public enum CameraClearFlags { SolidColor = 2 }

    public sealed class Camera : Behaviour
    {
        Rect viewport = new Rect(0f, 0f, 1f, 1f);

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = (CameraClearFlags)1;
        public int cullingMask { get; set; } = -1;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in PlayerLoop.scene)
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        /// <summary>The viewport in screen fractions, kept inside the screen as Unity does.</summary>
        public Rect rect
        {
            get { return viewport; }
            set { viewport = Rect.MinMaxRect(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y), Mathf.Clamp01(value.xMax), Mathf.Clamp01(value.yMax)); }
        }

        public Rect pixelRect { get { return new Rect(viewport.x * Screen.width, viewport.y * Screen.height, viewport.width * Screen.width, viewport.height * Screen.height); } }
        public int pixelHeight { get { return Mathf.RoundToInt(pixelRect.height); } }
        /// <summary>
        /// Aspect has no setter here: it always follows pixelRect, and is 1 when the height is
        /// zero. Unity's Camera also lets aspect be set.
        /// </summary>
        public float aspect { get { var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; cullingMask = other.cullingMask; viewport = other.viewport;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
            gameObject.layer = other.gameObject.layer;
        }

        // Half the view's width and height at depth 1 (perspective) or in all (orthographic).
        Vector2 Half
        {
            get
            {
                float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                return new Vector2(h * aspect, h);
            }
        }

        Vector3 ToView(Vector3 world)
        {
            var d = world - transform.position;
            return new Vector3(Vector3.Dot(d, transform.right), Vector3.Dot(d, transform.up), Vector3.Dot(d, transform.forward));
        }

        Vector3 FromView(Vector3 v) { return transform.position + transform.right * v.x + transform.up * v.y + transform.forward * v.z; }

        Vector3 ScreenToView(Vector3 p, float depth)
        {
            var r = pixelRect;
            var h = Half * (orthographic ? 1f : depth);
            return new Vector3(((p.x - r.x) / r.width * 2f - 1f) * h.x, ((p.y - r.y) / r.height * 2f - 1f) * h.y, depth);
        }

        /// <summary>Pixels from the screen's lower left; z is the depth in world units in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = ToView(position);
            var r = pixelRect;
            var h = Half * (orthographic ? 1f : v.z);
            return new Vector3(r.x + (0.5f + 0.5f * v.x / h.x) * r.width, r.y + (0.5f + 0.5f * v.y / h.y) * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return FromView(ScreenToView(position, position.z)); }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>A ray from the near plane through the pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var near = FromView(ScreenToView(pos, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }
    }
}
