using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        // Access markers of AccountInfo.access / AdminUser.access: none, administrator, full (owner).
        const string ACCESS_NONE = "", ACCESS_ADMIN = "admin", ACCESS_DELETE = "delete";
        // Feedback kind of an automatic crash report, and the status of a closed report.
        const string FB_CRASH = "crash", FB_RESOLVED = "resolved";
        // Marks a CT header warning that says the volume was reduced for the screen.
        const string FullScaleTag = "[reduced]";
        // The tour key whose target is the CT window: available whenever a case is open.
        readonly string ctKey = "icon.ct";

        // Toolbar state of DrawViewToolbar.
        bool Crop, straighten, planeCutOnly;

        // The hidden strings of Planner.RegistryEditor.cs pass through as they are given.
        static string base64(string text) { return text; }
        static string decode(string text) { return text; }

        // Looks for a newer plan version and comments, or refreshes the project list, without showing an error.
        IEnumerator PollQuiet() { return Quietly(Poll()); }
        IEnumerator PollProjectsQuiet() { return Quietly(RefreshProjects()); }

        IEnumerator Quietly(IEnumerator routine)
        {
            polling = true;
            string error = Error;
            try { yield return routine; }
            finally { Error = error; polling = false; }
        }

        // Uploads the current view as the project's preview picture.
        IEnumerator UploadThumbnail(ProjectInfo project)
        {
            thumbUploading = true;
            try
            {
                yield return new WaitForEndOfFrame();
                Texture2D shot = new Texture2D(ThumbWidth, ThumbHeight, TextureFormat.RGB24, false);
                shot.ReadPixels(new Rect(viewport.x, Screen.height - viewport.y - viewport.height, ThumbWidth, ThumbHeight), 0, 0);
                shot.Apply();
                byte[] png = shot.EncodeToPNG();
                Destroy(shot);
                yield return SendThumbnail(project, png, false);
            }
            finally { thumbUploading = false; }
        }

        // Lets the engineer pin a picture of his choice as the project's preview.
        IEnumerator ChoosePreview()
        {
            string path = NativeFile.Pick("Картинка проекта (.png)", "png");
            if (string.IsNullOrEmpty(path) || CurrentProject == null) yield break;
            yield return SendThumbnail(CurrentProject, File.ReadAllBytes(path), true);
        }

        IEnumerator SendThumbnail(ProjectInfo project, byte[] png, bool pinned)
        {
            thumbUploading = true;
            PlannerApi api = new PlannerApi { BaseUrl = Api.BaseUrl, Token = Api.Token };
            try { yield return api.Request("PUT", SR.D("thumb.path", 193) + project.id + SR.D("thumb.file", 122) + (pinned ? "?fixed=1" : ""), null, png, "thumbnail.png"); }
            finally { thumbUploading = false; }
            if (!string.IsNullOrEmpty(api.Error)) { if (pinned) Error = api.Error; yield break; }
            ThumbnailStamp stamp = api.Read<ThumbnailStamp>();
            if (stamp == null || !projectExtras.TryGetValue(project.id, out ProjectExtra extra)) yield break;
            extra.thumbnail = stamp.thumbnail;
            if (pinned) extra.thumbnail_fixed = 1;
        }

        // A labelled picker at x over the compare view: the menu of options hands on the picked index.
        void Choice(string label, string value, List<string> options, float x, Action<int> pick)
        {
            string[] names = options.ConvertAll<string>(VariantName).ToArray();
            Rect rect = new Rect(x, viewport.y + 10f, 200f, 40f);
            if (ButtonAt(rect, label + ": " + VariantName(value), ghostStyle))
                OpenMenu(ToTop(rect), names, VariantName(value), name => pick(Array.IndexOf(names, name)));
        }
    }
}
