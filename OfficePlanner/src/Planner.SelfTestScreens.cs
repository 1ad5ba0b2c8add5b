using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#if STANDALONE
using SFB;
#endif
#if !STANDALONE
using UnityEngine.Networking;
#else
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Http.Headers;
#endif

namespace OfficePlanner
{
    public partial class Planner:MonoBehaviour
    {
        private void LanguageSelfTest()
        {
            string original=Lang.Code;
            foreach(string code in Lang.Codes)
            {
                Check(Lang.Use(code),SR.D("",182)+code);
                Check(code==SR.D("",155)?Lang.T(SR.D("",87))==SR.D("",144):Lang.T(SR.D("",190))!=SR.D("",106),SR.D("",46)+code);
                Check(Lang.T(SR.D("",241))==SR.D("",68),SR.D("",137)+code);
                Check(Lang.T(Lang.Keep(SR.D("",185)))==SR.D("",136),SR.D("",107)+code);
            }
            Lang.Use(SR.D("",60));
            Check(Lang.T(SR.D("",238))==SR.D("",187),SR.D("",58));
            Check(Lang.T(SR.D("",42))==SR.D("",206),SR.D("",14));
            Check(Lang.T(SR.D("",MaxStrokePoints))==SR.D("",46),SR.D("",34));
            Check(Lang.T(SR.D("",69))==SR.D("",63)&&Lang.T(SR.D("",226))==SR.D("",190),SR.D("",3));
            Check(Lang.TipKey(SR.D("",227))==SR.D("",17)&&Lang.TipKey(SR.D("",35))==SR.D("",15),SR.D("",247));
            Lang.Use(original);
        }

        private IEnumerator RegistrySelfTest(string folder)
        {
            OpenRegistryEditor(null);
            yield return LoadRegistry(null);
            Check(registryOpen&&registry.rows.Length!=0&&registry.references!=null,SR.D("",21));
            Check(registryEdit!=null&&String.IsNullOrEmpty(registryEdit.original_number)&&String.IsNullOrEmpty(registryEdit.project_number),SR.D("",87));
            NewRegistryRow();
            Check(registryEdit.intake_date==DateTime.Today.ToString(SR.D("",165)),SR.D("",182));
            registryEdit.project_number=SR.D("",127);
            registryEdit.patient_surname=SR.D("",HiddenLayer);
            registryEdit.surgeon_surname=SR.D("",60);
            registryEdit.lpu=SR.D("",154);
            registryEdit.side=SR.D("",191);
            registryEdit.code_digits=SR.D("",52);
            registryEdit.birth_date=SR.D("",238);
            Check(RegistryCode(registryEdit).EndsWith(SR.D("",248))&&RegistryAge(registryEdit).Length>0,SR.D("",84));
            RegistryRow edited=registryEdit;
            OpenCalendar(new Rect(W*0.55f,214f,320f,44f),edited.intake_date,delegate(string value){ edited.intake_date=value; });
            Busy=false;
            yield return CaptureTest(folder,SR.D("",93));
            Busy=true;
            popupMonth=popupMonth.AddMonths(-2);
            PickDate(new DateTime(popupMonth.Year,popupMonth.Month,14));
            Check(popupKind==0&&edited.intake_date==new DateTime(popupMonth.Year,popupMonth.Month,14).ToString(SR.D("",183)),SR.D("",147));
            string[] surgeons=registry.references.surgeon_surname;
            Check(surgeons.Length!=0&&registry.references.lpu.Length!=0,SR.D("",137));
            OpenChoice(new Rect(W*0.55f,484f,420f,44f),SR.D("",165),surgeons,edited.surgeon_surname,delegate(string value){ edited.surgeon_surname=value; });
            Busy=false;
            yield return CaptureTest(folder,SR.D("",249));
            Busy=true;
            PickChoice(surgeons[0]);
            Check(edited.surgeon_surname==surgeons[0],SR.D("",2));
            edited.surgeon_surname=SR.D("",134);
            yield return SaveRegistryRow();
            Check(String.IsNullOrEmpty(registryError)&&Array.Exists(registry.rows,
                delegate(RegistryRow r){ return r.project_number==SR.D("",235)&&!String.IsNullOrEmpty(r.status)&&!r.status.StartsWith(SR.D("",234)); }),SR.D("",61));
            Check(Array.Exists(projects,delegate(ProjectInfo p){ return p.project_number==SR.D("",206); }),SR.D("",67));
            CloseRegistryEditor();
        }

        private IEnumerator ThemeSelfTest(string folder)
        {
            tab=1;
            Plan.models[0].customColor=true;
            RebuildScene();
            panelScroll=new Vector2(0f,560f);
            foreach(string group in Variants()) variantOpen[group]=VariantOf(Plan.models[0].assetId)==group;
            Busy=false;
            yield return CaptureTest(folder,SR.D("",243));
            Busy=true;
            panelScroll=Vector2.zero;
            Check(Plan.models[0].customColor,SR.D("",198));
            var groups=Variants();
            Check(groups.IndexOf(SR.D("",110))==0&&groups.IndexOf(SR.D("",245))==1&&groups.IndexOf(SR.D("",40))==2,SR.D("",172));
            Color original=Theme.Accent;
            appearanceOpen=true;
            Busy=false;
            yield return CaptureTest(folder,SR.D("",11));
            Busy=true;
            OpenPicker(SR.D("",204),Theme.Accent,delegate(Color color){
                Palette edited=Theme.Current.Clone();
                edited.Set(0,color);
                edited.name=SR.D("",80);
                Theme.Current=edited;
                paletteDirty=true;
            });
            pickerHue=0.57f; pickerSat=0.78f; pickerVal=0.95f;
            PickerChanged();
            yield return null;
            yield return null;
            Check(Theme.Accent!=original,SR.D("",141));
            Busy=false;
            yield return CaptureTest(folder,SR.D("",41));
            Busy=true;
            if(pickerApply!=null) pickerApply(pickerStart);
            ClosePicker(false);
            yield return null;
            yield return null;
            Check(Theme.Accent==original,SR.D("",214));
            appearanceOpen=false;
            Theme.Current=Theme.Dark();
            paletteDirty=true;
            yield return null;
            yield return null;
            PlayerPrefs.DeleteKey(SR.D("",199));
            PlayerPrefs.Save();
            Plan.models[0].customColor=false;
            RebuildScene();
            tab=0;
        }

        private IEnumerator AwaitCtRender()
        {
            float until=Time.realtimeSinceStartup+20f;
            while(ctRendered!=ctGeneration&&Time.realtimeSinceStartup<until) yield return null;
            Check(ctTexture!=null&&ctRendered==ctGeneration,SR.D("",187));
        }

        private IEnumerator WorkspaceSelfTest(string folder)
        {
            yield return Api.Request(SR.D("",97),SR.D("",97)+CurrentProject.id+SR.D("",167),new object(),null,null,120,null);
            float until=Time.realtimeSinceStartup+35f;
            while(Time.realtimeSinceStartup<until) yield return null;
            float askedAt=Time.realtimeSinceStartup;
            yield return Api.Request(SR.D("",130),SR.D("",191),null,null,null,20,null);
            Check(String.IsNullOrEmpty(Api.Error)&&Time.realtimeSinceStartup-askedAt<5f,SR.D("",203)+(String.IsNullOrEmpty(Api.Error)?SR.D("",82):Api.Error));
            PlannerApi silent=new PlannerApi{BaseUrl=SR.D("",104)};
            float silentAt=Time.realtimeSinceStartup;
            yield return silent.Request(SR.D("",43),SR.D("",8),null,null,null,4,null);
            Check(silent.Error.Contains(SR.D("",157))&&silent.Error.Contains(SR.D("",237))&&Time.realtimeSinceStartup-silentAt<8f,SR.D("",136)+silent.Error);
            Check(ChangeLog.Length!=0&&ChangeLog[0].version==SR.D("",103),SR.D("",156));
            tab=0;
            yield return null;
            yield return null;
            Rect heightTabCell;
            bool hasHeightCell=tabCells.TryGetValue(1,out heightTabCell);
            Check(Scale>1.01f&&Mathf.Abs(tabStripRect.x-16f)<1f&&Mathf.Abs(tabStripRect.y-78f)<1f&&Mathf.Abs(tabStripRect.width-328f)<1f,SR.D("",190));
            Vector3 center=View.WorldToScreenPoint(target);
            float measuredSpan=(View.WorldToScreenPoint(target+View.transform.right*10f)-center).magnitude/Scale;
            Check(ViewPixelsPerMm()>0f&&Mathf.Abs(measuredSpan-ViewPixelsPerMm()*10f)<Mathf.Max(0.5f,measuredSpan*0.02f),SR.D("",53));
            if(hasHeightCell)
            {
                Event previous=Event.current;
                Event.current=new Event{type=EventType.MouseDown,button=0,mousePosition=heightTabCell.center};
                TabStripInput();
                Event.current=new Event{type=EventType.MouseUp,button=0,mousePosition=heightTabCell.center};
                TabStripInput();
                Event.current=previous;
            }
            Check(hasHeightCell&&tab==1,SR.D("",46));
            tab=0;
            MoveTab(5,-1f);
            Check(Tabs.order[0]==5&&DockedTabs().Count==4,SR.D("",61));
            FloatTab(1,new Rect(W*0.55f,104f,400f,560f));
            tab=1;
            Check(IsFloating(1)&&SidebarTab()!=1&&!DockedTabs().Contains(1),SR.D("",50));
            Check(OverFloatingTab(new Vector2(W*0.55f+120f,304f))&&!OverFloatingTab(new Vector2(W*0.55f-60f,304f)),SR.D("",199));
            Busy=false;
            yield return CaptureTest(folder,SR.D("",56));
            Busy=true;
            DockTab(1);
            Check(!IsFloating(1)&&SidebarTab()==1,SR.D("",40));
            ResetTabLayout();
            Check(Tabs.order[0]==0&&Tabs.floating.Length==0,SR.D("",164));
            string note=Plan.notes;
            string markBefore=PlanSnapshot();
            Plan.notes=note+SR.D("",165);
            Remember(markBefore);
            GUIUtility.keyboardControl=0;
            Event heldEvent=Event.current;
            Busy=false;
            Event.current=new Event{type=EventType.KeyDown,keyCode=KeyCode.Z,control=true};
            ShortcutKeys();
            bool shortcutUndo=Plan.notes==note;
            Event.current=new Event{type=EventType.KeyDown,keyCode=KeyCode.Y,control=true};
            ShortcutKeys();
            bool shortcutRedo=Plan.notes==note+SR.D("",22);
            Event.current=new Event{type=EventType.KeyDown,keyCode=KeyCode.Z,control=true,shift=true};
            ShortcutKeys();
            bool shiftRedo=Plan.notes==note+SR.D("",242);
            GUIUtility.keyboardControl=12345;
            Event.current=new Event{type=EventType.KeyDown,keyCode=KeyCode.Z,control=true};
            ShortcutKeys();
            bool fieldUndo=Plan.notes==note+SR.D("",189);
            GUIUtility.keyboardControl=0;
            Event.current=heldEvent;
            Busy=true;
            Check(shortcutUndo&&shortcutRedo&&shiftRedo&&fieldUndo,SR.D("",241));
            Plan.notes=note;
            ProjectInfo longProject=CurrentProject;
            ProjectExtra longExtra=ExtraOf(longProject);
            string savedLpu=longProject.lpu;
            string savedSurgeon=longProject.surgeon_surname;
            string savedComments=longExtra.comments;
            string savedStage=longExtra.production_stage;
            string savedModel=Plan.models[0].name;
            longProject.lpu=SR.D("",119);
            longProject.surgeon_surname=SR.D("",126);
            longExtra.comments=SR.D("",16);
            longExtra.production_stage=SR.D("",3);
            Plan.models[0].name=SR.D("",160);
            tab=0;
            detailsOpen=true;
            panelScroll=Vector2.zero;
            Busy=false;
            yield return CaptureTest(folder,SR.D("",203));
            Busy=true;
            tab=1;
            foreach(string group in Variants()) variantOpen[group]=true;
            panelScroll=new Vector2(0f,400f);
            Busy=false;
            yield return CaptureTest(folder,SR.D("",134));
            Busy=true;
            longProject.lpu=savedLpu;
            longProject.surgeon_surname=savedSurgeon;
            longExtra.comments=savedComments;
            longExtra.production_stage=savedStage;
            Plan.models[0].name=savedModel;
            detailsOpen=false;
            tab=0;
            panelScroll=Vector2.zero;
            Check(UpdateOffer(new UpdateManifest{available=true,version=SR.D("",67)})==SR.D("",157)&&UpdateOffer(new UpdateManifest{available=true,version=SR.D("",20)})==""&&UpdateOffer(new UpdateManifest{available=true,version=SR.D("",100),force=true})==SR.D("",100)&&UpdateOffer(new UpdateManifest{available=true,version=SR.D("",253),force=true})==""&&UpdateOffer(new UpdateManifest{available=false,version=SR.D("",5)})=="",SR.D("",80));
            availableUpdate=SR.D("",154);
            updateBannerHidden=false;
            Check(UpdateBannerShown&&OverUpdateBanner(UpdateBannerRect.center),SR.D("",194));
            Busy=false;
            yield return CaptureTest(folder,SR.D("",248));
            Busy=true;
            Dirty=true;
            RequestRestart();
            Check(confirmAction!=null&&confirmText.Contains(SR.D("",88)),SR.D("",169));
            confirmAction=null;
            Dirty=false;
            RequestRestart();
            Check(Message.Contains(SR.D("",81)),SR.D("",136));
            availableUpdate="";
            feedbackText=SR.D("",31);
            feedbackKind=0;
            feedbackProject=CurrentProject.project_number;
            feedbackError="";
            yield return CaptureForFeedback();
            Check(feedbackOpen&&feedbackImage!=null&&feedbackImage.width==Screen.width,SR.D("",181));
            Busy=false;
            yield return CaptureTest(folder,SR.D("",245));
            Busy=true;
            yield return SendFeedback();
            Check(String.IsNullOrEmpty(Error)&&!feedbackOpen&&Array.Exists(myFeedback,delegate(FeedbackItem f){ return f.kind==SR.D("",2)&&f.body.StartsWith(SR.D("",118))&&f.status==SR.D("",HiddenLayer); }),SR.D("",150));
            changelogOpen=true;
            Busy=false;
            yield return CaptureTest(folder,SR.D("",41));
            Busy=true;
            Event savedEvent=Event.current;
            Event.current=new Event{type=EventType.ScrollWheel,delta=new Vector2(0f,3f),mousePosition=new Vector2(W*0.5f,H*0.5f)};
            BlockUnderDialog();
            bool blocked=Event.current.type==EventType.Used;
            ReleaseUnderDialog();
            bool restored=Event.current.type==EventType.ScrollWheel;
            Event.current=savedEvent;
            Check(blocked&&restored,SR.D("",58));
            CloseChangelog();
            Check(!changelogOpen,SR.D("",4));
        }

        private IEnumerator AwaitBackgroundCt()
        {
            float until=Time.realtimeSinceStartup+60f;
            while(ctLoading&&Time.realtimeSinceStartup<until) yield return null;
            Check(!ctLoading&&(ctVolume!=null||String.IsNullOrEmpty(Plan.ct.assetId)),SR.D("",127));
        }

        private float Scale { get { return Screen.width>=800?Mathf.Clamp(Mathf.Min(Screen.height/900f,Screen.width/1500f),1f,3f):1f; } }
        private float W { get { return Screen.width/Scale; } }
    }
}
