using System.Runtime.CompilerServices;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
#pragma warning disable CS0618
#pragma warning disable CS0184
#pragma warning disable CS0414
#pragma warning disable CS0162
#pragma warning disable CS0067
#pragma warning disable CS0219
#pragma warning disable CS0649
#pragma warning disable CS0168
#pragma warning disable CS0169
#pragma warning disable CS0067
namespace OfficePlanner
{
public partial class Planner : MonoBehaviour
{
    static Planner()
    {
        PaintMeanings = new PaintMeaning[]
        {
            new PaintMeaning { note = SR.D("", 36), rgb = 0xE03A2F },
            new PaintMeaning { note = SR.D("", MaxStrokes), rgb = 0x37B24D },
            new PaintMeaning { note = SR.D("", 237), rgb = 0x3D8BFD },
            new PaintMeaning { note = SR.D("", 111), rgb = 0xF2B705 },
            new PaintMeaning { note = SR.D("", 161), rgb = 0xB660F0 },
            new PaintMeaning { note = SR.D("", 185), rgb = 0xFFFFFF }
        };
        DefaultModelColors = new[] { new Color(0.78f, 0.86f, 0.88f), new Color(0.59f, 0.79f, 0.91f), new Color(0.88f, 0.75f, 0.64f) };
        CtViews = new[] { SR.D("", 192), SR.D("", 214), SR.D("", 6), SR.D("", 2) };
        oneLineStyles = new ConditionalWeakTable<GUIStyle, GUIStyle>();
        MonthNames = new[] { SR.D("", 31), SR.D("", 4), SR.D("", 110), SR.D("", 232), SR.D("", 149), SR.D("", 96), SR.D("", 172), SR.D("", 113), SR.D("", 109), SR.D("", 207), SR.D("", 63), SR.D("", 45) };
        WeekDays = new[] { SR.D("", 172), SR.D("", 239), SR.D("", 227), SR.D("", 161), SR.D("", 38), SR.D("", 150), SR.D("", 11) };
        CtOnModelModes = new[] { SR.D("", 72), SR.D("", 80), SR.D("", 54) };
        RegistryDateKeys = new[] { SR.D("", 242), SR.D("", 148), SR.D("", 14), SR.D("", 88), SR.D("", 4), SR.D("", 98) };
        SideValues = new[] { SR.D("", 160), SR.D("", 236), SR.D("", 235) };
        SideLabels = new[] { SR.D("", 11), SR.D("", 188), SR.D("", 78) };
        SexValues = new[] { SR.D("", 141), SR.D("", 230), "" };
        SexLabels = new[] { SR.D("", 52), SR.D("", 217), SR.D("", 148) };
        ProductionStages = new[] { SR.D("", 215), SR.D("", 211), SR.D("", 249), SR.D("", 121) };
        ShowDemoOnLogin = false;
        ShowServerOnLogin = false;
        MainTabs = new[] { SR.D("", 223), SR.D("", 85), SR.D("", 247), SR.D("", 204) };
        MainTabIds = new[] { 0, 1, 5, 2 };
        MobileIcons = new[] { SR.D("", 254), SR.D("", 140), SR.D("", 1), SR.D("", 148) };
        MeasureColor = new Color(1f, 0.84f, 0.36f);
        AngleColor = new Color(0.55f, 0.85f, 1f);
        FeedbackKinds = new[] { SR.D("", 42), SR.D("", 204), SR.D("", 189) };
        FeedbackTitles = new[] { SR.D("", 178), SR.D("", 232), SR.D("", 18) };
        HelpItems = new[] { SR.D("", 217), SR.D("", 219), SR.D("", 62), SR.D("", 92), SR.D("", 74) };
        ChangeLog = new[]
        {
            new ChangeEntry { version = SR.D("", 209), date = SR.D("", 129),
                items = new[] { SR.D("", 227), SR.D("", 52) }, site = new[] { SR.D("", 112), SR.D("", 95) },
                admin = new[] { SR.D("", 98), SR.D("", 253) } },
            new ChangeEntry { version = SR.D("", 109), date = SR.D("", 76),
                items = new[] { SR.D("", 2) },
                site = new[] { SR.D("", 51), SR.D("", 116) },
                admin = new[] { SR.D("", 86) } },
            new ChangeEntry { version = SR.D("", 188), date = SR.D("", 19),
                items = new[] { SR.D("", 64), SR.D("", 23) },
                site = new[] { SR.D("", 140), SR.D("", 6) },
                admin = new[] { SR.D("", 214), SR.D("", 159) } },
            new ChangeEntry { version = SR.D("", 89), date = SR.D("", 193),
                items = new[] { SR.D("", 63), SR.D("", 255) },
                site = new[] { SR.D("", 155), SR.D("", 165) },
                admin = new[] { SR.D("", 213) } },
            new ChangeEntry { version = SR.D("", 91), date = SR.D("", 254),
                items = new[] { SR.D("", 87), SR.D("", 124) },
                site = new[] { SR.D("", 138) },
                admin = new[] { SR.D("", 41) } },
            new ChangeEntry { version = SR.D("", 248), date = SR.D("", 251),
                items = new[] { SR.D("", 34), SR.D("", 135) },
                site = new[] { SR.D("", 109) } },
            new ChangeEntry { version = SR.D("", 156), date = SR.D("", 142),
                items = new[] { SR.D("", 147) },
                site = new[] { SR.D("", 72), SR.D("", 41) } },
            new ChangeEntry { version = SR.D("", 153), date = SR.D("", 73),
                items = new[] { SR.D("", 92), SR.D("", 44) },
                site = new[] { SR.D("", 254) },
                admin = new[] { SR.D("", 154) } },
            new ChangeEntry { version = SR.D("", 196), date = SR.D("", 178),
                site = new[] { SR.D("", 87) } },
            new ChangeEntry { version = SR.D("", 116), date = SR.D("", 50),
                site = new[] { SR.D("", 40) } },
            new ChangeEntry { version = SR.D("", 35), date = SR.D("", 244),
                site = new[] { SR.D("", 113) } },
            new ChangeEntry { version = SR.D("", 195), date = SR.D("", 189),
                items = new[] { SR.D("", 40), SR.D("", 19), SR.D("", 78) },
                admin = new[] { SR.D("", 171) } },
            new ChangeEntry { version = SR.D("", 183), date = SR.D("", 234),
                items = new[] { SR.D("", 46) } },
            new ChangeEntry { version = SR.D("", 195), date = SR.D("", 23),
                items = new[] { SR.D("", 31) } },
            new ChangeEntry { version = SR.D("", 144), date = SR.D("", 31),
                items = new[] { SR.D("", 106), SR.D("", 72) },
                admin = new[] { SR.D("", 13) } },
            new ChangeEntry { version = SR.D("", 17), date = SR.D("", 153),
                items = new[] { SR.D("", 165) },
                admin = new[] { SR.D("", 182) } },
            new ChangeEntry { version = SR.D("", 64), date = SR.D("", 121),
                items = new[] { SR.D("", 214) },
                admin = new[] { SR.D("", 193) } },
            new ChangeEntry { version = SR.D("", 58), date = SR.D("", 164),
                items = new[] { SR.D("", 37) },
                admin = new[] { SR.D("", 22), SR.D("", 246), SR.D("", 209) } },
            new ChangeEntry { version = SR.D("", 217), date = SR.D("", 45),
                items = new[] { SR.D("", 23) },
                admin = new[] { SR.D("", 170), SR.D("", 222), SR.D("", 102), SR.D("", 128), SR.D("", 250) } },
            new ChangeEntry { version = SR.D("", 125), date = SR.D("", 226),
                items = new[] { SR.D("", 95), SR.D("", 47), SR.D("", 104) } },
            new ChangeEntry { version = SR.D("", 231), date = SR.D("", 123),
                items = new[] { SR.D("", 53), SR.D("", 148), SR.D("", 236) } },
            new ChangeEntry { version = SR.D("", 44), date = SR.D("", 37),
                items = new[] { SR.D("", 23), SR.D("", 138), SR.D("", 79), SR.D("", 186), SR.D("", 132), SR.D("", 69), SR.D("", 82), SR.D("", 82), SR.D("", 20), SR.D("", 7) },
                site = new[] { SR.D("", 146), SR.D("", 213) } },
            new ChangeEntry { version = SR.D("", 55), date = SR.D("", 242),
                site = new[] { SR.D("", 62), SR.D("", 241), SR.D("", 121), SR.D("", 116) } },
            new ChangeEntry { version = SR.D("", 139), date = SR.D("", 225),
                site = new[] { SR.D("", 140) } },
            new ChangeEntry { version = SR.D("", 23), date = SR.D("", 28),
                site = new[] { SR.D("", 194), SR.D("", 88), SR.D("", 18) } },
            new ChangeEntry { version = SR.D("", 17), date = SR.D("", 238),
                site = new[] { SR.D("", 70) } },
            new ChangeEntry { version = SR.D("", 5), date = SR.D("", 17),
                site = new[] { SR.D("", 57), SR.D("", 233), SR.D("", 210), SR.D("", 186) } },
            new ChangeEntry { version = SR.D("", 79), date = SR.D("", 221),
                items = new[] { SR.D("", 92), SR.D("", 38), SR.D("", 154), SR.D("", 21) } },
            new ChangeEntry { version = SR.D("", 47), date = SR.D("", 230),
                items = new[] { SR.D("", 119) } },
            new ChangeEntry { version = SR.D("", 81), date = SR.D("", 137),
                items = new[] { SR.D("", 247) },
                admin = new[] { SR.D("", 118) } },
            new ChangeEntry { version = SR.D("", 170), date = SR.D("", 137),
                admin = new[] { SR.D("", 187) } },
            new ChangeEntry { version = SR.D("", 32), date = SR.D("", 98),
                items = new[] { SR.D("", 75), SR.D("", 153) },
                admin = new[] { SR.D("", 1) } },
            new ChangeEntry { version = SR.D("", 111), date = SR.D("", 141),
                items = new[] { SR.D("", 99) },
                admin = new[] { SR.D("", 115), SR.D("", 52), SR.D("", 99) } },
            new ChangeEntry { version = SR.D("", 13), date = SR.D("", 15),
                items = new[] { SR.D("", 245) } },
            new ChangeEntry { version = SR.D("", 90), date = SR.D("", 235),
                items = new[] { SR.D("", 101), SR.D("", 57) } },
            new ChangeEntry { version = SR.D("", 238), date = SR.D("", 21),
                items = new[] { SR.D("", 30), SR.D("", 78), SR.D("", 240), SR.D("", 205), SR.D("", 93) },
                admin = new[] { SR.D("", 48), SR.D("", 165) } },
            new ChangeEntry { version = SR.D("", 114), date = SR.D("", 206),
                items = new[] { SR.D("", 26) } },
            new ChangeEntry { version = SR.D("", 155), date = SR.D("", 69),
                items = new[] { SR.D("", 188) } },
            new ChangeEntry { version = SR.D("", 73), date = SR.D("", 240),
                admin = new[] { SR.D("", 214) } },
            new ChangeEntry { version = SR.D("", 159), date = SR.D("", 57),
                admin = new[] { SR.D("", 185) } },
            new ChangeEntry { version = SR.D("", 224), date = SR.D("", 81),
                admin = new[] { SR.D("", 249), SR.D("", 179) } },
            new ChangeEntry { version = SR.D("", 103), date = SR.D("", 178),
                admin = new[] { SR.D("", 35), SR.D("", 215), SR.D("", 129), SR.D("", 247) } },
            new ChangeEntry { version = SR.D("", 158), date = SR.D("", 146),
                items = new[] { SR.D("", 61), SR.D("", 187), SR.D("", 117), SR.D("", 158), SR.D("", 209), SR.D("", 114), SR.D("", 126) } },
            new ChangeEntry { version = SR.D("", 60), date = SR.D("", 208),
                items = new[] { SR.D("", 201), SR.D("", 27) } },
            new ChangeEntry { version = SR.D("", 148), date = SR.D("", 89),
                items = new[] { SR.D("", 152), SR.D("", 30), SR.D("", 80) } },
            new ChangeEntry { version = SR.D("", 197), date = SR.D("", 6),
                items = new[] { SR.D("", 131), SR.D("", 76), SR.D("", 45) } },
            new ChangeEntry { version = SR.D("", 127), date = SR.D("", 15),
                items = new[] { SR.D("", 195), SR.D("", 36) } },
            new ChangeEntry { version = SR.D("", 155), date = SR.D("", 137),
                items = new[] { SR.D("", 27), SR.D("", 59) },
                admin = new[] { SR.D("", 88) } },
            new ChangeEntry { version = SR.D("", 36), date = SR.D("", 122),
                items = new[] { SR.D("", 48), SR.D("", 135) },
                admin = new[] { SR.D("", 94) } },
            new ChangeEntry { version = SR.D("", 137), date = SR.D("", 71),
                items = new[] { SR.D("", 171), SR.D("", 32) } },
            new ChangeEntry { version = SR.D("", 101), date = SR.D("", 34),
                items = new[] { SR.D("", 252) } },
            new ChangeEntry { version = SR.D("", 232), date = SR.D("", 23),
                items = new[] { SR.D("", 54), SR.D("", 101), SR.D("", 90), SR.D("", 206), SR.D("", 148), SR.D("", 210) } },
            new ChangeEntry { version = SR.D("", 19), date = SR.D("", 124),
                items = new[] { SR.D("", 116), SR.D("", 82), SR.D("", 102), SR.D("", 189), SR.D("", 173) } },
            new ChangeEntry { version = SR.D("", 177), date = SR.D("", 122),
                items = new[] { SR.D("", 55), SR.D("", 232), SR.D("", 99), SR.D("", 2) } },
            new ChangeEntry { version = SR.D("", 121), date = SR.D("", 166),
                items = new[] { SR.D("", 160), SR.D("", 100), SR.D("", 209), SR.D("", 58), SR.D("", 149) } },
            new ChangeEntry { version = SR.D("", 9), date = SR.D("", 27),
                items = new[] { SR.D("", 229) } },
            new ChangeEntry { version = SR.D("", 31), date = SR.D("", 43),
                items = new[] { SR.D("", 48), SR.D("", 150) } },
            new ChangeEntry { version = SR.D("", 247), date = SR.D("", 141),
                items = new[] { SR.D("", 191) } },
            new ChangeEntry { version = SR.D("", 65), date = SR.D("", 187),
                items = new[] { SR.D("", 135) } },
            new ChangeEntry { version = SR.D("", 104), date = SR.D("", 70),
                items = new[] { SR.D("", 168), SR.D("", 7) } }
        };
        CtNoteColor = new Color(1f, 0.42f, 0.32f);
        InviteRoles = new[] { SR.D("", 222), SR.D("", 33), SR.D("", 160), SR.D("", 220) };
        FeedbackStatuses = new[] { SR.D("", 150), SR.D("", 49), SR.D("", 232) };
        MailSecurity = new[] { SR.D("", 125), SR.D("", 191), SR.D("", 251) };
        ProjectsTour = new[]
        {
            Step(SR.D("", 112), SR.D("", 113)),
            Step(SR.D("", 149), SR.D("", 1), SR.D("", 136)),
            Step(SR.D("", 148), SR.D("", 255), SR.D("", 202)),
            Step(SR.D("", 247), SR.D("", 150), SR.D("", 86), SR.D("", 40)),
            Step(SR.D("", 55), SR.D("", 40), SR.D("", 181)),
            Step(SR.D("", 36), SR.D("", 187), SR.D("", 246), SR.D("", 46)),
            Step(SR.D("", 219), SR.D("", 153), SR.D("", 51), SR.D("", 253))
        };
        WorkspaceTour = new[]
        {
            Step(SR.D("", 154), SR.D("", 134), SR.D("", 177)),
            Step(SR.D("", 153), SR.D("", 184), SR.D("", 115)),
            Step(SR.D("", 234), SR.D("", 252), SR.D("", 161)),
            Step(SR.D("", 108), SR.D("", 52), SR.D("", 39)),
            Step(SR.D("", 134), SR.D("", 248), SR.D("", 190)),
            Step(SR.D("", 184), SR.D("", 39), SR.D("", 135)),
            Step(SR.D("", 158), SR.D("", 79), SR.D("", 18), SR.D("", 176), SR.D("", 183)),
            Step(SR.D("", 234), SR.D("", 121), SR.D("", 39), SR.D("", 114))
        };
    }
}
}
