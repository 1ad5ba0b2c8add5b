/*
 * Uploads a locally read CT to the workspace and can delete it again. UploadCt holds the bytes and
 * parsed volume as pending and compresses them off the main thread. It then posts them while
 * CtUploadTicker rewrites the status message. Only after the server returns an id does it replace
 * the plan's CT settings and rebuild the views. DrawCtPending offers the engineer a retry or a
 * discard for whatever is still pending, and DeleteCt clears local CT state only after the server
 * succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using UnityEngine;
namespace OfficePlanner
{
    public partial class Planner
    {
        IEnumerator UploadCt(byte[] bytes, CtVolume volume)
        {
            // Held as pending until the upload succeeds, so a failed or interrupted upload leaves
            // them for DrawCtPending to offer again.
            ctPendingBytes = bytes;
            ctPendingVolume = volume;
            Message = "Compressing…";
            var pack = Task.Run(delegate
            {
                // The GZip stream is disposed before ToArray so its trailer is written; leaveOpen
                // true keeps the memory stream readable after that.
                using (var buffer = new MemoryStream()) { using (var gz = new GZipStream(buffer, CompressionLevel.Fastest, true)) gz.Write(bytes, 0, bytes.Length); return buffer.ToArray(); }
            });
            while (!pack.IsCompleted) yield return null;
            // A compression failure is rethrown inside the coroutine before any upload state is
            // set.
            if (pack.IsFaulted) throw pack.Exception.GetBaseException();
            var payload = pack.Result;
            ctUploading = true;
            // Sizes are shown in MiB, so 5242880 bytes reads 5.0.
            StartCoroutine(CtUploadTicker(Time.unscaledTime, (bytes.Length / 1048576f).ToString("0.0"), (payload.Length / 1048576f).ToString("0.0")));
            // The finally clears ctUploading even if the coroutine is stopped mid-request, which
            // ends the ticker and lets the pending card show again.
            try
            {
            Api.Gzip = true;
            yield return Api.Request("POST", Endpoint + "/ct?filename=", null, payload, "ct.nii.gz", 3600, null);
            }
            finally { ctUploading = false; }
            if (Failed()) { Error = "Couldn't load:\n" + Error + "\nA .nii/.nii.gz file is loaded as it comes."; yield break; }
            var before = PlanSnapshot();
            ClearCt();
            // The settings are replaced wholesale, keeping only the new asset id and an open
            // window.
            Plan.ct = new CtSettings { assetId = Api.Read<IdResponse>().id, open = true };
            ctLoadedId = Plan.ct.assetId;
            ctVolume = volume;
            ctPendingBytes = null;
            ctPendingVolume = null;
            // Every model is marked unregistered for the new scan.
            foreach (var model in Plan.models) model.registered = false;
            BindCtPlane();
            FitCtView();
            Remember(before);
            ctIn3d = true;
            ApplyModelOpacity();
            InvalidateCt();
            ctSeries = new CtSeries[0];
            // With no model, the scene is rebuilt and framed around the scan alone.
            if (Plan.models.Count == 0) { RebuildScene(); FitView(); }
            yield return SaveCtLink("link");
        }
        IEnumerator CtUploadTicker(float started, string size, string packed)
        {
            while (ctUploading)
            {
                var sec = (int)(Time.unscaledTime - started);
                // A percentage appears only while the reported progress is strictly between 0.1%
                // and 100%.
                var pct = Api.Progress > 0.001f && Api.Progress < 1f ? " · " + (int)(Api.Progress * 100) + "%" : "";
                // Elapsed time is shown as m:ss, so 125 seconds reads 2:05.
                Message = "Uploading " + size + " MB (" + packed + " MB)" + pct + " — " + sec / 60 + ":" + (sec % 60).ToString("00") + " · keep the device awake";
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
        void DrawCtPending()
        {
            // Only an engineer sees this card, and not while an upload is running.
            if (ctPendingBytes == null || !IsEngineer || ctUploading) return;
            GUILayout.BeginVertical(cardStyle);
            Chip("Not loaded yet", chipWarnStyle);
            GUILayout.Label("This CT hasn't been uploaded. Loading it takes about a minute and it stays in the workspace for everyone after that.", smallStyle);
            if (Button("Load to workspace", accentStyle, GUILayout.Height(46))) Run(UploadCt(ctPendingBytes, ctPendingVolume));
            if (Button("Discard", textButtonStyle)) { ctPendingBytes = null; ctPendingVolume = null; }
            GUILayout.EndVertical();
        }
        void AskDeleteCt() =>
            Confirm("This removes the CT, the measurement sheet and every chain built on them. The original model stays. A copy of the image is kept on the server.",
                () => ConfirmDiscard(() => Run(DeleteCt())));
        IEnumerator DeleteCt()
        {
            yield return Api.Request("DELETE", Endpoint + "/ct", null, null, null, 120, null);
            // On failure, local CT state is left untouched.
            if (Failed()) yield break;
            var result = Api.Read<CtDeleted>();
            ClearCt();
            ctIn3d = false;
            ctOverlay = false;
            ctSeries = new CtSeries[0];
            ctPendingBytes = null;
            ctPendingVolume = null;
            // Reloading the project picks up the server's state after the deletion.
            yield return OpenProject(CurrentProject);
            Message = "CT removed" + (result != null && !string.IsNullOrEmpty(result.kept_in) ? " (the image copy is at " + result.kept_in + ")" : "") + ".";
        }
    }
}
