/*
 * Declares plain serializable data classes for logins, projects, registry rows, team and directory
 * users, assets, plan revisions, comments and workspace state. The classes hold only public fields
 * and, apart from RegistryRow.Copy, no behaviour, so every rule about their contents lives in the
 * code that fills and reads them. Many fields start as empty strings or zero-length arrays, so a
 * newly built instance has those members non-null, while fields without initializers, such as all
 * of ProjectInfo's strings, start null.
 */
using UnityEngine;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using UnityEngine.Networking;

namespace OfficePlanner
{
    // --- Модели ---------------------------------------------------------
    // Отсюда и ниже - только модели: запросы/ответы и строки таблиц.

    [Serializable] public class LoginRequest
    {
        public string username, password, otp;
        public bool remember;
    }

    /// <summary>
    /// Keeps the server, username and token, not the password; all three start empty rather than
    /// null.
    /// </summary>
    [Serializable] public class RememberedLogin
    {
        public string server = "";
        public string username = "";
        public string token = "";
    }

    [Serializable] public class LoginResponse
    {
        public string token;
        public AccountInfo user;
    }

    [Serializable] public class ProjectInfo
    {
        public string id, title, owner_id;
        public string project_number, patient_surname, surgeon_surname, lpu, side;
        public string birth_year, age, sex, ct_date, received_date, engineer;
    }

    /// <summary>
    /// Shares every text field after id with RegistryRow, adding thumbnail as a long and
    /// thumbnail_fixed and unread as ints.
    /// </summary>
    [Serializable] public class ProjectExtra
    {
        public string id = "", intake_date = "", birth_date = "";
        public string localization = "", project_code = "", code_digits = "";
        public string production_stage = "", psi_date = "", promised_date = "";
        public string comments = "", status = "";
        public long thumbnail;
        public int thumbnail_fixed, unread;
    }

    /// <summary>
    /// Each list class wraps one array in an object and starts it at length zero, so iterating an
    /// instance built in code never meets a null array.
    /// </summary>
    [Serializable] public class ProjectExtraList { public ProjectExtra[] projects = new ProjectExtra[0]; }
    [Serializable] public class ProjectList { public ProjectInfo[] projects = new ProjectInfo[0]; }

    [Serializable] public class CreateProjectRequest
    {
        /// <summary>
        /// The same eleven fields as ProjectInfo minus id, title and owner_id.
        /// </summary>
        public string project_number, patient_surname, surgeon_surname, lpu, side;
        public string birth_year, age, sex, ct_date, received_date, engineer;
    }

    [Serializable] public class RegistryFile
    {
        public bool opened;
        public string path = "";
        public string message = "";
    }

    [Serializable] public class RegistryOpenRequest { public bool open; }

    /// <summary>
    /// Carries the same imported, warnings and variants arrays as WorkspaceInfo, plus
    /// checked_count.
    /// </summary>
    [Serializable] public class ScanResult
    {
        public int checked_count;
        public string[] imported = new string[0];
        public string[] warnings = new string[0];
        public string[] variants = new string[0];
    }

    /// <summary>
    /// Names a user by username, whereas MemberAddRequest below names one by user_id.
    /// </summary>
    [Serializable] public class MemberRequest { public string username; }

    [Serializable] public class MemberList { public UserInfo[] members = new UserInfo[0]; }

    /// <summary>
    /// Holds DirectoryUser's five strings plus the owner and auto flags.
    /// </summary>
    [Serializable] public class TeamMember
    {
        public string id = "";
        public string username = "";
        public string full_name = "";
        public string role = "";
        public string lpu = "";
        public bool owner, auto;
    }

    [Serializable] public class TeamList { public TeamMember[] members = new TeamMember[0]; }

    [Serializable] public class DirectoryUser
    {
        public string id = "";
        public string username = "";
        public string full_name = "";
        public string role = "";
        public string lpu = "";
    }

    [Serializable] public class DirectoryList { public DirectoryUser[] users = new DirectoryUser[0]; }
    [Serializable] public class MemberAddRequest { public string user_id; }

    [Serializable] public class AssetInfo
    {
        public string id, name, kind;
        public long size;
        public string folder = "";
    }

    [Serializable] public class RegistryRow
    {
        public string id = "", original_number = "", intake_date = "";
        public string project_number = "", patient_surname = "", surgeon_surname = "";
        public string lpu = "", localization = "", side = "", project_code = "", birth_date = "";
        public string age = "", sex = "", ct_date = "", received_date = "", engineer = "";
        public string production_stage = "", status = "", psi_date = "", promised_date = "";
        public string comments = "", code_digits = "";
        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every field is an immutable string, so
        /// assigning a field on the copy leaves the source row unchanged; for example setting
        /// copy.status to a new value keeps the original status.
        /// </summary>
        public RegistryRow Copy() { return (RegistryRow)MemberwiseClone(); }
    }

    [Serializable] public class RegistryReferences
    {
        /// <summary>
        /// Each array carries the name of a RegistryRow column: surgeon_surname, lpu and engineer.
        /// </summary>
        public string[] surgeon_surname = new string[0], lpu = new string[0], engineer = new string[0];
    }

    [Serializable] public class SurgeonHospital
    {
        /// <summary>
        /// Pairs a surgeon name with an lpu value.
        /// </summary>
        public string name = "", lpu = "";
    }

    [Serializable] public class RegistryData
    {
        public RegistryRow[] rows = new RegistryRow[0];
        public RegistryReferences references = new RegistryReferences();
        public SurgeonHospital[] surgeons = new SurgeonHospital[0];
        public string path = "";
    }

    /// <summary>
    /// Returns a row with a warning that defaults to empty.
    /// </summary>
    [Serializable] public class RegistrySaved { public RegistryRow row; public string warning = ""; }
    [Serializable] public class AssetList { public AssetInfo[] assets = new AssetInfo[0]; }

    /// <summary>
    /// Reports the plan with an int revision, the same type SaveRequest sends and RevisionResponse
    /// returns, plus updated as a long and the updater's name.
    /// </summary>
    [Serializable] public class PlanResponse
    {
        public int revision;
        public PlanDocument plan;
        public long updated;
        public string updated_name = "";
    }

    [Serializable] public class SaveRequest { public int revision; public PlanDocument plan; }
    [Serializable] public class IdResponse { public string id; }
    [Serializable] public class RevisionResponse { public int revision; }
    /// <summary>
    /// Holds a single error string.
    /// </summary>
    [Serializable] public class ErrorResponse { public string error; }

    /// <summary>
    /// Ties a comment to an item through item_id; created and seq are longs.
    /// </summary>
    [Serializable] public class CommentInfo
    {
        public string id, body, item_id, username, role, author;
        public long created;
        public long seq;
    }

    /// <summary>
    /// Records per reader a username, author and a long seen value, matching the seen field of
    /// CommentList.
    /// </summary>
    [Serializable] public class CommentRead { public string username = "", author = ""; public long seen; }

    [Serializable] public class CommentList
    {
        public CommentInfo[] comments = new CommentInfo[0];
        public CommentRead[] reads = new CommentRead[0];
        public long seen;
    }

    [Serializable] public class CommentRequest { public string body, item_id; }

    /// <summary>
    /// Bundles two LoginRequest objects, one per role, with server and site strings.
    /// </summary>
    [Serializable] public class DemoAccess
    {
        public LoginRequest engineer, surgeon;
        public string server, site;
    }

    /// <summary>
    /// Gives a document's size and modified time as longs.
    /// </summary>
    [Serializable] public class WorkspaceDocument { public string name; public long size, modified; }

    [Serializable] public class WorkspaceInfo
    {
        public string folder, registry;
        /// <summary>
        /// A flag beside the int revision, plus the scan arrays and document list.
        /// </summary>
        public bool plan_changed;
        public int revision;
        public string[] imported = new string[0];
        public string[] warnings = new string[0];
        public string[] variants = new string[0];
        public WorkspaceDocument[] documents = new WorkspaceDocument[0];
    }

}
