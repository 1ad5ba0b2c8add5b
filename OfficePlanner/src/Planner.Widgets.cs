using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    /// <summary>Small UI helpers: icon buttons and icons, folds, toasts, the loading bar, screen and list animations.</summary>
    public partial class Planner : MonoBehaviour
    {
        const float ToastLife = 4.5f;
        const float FoldFade = 0.25f;

        private bool IconButton(string icon, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect rect = GUILayoutUtility.GetRect(new GUIContent(IconPad + text), style, options);
            return IconButtonAt(rect, icon, text, style);
        }

        /// <summary>Width an IconButtonAt needs for this text, at most <paramref name="max"/>.</summary>
        private float IconButtonWidth(string text, GUIStyle style, float max)
        {
            return Mathf.Min(max, style.CalcSize(new GUIContent(IconPad + text)).x);
        }

        /// <summary>Draws a built icon tinted with the colour; a one- or two-character name is drawn as that glyph.</summary>
        private void DrawIcon(Rect rect, string name, Color color)
        {
            if (Event.current.type != EventType.Repaint || string.IsNullOrEmpty(name))
            {
                return;
            }
            Texture2D texture;
            if (icons.TryGetValue(name, out texture) && texture != null)
            {
                GUI.DrawTexture(rect, texture, ScaleMode.ScaleToFit, true, 0f, color, 0f, 0f);
            }
            else if (name.Length <= 2)
            {
                GUIStyle glyph = new GUIStyle(skin.label) { alignment = TextAnchor.MiddleCenter, wordWrap = false, clipping = TextClipping.Overflow, fontSize = Mathf.Max(8, (int)(rect.height * 0.8f)), padding = new RectOffset() };
                glyph.normal.textColor = color;
                GUI.Label(rect, name, glyph);
            }
        }

        /// <summary>The icon art is missing: a blank placeholder, so no icon is built and DrawIcon draws only glyph names.</summary>
        private void BuildIcons()
        {
        }

        /// <summary>Remembers when a fold was opened; a closed fold forgets it, so the next opening fades in again.</summary>
        private void NoteFold(string key, bool open)
        {
            if (!open)
            {
                foldOpened.Remove(key);
            }
            else if (!foldOpened.ContainsKey(key))
            {
                foldOpened[key] = Time.unscaledTime;
            }
        }

        /// <summary>Starts a fold's content, fading it in after the fold opened; EndFold restores the colour.</summary>
        private void BeginFold(string key)
        {
            fadeStack.Push(GUI.color);
            float opened;
            if (!foldOpened.TryGetValue(key, out opened))
            {
                foldOpened[key] = opened = Time.unscaledTime;
            }
            if (Animate)
            {
                Color color = GUI.color;
                color.a *= Mathf.Clamp01((Time.unscaledTime - opened) / FoldFade);
                GUI.color = color;
            }
        }

        private void EndFold()
        {
            if (fadeStack.Count > 0)
            {
                GUI.color = fadeStack.Pop();
            }
        }

        /// <summary>Names the screen being drawn; a new name restarts screenShownAt.</summary>
        private void NoteScreen(string name)
        {
            if (name == lastScreen)
            {
                return;
            }
            lastScreen = name;
            screenShownAt = Time.unscaledTime;
        }

        private void PushToast(string text, bool error = false)
        {
            toasts.Add(new Toast { text = text, error = error, born = Time.unscaledTime });
            if (toasts.Count > 4)
            {
                toasts.RemoveAt(0);
            }
        }

        /// <summary>Turns a command's new Message or Error into a toast once the command ends, and drops old toasts.</summary>
        private void CollectToasts()
        {
            toasts.RemoveAll(toast => Time.unscaledTime - toast.born > ToastLife);
            if (Busy)
            {
                toastMessage = toastError = "";
                return;
            }
            if (Error != toastError)
            {
                toastError = Error;
                if (!string.IsNullOrEmpty(Error)) PushToast(Error, true);
            }
            if (Message != toastMessage)
            {
                toastMessage = Message;
                if (!string.IsNullOrEmpty(Message) && string.IsNullOrEmpty(Error)) PushToast(Message);
            }
        }

        /// <summary>Stacks the toasts above the status bar at the right, newest lowest, fading in and out.</summary>
        private void DrawToasts()
        {
            if (toasts.Count == 0 || Event.current.type != EventType.Repaint)
            {
                return;
            }
            float width = Mathf.Min(380f, W - 32f), y = H - StatusBar - 12f;
            for (int i = toasts.Count - 1; i >= 0; i--)
            {
                Toast toast = toasts[i];
                float age = Time.unscaledTime - toast.born;
                GUIStyle style = new GUIStyle(bodyStyle) { wordWrap = true, padding = new RectOffset(16, 16, 10, 10) };
                style.normal.textColor = toast.error ? Theme.Danger : Theme.Text;
                float height = style.CalcHeight(new GUIContent(toast.text), width);
                y -= height;
                Rect rect = new Rect(W - width - 16f, y, width, height);
                Tinted(Mathf.Clamp01(Mathf.Min(age / 0.2f, (ToastLife - age) / 0.5f)), () =>
                {
                    RoundRect(rect, toast.error ? Theme.Danger : Theme.CardBorder, 12f);
                    RoundRect(new Rect(rect.x + 1f, rect.y + 1f, rect.width - 2f, rect.height - 2f), Theme.Card, 11f);
                    GUI.Label(rect, toast.text, style);
                });
                y -= 8f;
            }
        }

        /// <summary>A thin bar along the top while a command runs: the request's progress where known, else a sweep.</summary>
        private void DrawLoadingBar()
        {
            if (!Busy || Event.current.type != EventType.Repaint)
            {
                return;
            }
            float progress = Api.Progress;
            if (progress > 0.001f && progress < 1f)
            {
                RoundRect(new Rect(0f, 0f, W * progress, 3f), Theme.Accent, 1.5f);
                return;
            }
            float head = Animate ? Mathf.Repeat(Time.unscaledTime * 0.7f, 1.4f) - 0.4f : 0f;
            RoundRect(new Rect(W * head, 0f, W * 0.4f, 3f), Theme.Accent, 1.5f);
        }

        /// <summary>While a command runs, clicks, scrolling and keys are eaten so nothing starts underneath it.</summary>
        private void LockInput()
        {
            if (!Busy)
            {
                return;
            }
            EventType type = Event.current.type;
            if (type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag ||
                type == EventType.ScrollWheel || type == EventType.KeyDown || type == EventType.KeyUp)
            {
                Event.current.Use();
            }
        }

        /// <summary>A slow-drifting accent wash over a full-screen page (spot texture of the effects).</summary>
        private void AmbientGlow(Rect rect)
        {
            if (!Effects || spotTexture == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            float angle = Time.unscaledTime * 0.15f;
            float size = Mathf.Max(rect.width, rect.height) * 0.9f;
            float x = rect.width * (0.5f + 0.3f * Mathf.Cos(angle)), y = rect.height * (0.4f + 0.25f * Mathf.Sin(angle * 1.3f));
            bool dark = Theme.Background.grayscale > 0.5f;
            GUI.BeginGroup(rect);
            Tinted(dark ? 0.08f : 0.14f, () => GUI.DrawTexture(new Rect(x - size * 0.5f, y - size * 0.5f, size, size), spotTexture));
            GUI.EndGroup();
        }

        /// <summary>Slides list entry <paramref name="index"/> up into place after the screen opens; returns the matrix EndWave restores.</summary>
        private Matrix4x4 BeginWave(int index)
        {
            Matrix4x4 previous = GUI.matrix;
            float rise = Mathf.Clamp01((Time.unscaledTime - screenShownAt - Mathf.Min(index, 12) * 0.04f) / 0.35f);
            if (Animate && rise < 1f)
            {
                GUI.matrix = previous * Matrix4x4.Translate(new Vector3(0f, (1f - rise) * (1f - rise) * 24f, 0f));
            }
            return previous;
        }

        private void EndWave(Matrix4x4 previous)
        {
            GUI.matrix = previous;
        }

        /// <summary>The project's thumbnail (fetched by ThumbnailFor) over a rounded placeholder.</summary>
        private void DrawThumbnail(Rect rect, ProjectInfo project)
        {
            Texture2D texture = ThumbnailFor(project);
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }
            RoundRect(rect, Theme.Field, 12f);
            if (texture != null)
            {
                GUI.DrawTexture(rect, texture, ScaleMode.ScaleToFit, true, 0f, Color.white, 0f, 12f);
            }
        }

        /// <summary>Where the segmented control's pill is shown (a cell index, eased toward <paramref name="value"/>).</summary>
        private float SegmentPill(Rect track, int value)
        {
            if (Event.current.type != EventType.Repaint)
            {
                return value;
            }
            long key = ((long)Mathf.RoundToInt(track.x) << 40) ^ ((long)Mathf.RoundToInt(track.y) << 20) ^ Mathf.RoundToInt(track.width);
            float shown;
            if (!Animate || !segmentPos.TryGetValue(key, out shown) || Mathf.Abs(shown - value) < 0.01f)
            {
                shown = value;
            }
            else
            {
                shown = Mathf.Lerp(shown, value, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 14f));
            }
            segmentPos[key] = shown;
            return shown;
        }

        /// <summary>Tie-break order of projects: the project number.</summary>
        private long ProjectOrder(ProjectInfo project)
        {
            return ProjectNumberValue(project);
        }
    }
}
