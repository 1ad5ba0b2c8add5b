/*
 * Holds the state of a Unity planner component and starts it up. The fields keep everything in one
 * MonoBehaviour: the plan document and API client, camera orbit and fly values, mesh and object
 * caches, undo and redo stacks, CT, paint, popup, tour, registry and admin values, and user32.dll
 * imports for Win32 window calls. Awake is the only method shown. It clears the session, lets the
 * app run at 60 frames per second while unfocused, and finds or builds a camera. It then creates
 * the stage root, reads two saved toggles, and loads the language before the startup
 * configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Built by the field initializer when the component is constructed, then replaced in
        /// Awake, so any document held before Awake is dropped for a fresh empty one.
        /// </summary>
        public PlanDocument Plan = new PlanDocument();
        /// <summary>
        /// One client created with the component. Its Token is cleared in Awake, so a token set
        /// before Awake does not survive.
        /// </summary>
        public PlannerApi Api = new PlannerApi();
        public UserInfo User;
        public ProjectInfo CurrentProject;
        public int Revision;
        public bool Busy;
        public bool Dirty;
        public string Message;
        public string Error;
        public Camera View;

        readonly Dictionary<string, Mesh> meshCache = new Dictionary<string, Mesh>();
        readonly Dictionary<string, GameObject> modelObjects = new Dictionary<string, GameObject>();
        readonly List<GameObject> itemObjects = new List<GameObject>();
        GameObject stage;
        Vector3 center;
        /// <summary>
        /// Both stacks hold strings in last-in, first-out order, so the most recently pushed entry
        /// is the first one popped from either stack.
        /// </summary>
        readonly Stack<string> undo = new Stack<string>();
        readonly Stack<string> redo = new Stack<string>();
        Vector3 target;
        Vector3 pivotMark;
        float distance;
        float extent;
        float pivotTime;
        /// <summary>
        /// An unassigned Quaternion field is (0,0,0,0), not Quaternion.identity (0,0,0,1). It must
        /// be set before it is used as a rotation; the same holds for the fly orbit fields below.
        /// </summary>
        Quaternion orbit;
        int selected;
        int pickFrame;
        Vector3 lastMouse;
        bool placeMode;
        bool rulerEnd;
        string placeItemId;
        float lastRefresh;
        const float ViewFov = 60f;

        // mobile 2.5.0
        Vector2 touchOrigin;
        bool mobilePanel;
        Rect viewport;
        Vector2 viewShift;

        // accounts and personal workspaces 2.4.0
        ProjectInfo[] projects = new ProjectInfo[0];
        /// <summary>
        /// These start as zero-length arrays rather than null, as does projects above. A foreach or
        /// a Length check over them therefore works and yields nothing before any data is stored.
        /// </summary>
        AssetInfo[] assets = new AssetInfo[0];
        CommentInfo[] comments = new CommentInfo[0];
        TeamMember[] team = new TeamMember[0];
        string projectScope = "";
        AccountInfo account;
        WorkspaceInfo workspace;
        DemoAccess demoAccess;
        string siteUrl = "";
        bool demoSession;
        string loginOtp;
        bool mfaDisableOpen;
        string mfaDisablePassword = "";
        string mfaDisableCode = "";
        bool newerVersion;
        bool scanning;
        readonly Dictionary<string, ProjectExtra> projectExtras = new Dictionary<string, ProjectExtra>();
        /// <summary>
        /// A single ProjectExtra created once per component. Every holder of this reference shares
        /// the same object, so a change made through one holder is seen by all.
        /// </summary>
        readonly ProjectExtra emptyExtra = new ProjectExtra();

        /// <summary>
        /// PlayerPrefs keys. The second is the first with a suffix added. Both strings must stay
        /// unchanged, or values saved under the old spelling are no longer found.
        /// </summary>
        const string RememberKey = "mirevio.remember";
        const string RememberOnKey = "mirevio.remember.on";
        bool rememberLogin;

        string username = "";
        string password = "";
        string commentText = "";
        string importPath = "";

        // downloaded CT series
        CtVolume ctVolume;
        string ctLoadedId;
        string ctSource = "";
        Texture2D ctTexture;
        List<CtSegment> ctLines;
        int ctGeneration;
        int ctRendered;
        /// <summary>
        /// Reading Result on an unfinished Task blocks the calling thread, which on Unity's main
        /// thread stalls every frame. Check IsCompleted first.
        /// </summary>
        Task<CtRender> ctTask;

        /// <summary>
        /// UnityEngine.Object keys hash by instance ID, so entries are found by mesh identity. A
        /// destroyed Mesh still exists as a managed key and stays here until it is removed.
        /// </summary>
        readonly Dictionary<Mesh, CtMesh> ctMeshCache = new Dictionary<Mesh, CtMesh>();

        const int CtCacheKeep = 3;
        CtPlane ctShownPlane;
        float ctShownSpan;
        float ctCanvasSide;
        Vector2 ctShownPan;
        Rect ctImageRect;
        byte[] ctPendingBytes;
        CtVolume ctPendingVolume;
        bool ctUploading;
        bool ctOtherOpen;
        bool ctMoreOpen;
        string sliceBefore;
        Texture2D ctPrevTexture;
        float ctFadeStart;

        /// <summary>
        /// Evaluated once, when the component is constructed, using the screen width at that
        /// moment. For example, a 1920-pixel screen gives x = 1500, and the 400-wide window then
        /// ends at 1900, 20 pixels from the right edge.
        /// </summary>
        Rect ctWindowRect = new Rect(Screen.width - 420, 60, 400, 420);
        bool ctResizing;
        Vector2 ctResizeStart;
        Rect ctResizeRect;

        bool ctLoading;
        PlannerApi ctLoadingApi;
        int ctLoadToken;

        CtSeries[] ctSeries;
        const int CtImageSize = 1024;
        float ctZoom;
        Vector2 ctViewPan;
        bool ctPinned;

        const string CtEdgeNote = "Отсутствующие крайние срезы нельзя определить без исходного списка исследования.";
        const float CtMaxZoom = 16f;

        Texture2D ct3dTexture;
        bool ct3dReady;
        float ct3dSpan;
        Vector2 ct3dPan;

        bool ctIn3d;
        bool ctOverlay;
        bool ctPlaneOnly;
        public static readonly string[] CtOnModelModes;
        const float SeeThrough = 0.4f;
        const string SeeThroughKey = "mirevio.ct.seethrough";
        bool modelSeeThrough;
        GameObject ctQuad;
        GameObject backdrop;
        Mesh ctQuadMesh;
        Mesh backdropMesh;
        Material ctQuadMaterial;
        Material backdropMaterial;
        Texture2D backdropTexture;
        Color backdropTop;
        Color backdropBottom;
        readonly HashSet<string> shownModels = new HashSet<string>();
        readonly Dictionary<string, float> modelFade = new Dictionary<string, float>();
        const float RulerBand = 22f;

        // 2.5.1: annotate strokes and what each color means.
        public const int MaxStrokes = 120;
        public const int MaxStrokePoints = 200;
        int flashStroke;
        float flashStart;
        /// <summary>
        /// Four color-and-label pairs in declaration order, so one index picks both the color and
        /// its label. Channels are 0–1 floats: the first color is about (237, 71, 56) in 0–255
        /// terms, since 0.93 × 255 ≈ 237. The array reference is readonly, but its elements can
        /// still be replaced.
        /// </summary>
        public static readonly PaintMeaning[] PaintMeanings = {
            new PaintMeaning(new Color(0.93f, 0.28f, 0.22f), "Спилить"),
            new PaintMeaning(new Color(0.94f, 0.68f, 0.24f), "Оставить"),
            new PaintMeaning(new Color(0.22f, 0.67f, 0.46f), "Слепок"),
            new PaintMeaning(new Color(0.25f, 0.55f, 0.92f), "Держать"),
        };
        PaintBundle paintBundle;
        readonly List<GameObject> paintObjects = new List<GameObject>();
        readonly List<Mesh> paintMeshes = new List<Mesh>();
        GameObject paintPreview;
        LineRenderer paintLine;
        PaintStroke activeStroke;
        string paintBefore;
        int paintTool;
        int paintShape;
        Vector3 paintColor;
        float paintWidth;
        string paintNote;
        /// <summary>
        /// Starts at -1, a value that no zero-based list index can equal.
        /// </summary>
        int selectedStroke = -1;

        readonly Dictionary<string, bool> variantOpen =
            new Dictionary<string, bool>();

        /// <summary>
        /// Static, so one array is shared by every Planner instance. Readonly fixes only the
        /// reference, not the three Color elements.
        /// </summary>
        static readonly Color[] DefaultModelColors = {
            new Color(0.62f, 0.64f, 0.60f),
            new Color(0.94f, 0.90f, 0.86f),
            new Color(0.72f, 0.82f, 0.72f),
        };

        const float TransparentOpacity = 0.35f;
        string variantNewName = SR.D("Вариант", 43);
        readonly Dictionary<string, string> variantNames =
            new Dictionary<string, string>();

        /// <summary>
        /// Static initializers run once per type, so these three strings are computed a single time
        /// no matter how many Planner components exist.
        /// </summary>
        public static readonly string[] CtViews = {
            SR.D("", 50), SR.D("", 364), SR.D("", 68)
        };
        int ctView;

        // region chrome 2.1.0
        const float TopBar = 64f;
        const float StatusBar = 34f;
        const float SideWidth = 360f;
        const string ClientVersion = "2.7.1";

        GUIStyle h2Style;
        GUIStyle bodyStyle;
        GUIStyle textButtonStyle;
        GUIStyle dangerStyle;
        GUIStyle smallButtonStyle;
        GUIStyle bubbleStyle;
        GUIStyle bubbleOwnStyle;
        GUIStyle placeholderStyle;
        GUIStyle tabLinkStyle;
        GUIStyle tabLinkActiveStyle;
        GUIStyle chipStyle;
        GUIStyle chipAccentStyle;
        GUIStyle chipWarnStyle;
        GUIStyle chipDangerStyle;
        GUIStyle segTrackStyle;
        GUIStyle segActiveStyle;
        GUIStyle segActiveTextStyle;
        GUIStyle segIdleStyle;
        GUIStyle listRowStyle;
        GUIStyle listRowActiveStyle;
        GUIStyle toolbarStyle;
        GUIStyle toggleLineStyle;

        /// <summary>
        /// The static fonts and their loaded flag are shared by every Planner instance. They
        /// outlive any one component for the life of the scripting domain, so a second instance
        /// sees the fonts as already loaded.
        /// </summary>
        static Font osRegular;
        static Font osSemibold;
        static bool osFontsLoaded;
        Texture2D avatarTexture;
        Texture2D dotTexture;
        bool serverOpen;
        bool accountOpen;
        bool detailsOpen;
        bool objectsOpen;
        bool paintMoreOpen;
        bool filesOpen;
        bool customColorsOpen;
        bool loginFocused;
        bool focusLoginNext;
        bool selectLoginNext;

        string projectFilter = "";

        const float KeyColumn = 112f;
        const float ShortValue = 190f;

        bool brandIconTried;

        const string EffectsKey = "mirevio.effects";

        const float HaloBlur = 14f;
        const float HaloRadius = 10f;
        bool effectsOn;

        bool effectsLoaded;
        Texture2D haloForward;
        Texture2D haloBack;
        Texture2D edgeForward;
        Texture2D edgeBack;
        Texture2D spotTexture;
        GUIStyle haloForwardStyle;
        GUIStyle haloBackStyle;
        GUIStyle edgeForwardStyle;
        GUIStyle edgeBackStyle;

        readonly Dictionary<long, float> hoverStart = new Dictionary<long, float>();
        readonly HashSet<long> hoverSeen = new HashSet<long>();
        readonly List<long> hoverStale = new List<long>();

        Vector2 spot;
        float spotAlpha;
        float spotTime;
        Vector2? effectProbe = null;
        Vector2 probeScreen;

        /// <summary>
        /// A ConditionalWeakTable does not keep its GUIStyle keys alive. Once a key style is
        /// collected, its paired one-line style becomes collectable too, so the cache never pins
        /// styles on its own.
        /// </summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<GUIStyle, GUIStyle> oneLineStyles =
            new System.Runtime.CompilerServices.ConditionalWeakTable<GUIStyle, GUIStyle>();

        // popups and calendar
        PopupKind popupKind;
        Rect popupAnchor;
        Rect popupRect;
        string[] popupOptions;
        readonly List<string> popupShown = new List<string>();
        string popupFilter;
        string popupCurrent;
        string popupTitle;
        int popupFirst;
        bool popupMenu;
        Action<string> popupApply;
        DateTime popupMonth;
        Vector2 guiOrigin;
        float guiUnit;
        const float PopupRow = 36f;
        const float PopupHeader = 44f;
        const float CalendarCell = 38f;
        static readonly string[] MonthNames;
        static readonly string[] WeekDays;
        const int PopupWindowId = 9001;

        bool flying;
        float flyStart;
        Vector3 flyFromTarget;
        Vector3 flyToTarget;
        float flyFromDistance;
        float flyToDistance;
        Quaternion flyFromOrbit;
        Quaternion flyToOrbit;

        readonly Dictionary<string, Texture2D> thumbs = new Dictionary<string, Texture2D>();
        readonly Dictionary<string, long> thumbStamps = new Dictionary<string, long>();
        readonly HashSet<string> thumbLoading = new HashSet<string>();
        bool thumbUploading;
        /// <summary>
        /// The width and height are in a 16:9 ratio, which gives 230,400 pixels per thumbnail.
        /// </summary>
        const int ThumbWidth = 640;
        const int ThumbHeight = 360;

        readonly List<Toast> toasts = new List<Toast>();
        string toastMessage;
        string toastError;
        readonly Dictionary<long, float> segmentPos = new Dictionary<long, float>();
        readonly Dictionary<string, float> foldOpened = new Dictionary<string, float>();
        readonly Stack<Color> fadeStack = new Stack<Color>();
        float screenShownAt;
        string lastScreen;
        bool polling;

        readonly Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();
        const string IconPad = "       ";
        const float IconSize = 18f;

        const float IntroLength = 1.9f;
        Texture2D introIcon;
        Texture2D introSheen;
        float[] introMask;
        float introStart;
        bool introDone;
        bool windowIconSet;
        float windowIconTried;
        float introPreviewAt;
        /// <summary>
        /// A delegate handed to native EnumWindows must stay reachable while native code may call
        /// it. Holding it in a static field keeps the garbage collector from freeing it. The found
        /// handle is static as well, so it is shared across instances.
        /// </summary>
        static EnumWindowsProc windowSearch;
        static IntPtr foundWindow;

        // registry
        bool registryOpen;
        bool registryLoading;
        bool registrySaving;
        RegistryData registry;
        RegistryRow registryEdit;
        int registrySelected;
        string registryFilter;
        string registryError;
        Vector2 registryListScroll;
        Vector2 registryFormScroll;
        static readonly string[] RegistryDateKeys;
        static readonly string[] SideValues;
        static readonly string[] SideLabels;
        static readonly string[] SexValues;
        static readonly string[] SexLabels;
        float pairWidth;
        int dateFieldCounter;
        static readonly string[] ProductionStages;
        const string OtherStage = "Другое";
        object stageOtherRow;

        bool selfTesting;
        readonly List<string> testChecks = new List<string>();
        readonly List<string> testErrors = new List<string>();

        GUISkin skin;
        GUIStyle titleStyle;
        GUIStyle subStyle;
        GUIStyle smallStyle;
        GUIStyle cardStyle;
        GUIStyle accentStyle;
        GUIStyle sectionStyle;
        Texture2D background;
        Texture2D panelTexture;
        Texture2D cardTexture;
        Texture2D lineTexture;
        Texture2D footerTexture;
        Texture2D imageTexture;
        string imageTitle;
        bool imageOpen;
        int tab;
        Vector2 panelScroll;
        Vector2 projectScroll;
        Vector2 loginScroll;
        float tabContentWidth;
        Action confirmAction;
        string confirmText;
        int numericIndex;
        readonly Dictionary<string, string> numericText = new Dictionary<string, string>();

        // appearance and color picker
        Texture2D swatchTexture;
        Texture2D ringTexture;
        Texture2D hueTexture;
        Texture2D svTexture;
        bool appearanceOpen;
        bool pickerOpen;
        bool paletteDirty;
        string pickerTitle;
        string pickerHex;
        string pickerBefore;
        Color pickerStart;
        float pickerHue;
        float pickerSat;
        float pickerVal;
        float svHue;
        Action<Color> pickerApply;
        int pickerDrag;
        int strokeToRemove;
        Vector2 appearanceScroll;
        /// <summary>
        /// Static like the font flags, so once it is set it stays set for every later Planner in
        /// the same domain.
        /// </summary>
        static bool themeLoaded;
        EventType blockedEvent;
        bool eventBlocked;

        // login
        static readonly bool ShowDemoOnLogin;
        static readonly bool ShowServerOnLogin;
        bool showPassword;
        bool focusLoginAgain;
        Rect loginPassRect;
        Rect changeAccountRect;
        static readonly string[] MainTabs;
        static readonly int[] MainTabIds;
        const float MobileBar = 64f;
        static readonly string[] MobileIcons;
        string confirmTitle;
        string confirmYes;
        string confirmNo;
        Action confirmCancel;
        Texture2D overlay;

        // measurements
        bool measuring;
        bool measureHasStart;
        bool measureHoverValid;
        Vector3 measureStart;
        Vector3 measureHover;
        int measureToRemove;
        bool measureAngle;
        bool angleHasVertex;
        Vector3 angleVertex;
        static readonly Color MeasureColor;
        static readonly Color AngleColor;

        // team
        DirectoryUser[] directory;
        readonly HashSet<string> teamPicked = new HashSet<string>();
        bool teamPickerOpen;
        string teamSearch;
        Vector2 engineerScroll;
        Vector2 surgeonScroll;

        // tab layout
        const string TabLayoutKey = "mirevio.tabs";
        const int FloatWindowBase = 800;
        TabLayout tabLayout;
        readonly Dictionary<int, Rect> tabCells = new Dictionary<int, Rect>();
        readonly Dictionary<int, Vector2> floatingScroll = new Dictionary<int, Vector2>();
        Rect tabStripRect;
        int tabPress;
        int floatResize;
        Vector2 tabPressAt;
        Vector2 floatResizeStart;
        Rect floatResizeRect;
        bool tabDragging;
        bool tabLayoutDirty;
        bool spanApplied;
        /// <summary>
        /// A second static callback and handle pair, kept apart from windowSearch and foundWindow
        /// so the two searches do not overwrite each other's results.
        /// </summary>
        static EnumWindowsProc ownWindowSearch;
        static IntPtr ownWindow;

        // feedback and changelog
        static readonly string[] FeedbackKinds;
        static readonly string[] FeedbackTitles;
        static readonly string[] HelpItems;
        bool feedbackOpen;
        bool changelogOpen;
        bool feedbackShot;
        bool feedbackLoopStarted;
        int feedbackKind;
        string feedbackText;
        string feedbackError;
        string feedbackProject;
        Texture2D feedbackImage;
        FeedbackItem[] myFeedback;
        Vector2 feedbackScroll;
        Vector2 changelogScroll;
        int feedbackUnread;
        const string ChangelogSeenKey = "mirevio.changelog-seen";
        string availableUpdate;
        bool updateBannerHidden;
        static readonly ChangeEntry[] ChangeLog;
        bool changelogAdmin;
        bool changelogSite;

        // CT notes
        int ctNoteTool;
        bool ctNoteDragging;
        Vector3 ctNoteStart;
        Vector3 ctNoteEnd;
        string ctNoteText;
        int ctNoteToRemove;
        static readonly Color CtNoteColor;
        const float CtNoteRow = 40f;
        float ctCircleDiameter;
        const string CtNoteLabelsKey = "mirevio.ct-note-labels";
        bool ctNoteLabels;
        string ctCircleBefore;

        // side-by-side comparison
        bool compareOn;
        string compareLeft;
        string compareRight;
        Camera compareView;
        /// <summary>
        /// Unity has 32 layers, numbered 0–31. These three distinct values therefore map to
        /// culling-mask bits 8, 9 and 10, which are the masks 256, 512 and 1024.
        /// </summary>
        const int LeftLayer = 8;
        const int RightLayer = 9;
        const int HiddenLayer = 10;

        string planBase;
        int newerRevision;
        int announcedRevision;
        string newerName;
        long newerTime;
        CommentRead[] commentReads;
        long chatSeen;
        bool chatMarking;
        bool draftTesting;
        string draftWritten;
        float draftCheckedAt;
        const float DraftEvery = 3f;

        // project list filters
        string filterLpu;
        string filterSurgeon;
        string filterFrom;
        string filterTo;
        int projectSort;
        const string AllLpu = "Все ЛПУ";
        const string AllSurgeons = "Все хирурги";
        Rect loginUserRect;
        string realInputReport;

        // administration
        bool adminOpen;
        bool adminLoading;
        int adminTab;
        AdminSnapshot admin;
        string adminFilter;
        string adminUserId;
        AdminUserEdit adminEdit;
        bool adminCreating;
        int adminInviteRole;
        string adminInviteLinked;
        string adminInviteDays;
        string adminInviteUses;
        string adminLastCode;
        AdminFeedback[] adminFeedback;
        string adminFeedbackId;
        string adminReply;
        int adminFeedbackFilter;
        int adminFeedbackStatus;
        Texture2D adminShot;
        string adminLinkFirst;
        string adminLinkSecond;
        AdminMail adminMail;
        string adminMailTest;
        AdminHistory adminHistory;
        string adminUpdatePath;
        string adminUpdateVersion;
        Vector2 adminListScroll;
        Vector2 adminFormScroll;
        static readonly string[] InviteRoles;
        static readonly string[] FeedbackStatuses;
        AccessRequest[] accessRequests;
        static readonly string[] MailSecurity;

        // tooltips and tour
        const float TipDelay = 0.45f;
        const int TipWindow = 790;
        const string LanguageKey = "mirevio.language";
        string tipNext;
        string tipKey;
        float tipSince;
        string hoverIcon;
        bool underDialog;
        bool tipInWindow;
        readonly HashSet<string> tipMissing = new HashSet<string>();
        static readonly TourStep[] ProjectsTour;
        static readonly TourStep[] WorkspaceTour;
        const string TourItem = "Экскурсия по программе";
        TourStep[] tour;
        string tourScreen;
        int tourIndex;
        int tourDirection;
        int tourMissing;
        float tourStepAt;
        float tourStartedAt;
        Rect tourTarget;
        int tourTargetFrame;
        readonly HashSet<string> tourKeysNow = new HashSet<string>();
        readonly HashSet<string> tourKeysLast = new HashSet<string>();
        readonly HashSet<string> tourAllKeys = new HashSet<string>();
        Rect tourSpot;
        Rect tourCard;
        bool tourHasSpot;
        bool tourSpotShown;
        bool tourDrawing;
        bool tourHeldOn;
        bool tourCompleted;
        EventType tourHeld;

        // engineering
        EngineeringBundle engineering;
        readonly List<GameObject> engineeringObjects = new List<GameObject>();
        readonly List<Mesh> engineeringMeshes = new List<Mesh>();
        string engineeringAsset;
        string engineeringPick;
        Vector3 engineeringPoint;
        Vector3 engineeringNormal;
        Vector3 engineeringShift;
        Vector3 engineeringTurn;
        float engineeringDiameter;
        float engineeringLength;
        float engineeringRange;
        bool engineeringOpen;
        bool engineeringPlane;
        int engineeringMode;
        readonly Dictionary<string, string> engineeringText = new Dictionary<string, string>();

        /// <summary>
        /// Each of these user32 entry points is resolved on its first call. The library exists only
        /// on Windows, so calling one elsewhere throws DllNotFoundException or
        /// EntryPointNotFoundException at that call rather than at load.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        static extern bool EnumWindows(EnumWindowsProc callback, IntPtr parameter);

        /// <summary>
        /// Returns the ID of the thread that created the window and writes the owning process ID to
        /// the out parameter. Comparing that process ID with the current process tells whether a
        /// window belongs to this app.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        static extern uint GetWindowThreadProcessId(IntPtr window, out uint process);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        static extern bool IsWindowVisible(IntPtr window);

        /// <summary>
        /// CharSet.Unicode marshals the name argument as a UTF-16 string.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LoadImage", CharSet = CharSet.Unicode)]
        static extern IntPtr LoadImage(IntPtr instance, string name, uint type, int width, int height, uint load);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Bound by exact name to the wide-character export. 32-bit user32.dll does not export
        /// SetWindowLongPtrW, so this import works only in a 64-bit process.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        static extern IntPtr SetWindowLongPtr(IntPtr window, int index, IntPtr value);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPos(IntPtr window, IntPtr after, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        static extern bool ShowWindow(IntPtr window, int command);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        static extern bool PostMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Synthesizes a single key event into the system input stream. Key-down and key-up are
        /// separate calls, chosen by the flags argument.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        static extern void keybd_event(byte vk, byte scan, uint flags, UIntPtr extra);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Windows may refuse a foreground switch under its focus rules. In that case this returns
        /// false and the window only flashes, so callers cannot assume success.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr window);

        /// <summary>
        /// Unity calls Awake once per component, before Start and before the first frame. Every
        /// field set here is therefore ready when other lifecycle methods begin.
        /// </summary>
        void Awake()
        {
            // Clears the user, the project and the API token even though the initializers already
            // left the first two null. Plan is rebuilt too, so Awake always starts from an empty,
            // logged-out session state.
            User = null;
            CurrentProject = null;
            Api.Token = "";
            Plan = new PlanDocument();
            gameObject.name = SR.D("", 233);
            // Keeps frames and coroutines running while the window is unfocused, so work in
            // progress continues in the background.
            Application.runInBackground = true;
            // On desktop this cap is ignored while QualitySettings.vSyncCount is above zero;
            // vertical sync then sets the rate.
            Application.targetFrameRate = 60;
            // Camera.main returns the first enabled camera tagged as the main camera, or null when
            // none exists. That null case leads to building a new one below.
            View = Camera.main;
            if (View == null)
            {
                // The new camera gets its tag from an SR.D string. Later Camera.main lookups
                // return it only if that tag is the main-camera tag.
                var cameraObject = new GameObject(SR.D("", 145));
                cameraObject.tag = SR.D("", 16);
                View = cameraObject.AddComponent<Camera>();
            }
            View.clearFlags = CameraClearFlags.SolidColor;
            View.backgroundColor = Theme.Scene;
            // A near plane of 0.05 and a far plane of 100000 give a 2,000,000:1 range. Depth
            // precision is spread across that span, so very close surfaces far away may flicker
            // against each other.
            View.nearClipPlane = 0.05f;
            View.farClipPlane = 100000f;
            // A GameObject created this way sits at the scene root, not under the Planner's
            // object, so destroying the Planner does not destroy the stage with it.
            stage = new GameObject(SR.D("", 83));
            // GetInt returns the default 1 when the key was never saved, so see-through starts on.
            // Any stored value other than 1, such as 0, turns it off.
            modelSeeThrough = PlayerPrefs.GetInt(SR.D("", 38), 1) == 1;
            // The same default-on rule applies here: with no saved value this reads 1 and note
            // labels are shown.
            ctNoteLabels = PlayerPrefs.GetInt(SR.D("", 7), 1) == 1;
            // Runs last, after the camera and stage exist. Language is loaded first and the
            // startup configuration second.
            LoadLanguage();
            LoadStartupConfig();
        }
    }
}
