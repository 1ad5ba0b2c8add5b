/*
 * Runs the planner's end-to-end self-test as one coroutine and holds the shared helpers.
 * SelfTestFlow steps through the login screen, sign-in, the project list, opening a case, item
 * editing, undo, saving, conflicts with a second connection, images and uploads. It then calls the
 * other self-tests in a fixed sequence and goes on to CT deletion, thumbnails, filters, admin, the
 * registry and logging out. Check throws on the first failed condition and otherwise records the
 * description. CaptureTest saves a screenshot once the frame is drawn. TestCtOrientation checks
 * patient-to-world mapping and slice orientation on a built-in 9x9x9 volume and needs no server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Fills a 9x9x9 volume and checks the patient-to-world transform, then the brightness
        /// either side of the center of slices through it for four views, under two patient
        /// rotations.
        /// </summary>
        private void TestCtOrientation()
        {
            var volume = new CtVolume
            {
                header = new CtHeader { dimensions = new[] { 9, 9, 9 } },
                voxelToPatient = Matrix4x4.identity,
                data = new short[729]
            };
            // The index runs x fastest: i + 9*(j + 9*k). Voxel (2,3,4) is index 2 + 9*(3 + 36) =
            // 353 and holds 234. Values rise along every axis, and fastest along i.
            for (var k = 0; k < 9; k++)
            for (var j = 0; j < 9; j++)
            for (var i = 0; i < 9; i++)
                volume.data[i + 9 * (j + 9 * k)] = (short)(i * 100 + j * 10 + k);

            // Runs once without rotation and once with a mixed rotation on all three axes.
            foreach (var rotation in new[] { Vector3.zero, new Vector3(23f, 41f, -17f) })
            {
                Plan.ct = new CtSettings
                {
                    patientPosition = new Vector3(13f, -8f, 31f),
                    patientRotation = rotation
                };
                var patientToWorld = CtPatientToWorld;
                var orientation = Quaternion.Euler(rotation);
                // Patient point (3,5,7) must land at the position plus the rotated (-3,5,7), so
                // the transform flips the sign of x.
                var expected = Plan.ct.patientPosition + orientation * new Vector3(-3f, 5f, 7f);
                Check(Vector3.Distance(patientToWorld.MultiplyPoint3x4(new Vector3(3f, 5f, 7f)), expected) < 0.0001f,
                    SR.D("wCv6ScqDKE/lo7CYB05tSQbogdvqCGX31JL4h8qQJrf107ZPq/nwWCVEzbFQvVl1kojPUT3AivKD4Asilqb54NG+vJVxEPbk1UPHkw9hpIVikCdzBnX+7Ldpgd5fyFsmM7Hr3bq3UmVgCdS0YBStuP3hZ9D19Zh+bdKz3vek4eR36HQF7Yp7aCeKZRNGnzv048bk96vOh9aC4ODDWiAQruBQQ+X0EVqoux+s+IfaejlA2t7+sEE34sY0VBhIBvFpkYwDu8WAU1KirkYsDO26g24xkTUYD6fib/lX5ME6syqlFva26kigeYC6BRyy/PhGWha3hlvdQ==", 237));
                // A right vector sent through the transform and back through its inverse must
                // still be named by SideName as expected.
                Check(SideName(patientToWorld.inverse.MultiplyVector(patientToWorld.MultiplyVector(Vector3.right))) == SR.D("", 161),
                    SR.D("wCv6ScqDKE/lo7CYB05tSQbogdvqCGX31JL4h8qQJrf107ZPq/nwWCVEzbFQvVl1kojPUT3AivKD4Asilqb54NG+vJVxEPbk1UPHkw9hpIVikCdzBnX+7Ldpgd5fyFsmM7Hr3bq3UmVgCdS0YBStuP3hZNb28MZlolGOuEQvDayZYQM=", 230));
                for (var view = 0; view < 4; view++)
                {
                    CtViewAxes(view, out var horizontal, out var vertical);
                    // The probe plane sits at the volume center in world space. It looks along the
                    // view's vertical axis, with up set to the negated horizontal axis.
                    var probe = new CtPlane(new PlanItem
                    {
                        position = patientToWorld.MultiplyPoint3x4(volume.Center),
                        rotation = Quaternion.LookRotation(patientToWorld.MultiplyVector(vertical), -patientToWorld.MultiplyVector(horizontal)).eulerAngles
                    });
                    // Samples a 64x64 slice and reads the middle row (y = 32) at columns 16 and
                    // 48, on either side of the center; pixels are indexed x + 64*y.
                    var pixels = CtGeometry.Slice(volume, patientToWorld, probe, 64, 8f, Vector2.zero, 1000f, 500f);
                    var centerValue = pixels[16 + 32 * 64].r;
                    var sideValue = pixels[48 + 32 * 64].r;
                    // The pixel at column 48 must be brighter than the one at column 16 for views
                    // 1 and 2 only.
                    Check(sideValue > centerValue == (view == 1 || view == 2),
                        SR.D("wCv6ScqDKE/lo7CYB05tSQbogdvqCGX31JL4h8qQJrf107ZPq/nwWCVEzbFQvVl1kojPUT3AivKD4Asilqb54NG+vJVxEPbk1UPHkw9hpIVikCdzBnX+7Ldpgd5fyFsmM7Hr3bq3UmVgCdS0YBStuP3hZ9D19Zh+bdKz3vek4eR36HQF7Yp7aCeKZRNGnzv048bk96vOh9aC4ODDWiAQruBQQ+X0EVqoux+s+IfaejlA2t7+sEE34sY0VBhIBvFpkYwDu8WAU1KirkYsDO26g24xkTUYD6fib/lX5ME6syqlFva26kigeYC6BRyy/PhGWha3hlvdQ==", 139) + view.ToString());
                }
            }
        }

        /// <summary>
        /// On failure, throws with the description followed by both Error and Api.Error, so the
        /// failure message carries the server's reply. On success, the description is added to
        /// testChecks, which therefore lists passed checks in order.
        /// </summary>
        private void Check(bool condition, string description)
        {
            if (!condition) throw new InvalidOperationException(SR.D("WClRrV3YsVPw037+7MJM3zC86vAfMRbxVsS3U0HLOhOB5jPbYFSDdtDyKXbiKrGZdNKJr8S/M64mTVkRNTW6f1LXhsewEsaDg9gAaPrEM5Rh5IV12lf8H4XVi+A3T7tkjrUW6itlBKKc1ssZ3N1O9WdmWd5nRzyL67xH4rV35/GSjrP627TjOKPglvoCsD/mVtU=", 48) + description + SR.D("zCs05/QoNLfYuy3VA7g/Uq/mPX7EqJ5LpcFOmyZUz+3z58ZyeM8HWa3Gg3Dw/dr2z+BxcNFFAc29iQSWAromrjcxYVo9ZIeVLTRf64wcTWSnGZztfnfI5azSrCoiOJK03CVZhw==", 221) + Error + SR.D("5eClQ66RG1pf+UrgXqIXzTp0Eifx7YC1IybSP1m+Wwd3xCCv4hDYytVu4/96Cwux5AJQmV/aQ/nU4bsYMckwFg==", 178) + Api.Error);
            testChecks.Add(description);
        }

        /// <summary>
        /// Waits a frame and then for the end of the frame, so the UI from this step is fully drawn
        /// before the capture. The file is named from name plus a fixed suffix in folder. The 0.3 s
        /// wait keeps the next step from changing the screen before the capture is taken.
        /// </summary>
        private IEnumerator CaptureTest(string folder, string name)
        {
            yield return null;
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, name + SR.D("iKyQw9t0HIx0DqvAkCP9Nh8Cq+LDLLGOuS6R5ND//JY=", 217)));
            yield return new WaitForSeconds(0.3f);
        }

        private IEnumerator SelfTestFlow(string folder, DemoAccess access)
        {
            // introPreviewAt is set only for the first screenshot and then cleared with -1.
            introPreviewAt = 0.85f;
            yield return CaptureTest(folder, SR.D("iUAuEu0GYsfFc3GBxfojJA==", 68));
            introPreviewAt = -1f;
            Check(introIcon != null, SR.D("M3FsYg7hhZElyzSx1is0P82ikC/9J7KaDS/k1E/C/gw=", 2));
            yield return CaptureTest(folder, SR.D("iUAuEu0GYsfFc3GBxfojJMeAorYI9WBSwnl9XqyXuVI=", 255));
            Check(loginFocused, SR.D("uleCCt7+kCiTtb9X5jk5NLFvmPC0lUM/yyLXL3WTjzQ=", 82));
            // A caret reappears after the idle gap, while the window is unblurred.
            var busy = Busy;
            Busy = false;
            var before = Caret.drawn;
            for (var i = 0; i < 90; i++) yield return null;
            var blinked = Caret.drawn > before && Caret.drawn - before <= 90;
            Check(blinked, SR.D("zSPesxdd31TXNwQFRnimRg==", 4) + (Caret.drawn - before) + SR.D("EFJTO4Lg3dtC2hWPbbn6nQ==", 45) + Caret.skipped + SR.D("IZT+YC4W1vI0gp/ksKWJ4Q==", 196));
            Busy = busy;
            yield return Login(access.engineer.username, access.engineer.password);
            Check(User != null && User.role == SR.D("VJ4N+Om+XefocKjHgpBMaQ==", 167), SR.D("UWfMREkCP8EeD9bWIjsEbsJb2Ch7WMmpknDdexq1pOs=", 57));
            // A remember-me request must serialize to JSON that holds the expected field text.
            Check(JsonUtility.ToJson(new LoginRequest { username = SR.D("kPN+Dh65aqVVxWYWHRcXxl==", 216), password = SR.D("XP+PoT31Msyrt5f7g+vrDr==", 46), remember = true }).Contains(SR.D("VnrHyXw2JHXiDnofpFpIbDHXPezo/HNH9OHV23hza+8=", 28)),
                SR.D("GCWxvbojN7rlCEl3nvJRQSmrYoiVNDTO+9OTeQUnX8b6cKirIIslgXH3+gGLeNppm2A1QWB37hfC1DUT1Ym1cqPtD6iDt9Ej73oUk+nC5VHcL0GLdsUoBzlM4IPsrOkR", 123));
            // A sign-in that asked to stay logged in, made on a connection of its own,
            // asks who it is.
            var remembered = new PlannerApi { BaseUrl = Api.BaseUrl };
            yield return remembered.Request(SR.D("5tBDZfk+ZbmgVfjbEB+RhW==", 162), SR.D("o+ejQVq788UKzDDruYQCfw==", 205), new LoginRequest { username = access.surgeon.username, password = access.surgeon.password, remember = true });
            remembered.Token = remembered.Read<LoginResponse>().token;
            yield return remembered.Request(SR.D("IZT+YC4W1vI0gp/ksKWJ4Q==", 196), SR.D("81DxvfzyKlXZrAujh6WyNQ==", 156));
            Check(string.IsNullOrEmpty(remembered.Error) && remembered.Read<AccountInfo>().role == SR.D("VJ5ES9+OWQasSA+4pipmAA==", MaxStrokePoints),
                SR.D("Zr5LUDTx4WVniBr63/KtTqdTOavEA4FkyKy+ohD/svPWQenRejBwHP+wv1tEeloZHbf8rAsKJGU=", 175));
            // The first listed project must carry the expected number and names, and its summary
            // line must contain all three expected parts.
            Check(projects.Length > 0, SR.D("F+YKuAR2IB+d1r1VPDHqEg2U0S1nzBGJfyi3GD4v+Dw=", 134));
            Check(projects[0].project_number == SR.D("zyE8r7Ri08EHaaGvm7RA1g==", 97)
                && projects[0].patient_surname == SR.D("D0uSCByVwh5+RCaAOfiWgA==", 215)
                && projects[0].surgeon_surname == SR.D("0zLaT/eJnRSnShATu8F7eA==", 116), SR.D("Zik9f1n9P45mZ+JuUA5IMlUk3mN25K7zftccQOhMrx8=", 118));
            var summary = ProjectSummary(projects[0]);
            Check(summary.Contains(SR.D("wqJ/lF0qB93iKSJMnjbQpA==", 243)) && summary.Contains(SR.D("S7JTw1gtiVUN7sbLXMhTZQ==", 246)) && summary.Contains(SR.D("P59KRh8oZbUU3oirv+lzHA==", 114)), SR.D("hue/Flk9jseUvK/S3OMl6TQrk3gr51KPPk+Kg9JT0w5pUaw6aCBkz7J7bJVlQ8WPhG1Bn0l4h/g=", 63));
            yield return CaptureTest(folder, SR.D("GHUcOQQIfzSuL1GnguDGKg==", 128));
            // A hover probe near the top-right corner while effects run.
            effectProbe = new Vector2(W - 62f, 32f);
            Busy = false;
            // 0.8 s lets hover effects and the tooltip appear before the screenshot. hoverStart is
            // only required when Effects is on.
            yield return new WaitForSeconds(0.8f);
            yield return CaptureTest(folder, SR.D("XqSw6lgdYVfC1FYTLmcGDA==", 171));
            Check(!Effects || hoverStart.Count > 0, SR.D("5HBYPn9+kLtQZTBAm/cLoer7gcRglJ7kgNyD/rrA9dk=", 105));
            Check(!string.IsNullOrEmpty(tipKey) && Lang.Tip(tipKey) != null, SR.D("rJcOLLgIEPdrQdTba9YJRQ==", 173));
            effectProbe = null;
            Busy = true;
            LanguageSelfTest();
            // Opening the first project must set a workspace folder with the expected prefix and
            // suffix. It must also load one model and one item of the expected type, with the
            // engineer as owner.
            yield return OpenProject(projects[0]);
            Check(workspace != null && workspace.folder.StartsWith(SR.D("X0gaEf70wGWQw9zy7QPZIA==", 109)) && workspace.folder.EndsWith(SR.D("4GpX85E7an7KEOVPhYkblA==", 220)), SR.D("k+j8xsP3GZVD5aCRcLghJ1zVMi95yLA9lACYOecbKV3xP3jVWwYsQWOoTa7AeF4m", 127) + (workspace == null ? SR.D("FinyttoLzQjpQRAPEk3bHQ==", 194) : workspace.folder));
            Check(Plan.models.Count == 1 && modelObjects.Count == 1, SR.D("PkBw2ltRrKZfqS1K+xvhGQ==", 30));
            Check(Plan.items.Count == 1 && Plan.items[0].type == SR.D("hi+6ZnlH3JzZdNScJm0C8Q==", 24), SR.D("gxh+a4LqZzqK7n8qWSvNsj9McqCnq70Lcqvgu1lncl0Z1eZyzp+p83RCxIhdwfcLYRxc3fxX5Frq8+N0lXAcBg==", 62));
            // This snapshot is restored after the upload steps so the later screenshots and
            // sub-tests start from the first plan.
            var firstPlan = PlanSnapshot();
            Check(Array.Exists(team, (TeamMember m) => m.owner && m.username == access.engineer.username), SR.D("xSWFTqHmnwjW9NCF4e2s0AlBkAogyUmfG9vuT046rLk=", 251));
            // The team picker's directory lists both roles.
            teamPickerOpen = true;
            teamPicked.Clear();
            yield return LoadDirectory();
            Check(Array.Exists(directory, (DirectoryUser u) => u.role == SR.D("buVmMSNdQ90++cibo8oYZg==", 3)) && Array.Exists(directory, (DirectoryUser u) => u.role == SR.D("59A6vTXRAxSCQKiPbkxoGg==", 2)),
                SR.D("Ca+QgEsp8SE95ULwo0tNrATFCGZkxLxEijVCUXnAEA+jU4BaEiuf+8sWw5Sqz+9SpaJfM/rzXSeDJ9tTgNGTmL1M55OXb3TVpdID8IKMbuQ=", 202));
            tab = 3;
            Busy = false;
            yield return CaptureTest(folder, SR.D("iUAuEu0GYsfFc3GBxfojJA==", 68));
            Busy = true;
            teamPickerOpen = false;
            tab = 0;
            // Loads the list under two scopes. The second must be non-empty and hold no more
            // projects than the first.
            projectScope = SR.D("bOSQLh3PjMLF/NnAB0bu/Q==", 114);
            yield return RefreshProjects();
            var shared = projects.Length;
            projectScope = SR.D("CMB8kUA9Hu2tmyXVfC8IFQ==", 148);
            yield return RefreshProjects();
            Check(projects.Length > 0 && !(shared < projects.Length), SR.D("Xee/Q7GL/QHsn31uPjbtNfJwDIw+MkMHhh2t9D2ujUE=", 57));
            selected = 0;
            RebuildItems();
            Busy = false;
            yield return CaptureTest(folder, SR.D("ZuT0cpas5mhei4CD23gigQ==", 55));
            Busy = true;
            yield return TourSelfTest(folder, SR.D("DSw0cY3zaXEw0CvFQXnggw==", 208), SR.D("faG1iV0+MK7oIpueebziUQ==", 209));
            // Edits the first item's fields and adds two items with set transforms; the second has
            // thickness 12 and cutMode 1. The model's material float must then read 0.
            var first = Plan.items[0];
            first.inclination = 48;
            first.anteversion = 22f;
            first.diameter = 58;
            RebuildItems();
            Dirty = true;
            AddItem(SR.D("5pceeGAjVgsqR5ZttKJqSg==", 229));
            Plan.items[selected].position = new Vector3(12, 35, -4);
            Plan.items[selected].rotation = new Vector3(20, 10, 35);
            AddItem(SR.D("NV8rMu9kdjHh1Yiwygv1Kg==", 131));
            Plan.items[selected].position = new Vector3(0, 35, 0);
            Plan.items[selected].rotation = new Vector3(0, 0, 15);
            Plan.items[selected].thickness = 12f;
            Plan.items[selected].cutMode = 1;
            RebuildItems();
            Check(modelObjects[Plan.models[0].assetId].GetComponent<Renderer>().sharedMaterial.GetFloat(SR.D("eqimW1kJ2WWnbGGrq7hsiw==", 9)) == 0f, SR.D("kTg/zjEB+5jLuVNzi3yjZxFOZL7NH5fNM/INjpXShw2737xdPs5EQV4PYNd5PE8b", 41));
            Busy = false;
            yield return CaptureTest(folder, SR.D("pdAOxjixnPb/mN1Tu8A8nHjWSxDZ8tW6g0RG93t5kIY=", 61));
            Busy = true;
            // cutMode is reset after the screenshot so later captures are not affected by it.
            Plan.items[selected].cutMode = 0;
            AddItem(SR.D("5vtqd5GBKicZdgtNsOeMeQ==", 149));
            Plan.items[selected].position = Vector3.zero;
            // From the origin to (30,40,0) the distance is 50 (a 3-4-5 triangle), which the check
            // confirms after rebuilding.
            Plan.items[selected].end = new Vector3(30, 40, 0);
            RebuildItems();
            Check(Mathf.Abs(Vector3.Distance(Plan.items[selected].position, Plan.items[selected].end) - 50) < 0.001f, SR.D("DPxzPfITed0eTDaCisgBfy+C1fw0omq/XBI0sDZn19I=", 85));
            AddItem(SR.D("eplOvX1BoYgZSTY+THqP1Q==", 109));
            Plan.items[selected].label = SR.D("AddjHhUjzmRMt5vsXWP+Ww==", 142);
            var count = Plan.items.Count;
            // Undo(false) must remove the item just added and Undo(true) must bring it back,
            // leaving the count unchanged.
            Undo(false);
            Check(Plan.items.Count == count - 1, SR.D("uGJVI+9yGIoF7uk1Mew3Pzq/OhK+Gb0NC2bA8yUSSzA=", 137));
            Undo(true);
            Check(Plan.items.Count == count, SR.D("l3cYEGPcZ75VlZDcvOq/nk/9CfwhPV3p98libsKW7QY=", 95));
            Plan.notes = SR.D("HiwvIwGrp247R1ZP+uRvAw==", 14);
            Dirty = true;
            // A successful save must clear Dirty and raise Revision by exactly one.
            var previous = Revision;
            yield return SavePlan();
            Check(!Dirty && Revision == previous + 1, SR.D("qMwcekZ7oSG08wtN68n9BA==", 187));
            // A second computer asks for the open case and sees exactly what was saved.
            var peer = new PlannerApi { BaseUrl = Api.BaseUrl };
            yield return peer.Request(SR.D("grC6jJMkHCGETVelhoyq6w==", 133), SR.D("nGcs2IzWaZ8iDQofcBhgsX==", 40), new LoginRequest { username = access.surgeon.username, password = access.surgeon.password });
            Check(string.IsNullOrEmpty(peer.Error), SR.D("CSrATMHYmC6HCEP55dR4QNOCAkkrEZzM9a6ovXmMU+8=", 142));
            peer.Token = peer.Read<LoginResponse>().token;
            // The peer reads the saved plan, and its notes and item count must match the local
            // plan.
            yield return peer.Request(SR.D("0nCVjtJGJp0mFOpewBZmqw==", 112), Endpoint + SR.D("ZpZ4eV/WSW2KAufJ3IHFE+znjDkpViFBVvwzrUsGwnE=", 129));
            var peerPlan = peer.Read<PlanResponse>();
            Check(peerPlan.plan.notes == Plan.notes && peerPlan.plan.items.Count == Plan.items.Count, SR.D("pvdm2AEwcUzYhaJAfegq+vHzR2RoipW5vmb3S5mrg+oSJ3KmLN/uAciizF2/UZCc", 174));
            // A comment typed on one computer is seen from another, anchored to its item.
            yield return peer.Request(SR.D("kuC+E7z8xKTqpikojnkb+w==", 158), Endpoint + SR.D("TuforHoCg0XjGs6iFdqVpD+6V77wcpZoWOPtC7WuKdY=", 36), new CommentRequest { body = SR.D("/aT0SwGVh4GnTYLf8Sj+SA==", 12), item_id = Plan.items.Find((PlanItem i) => i.type == SR.D("C4QO+9pe1FqOBSVOWIc6tQ==", 47)).id });
            Check(string.IsNullOrEmpty(peer.Error), SR.D("QBK01L95oIZ+KslX696JtdCVuwxTelXyGahKGS5NUGM=", 166));
            yield return RefreshDetails();
            Check(Array.Exists(comments, (CommentInfo c) => c.body == SR.D("VhIZKCC6xiBWdKHhbVjtlg==", 44)), SR.D("DGHI3O6yyTbDIlO7JJNS3yGZBkFa6+RjjRrSTJ8eUb8=", 133));
            tab = 2;
            Busy = false;
            yield return CaptureTest(folder, SR.D("67N8ADV2um9ZeYlfP4aG0A==", 138));
            Busy = true;
            tab = 0;
            // Someone else saves first, so this save meets a newer version.
            peerPlan.plan.notes = SR.D("1umIb3I1R0LbPZo8YgSC8w==", 179);
            yield return peer.Request(SR.D("u9fV7mFcxLyp+9nXVqWWpg==", 188), Endpoint + SR.D("Zp+mp+pIb4V7slJIKYxqdFRomMU0XNa2zTgCQyor258=", 29), new SaveRequest { revision = peerPlan.revision, plan = peerPlan.plan });
            Check(string.IsNullOrEmpty(peer.Error), SR.D("XG0zFH5pLoyN51Kz2CRbuQ==", 101));
            yield return SavePlan();
            Check(Api.Status == 409 && newerVersion, SR.D("M9jaVEEb+Zfrm/eaFp+0q4Yj/LJSI6XaAiBlQScLhFQ=", 223));
            // Dismissing the warning and reopening loads the other version.
            Error = "";
            Api.Error = "";
            yield return OpenProject(CurrentProject);
            Check(Plan.notes == SR.D("mYezdbB4JQK4TE8mbPFjAw==", 62), SR.D("H7+2uaLYsV1J2nhS7nrzf4b0h3/5xMaxA9hG/9zQfTK2zsvM+Q83Q6GRxdUYM6Vw", 188));
            // The case's own images and uploads.
            var image = Array.Find(assets, (AssetInfo a) => a.kind == SR.D("yvRl77yaXinSIbCjt8BnMg==", 253));
            yield return OpenImage(image);
            Check(imageTexture != null && imageTexture.width == 384, SR.D("PSCdxaHgCphslF+iFP85GCGbLOelGeuKzmWIGmTBqZpVSHJQMfKjrKvl7f7ZZj4e", 38));
            Busy = false;
            yield return CaptureTest(folder, SR.D("PTQfjDA+5sK33oVdtCN5Sg==", 161));
            Busy = true;
            imageOpen = false;
            // An upload with a variant argument must add a second model. Its coordinateConvention
            // of 1 must show up as a negative x scale on the loaded object.
            yield return Upload(SR.D("c2OzcyKfTFseFtcb+IpDjg==", 90), File.ReadAllBytes(Path.Combine(folder, SR.D("bZzb0q8tTNXPRGf70F23sw==", 252))), SR.D("EUvYBgDFBWbCUBVN+41Zaka6M1YRuU9fyPmq8SQHigs=", 162));
            Check(Plan.models.Count == 2, SR.D("m/dV72HhfBX2X/+IJtWRmQ==", 65));
            var oriented = Plan.models[Plan.models.Count - 1];
            Check(oriented.coordinateConvention == 1 && modelObjects[oriented.assetId].transform.localScale.x < 0f, SR.D("hl5SIhCKVztrg96H+8sG3HZfH3mhODyvW1f9JHOR04iMXvPc4wrZ6cyMRr+cMvR3", 113));
            Check(Array.Exists(assets, (AssetInfo a) => a.name == SR.D("T9hWUKTbO8k0XOpdUmjG5A==", 62) && a.folder == SR.D("XFBnuHaga1zTCaf4oEVd/w==", 7)), SR.D("RKvH8aYC6SmlL+svuJeZ+IyP36zlKVenz8x9wVjwpT0=", 216));
            // MaskDate is checked against fixed inputs, some with an empty second argument, each
            // expecting a fixed result.
            Check(MaskDate(SR.D("y7wZwChKcY9kAfhvQujYkA==", 136), "") ==
                SR.D("L66ANo7ql1qa8ZdfL9fhgA==", 19) && MaskDate(SR.D("VdO3IIPtptp8Eym7EdnDFg==", 52), SR.D("WKWYkREh5txicqE/tmvNyQ==", 149)) == SR.D("XBqiP/SZ5IMgpMB2IKV/kw==", 184) && MaskDate(SR.D("7ShKITsPuWTQaE4ZcxY1/A==", 49), SR.D("wyUc16E+Cq+R6mDll9Cvjw==", 65)) == SR.D("X2hwanYoKL+DbZtqvC3QRw==", 69)
                && MaskDate(SR.D("QbE4X3dXVysZB1KM7Q3r/g==", 29), SR.D("QVc+Z2tgp7dpFIV4RcZ8LA==", 228)) == SR.D("XBqiP/SZ5IMgpMB2IKV/kw==", 36) && MaskDate(SR.D("dDjhBS2JbETF2WRF56/BlA==", 183), SR.D("O4MGP4a9u47qiKjX7QIv/Q==", 136)) == SR.D("q6P1WNakkEw6rzn7dyb+EA==", 51) && MaskDate(SR.D("FFUqwq8VIWjVMOsrHK4YC5N/s5Pb7AuUWBxxC2xg7NE=", 174), "") == SR.D("2k0kDQvLTDJOLuFQms4+dR3n2A/LXD6QQp7XeCCQgnc=", 218)
                && MaskDate(SR.D("NtCx4ivASsuKE88Mp4Cs4g==", 220), "") == SR.D("", 132) && MaskDate(SR.D("i6S2lDuviJgAUR64LCDNxA==", 158), SR.D("phRL+pJby1JsQDvQLKnysw==", 137)) == SR.D("NycGVOOabPQ7GljJEg8F1v3lwl0ybwlX7cY4XnmvfGs=", 216), SR.D("WPS3qOjCOsx+YyJth2wD0d0mA4aCSgJgpRsJj21PKyT8v1qbNPF/Ss7DuFvt39gx4b3zfw1BZfixRktuOcHmAw==", 57));
            // Without a variant argument, the upload must still appear in the asset list under the
            // expected name.
            yield return Upload(SR.D("Y1IJ/KoFWzA5peEcdDLCOQ==", 8), File.ReadAllBytes(Path.Combine(folder, SR.D("bZzb0q8tTNXPRGf70F23sw==", 174))));
            Check(Array.Exists(assets, (AssetInfo a) => a.name == SR.D("hGU2oKC8xZ68tqfigjVAAw==", 85)), SR.D("HI9D0KStav1Dvt9aKuwwhTwR00j9R7jFXYkPxvrbC73LEyibkypEVSn100DWhuGfuNEjLvJUfMj9/ezo6Ar57Q==", 76));
            yield return SavePlan();
            Check(string.IsNullOrEmpty(Error), SR.D("vnCN2nold7jASiiabzyIuBkZ5ptQtbK+2lXmkXsrPStF8kL58gHtECfxuePAWizk", 162));
            // Back to the first plan for the everyday scene.
            PlanRestore(firstPlan);
            Dirty = true;
            tab = 0;
            selected = 0;
            RebuildScene();
            FitView();
            Busy = false;
            yield return CaptureTest(folder, SR.D("TLSLx9f/+kL1qQnTZIiMqQ==", 232));
            Busy = true;
            // These sub-tests run in this order; after them a CT volume and CT asset must still be
            // present for DeleteCt to remove.
            yield return CtSelfTest(folder, access);
            yield return ThemeSelfTest(folder);
            yield return ViewPaintSelfTest(folder);
            yield return WorkspaceSelfTest(folder);
            yield return FeatureSelfTest(folder, access);
            Check(ctVolume != null && Array.Exists(assets, (AssetInfo a) => a.kind == SR.D("yxJKqsOrOap4IIo6lFvpuA==", 251)),
                SR.D("F6yi5pCNY+Vq/u+Eo63NIiYtcUnq2U9fJQ/nCIaNakA=", 27));
            yield return DeleteCt();
            // Deleting must leave no error, no loaded volume, no CT asset and an empty CT asset id
            // in the plan.
            Check(string.IsNullOrEmpty(Error) && ctVolume == null
                && !Array.Exists(assets, (AssetInfo a) => a.kind == SR.D("1JkIr+t0spEL03yVoP8YYw==", 228))
                && string.IsNullOrEmpty(Plan.ct.assetId),
                SR.D("j6Pfd0m3AVH+tmNZjQOBtxnudac8vTme7SFvdnRLVPs=", 44));
            // The picture belongs to its case, so it is waited out before leaving one.
            var timer = Time.realtimeSinceStartup + 10f;
            while (thumbUploading && Time.realtimeSinceStartup < timer) yield return null;
            // Leaves the case and reloads the list; the first project must report a stored
            // thumbnail.
            ClearCase();
            yield return RefreshProjects();
            Check((ExtraOf(projects[0]).thumbnail > 0), SR.D("Vz3vjPKWCUXTN3kgRPYkI3VeOGMIYm7/9hzeOfQTBqsUWrAP3iJLeJ1D8Wd7Urw8", 43));
            // Requests the thumbnail and waits up to 10 s for it to reach the cache at ThumbWidth.
            ThumbnailFor(projects[0]);
            timer = Time.realtimeSinceStartup + 10f;
            while (!thumbs.ContainsKey(projects[0].id) && Time.realtimeSinceStartup < timer) yield return null;
            Check(thumbs.ContainsKey(projects[0].id) && thumbs[projects[0].id].width == ThumbWidth, SR.D("LBXRGdTMsR6/7kmJB51t01E7RMDH/JZZy1/PNWpg4bo=", 235));
            Busy = false;
            yield return CaptureTest(folder, SR.D("tN530YvOZ+hnJD9FEZEtvw==", 48));
            Busy = true;
            yield return ProjectFiltersSelfTest(folder);
            yield return TourSelfTest(folder, SR.D("ypYTyGDBdB17Y4jRX7/0wA==", 17), SR.D("CmNITMTNmN/OtySMLDepaA==", 214));
            yield return AdminSelfTest(folder, access);
            Check(projects.Length > 0, SR.D("otLcsZFCuLFNrEC+Hk+VY7l9oEVzkpEyL+Xm+5oBnMk=", 23));
            var newestFirst = true;
            // Adjacent project numbers that both parse as integers must not increase down the
            // list; for example 1005 then 1002 passes, while 1002 then 1005 fails. Pairs that do
            // not parse are skipped.
            for (var i = 1; i < projects.Length; i++)
            {
                if (long.TryParse(projects[i - 1].project_number, out var newer)
                    && long.TryParse(projects[i].project_number, out var older) && older > newer)
                    newestFirst = false;
            }
            Check(newestFirst, SR.D("fjgbofXyYuAcZv4XwXHOFugbi/J7ddQNEygAlZAgnUIwCdgdOj+dluF05D09Nx9w", 18));
            yield return ScanFiles(true);
            Check(string.IsNullOrEmpty(Error), SR.D("y6U2vyqm6nTN4h57GhHOuZwwRr0Vgyp+YOZRXSzPLkA=", 215));
            yield return OpenRegistryInExcel();
            Check(string.IsNullOrEmpty(Error) && Message.Contains(SR.D("kil69h7APS7oGAZFsYLuEAHYn/3SYuItnsRbLkLNZWs=", 18)),
                SR.D("InrMBzykmAab4XbWcfyWMIh1axHhJKBt47/QprsUXOYGo38JsloMPQrX4xknzdLttzGXUJ11KMzI4q6iRPjglA==", 204));
            yield return RegistrySelfTest(folder);
            // Closes any open editors and the case so the change-account click logs out from the
            // project list.
            if (registryOpen) CloseRegistryEditor();
            if (adminOpen) CloseAdmin();
            if (CurrentProject != null) ClearCase();
            Busy = false;
            for (var i = 0; i < 6; i++) yield return null;
            // The button center is scaled by Scale into window coordinates, as in the other
            // ClickWindow calls.
            yield return ClickWindow(changeAccountRect.center * Scale);
            // timer is reused here as elapsed unscaled time, waiting up to 10 s for User to become
            // null. Then up to four 0.25 s waits follow while Busy stays set.
            timer = 0;
            while (User != null && timer < 10f) { yield return null; timer += Time.unscaledDeltaTime; }
            for (var i = 0; i < 4 && Busy; i++) yield return new WaitForSeconds(0.25f);
            Busy = true;
            // A full logout leaves no user, no loaded models and an empty API token.
            Check(User == null && modelObjects.Count == 0 && Api.Token == "", SR.D("4/dUX4kFebigBV8OpJpDA7XnPinN0HLX5+J0QD9tqpFbSY3gxofS/mHRrK+t0pg/", 90));
            yield return LoginAfterLogoutSelfTest(folder);
        }
    }
}
