/*
 * Draws the registry record editor as an immediate-mode Unity GUI inside a scroll area. Edits are
 * written straight back into the registryEdit row on each pass, and the save coroutine starts
 * after an optional confirmation. Small helpers draw a label and a control and return the new
 * value, so the form assigns each result back to the row. DateField relies on dateFieldCounter
 * being reset at the top of every form draw. The same class part also holds Start, which reads
 * command-line flags to choose a one-shot test mode, a self-test that writes a report, or a normal
 * session resume, and a manager-role integration check.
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
        void DrawRegistryForm(Rect area, bool withBack)
        {
            GUILayout.BeginArea(area);
            registryFormScroll = GUILayout.BeginScrollView(
                registryFormScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            // Clicking back clears the row under edit and closes the scroll view and area before
            // returning. Layout groups opened in an IMGUI pass must be closed in that same pass.
            if (withBack && Button(SR.D("\u2190 ?? ??????", 119), ghostStyle)) { registryEdit = null; GUILayout.EndScrollView(); GUILayout.EndArea(); return; }
            // With no row under edit, only the empty-state card is drawn, and every group opened
            // above is closed before the early return.
            if (registryEdit == null)
            {
                GUILayout.BeginVertical(cardStyle);
                EmptyState(SR.D("?????? ?? ??????", 59),
                    SR.D("??????? ? ?????? ? ????? ??? ?????͢ ???????? ?????? ?????.", 56));
                GUILayout.EndVertical(); GUILayout.EndScrollView(); GUILayout.EndArea(); return;
            }
            RegistryRow r = registryEdit;
            // Resetting the counter each pass gives the date fields the same control names,
            // "date-0", "date-1" and so on, on every frame. DateField's focus check depends on
            // those names matching from frame to frame.
            dateFieldCounter = 0;
            float width = area.width;
            // Paired fields go side by side only above 640 pixels. At exactly 640 they stack.
            bool wide = width > 640f;
            // This is the column width Pair uses; the 14 matches Pair's gap between the columns.
            // Example: an 800-pixel area gives (800 − 88) × 0.5 = 356 per column.
            pairWidth = (width - 40f - 14f - 34f) * 0.5f;

            GUILayout.BeginHorizontal();
            // The title shows the row's original number when it has one, and a new-record title
            // otherwise.
            GUILayout.Label(string.IsNullOrEmpty(r.original_number) ? SR.D("???? ?????? ?? ??????", 93) : SR.D("?????? ?? ?????? ?", 247) + r.original_number,
                new GUIStyle(titleStyle) { fontSize = 22 });
            GUILayout.FlexibleSpace();
            if (!string.IsNullOrEmpty(r.status))
            {
                GUILayout.BeginVertical();
                GUILayout.Space(8);
                Chip(ShortStatus(r.status), StatusChip(r.status));
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();
            if (!string.IsNullOrEmpty(r.status))
            {
                var statusStyle = new GUIStyle(smallStyle);
                // The status line is coloured Danger when the status starts with the first marker
                // string and Warning when it contains the second. Any other status gets the
                // Section colour.
                statusStyle.normal.textColor = r.status.StartsWith(SR.D("??????", 176)) ? Theme.Danger : r.status.Contains(SR.D("????", 183)) ? Theme.Warning : Theme.Section;
                GUILayout.Label(r.status, statusStyle);
            }
            GUILayout.Label(SR.D("???????? ? Google ?????? ? ???????? ???? ????? ??? ?? ?????????.", 48), smallStyle);
            GUILayout.Space(4);

            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.D("???????", 16), h2Style);
            // The project number is capped at 40 characters, and the code digits at 2 in the next
            // pair. The registry code is only shown, recomputed from the row on every pass.
            Pair(wide,
                () => { r.project_number = Field(SR.D("????? ???????", 94), r.project_number, 40); },
                () => { CalendarField(SR.D("???? ???????? ? ?????", 219), r.intake_date, value => { r.intake_date = value; }); });
            Pair(wide,
                () => { r.code_digits = Field(SR.D("?????? ??? (2 ?????)", 20), r.code_digits, 2); },
                () => { Computed(SR.D("??? ???????", 181), RegistryCode(r), SR.D("?????????? ?? ?????", 162)); });
            StageField(r);
            GUILayout.EndVertical();

            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.D("???????", 32), h2Style);
            r.patient_surname = Field(SR.D("??? ????????", 137), r.patient_surname, 100);
            Pair(wide,
                () => { r.birth_date = DateField(SR.D("???? ????????", 115), r.birth_date); },
                () => { Computed(SR.D("? ???", 237), RegistryAge(r), SR.D("??????? ???? ????????", 211)); });
            GUILayout.Label(SR.D("???????", 20), smallStyle);
            r.side = Choice(r.side, SideValues, SideLabels);
            GUILayout.Label(SR.D("???", 136), smallStyle);
            r.sex = Choice(r.sex, SexValues, SexLabels);
            r.localization = Field(SR.D("????????? ????????", 129), r.localization, 200);
            GUILayout.EndVertical();

            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.D("?????? ? ?????????", 166), h2Style);
            // Picking a surgeon also fills in the hospital. When no reference list exists, null is
            // passed as the options.
            ChoiceField(SR.D("??????? ????? (???)", 115), r.surgeon_surname, registry.references == null ? null : registry.references.surgeon_surname, SR.D("", 49), value =>
            {
                r.surgeon_surname = value;
                // The old hospital is cleared first, so a surgeon with no known hospital never
                // keeps the previous surgeon's one.
                r.lpu = "";
                // The hospital comes first from the surgeon table, matched by exact name, with a
                // missing table treated as empty.
                foreach (SurgeonHospital sh in registry.surgeons ?? new SurgeonHospital[0])
                    if (sh.name == value) { r.lpu = sh.lpu; break; }
                // Otherwise the hospital is borrowed from the first registry row with the same
                // surgeon and a non-empty hospital. If neither search finds one, it stays empty.
                if (string.IsNullOrEmpty(r.lpu))
                    foreach (RegistryRow other in registry.rows)
                        if (other.surgeon_surname == value && !string.IsNullOrEmpty(other.lpu)) { r.lpu = other.lpu; break; }
            });
            Computed(SR.D("???", 111), r.lpu, SR.D("?????????? ?? ????????????? ?????", 152));
            GUILayout.Label(SR.D("????? ? ??????????? ?????? ?? ??? ÷.", 52), smallStyle);
            GUILayout.Space(6);
            // The engineer name is free text, with up to four suggestions taken from the reference
            // list when that list exists.
            r.engineer = Reference(SR.D("???????", 239), r.engineer, registry.references == null ? null : registry.references.engineer);
            GUILayout.EndVertical();

            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.D("??????? ?? ?????", 133), h2Style);
            r.ct_date = DateField(SR.D("?? ?? ????????? ????", 247), r.ct_date);
            Pair(wide,
                () => { r.psi_date = DateField(SR.D("?? ??? ?? ?????", 223), r.psi_date); },
                () => { r.promised_date = DateField(SR.D("????????? ?? ??????", 168), r.promised_date); });
            GUILayout.Label(SR.D("?? ???????????? ? Google ??? ?????? ??????? ????? ??? ?????? ??? ??????.", 174), smallStyle);
            GUILayout.EndVertical();

            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.D("??????????", 63), h2Style);
            // A null comment is shown as empty text, and input is capped at 2000 characters.
            r.comments = GUILayout.TextArea(r.comments ?? "", 2000, GUILayout.MinHeight(70));
            GUILayout.EndVertical();

            if (!string.IsNullOrEmpty(registryError))
            {
                var errorStyle = new GUIStyle(smallStyle);
                errorStyle.normal.textColor = Theme.Danger;
                GUILayout.Label(registryError, errorStyle);
            }
            GUILayout.BeginHorizontal();
            // While a save runs, both buttons are disabled, and the save button shows its
            // in-progress text.
            GUI.enabled = !registrySaving;
            if (Button(registrySaving ? SR.D("?????????? ?? Google?", 70) : SR.D("??????????", 213),
                accentStyle, GUILayout.Height(48)))
            {
                // Both numbers are trimmed and null is treated as empty, so stray spaces alone
                // don't trigger the confirmation.
                string origin = (r.original_number ?? "").Trim();
                string number = (r.project_number ?? "").Trim();
                // Only a row that already had an original number, whose project number now
                // differs, asks for confirmation. SaveRegistryRow() sits inside the lambda, so the
                // save coroutine is created only once the user confirms.
                if (origin.Length > 0 && number != origin)
                    Confirm(SR.D("?????? ? ?????? ", 123) + origin + SR.D(" ???????????? ?? \u201C", 66) + number + SR.D("\u201D while others in the group follow it. Continue?", 85),
                        () => Run(SaveRegistryRow()));
                else
                    Run(SaveRegistryRow());
            }
            if (Button(SR.D("????????", 229), ghostStyle, GUILayout.Height(48), GUILayout.Width(190f)))
            {
                // Cancel calls SelectRegistryRow for the selected index when that index is within
                // the rows. Otherwise it clears the edit and falls back to the empty state.
                if (registrySelected >= 0 && registrySelected < registry.rows.Length) SelectRegistryRow(registrySelected);
                else { registryEdit = null; }
            }
            // GUI.enabled is turned back on so controls drawn after the buttons aren't left
            // disabled.
            GUI.enabled = true;
            GUILayout.EndHorizontal();
            GUILayout.Label(SR.D("???? † ?? † PDF.", 96), smallStyle);
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        void Pair(bool wide, Action first, Action second)
        {
            // When narrow, the two fields simply stack in order. When wide, each field goes in its
            // own vertical group of pairWidth, with a 14-pixel gap between them.
            if (!wide) { first(); second(); return; }
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.Width(pairWidth));
            first();
            GUILayout.EndVertical();
            GUILayout.Space(14f);
            GUILayout.BeginVertical(GUILayout.Width(pairWidth));
            second();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        string Field(string label, string value, int limit)
        {
            GUILayout.Label(label, smallStyle);
            // A null value is shown as empty. The limit is the text field's maximum length, so
            // input past it is dropped.
            return GUILayout.TextField(value ?? "", limit);
        }

        string DateField(string label, string value)
        {
            GUILayout.Label(label, smallStyle);
            // Each date field gets a control name unique within this pass. The name lets the code
            // tell whether this field holds keyboard focus.
            string name = "date-" + dateFieldCounter++;
            GUI.SetNextControlName(name);
            // The field takes at most 10 characters, the length of DD/MM/YYYY.
            string shown = GUILayout.TextField(value ?? "", 10);
            // Unchanged text is returned as is, so masking runs only on the pass where the user
            // typed or deleted.
            if (shown == (value ?? "")) return shown;
            string masked = MaskDate(shown, value ?? "");
            // When masking changed the text, for example by inserting a slash, the focused
            // editor's own text is replaced and the caret moved to the end. Without this the
            // editor would keep its unmasked text and caret position.
            if (masked != shown && GUI.GetNameOfFocusedControl() == name)
            {
                TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
                if (editor != null)
                {
                    editor.text = masked;
                    editor.selectIndex = editor.cursorIndex = masked.Length;
                }
            }
            return masked;
        }

        /// <summary>Typed characters become DD/MM/YYYY; while deleting, a separator before an empty
        /// segment is dropped.</summary>
        public static string MaskDate(string typed, string before)
        {
            // Digits fill day, month and year in turn. Day and month hold 2 digits, and a group
            // moves on once it is full. The year holds 4 digits, and extra digits are dropped.
            // Characters other than digits and the three separators are ignored, and null input
            // counts as empty.
            var parts = new[] { "", "", "" };
            int group = 0;
            foreach (char ch in typed ?? "")
            {
                if (char.IsDigit(ch))
                {
                    if (parts[group].Length < (group < 2 ? 2 : 4)) parts[group] += ch;
                    if (group < 2 && parts[group].Length == 2) group++;
                }
                else if (ch == '.' || ch == ',' || ch == '/')
                {
                    // A separator closes a started day or month group and pads it to two digits.
                    // Example: "1." becomes day "01", giving "01/". A separator on an empty group,
                    // or inside the year, is ignored.
                    if (group < 2 && parts[group].Length > 0) { parts[group] = parts[group].PadLeft(2, '0'); group++; }
                }
            }
            // Deleting means the new text is shorter than the previous text.
            bool deleting = (typed ?? "").Length < (before ?? "").Length;
            string result = parts[0];
            // A slash follows each completed group. When deleting, a slash before an empty next
            // group is left off, so backspace can remove it. Example: "01/03/" edited to "01/03"
            // gives "01/03", while typing "0103" gives "01/03/".
            if (group >= 1) result += (group == 1 && parts[1].Length == 0 && deleting ? "" : "/") + parts[1];
            if (group >= 2) result += (parts[2].Length == 0 && deleting ? "" : "/") + parts[2];
            return result;
        }

        void Computed(string label, string value, string empty)
        {
            GUILayout.Label(label, smallStyle);
            // An empty value shows the placeholder text in the small style; a real value uses
            // subStyle.
            GUILayout.Label(string.IsNullOrEmpty(value) ? empty : value, string.IsNullOrEmpty(value) ? smallStyle : subStyle);
        }

        void StageField(RegistryRow r)
        {
            string current = (r.production_stage ?? "").Trim();
            // Free-text mode is on when this exact row was switched to it, or when its stage is
            // non-empty and not one of the preset stages. stageOtherRow holds a single row, so
            // only one row at a time keeps the mode by choice.
            bool other = stageOtherRow == r
                || (current.Length > 0 && Array.IndexOf(ProductionStages, current) < 0);
            // The offered list is the preset stages plus one extra entry appended at the end.
            string[] stageValues = new string[ProductionStages.Length + 1];
            ProductionStages.CopyTo(stageValues, 0);
            stageValues[ProductionStages.Length] = SR.D("?????", 121);
            ChoiceField(SR.D("??????? ?? ?????", 82),
                other ? SR.D("????? ???", 236) : current, stageValues, SR.D("", 49), picked =>
                {
                    // Picking the special entry keeps a free-text stage but clears a preset one,
                    // then marks this row for free-text entry. Any other pick stores the stage and
                    // ends the mode.
                    if (picked == SR.D("", 154))
                    {
                        if (Array.IndexOf(ProductionStages, (r.production_stage ?? "").Trim()) >= 0) r.production_stage = "";
                        stageOtherRow = r;
                        return;
                    }
                    r.production_stage = picked;
                    stageOtherRow = null;
                });
            // In free-text mode the stage is edited as text, up to 200 characters.
            if (other) r.production_stage = Field(SR.D("??????? ?? ????????", 181), r.production_stage, 200);
        }

        string Choice(string value, string[] values, string[] labels)
        {
            // The stored value is trimmed and upper-cased before lookup, so " x " matches "X". A
            // value not in the list gives index −1, and no segment is selected.
            int index = Array.IndexOf(values, (value ?? "").Trim().ToUpperInvariant());
            int picked = Segmented(index, labels, 40f);
            // An out-of-range pick returns the original value untouched, which preserves values
            // the list doesn't contain.
            return picked >= 0 && picked < values.Length ? values[picked] : value;
        }

        string Reference(string label, string value, string[] options)
        {
            string shown = Field(label, value, 200);
            // With no options, the field behaves as plain text.
            if (options == null || options.Length == 0) return shown;
            string lower = (shown ?? "").Trim().ToLowerInvariant();
            var matches = new List<string>();
            // Suggestions skip empty options and any option equal to the current text, ignoring
            // case. The rest must contain the trimmed, lower-cased text. Empty text matches every
            // option, so the first four are offered.
            foreach (string option in options)
                if (!string.IsNullOrEmpty(option) && !string.Equals(option, shown, StringComparison.OrdinalIgnoreCase)
                        && (lower.Length == 0 || option.ToLowerInvariant().Contains(lower)))
                {
                    matches.Add(option);
                    // At most four suggestions are collected.
                    if (matches.Count == 4) break;
                }
            if (matches.Count == 0) return shown;
            GUILayout.BeginHorizontal();
            GUILayout.Label(SR.D("??????? ???:", 118), smallStyle, GUILayout.ExpandWidth(false));
            foreach (string match in matches)
                if (Button(match, smallButtonStyle, GUILayout.ExpandWidth(false))) shown = match;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            return shown;
        }

        IEnumerator Start()
        {
            // Each flag is followed by one argument, and a flag that is the last argument is
            // ignored. The two one-shot test flags write "ok" or the exception text to the given
            // file. They then quit with exit code 0 or 1.
            string[] args = Environment.GetCommandLineArgs();
            int ctFlag = Array.IndexOf(args, "--run-ct-orientation-test");
            if (ctFlag >= 0 && ctFlag + 1 < args.Length)
            {
                try { TestCtOrientation(); System.IO.File.WriteAllText(args[ctFlag + 1], "ok"); Application.Quit(0); }
                catch (Exception error) { System.IO.File.WriteAllText(args[ctFlag + 1], error.ToString()); Application.Quit(1); }
                yield break;
            }
            int testFlag = Array.IndexOf(args, "--run-engineering-tests");
            if (testFlag >= 0 && testFlag + 1 < args.Length)
            {
                try { EngineeringTests.Run(); System.IO.File.WriteAllText(args[testFlag + 1], "ok"); Application.Quit(0); }
                catch (Exception error) { System.IO.File.WriteAllText(args[testFlag + 1], error.ToString()); Application.Quit(1); }
                yield break;
            }
            int flag = Array.IndexOf(args, "--test");
            // With no usable --test folder, a normal start happens. A certain flag plus loaded
            // demo access logs in as the demo engineer and opens the first project, if any.
            // Otherwise the previous session is resumed.
            if (flag < 0 || flag + 1 >= args.Length)
            {
                if (Array.IndexOf(args, SR.D("", 167)) >= 0 && demoAccess != null)
                {
                    yield return Command(DemoLogin(demoAccess.engineer));
                    if (projects.Length > 0) yield return Command(OpenProject(projects[0]));
                }
                else yield return Command(ResumeSession());
                yield break;
            }
            // selfTesting turns off animated effects, since Animate checks it.
            selfTesting = true;
            string folder = args[flag + 1];
            Directory.CreateDirectory(folder);
            // Demo credentials and the server address come from demo-data.json in the test folder,
            // and the API is pointed at that server.
            DemoAccess access = JsonUtility.FromJson<DemoAccess>(File.ReadAllText(Path.Combine(folder, "demo-data.json")));
            Api.BaseUrl = access.server;
            // Any error, exception or assert logged during the run is collected as a test failure.
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert) testErrors.Add(text);
            };
            // There is a 3-second wait before the flow starts.
            yield return new WaitForSeconds(3f);
            // A role flag picks the manager or engineering integration. Without one, the general
            // self-test flow runs.
            yield return Command(Array.IndexOf(args, "--role=manager") >= 0 ? ManagerIntegration(folder, access)
                : Array.IndexOf(args, "--role=engineering") >= 0 ? EngineeringIntegration(folder, access)
                : SelfTestFlow(folder, access));
            // An error message still set after the flow counts as a failure.
            if (!string.IsNullOrEmpty(Error)) testErrors.Add(Error);
            // The run passes only with no collected errors and at least 16 recorded checks.
            var report = new TestReport { passed = testErrors.Count == 0 && testChecks.Count >= 16, unity = Application.unityVersion, checks = testChecks.ToArray(), errors = testErrors.ToArray() };
            File.WriteAllText(Path.Combine(folder, "test-report.json"), JsonUtility.ToJson(report, true));
            // The list of missing translations is written only when recording was turned on.
            if (Lang.RecordMissing) File.WriteAllLines(Path.Combine(folder, "missing-ru-" + Lang.Code + ".txt"), Lang.Missing);
            File.WriteAllLines(Path.Combine(folder, "tip-coverage.txt"), tipMissing);
            // A short wait comes before quitting, and the exit code is 0 on pass and 1 on failure.
            yield return new WaitForSeconds(0.5f);
            Application.Quit(report.passed ? 0 : 1);
        }

        IEnumerator ManagerIntegration(string folder, DemoAccess access)
        {
            // The run logs in with the demo surgeon account and expects a user with manager access
            // only, no engineer, admin or owner rights.
            yield return Login(access.surgeon.username, access.surgeon.password);
            Check(User != null && User.role == "user", "??? ?????? ???????");
            Check(IsManager && !IsEngineer && !IsAdmin && !IsOwner, "???? ???? ????????? ?????? ????????? ????????, ??? ???????? ?????? ?????????");
            Check(projects.Length > 0, "??????? ?????? ?????? ????");
            yield return OpenProject(projects[0]);
            Check(CurrentProject != null && string.IsNullOrEmpty(Error), "?????????? ???????? ??????? Google Drive");
            Check((Plan.models.Count > 0), "??? ?? ?????? Plan.models");
            Check((modelObjects.Count > 0), "??? ?? ?????????? ? ????? ?????");
            Check((Plan.items.Count > 0), "??? ?? ?????? Plan.items");
            Check(comments.Length > 0, "??? ?? ???????? ?????????? ???????????? ?? ????????? slack-???????");
            // A snapshot and item count taken here are compared after each attempted edit, to
            // prove that every editing action is refused for this role.
            string before = PlanSnapshot();
            int count = Plan.items.Count;
            AddItem("??????");
            Check(Plan.items.Count == count, "?????????? ????? ? ??????????? ??????? ?? ??????");
            SetPaintTool(1);
            Check(paintTool == 0, "??????? ??????? ?? ??????? ???? (flutter_painter: ????? permitted ? ?????)");
            SetMeasureTool(true);
            Check(!measuring, "??????? ?????? ???????? ? ??????????");
            SetMeasureTool(true, true);
            Check(!measuring, "??????????? ?????? ???????? ???? ? ??????????");
            SetCtNoteTool(1);
            Check(ctNoteTool == 0, "??? ????????? ?? ??? ?????? ??? ? ??????????");
            Undo(false);
            Check(PlanSnapshot() == before, "?????????? ?????? ????? ?????, ???? ????????");
            // QueueThumbnail returns at once for a manager, so thumbUploading must stay false.
            QueueThumbnail();
            Check(!thumbUploading, "???? ???????????? ?? ?????? ????????? ???????");
            // Saving is expected to fail with a specific error text. The error is then cleared, so
            // Start doesn't count the expected refusal as a failure.
            yield return SavePlan();
            Check(Error.Contains("??? ?????"), "???? ??????? ?? ?????ݣ? ???");
            Error = "";
            // Each tab is selected and captured with Busy cleared. Busy is set again after each
            // capture.
            tab = 0; Busy = false;
            yield return CaptureTest(folder, "f3-plan");
            Busy = true;
            tab = 1; Busy = false;
            yield return CaptureTest(folder, "f3-registry");
            Busy = true;
            tab = 2; Busy = false;
            yield return CaptureTest(folder, "f3-archive");
            Busy = true;
            // After everything, the plan must match the first snapshot and must not be dirty.
            Check(PlanSnapshot() == before && !Dirty, "require: ? follower, @ not, manager and engineer save the same project");
        }
    }
}
