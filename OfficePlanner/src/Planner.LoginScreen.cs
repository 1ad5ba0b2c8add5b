/*
 * Draws the sign-in screen and keeps its keyboard focus in order. A fixed backdrop and corner
 * buttons come first. On layouts at least 900 wide a branding and feature column sits on the left
 * and the card is centred in the right half; narrower layouts centre the card alone. The card
 * holds the username, password and one-time code fields, the remember toggle, sign-in and site
 * links, and optional demo and server sections. Enter is handled before the fields are drawn.
 * Focus requests set in focusLoginAgain and focusLoginNext are applied only at Layout, after every
 * field has been named.
 */
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        // --------------------------------------------------------------- login

        void DrawLogin()
        {
            GUI.DrawTexture(new Rect(0, 0, W, H), background);   // cached gradient backdrop (Theme.Glow)
            AmbientGlow(new Rect(0, 0, W, H));
            CursorGlow(new Rect(0, 0, W, H));
            // Arriving from any other screen clears loginFocused; the check runs before
            // NoteScreen("login") is called.
            if (lastScreen != "login") loginFocused = false;
            NoteScreen("login");
            // On Mobile both corner buttons are a fixed 44 wide with empty captions, so only their
            // icons show.
            float quitW = Mobile ? 44f
                : IconButtonWidth("quit", ghostStyle, 212f);
            if (IconButtonAt(new Rect(W - quitW - 16f, 20f, quitW, 40f),
                    "", Mobile ? "" : "quit", ghostStyle)) QuitApp();
            float langW = Mobile ? 44f
                : IconButtonWidth(Lang.Name, ghostStyle, 120f);
            // The language button ends 8 left of the quit button (quitW + 24 against quitW + 16),
            // so the two never overlap whatever their measured widths.
            Rect langBtn = new Rect(W - quitW - 24f - langW, 20f, langW, 40f);
            if (IconButtonAt(langBtn, "", Mobile ? "" : Lang.Name,
                    ghostStyle)) LanguageMenu(langBtn);

            bool wide = W >= 900f;
            // The card keeps a 16 margin each side below 472: with W of 400 it is 368 wide, and
            // from 472 up it stays 440.
            float cardW = Mathf.Min(440f, W - 32f);

            if (wide)
            {
                Brand(new Rect(44f, 28f, 320f, 44f), false);
                // Left: marketing block.
                GUILayout.BeginArea(new Rect(44f, Mathf.Max(110f, H * 0.22f),
                                             W * 0.5f - 90f, H * 0.62f));
                GUILayout.Label("login.head", new GUIStyle(titleStyle) { fontSize = 36 });
                GUILayout.Space(14f);
                GUILayout.Label("login.sub", subStyle);
                GUILayout.Space(28f);
                Feature("feature.realtime");
                Feature("feature.compare");
                Feature("feature.export");
                GUILayout.EndArea();
            }
            else
            {
                Brand(new Rect((W - cardW) * 0.5f, 24f, cardW, 44f), false);
            }

            // With W of 1200 the wide card starts at 600 + (600 - 440) / 2 = 680, centred in the
            // right half. The narrow card is centred across the whole width.
            float blockX = wide ? W * 0.5f + (W * 0.5f - cardW) * 0.5f : (W - cardW) * 0.5f;
            // Wide layouts centre a 520-tall block in the height above StatusBar but never start
            // above 48; narrow layouts start at a fixed 84 below the brand row.
            float blockY = wide ? Mathf.Max(48f, (H - StatusBar - 520f) * 0.5f) : 84f;
            // The area is 12 wider on each side than the card so the focus halo is not clipped. It
            // stops 4 above StatusBar, and anything taller scrolls.
            GUILayout.BeginArea(new Rect(blockX - 12f, blockY,
                                         cardW + 24f, H - blockY - StatusBar - 4f));
            loginScroll = GUILayout.BeginScrollView(loginScroll, false, false,
                GUIStyle.none, GUIStyle.none);
            GUILayout.Space(10f);
            // A 12px breathing strip beside the card so the halo's blurred
            // edge has room to render.
            GUILayout.BeginHorizontal();
            GUILayout.Space(12f);
            GUILayout.BeginVertical(cardStyle, GUILayout.Width(cardW));
            GUILayout.Label("login.inside", new GUIStyle(titleStyle) { fontSize = 34 });
            GUILayout.Space(14f);

            // Enter (or Return) in the form moves on or signs in, as expected
            // of a login form.
            if (Event.current.type == EventType.KeyDown &&
                (Event.current.keyCode == KeyCode.Return ||
                 Event.current.keyCode == KeyCode.KeypadEnter) && !Busy)
            {
                // The Enter handling runs before the fields are drawn and consumes the event, so
                // the focused TextField never receives the key.
                string focusedField = GUI.GetNameOfFocusedControl();
                if (focusedField == "username")
                {
                    // Step through the fields rather than submitting early while
                    // the password is still blank.
                    GUI.FocusControl(string.IsNullOrEmpty(password) ? "password" : "");
                    if (!string.IsNullOrEmpty(password)) Run(Login(username, password));
                    Event.current.Use();
                }
                else if (focusedField == "password")
                {
                    Run(Login(username, password));
                    Event.current.Use();
                }
            }

            string focus = GUI.GetNameOfFocusedControl();
            // Labels stay on one clipped line with a fixed row height; the
            // label of the focused field is tinted.
            GUIStyle labelStyle = new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip };
            GUIStyle labelFocused = new GUIStyle(labelStyle);
            labelFocused.normal.textColor = Theme.Section;
            // One height is measured from the username caption and reused for both labels and the
            // show/hide button, so the password row lines up with the username row.
            float labelH = labelStyle.CalcHeight(new GUIContent("login.username"), 200f);
            GUILayout.Label("login.username",
                focus == "username" ? labelFocused : labelStyle, GUILayout.Height(labelH));
            GUI.SetNextControlName("username");
            username = GUILayout.TextField(username, GUILayout.MinWidth(20f));
            // GetLastRect only gives the real position during Repaint, so the field rectangles are
            // stored only then.
            if (Event.current.type == EventType.Repaint) loginUserRect = ToTop(GUILayoutUtility.GetLastRect());
            // selectLoginNext is cleared here in every pass. When the Layout block below sets it,
            // it stays true only until this line runs in the next pass.
            selectLoginNext = false;
            FocusRing(focus == "username");

            GUILayout.BeginHorizontal();
            GUILayout.Label("login.password", focus == "password" ? labelFocused : labelStyle, GUILayout.Height(labelH));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(showPassword ? "password.hide" : "password.show",
                    new GUIStyle(textButtonStyle) { fontSize = 12, padding = new RectOffset(6, 6, 0, 0) },
                    GUILayout.Height(labelH)))
            {
                // Toggling masking rebuilds the field (TextField vs
                // PasswordField) and drops keyboard focus; put it straight back
                // into the password box.
                showPassword = !showPassword;
                GUI.FocusControl("password");
            }
            GUILayout.EndHorizontal();
            GUI.SetNextControlName("password");
            password = showPassword
                ? GUILayout.TextField(password, GUILayout.MinWidth(20f))
                : GUILayout.PasswordField(password, '•', GUILayout.MinWidth(20f));
            if (Event.current.type == EventType.Repaint) loginPassRect = ToTop(GUILayoutUtility.GetLastRect());
            FocusRing(focus == "password");

            GUILayout.Label("login.otp", smallStyle);
            GUI.SetNextControlName("login-otp");
            // The one-time code field accepts at most 6 characters.
            loginOtp = GUILayout.TextField(loginOtp, 6, GUILayout.MinWidth(20f));

            GUILayout.Space(4f);
            bool remember = GUILayout.Toggle(rememberLogin, "login.remember", toggleLineStyle);
            // SetRememberLogin runs only when the toggle actually changes, not on every GUI pass.
            if (remember != rememberLogin) SetRememberLogin(remember);
            GUILayout.Label("password.save", smallStyle);

            // Every TextField has been declared by the time this runs at
            // Layout. Focus is only moved when it is not already on one of the
            // form's own fields, so typing is never interrupted.
            if (Event.current.type == EventType.Layout && !appearanceOpen && !pickerOpen)
            {
                if (focusLoginAgain)
                {
                    focusLoginAgain = false;
                    loginFocused = true;
                    // keyboardControl is reset to 0 first so the FocusControl below takes effect
                    // even if that control already held focus.
                    GUIUtility.keyboardControl = 0;
                    // A re-focus goes to the username when it is blank; otherwise it goes to the
                    // code field, since username and password are presumably already filled.
                    GUI.FocusControl(string.IsNullOrEmpty(username) ? "username" : "login-otp");
                }
                string focusNow = GUI.GetNameOfFocusedControl();
                if (focusLoginNext)
                {
                    focusLoginNext = false;
                    selectLoginNext = true;
                    loginFocused = true;
                    GUI.FocusControl("password");
                }
                else if (focusNow != "username" && focusNow != "login-otp" && focusNow != "password" && focusNow != "login-save-password" && focusNow != "login-press")
                {
                    loginFocused = true;
                    GUI.FocusControl(string.IsNullOrEmpty(username) ? "username" : "password");
                }
            }

            GUILayout.Space(8f);
            GUI.enabled = true; // never leave disabled if a Busy op forgot to reset it
            if (IconButton("", Busy ? "wait" : "login.next", accentStyle,
                           GUILayout.Height(50f))) Run(Login(username, password));

            GUILayout.BeginHorizontal();
            if (IconButton("", "login.forgot", textButtonStyle)) OpenSite("/forgot");
            GUILayout.FlexibleSpace();
            if (Button("login.register", textButtonStyle)) OpenSite("/register");
            GUILayout.EndHorizontal();

            // Demo accounts, one click each to sign in as.
            if (ShowDemoOnLogin && demoAccess != null)
            {
            GUILayout.Space(6f);
            Divider();
            SectionTitle("login.demo-title");
            GUILayout.BeginHorizontal();
            if (Button("login.demo-engineer", ghostStyle, GUILayout.Height(42f)))
                Run(DemoLogin(demoAccess.engineer));
            if (Button("login.demo-surgeon", ghostStyle, GUILayout.Height(42f)))
                Run(DemoLogin(demoAccess.surgeon));
            GUILayout.EndHorizontal();
            GUILayout.Label("login.demo-hint", smallStyle);
            }

            if (ShowServerOnLogin)
            {
            GUILayout.Space(6f);
            Divider();
            // The fold's caption shows the shortened server address, so the current server is
            // visible while the fold is closed.
            serverOpen = Foldout("login-server", serverOpen, ShortAddress(Api.BaseUrl));
            }
            if (ShowServerOnLogin && serverOpen)
            {
                BeginFold("login-server");
                GUILayout.Label("login.server", smallStyle);
                GUI.SetNextControlName("srv");
                // Api.BaseUrl is written back on every keystroke, so later requests and OpenSite
                // links use whatever is typed.
                Api.BaseUrl = GUILayout.TextField(Api.BaseUrl);
                // An empty anchor opens the docs page with a bare trailing "#".
                if (IconButton("", "login.docs", textButtonStyle)) OpenSite("");
                EndFold();
            }
            GUI.enabled = true;

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            // Appearance button sits just below the card, centred.
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (IconButton("", "login.appearance", textButtonStyle)) appearanceOpen = true;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();   // scroll here when content is taller than the area (200% zoom)
            GUILayout.EndArea();
        }

        void FocusRing(bool on)
        {
            // Drawing only at Repaint matters because GetLastRect must refer to the field just
            // laid out, which is the control FocusRing is called after.
            if (!on || Event.current.type != EventType.Repaint) return;
            Rect r = GUILayoutUtility.GetLastRect();
            // Gentle glow: a soft coloured halo that fades toward the edge, with
            // a thin, more visible ring just outside the field. Breathes when
            // animations are on, steady at reduced motion.
            float pulse = Animate ? 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 3.2f) : 1f;
            Color glow = Theme.Tint(Theme.Section, 0.18f * pulse);
            // The halo reaches 5 beyond the field with a 4-wide border and radius 14; the ring
            // below sits 1 outside with a 2-wide border and radius 11.
            GUI.DrawTexture(new Rect(r.x - 5, r.y - 5, r.width + 10, r.height + 10),
                Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, glow, 4f, 14f);
            GUI.DrawTexture(new Rect(r.x - 1, r.y - 1, r.width + 2, r.height + 2),
                Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Theme.Section, 2f, 11f);
        }

        void OpenSite(string anchor)
        {
            if (selfTesting) return;
            // Trailing slashes are trimmed first so the path never doubles its slash. A base
            // ending in "/" with "/forgot" yields base + "/docs#/forgot".
            Application.OpenURL(Api.BaseUrl.TrimEnd('/') + "/docs#" + anchor);
        }

        /// <summary>Quits the client once discarding is confirmed; never while
        /// self-testing.</summary>
        void QuitApp()
        {
            // The quit happens inside the callback, so nothing closes until ConfirmDiscard calls
            // it. With selfTesting set, confirming does nothing.
            ConfirmDiscard(() => { if (!selfTesting) Application.Quit(); });
        }

        void Feature(string text)
        {
            GUILayout.BeginHorizontal();
            // The 22 by 28 cell centres the 10-high dot vertically: 9 + 10 + 9 = 28.
            Rect c = GUILayoutUtility.GetRect(22f, 28f, GUILayout.Width(22f));
            Dot(new Rect(c.x, c.y + 9f, 10f, 10f), Theme.Accent);
            GUILayout.Label(text, new GUIStyle(bodyStyle) { fontSize = 16 });
            GUILayout.EndHorizontal();
            GUILayout.Space(6f);
        }

        static string ShortAddress(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            // Both schemes and trailing slashes are removed before the length check.
            string u = url.Replace("https://", "").Replace("http://", "").TrimEnd('/');
            // Up to 34 characters pass unchanged. A 40-character address keeps its first 32 plus
            // an ellipsis, which is 33 in all.
            return u.Length <= 34 ? u : u.Substring(0, 32) + "…";
        }
    }
}
