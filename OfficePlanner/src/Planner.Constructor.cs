/*
 * Gives the planner component its starting state: empty strings, empty arrays and empty
 * collections instead of null, -1 in index-like fields, and fixed defaults for the camera,
 * painting, CT view and engineering tools. The other parts of this partial class share these
 * fields, so each one holds a usable value as soon as the object exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// The body runs after any field initializers, so the values set here replace those
        /// initializers and become the state that every other member of the class first reads.
        /// </summary>
        public Planner()
        {
            Plan = new PlanDocument();
            Api = new PlannerApi();
            Message = "";
            Error = "";

            // These collections start empty rather than null, so lookups, Count and foreach work
            // on them straight away.
            meshCache = new Dictionary<string, Mesh>();
            modelObjects = new Dictionary<string, GameObject>();
            itemObjects = new List<GameObject>();
            // Undo and redo are stacks, so the last string pushed is the first one popped; both
            // start empty, so there is nothing to undo or redo at first.
            undo = new Stack<string>();
            redo = new Stack<string>();

            distance = 360f;
            extent = 200f;
            pivotTime = -10f;
            // Unity's Quaternion.Euler(12, 20, 0) gives a 12 degree rotation about X and a 20
            // degree rotation about Y, with no roll about Z.
            orbit = Quaternion.Euler(12f, 20f, 0f);

            // -1 cannot be a valid zero-based index, so these fields cannot match any real list
            // element until a real index is stored.
            selected = -1;
            pickFrame = -1;
            placeItemId = "";

            // Side column.
            projects = new ProjectInfo[0];
            // Zero-length arrays give Length 0 and make foreach run no iterations, so drawing code
            // can use them before any data arrives.
            assets = new AssetInfo[0];
            comments = new CommentInfo[0];
            team = new TeamMember[0];
            projectScope = SR.D("z8rKwA==", 162);
            loginOtp = "";
            mfaDisablePassword = "";
            mfaDisableCode = "";
            username = "";
            password = "";
            commentText = "";
            importPath = "";
            projectExtras = new Dictionary<string, ProjectExtra>();
            emptyExtra = new ProjectExtra();
            workspace = new WorkspaceInfo();
            siteUrl = "";

            // CT viewer state.
            ctLoadedId = "";
            ctSource = "";
            ctLines = new List<CtSegment>();
            // Starting at -1 keeps this value from matching any zero-based count or index on the
            // first comparison.
            ctRendered = -1;
            ctMeshCache = new Dictionary<Mesh, CtMesh>();
            ctCanvasSide = 440f;
            ctSeries = new CtSeries[0];
            ctZoom = 1f;
            ctPinned = true;
            ctFadeStart = -10f;

            paintBundle = new PaintBundle();
            paintObjects = new List<GameObject>();
            paintMeshes = new List<Mesh>();
            // The three components are 0.88, 0.22 and 0.18, each within the 0 to 1 range.
            paintColor = new Vector3(0.88f, 0.22f, 0.18f);
            paintWidth = 2.5f;
            // This needs PaintMeanings to be set up and to hold at least one entry when the
            // constructor runs; if it is empty, indexing element 0 throws.
            paintNote = PaintMeanings[0].note;
            selectedStroke = -1;

            // The dictionary starts with one entry whose value is true, rather than empty.
            variantOpen = new Dictionary<string, bool> { { SR.D("tPI=", 194), true } };
            variantNewName = "";
            variantNames = new Dictionary<string, string>();
            ctView = -1;
            projectFilter = "";

            effectsOn = true;
            hoverStart = new Dictionary<long, float>();
            hoverSeen = new HashSet<long>();
            hoverStale = new List<long>();
            spot = new Vector2(-2000, -2000);

            popupOptions = new string[0];
            popupShown = new List<string>();
            popupFilter = "";
            popupCurrent = "";
            popupTitle = "";
            guiUnit = 1f;
            modelSeeThrough = true;
            shownModels = new HashSet<string>();
            modelFade = new Dictionary<string, float>();
            flashStroke = -1;
            thumbs = new Dictionary<string, Texture2D>();
            thumbStamps = new Dictionary<string, long>();
            thumbLoading = new HashSet<string>();
            toasts = new List<Toast>();
            toastMessage = "";
            toastError = "";
            segmentPos = new Dictionary<long, float>();
            foldOpened = new Dictionary<string, float>();
            // Color values are pushed and popped in last-in, first-out order; the stack starts
            // empty.
            fadeStack = new Stack<Color>();
            lastScreen = "";
            icons = new Dictionary<string, Texture2D>();
            introStart = -1f;
            introPreviewAt = -1f;
            registry = new RegistryData();
            registrySelected = -1;
            registryFilter = "";
            registryError = "";
            pairWidth = 300f;
            testChecks = new List<string>();
            testErrors = new List<string>();
            imageTitle = "";
            mobilePanel = true;
            tabContentWidth = 314f;
            confirmText = "";
            numericText = new Dictionary<string, string>();
            pickerTitle = "";
            pickerHex = "";
            // The picker starts from white, which has 1 in all four channels.
            pickerStart = Color.white;
            svHue = -1f;
            strokeToRemove = -1;
            confirmTitle = SR.D("+on8k/+o4IzijQs=", 42);
            confirmYes = SR.D("6K3qixAd7oCRwZL9lPGW+Zjymv2c9Z/Ngd0=", 56);
            confirmNo = SR.D("rx5QAFM4VTNXNVk6", 127);
            measureToRemove = -1;
            directory = new DirectoryUser[0];
            teamPicked = new HashSet<string>();
            teamSearch = "";
            tabCells = new Dictionary<int, Rect>();
            floatingScroll = new Dictionary<int, Vector2>();
            tabPress = -1;
            floatResize = -1;

            // Bug report fields.
            feedbackShot = true;
            feedbackText = "";
            feedbackError = "";
            feedbackProject = "";
            myFeedback = new FeedbackItem[0];
            availableUpdate = "";
            ctNoteText = "";
            // -1 keeps these removal targets from pointing at any real entry until one is picked.
            ctNoteToRemove = -1;
            ctCircleDiameter = 12f;
            ctNoteLabels = true;
            compareLeft = SR.D("HFo=", 106);
            compareRight = SR.D("kNU=", 230);
            planBase = "";
            newerName = "";
            commentReads = new CommentRead[0];
            draftWritten = "";
            filterLpu = "";
            filterSurgeon = "";
            filterFrom = "";
            filterTo = "";

            realInputReport = "";
            admin = new AdminSnapshot();
            adminFilter = "";
            adminUserId = "";
            adminInviteLinked = "";
            adminInviteDays = SR.D("nZ8=", 174);
            adminInviteUses = SR.D("og==", 147);
            adminLastCode = "";
            adminFeedback = new AdminFeedback[0];
            adminFeedbackId = "";
            adminReply = "";
            adminLinkFirst = "";
            adminLinkSecond = "";
            adminMailTest = "";

            adminUpdatePath = "";
            adminUpdateVersion = "";
            accessRequests = new AccessRequest[0];
            tipMissing = new HashSet<string>();
            tourScreen = "";
            // Direction starts at 1, the positive step; -1 in the target frame is outside any
            // zero-based index.
            tourDirection = 1;
            tourTargetFrame = -1;
            tourKeysNow = new HashSet<string>();
            tourKeysLast = new HashSet<string>();
            tourAllKeys = new HashSet<string>();

            engineering = new EngineeringBundle();
            engineeringObjects = new List<GameObject>();
            engineeringMeshes = new List<Mesh>();
            engineeringAsset = "";
            engineeringPick = "";
            // Vector3.up is (0, 1, 0), so the starting normal is a unit vector pointing along +Y.
            engineeringNormal = Vector3.up;
            engineeringDiameter = 4f;
            // Diameter 4, length 50 and range 10 are the defaults until they are changed.
            engineeringLength = 50f;
            engineeringRange = 10f;
            // Like the other string-keyed maps, this starts empty, so lookups for any key find
            // nothing at first.
            engineeringText = new Dictionary<string, string>();
        }
    }
}
