/*
 * Builds the IMGUI skin and every named style from Theme colors, and runs the per-event GUI
 * pipeline. InitStyle creates them once; they are rebuilt only after ApplyPalette clears skin.
 * OnGUI applies the skin and scaling, lets overlay input handlers see events before the screen
 * does, draws the current screen, then draws the banner, popups, toasts, tour and intro on top.
 * While a dialog is open, BlockUnderDialog turns input events into Ignore for the screen behind
 * it, and ReleaseUnderDialog restores their type afterward. DrawScreen picks login, registry,
 * admin, projects or the editor from the user and open flags.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Height in GUI units. GUI.matrix scales by Scale, so GUI code measures in screen pixels
        /// divided by Scale.
        /// </summary>
        float H { get { return Screen.height / Scale; } }

        /// <summary>
        /// The narrow layout applies below 1000 GUI units of width; 1920 px at Scale 2 gives 960
        /// and counts as mobile.
        /// </summary>
        bool Mobile { get { return W < 1000f; } }

        /// <summary>
        /// Returns, in pixels, the area left free by the GUI. Left: the sidebar, only with a
        /// project open, the registry closed and not mobile. Right: the docked panel. Top: the top
        /// bar. Bottom: the status bar, plus the mobile bar when a project is open on mobile. Sizes
        /// are in GUI units, hence the multiplication by Scale, and both dimensions are clamped to
        /// at least 10 px. For example, Screen.width 1920, Scale 1.5, left 300 and right 0 give x
        /// 450 and width 1470.
        /// </summary>
        Rect GetViewport()
        {
            float l = CurrentProject == null || registryOpen ? 0f : Mobile ? 0f : SideWidth;
            float r = CtVisible && Plan.ct.docked ? CtDockWidth : 0f;
            float t = StatusBar + (Mobile && CurrentProject != null ? MobileBar : 0f);
            return new Rect(
                l * Scale,
                TopBar * Scale,
                Mathf.Max(10f, Screen.width - (l + r) * Scale),
                Mathf.Max(10f, Screen.height - (TopBar + t) * Scale));
        }

        static Texture2D Solid(Color color) => Theme.Solid(color);

        void InitStyle()
        {
            // The early return on a non-null skin means ApplyPalette must null skin to force a
            // rebuild. Theme.Load, the OS font lookup and BuildIcons each run only the first time.
            if (skin != null) return;
            if (!themeLoaded)
            {
                themeLoaded = true;
                Theme.Load();
            }
            // Instantiate clones the current skin, so the edits below leave the shared default
            // untouched.
            skin = Instantiate(GUI.skin);
            background = Theme.Glow(Theme.Background, Theme.BackgroundDeep, Theme.Accent);
            panelTexture = Theme.Solid(Theme.Surface);
            cardTexture = Theme.Elevated(Theme.Card, Theme.CardBorder, 14, 10, 0.34f);
            lineTexture = Theme.Solid(Theme.Line);
            footerTexture = Theme.Solid(Theme.BackgroundDeep);
            if (!osFontsLoaded)
            {
                osFontsLoaded = true;
                try
                {
                    // Each font is created only if it is installed. Any failure leaves it null,
                    // and the fallbacks below apply.
                    HashSet<string> installed = new HashSet<string>(Font.GetOSInstalledFontNames());
                    if (installed.Contains("Segoe Script")) osRegular = Font.CreateDynamicFontFromOSFont("Segoe Script", 16);
                    if (installed.Contains("Segoe Print")) osSemibold = Font.CreateDynamicFontFromOSFont("Segoe Print", 16);
                }
                catch { }
                BuildIcons();
            }
            // With no regular OS font, the bundled OpenSans from Resources is used.
            skin.font = osRegular != null ? osRegular : Resources.Load<Font>("OpenSans");
            skin.label.fontSize = 14;
            skin.label.wordWrap = true;
            skin.label.normal.textColor = Theme.Text;
            skin.label.padding = new RectOffset(0, 0, 3, 3);

            Texture2D fill = Theme.Rounded(Theme.Ghost, Theme.GhostBorder, 10, 1f);
            Texture2D hover = Theme.Rounded(Theme.GhostHover, Theme.Accent, 10, 1f);
            Texture2D push = Theme.Rounded(Theme.AccentActive, Theme.AccentActive, 10, 0f);
            skin.button.fontSize = 14;
            skin.button.wordWrap = true;
            // The 12-unit borders keep the rounded corners of the 10-radius textures unstretched
            // when buttons resize.
            skin.button.border = new RectOffset(12, 12, 12, 12);
            skin.button.normal.background = fill;
            skin.button.hover.background = hover;
            skin.button.active.background = push;
            skin.button.focused.background = hover;
            // The "on" states of toggled buttons reuse the hover fill with white text.
            skin.button.onNormal.background = hover;
            skin.button.onHover.background = hover;
            skin.button.onActive.background = push;
            skin.button.normal.textColor = Theme.Text;
            skin.button.hover.textColor = Theme.Text;
            skin.button.active.textColor = Theme.Text;
            skin.button.focused.textColor = Theme.Text;
            skin.button.onNormal.textColor = Color.white;
            skin.button.onHover.textColor = Color.white;
            skin.button.onActive.textColor = Color.white;
            skin.button.padding = new RectOffset(14, 14, 11, 11);
            skin.button.margin = new RectOffset(0, 8, 4, 4);

            Texture2D edit = Theme.Rounded(Theme.Field, Theme.FieldBorder, 10, 1f);
            Texture2D focused = Theme.Rounded(Theme.Field, Theme.Accent, 10, 1.6f);
            skin.textField.fontSize = 15;
            skin.textField.padding = new RectOffset(12, 12, 11, 11);
            skin.textField.border = new RectOffset(12, 12, 12, 12);
            skin.textField.margin = new RectOffset(0, 0, 3, 8);
            skin.textField.normal.background = edit;
            skin.textField.hover.background = Theme.Rounded(Theme.Field, Theme.GhostBorder, 10, 1f);
            skin.textField.focused.background = focused;
            skin.textField.active.background = focused;
            skin.textField.normal.textColor = Theme.Text;
            skin.textField.hover.textColor = Theme.Text;
            skin.textField.focused.textColor = Theme.Text;
            skin.textField.active.textColor = Theme.Text;
            // The skin's own cursor is made invisible and the color goes to Caret instead; the
            // selection color is the accent at 0.45.
            skin.settings.cursorColor = Color.clear;
            Caret.color = Theme.Section;
            skin.settings.selectionColor = Theme.Tint(Theme.Accent, 0.45f);
            // Copied after the text field is fully styled, so text areas inherit all of it plus
            // wrapping; moving this earlier would lose those settings.
            skin.textArea = new GUIStyle(skin.textField) { wordWrap = true };

            skin.box.normal.background = cardTexture;
            skin.box.border = new RectOffset(26, 26, 26, 26);
            skin.box.overflow = new RectOffset(10, 10, 10, 10);

            skin.toggle.fontSize = 14;
            skin.toggle.padding = new RectOffset(26, 0, 5, 5);
            skin.toggle.alignment = TextAnchor.UpperLeft;
            skin.toggle.wordWrap = true;
            skin.toggle.border = new RectOffset(22, 1, 23, 1);
            skin.toggle.normal.background = Theme.Checkbox(Theme.Field, Theme.FieldBorder, Color.white, false);
            skin.toggle.hover.background = Theme.Checkbox(Theme.Field, Theme.Accent, Color.white, false);
            skin.toggle.active.background = Theme.Checkbox(Theme.GhostHover, Theme.Accent, Color.white, false);
            skin.toggle.focused.background = Theme.Checkbox(Theme.Field, Theme.FieldBorder, Color.white, false);
            skin.toggle.onNormal.background = Theme.Checkbox(Theme.Accent, Theme.Accent, Color.white, true);
            skin.toggle.onHover.background = Theme.Checkbox(Theme.AccentHover, Theme.AccentHover, Color.white, true);
            skin.toggle.onActive.background = Theme.Checkbox(Theme.AccentActive, Theme.AccentActive, Color.white, true);
            skin.toggle.onFocused.background = Theme.Checkbox(Theme.Accent, Theme.Accent, Color.white, true);
            skin.toggle.normal.textColor = Theme.Text;
            skin.toggle.hover.textColor = Theme.Text;
            skin.toggle.active.textColor = Theme.Text;
            skin.toggle.onNormal.textColor = Theme.Text;
            skin.toggle.onHover.textColor = Theme.Text;
            skin.toggle.onActive.textColor = Theme.Text;
            // Taken after all toggle states are set, as a single-line copy that lets text
            // overflow.
            toggleLineStyle = new GUIStyle(skin.toggle) { wordWrap = false, clipping = TextClipping.Overflow };

            // The slider track and thumb share the 20-unit height, and the thumb is 18 wide.
            const int sliderHeight = 20;
            const int thumbWidth = 18;
            skin.horizontalSlider.fixedHeight = sliderHeight;
            skin.horizontalSlider.border = new RectOffset(5, 5, 0, 0);
            skin.horizontalSlider.normal.background = Theme.Bar(Theme.GhostBorder, sliderHeight, sliderHeight / 2 - 4, 3);
            skin.horizontalSliderThumb.fixedHeight = sliderHeight;
            skin.horizontalSliderThumb.fixedWidth = thumbWidth;
            skin.horizontalSliderThumb.border = new RectOffset(8, 8, 9, 9);
            skin.horizontalSliderThumb.normal.background = Theme.Rounded(thumbWidth, sliderHeight, Theme.Accent, Theme.Accent, 8, 0f);
            skin.horizontalSliderThumb.hover.background = Theme.Rounded(thumbWidth, sliderHeight, Theme.AccentHover, Color.white, 8, 1f);
            skin.horizontalSliderThumb.active.background = Theme.Rounded(thumbWidth, sliderHeight, Theme.AccentHover, Color.white, 8, 1.4f);

            const int scrollbarWidth = 9;
            // Arrow buttons of zero size with no background leave scrollbars as a bare track and
            // thumb, 9 units thick.
            const int scrollbarButtonSize = 0;
            skin.verticalScrollbar.fixedWidth = scrollbarWidth;
            skin.verticalScrollbar.border = new RectOffset(0, 0, 6, 6);
            skin.verticalScrollbar.normal.background = Theme.Rounded(scrollbarWidth, 24, Theme.Field, Theme.Field, 4, 0f);
            skin.verticalScrollbarThumb.fixedWidth = scrollbarWidth;
            skin.verticalScrollbarThumb.border = new RectOffset(0, 0, 6, 6);
            skin.verticalScrollbarThumb.normal.background = Theme.Rounded(scrollbarWidth, 24, Theme.GhostBorder, Theme.GhostBorder, 4, 0f);
            skin.verticalScrollbarThumb.hover.background = Theme.Rounded(scrollbarWidth, 24, Theme.Accent, Theme.Accent, 4, 0f);
            skin.verticalScrollbarUpButton.normal.background = null;
            skin.verticalScrollbarDownButton.normal.background = null;
            skin.horizontalScrollbar.fixedHeight = scrollbarWidth;
            skin.horizontalScrollbar.border = new RectOffset(6, 6, 0, 0);
            skin.horizontalScrollbar.normal.background = Theme.Rounded(24, scrollbarWidth, Theme.Field, Theme.Field, 4, 0f);
            skin.horizontalScrollbarThumb.fixedHeight = scrollbarWidth;
            skin.horizontalScrollbarThumb.border = new RectOffset(6, 6, 0, 0);
            skin.horizontalScrollbarThumb.normal.background = Theme.Rounded(24, scrollbarWidth, Theme.GhostBorder, Theme.GhostBorder, 4, 0f);
            skin.horizontalScrollbarThumb.hover.background = Theme.Rounded(24, scrollbarWidth, Theme.Accent, Theme.Accent, 4, 0f);
            skin.horizontalScrollbarLeftButton.normal.background = null;
            skin.horizontalScrollbarRightButton.normal.background = null;
            skin.horizontalScrollbarLeftButton.fixedWidth = scrollbarButtonSize;
            skin.horizontalScrollbarRightButton.fixedWidth = scrollbarButtonSize;
            skin.verticalScrollbarUpButton.fixedHeight = scrollbarButtonSize;
            skin.verticalScrollbarDownButton.fixedHeight = scrollbarButtonSize;

            Texture2D windowTexture = Theme.Rounded(Theme.Surface, Theme.CardBorder, 12, 1f);
            skin.window.normal.background = windowTexture;
            skin.window.onNormal.background = windowTexture;
            skin.window.hover.background = windowTexture;
            skin.window.onHover.background = windowTexture;
            skin.window.active.background = windowTexture;
            skin.window.onActive.background = windowTexture;
            skin.window.border = new RectOffset(14, 14, 14, 14);
            skin.window.normal.textColor = skin.window.onNormal.textColor = Theme.Text;
            skin.window.font = skin.font;
            skin.window.fontSize = 14;

            // Text styles derive from the finished label, and each sets its own color.
            titleStyle = new GUIStyle(skin.label) { fontSize = 26, fontStyle = FontStyle.Bold, wordWrap = true };
            titleStyle.normal.textColor = Theme.Text;
            h2Style = new GUIStyle(skin.label) { fontSize = 17, fontStyle = FontStyle.Bold };
            h2Style.normal.textColor = Theme.Text;
            bodyStyle = new GUIStyle(skin.label) { fontSize = 14 };
            bodyStyle.normal.textColor = Theme.Text;
            subStyle = new GUIStyle(skin.label) { fontSize = 15 };
            subStyle.normal.textColor = Theme.TextMuted;
            smallStyle = new GUIStyle(skin.label) { fontSize = 12 };
            smallStyle.normal.textColor = Theme.TextDim;
            sectionStyle = new GUIStyle(skin.label) { fontSize = 11, fontStyle = FontStyle.Bold, padding = new RectOffset(0, 0, 6, 6) };
            sectionStyle.normal.textColor = Theme.Section;
            // Cards reuse the elevated card texture with the box's 26 border and 10 overflow, so
            // the texture reaches 10 units beyond the layout rect; padding and margin are added.
            cardStyle = new GUIStyle(skin.box) { normal = { background = cardTexture },
                border = new RectOffset(26, 26, 26, 26), overflow = new RectOffset(10, 10, 10, 10),
                padding = new RectOffset(20, 20, 18, 18), margin = new RectOffset(0, 0, 8, 14) };
            insetStyle = new GUIStyle(skin.box) { border = new RectOffset(12, 12, 12, 12), overflow = new RectOffset(0, 0, 0, 0), padding = new RectOffset(14, 14, 12, 12),
                margin = new RectOffset(0, 0, 4, 8) };
            insetStyle.normal.background = Theme.Rounded(Theme.Field, Theme.Line, 10, 1f);

            accentStyle = new GUIStyle(skin.button) { fontStyle = FontStyle.Bold, fontSize = 15 };
            accentStyle.normal.background = Theme.Rounded(Theme.Accent, Theme.Accent, 10, 0f);
            accentStyle.hover.background = Theme.Rounded(Theme.AccentHover, Theme.AccentHover, 10, 0f);
            accentStyle.active.background = Theme.Rounded(Theme.AccentActive, Theme.AccentActive, 10, 0f);
            accentStyle.normal.textColor = accentStyle.hover.textColor = accentStyle.active.textColor = Color.white;
            accentStyle.focused.background = accentStyle.hover.background;
            accentStyle.focused.textColor = Color.white;

            // ghostStyle copies skin.button after its setup. dangerStyle and smallButtonStyle copy
            // ghostStyle in turn, so changes to ghost must come before those copies.
            ghostStyle = new GUIStyle(skin.button);
            ghostStyle.normal.background = Theme.Rounded(Theme.Surface, Theme.GhostBorder, 10, 1f);
            ghostStyle.normal.textColor = Theme.Text;
            ghostStyle.hover.textColor = Theme.Text;

            textButtonStyle = new GUIStyle(skin.button) { fontStyle = FontStyle.Bold, padding = new RectOffset(6, 6, 8, 8) };
            textButtonStyle.normal.background = textButtonStyle.focused.background = null;
            textButtonStyle.hover.background = Theme.Rounded(Theme.Tint(Theme.Accent, 0.12f), Theme.Tint(Theme.Accent, 0.12f), 8, 0f);
            textButtonStyle.active.background = Theme.Rounded(Theme.Tint(Theme.Accent, 0.22f), Theme.Tint(Theme.Accent, 0.22f), 8, 0f);
            textButtonStyle.normal.textColor = textButtonStyle.focused.textColor = Theme.Section;
            textButtonStyle.hover.textColor = textButtonStyle.active.textColor = Theme.Text;

            dangerStyle = new GUIStyle(ghostStyle);
            dangerStyle.normal.background = Theme.Rounded(Theme.Surface, Theme.Tint(Theme.Danger, 0.7f), 10, 1f);
            dangerStyle.hover.background = Theme.Rounded(Theme.Tint(Theme.Danger, 0.18f), Theme.Danger, 10, 1f);
            dangerStyle.normal.textColor = Theme.Danger;
            dangerStyle.hover.textColor = Color.white;

            smallButtonStyle = new GUIStyle(ghostStyle) { fontSize = 13, padding = new RectOffset(10, 10, 7, 7),
                wordWrap = false, clipping = TextClipping.Clip };
            // tabLinkStyle copies textButtonStyle, and the active variant copies tabLinkStyle
            // after it is configured.
            tabLinkStyle = new GUIStyle(textButtonStyle) { wordWrap = false, fixedHeight = 34f,
                padding = new RectOffset(12, 12, 0, 0), margin = new RectOffset(0, 6, 2, 2),
                alignment = TextAnchor.MiddleCenter };
            tabLinkActiveStyle = new GUIStyle(tabLinkStyle);
            tabLinkActiveStyle.normal.background = tabLinkActiveStyle.hover.background = tabLinkActiveStyle.focused.background = Theme.Rounded(Theme.Tint(Theme.Accent, 0.2f), Theme.Tint(Theme.Accent, 0.2f), 8, 0f);
            tabLinkActiveStyle.normal.textColor = tabLinkActiveStyle.hover.textColor = tabLinkActiveStyle.focused.textColor = Color.white;
            placeholderStyle = new GUIStyle(skin.label) { fontSize = 15, wordWrap = false, clipping = TextClipping.Clip,
                alignment = TextAnchor.MiddleLeft, padding = new RectOffset(0, 0, 0, 0) };
            placeholderStyle.normal.textColor = Theme.TextDim;

            bubbleStyle = new GUIStyle(insetStyle) { normal = { background = Theme.Rounded(Theme.Card, Theme.CardBorder, 12, 1f) },
                padding = new RectOffset(14, 14, 10, 12), margin = new RectOffset(0, 0, 4, 6) };
            // Bubbles for the user's own messages blend the accent into the card fill (0.16) and
            // border (0.45).
            bubbleOwnStyle = new GUIStyle(bubbleStyle) { normal = { background =
                Theme.Rounded(Color.Lerp(Theme.Card, Theme.Accent, 0.16f), Color.Lerp(Theme.CardBorder, Theme.Accent, 0.45f), 12, 1f) } };

            chipStyle = MakeChip(Theme.Tint(Theme.TextMuted, 0.14f), Theme.TextMuted);
            chipAccentStyle = MakeChip(Theme.Tint(Theme.Accent, 0.2f), Theme.Section);
            chipWarnStyle = MakeChip(Theme.Tint(Theme.Warning, 0.2f), Theme.Warning);
            chipDangerStyle = MakeChip(Theme.Tint(Theme.Danger, 0.2f), Theme.Danger);

            segTrackStyle = new GUIStyle() { border = new RectOffset(12, 12, 12, 12) };
            segTrackStyle.normal.background = Theme.Rounded(Theme.Field, Theme.Line, 12, 1f);
            // segActiveTextStyle is segActive without backgrounds; segIdleStyle copies segActive,
            // then resets the font style and backgrounds. Both copies must follow segActive's
            // setup.
            segActiveStyle = new GUIStyle(skin.button) { fontStyle = FontStyle.Bold, fontSize = 14, margin = new RectOffset(0, 0, 0, 0),
                padding = new RectOffset(6, 6, 6, 6), wordWrap = false, clipping = TextClipping.Clip };
            segActiveStyle.normal.background = segActiveStyle.hover.background = segActiveStyle.active.background =
                segActiveStyle.focused.background = Theme.Rounded(Theme.Accent, Theme.Accent, 9, 0f);
            segActiveStyle.normal.textColor = segActiveStyle.hover.textColor = segActiveStyle.active.textColor =
                segActiveStyle.focused.textColor = Color.white;
            segActiveTextStyle = new GUIStyle(segActiveStyle);
            segActiveTextStyle.normal.background = segActiveTextStyle.hover.background = segActiveTextStyle.active.background =
                segActiveTextStyle.focused.background = null;
            segIdleStyle = new GUIStyle(segActiveStyle) { fontStyle = FontStyle.Normal };
            segIdleStyle.normal.background = segIdleStyle.focused.background = null;
            segIdleStyle.hover.background = Theme.Rounded(Theme.GhostHover, Theme.GhostHover, 9, 0f);
            segIdleStyle.active.background = Theme.Rounded(Theme.AccentActive, Theme.AccentActive, 9, 0f);
            segIdleStyle.normal.textColor = segIdleStyle.focused.textColor = Theme.TextMuted;
            segIdleStyle.hover.textColor = Theme.Text;
            segIdleStyle.active.textColor = Theme.Text;

            listRowStyle = new GUIStyle(skin.button) { alignment = TextAnchor.MiddleLeft, wordWrap = true,
                padding = new RectOffset(14, 14, 10, 10), margin = new RectOffset(0, 0, 2, 2), fontSize = 14 };
            listRowStyle.normal.background = listRowStyle.focused.background = Theme.Rounded(Theme.Tint(Theme.Card, 0f), Theme.Tint(Theme.Card, 0f), 10, 0f);
            listRowStyle.hover.background = Theme.Rounded(Theme.GhostHover, Theme.GhostBorder, 10, 1f);
            listRowStyle.normal.textColor = listRowStyle.focused.textColor = Theme.Text;
            listRowStyle.hover.textColor = Theme.Text;
            listRowActiveStyle = new GUIStyle(listRowStyle);
            listRowActiveStyle.normal.background = listRowActiveStyle.hover.background = listRowActiveStyle.focused.background =
                Theme.Rounded(Theme.Tint(Theme.Accent, 0.18f), Theme.Accent, 10, 1.4f);
            listRowActiveStyle.normal.textColor = listRowActiveStyle.hover.textColor = Color.white;

            toolbarStyle = new GUIStyle() { border = new RectOffset(28, 28, 28, 28), overflow = new RectOffset(10, 10, 10, 10),
                padding = new RectOffset(8, 8, 8, 8) };
            toolbarStyle.normal.background = Theme.Elevated(Theme.Tint(Theme.Surface, 0.96f),
                Theme.CardBorder, 16, 10, 0.45f);

            avatarTexture = Theme.Rounded(64, 64, Theme.Tint(Theme.Accent, 0.85f), Theme.Tint(Theme.Accent, 0.85f), 32, 0f);
            dotTexture = Theme.Rounded(16, 16, Color.white, Color.white, 8, 0f);
            swatchTexture = Theme.Rounded(Color.white, Color.white, 6, 0f);
            ringTexture = Theme.Ring(18, 2.2f);
            hueTexture = Theme.HueStrip(256);
            svTexture = Theme.Square(128);
            svHue = -1f;
            // When View exists, its background color follows Theme.Scene, so a palette change
            // recolors it on rebuild.
            if (View != null) View.backgroundColor = Theme.Scene;

            InitEffects();

            // When the semibold face exists, it replaces the font of the emphasized styles, and
            // fontStyle goes back to Normal. The null check skips any style not yet created.
            if (osSemibold != null)
                foreach (GUIStyle style in new[] { titleStyle, h2Style, accentStyle, segActiveStyle, segActiveTextStyle, sectionStyle, textButtonStyle, tabLinkStyle, tabLinkActiveStyle, chipStyle, chipAccentStyle, chipWarnStyle, chipDangerStyle })
                {
                    if (style != null)
                    {
                        style.font = osSemibold;
                        style.fontStyle = FontStyle.Normal;
                    }
                }
        }

        void ApplyPalette()
        {
            // Persists the palette, destroys every Theme texture, and drops skin and overlay, so
            // InitStyle rebuilds everything with the new colors in the same call.
            Theme.Save();
            Theme.Release(texture => Destroy(texture));
            skin = null;
            overlay = null;
            InitStyle();
        }

        void OnGUI()
        {
            numericIndex = 0;
            Caret.focusName = GUI.GetNameOfFocusedControl();
            // Palette swaps happen only on Layout, the first event of a GUI pass, so layout and
            // repaint in that pass use the same styles.
            if (paletteDirty && Event.current.type == EventType.Layout) { paletteDirty = false; ApplyPalette(); }
            InitStyle();
            GUI.skin = skin;
            // Everything below works in GUI units of Scale pixels each.
            GUI.matrix = Matrix4x4.Scale(Vector3.one * Scale);
            MeasureGui();
            BeginEffectsFrame();
            // Input handlers run before DrawScreen, so intro, tour, lock, popup, banner and tab
            // strip can consume events before the screen's controls see them.
            IntroInput();
            TourInput();
            LockInput();
            PopupInput();
            UpdateBannerInput();
            TabStripInput();
            ShortcutKeys();
            // Cheap after the first call because of its flag.
            StartFeedbackLoop();
            if (Event.current.type == EventType.Repaint) RestoreSpanMonitors();
            DrawScreen();
            // Restores any event BlockUnderDialog turned into Ignore, so the layers drawn after
            // the screen receive it.
            ReleaseUnderDialog();
            // Everything from here is drawn after the screen, so it appears on top of it in this
            // order.
            DrawTabDragGhost();
            DrawUpdateBanner();
            DrawPopup();
            CollectToasts();
            DrawToasts();
            DrawLoadingBar();
            DrawTour();
            DrawIntro();
            DrawTip();
            if (Event.current.type == EventType.Repaint) SetWindowIcon();
            EndEffectsFrame();
        }

        bool DialogOpen
        {
            get
            {
                // Any of these flags counts as a modal dialog, both for input blocking and for
                // hiding the update banner.
                return pickerOpen || appearanceOpen || teamPickerOpen || feedbackOpen ||
                    changelogOpen || confirmAction != null || imageOpen;
            }
        }

        void BlockUnderDialog()
        {
            EventType type = Event.current.type;
            // Only mouse and key events are blocked; Layout and Repaint pass through, so the
            // screen behind still draws.
            bool blockable = type == EventType.MouseDown || type == EventType.MouseUp ||
                type == EventType.MouseDrag || type == EventType.MouseMove ||
                type == EventType.ScrollWheel || type == EventType.KeyDown ||
                type == EventType.KeyUp;
            // underDialog mirrors DialogOpen for every event type, including ones that are not
            // blocked.
            underDialog = DialogOpen;
            if (!DialogOpen || !blockable) return;
            blockedEvent = type;
            eventBlocked = true;
            // The original type is saved in blockedEvent, and eventBlocked marks that
            // ReleaseUnderDialog must put it back.
            Event.current.type = EventType.Ignore;
        }

        void ReleaseUnderDialog()
        {
            underDialog = false;
            // A second call does nothing, because eventBlocked was cleared by the first.
            if (!eventBlocked) return;
            eventBlocked = false;
            Event.current.type = blockedEvent;
        }

        void CloseSignedOutDialogs()
        {
            confirmAction = null;
            confirmCancel = null;
            imageOpen = false;
            teamPickerOpen = false;
            // The picker stays open while the appearance panel uses it, and popups stay open on
            // the login screen.
            if (pickerOpen && !appearanceOpen)
                pickerOpen = false;
            if (popupKind != PopupKind.None && lastScreen != "login")
                ClosePopup();
        }

        void DrawScreen()
        {
            // Signed-out dialogs are closed before blocking, so the login screen is not left under
            // a dialog that no longer shows.
            if (User == null)
                CloseSignedOutDialogs();
            BlockUnderDialog();
            // Each non-editor screen ends with the footer, then the confirm dialog (except at
            // login), then overlays.
            if (User == null)
            {
                adminOpen = false;
                DrawLogin();
                DrawFooter();
                DrawOverlays();
                return;
            }
            if (registryOpen)
            {
                DrawRegistry();
                DrawFooter();
                DrawConfirm();
                DrawOverlays();
                return;
            }
            if (adminOpen && IsAdmin)
            {
                DrawAdmin();
                DrawFooter();
                DrawConfirm();
                DrawOverlays();
                return;
            }
            if (CurrentProject == null)
            {
                DrawProjects();
                DrawFooter();
                DrawConfirm();
                DrawOverlays();
                return;
            }
            NoteScreen("Editor");
            DrawHeader();
            // On mobile, the sidebar is drawn only while mobilePanel is set.
            if (!Mobile || mobilePanel) DrawSidebar();
            DrawViewLabels();
            DrawMobileBar();
            DrawFooter();
            // The Ct window is hidden while an overlay, confirmation, image or tour is up.
            if (!OverlayOpen && confirmAction == null && !imageOpen && !TourActive)
                DrawCtWindow();
            if (!imageOpen && !TourActive) DrawFloatingTabs();
            // The block is released before the image viewer is drawn, so it gets input even though
            // imageOpen counts as a dialog.
            if (imageOpen) { ReleaseUnderDialog(); DrawImage(); }
            DrawConfirm();
            DrawOverlays();
        }

        void OnApplicationFocus(bool focus)
        {
            // Regaining focus while signed out sets focusLoginAgain; losing focus leaves the flag
            // as it is.
            if (focus && User == null) focusLoginAgain = true;
        }
    }
}
