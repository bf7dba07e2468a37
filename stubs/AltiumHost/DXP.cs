// Plain stand-in of the host SDK for running the add-in here (namespace DXP: client, workspace, server documents,
// notifications, vault); not the real host. It only holds what a host program or test puts into it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DXP
{
    public static class GlobalVars
    {
        public static Client Client { get; set; }
        public static Workspace DXPWorkSpace { get; set; }
    }

    public class Client
    {
        public long MainWindowHandle { get; set; }
        public string ProductVersion { get; set; } = "Version 1.0";
        public List<INotificationHandler> Handlers { get; } = new List<INotificationHandler>();
        public long GetMainWindowHandle() => MainWindowHandle;
        public string GetProductVersion() => ProductVersion;
        public void RegisterNotificationHandler(INotificationHandler handler) => Handlers.Add(handler);
        // Delivers a notification (e.g. "altium.dxp.shutdown") to every registered handler.
        public void Notify(string notificationType)
        {
            foreach (var handler in Handlers.ToList()) handler.HandleNotification(new Notification(notificationType));
        }
    }

    public static class IClientHelper
    {
        public static UIntPtr GetRealMainWindowHandle(Client client) => new UIntPtr((ulong)client.GetMainWindowHandle());
    }

    public class Workspace
    {
        public List<EDP.Project> Projects { get; } = new List<EDP.Project>();
        public List<EDP.IDocument> Documents { get; } = new List<EDP.IDocument>(); // open documents outside any project
        public EDP.IProject FocusedProject { get; set; }
        public EDP.IDocument FocusedDocument { get; set; }
        public EDP.Project AddProject(EDP.Project project) { Projects.Add(project); FocusedProject = FocusedProject ?? project; return project; }
        public void Focus(EDP.IDocument document) { FocusedDocument = document; if (document is EDP.Document d && d.Project != null) FocusedProject = d.Project; }
        public EDP.IProject DM_FocusedProject() => FocusedProject;
        public EDP.IDocument DM_FocusedDocument() => FocusedDocument;
        public EDP.IDocument DM_GetDocumentFromPath(string path) =>
            Documents.Concat(Projects.SelectMany(p => p.LogicalDocuments.Concat(p.PhysicalDocuments)))
                .FirstOrDefault(d => string.Equals(d.DM_FullPath(), path, StringComparison.OrdinalIgnoreCase));
    }

    public static class IDXPWorkSpaceHelper
    {
        public static EDP.IProject DM_FocusedProject(Workspace workSpace) => workSpace?.DM_FocusedProject();
        public static EDP.IDocument DM_FocusedDocument(Workspace workSpace) => workSpace?.DM_FocusedDocument();
        public static EDP.IDocument DM_GetDocumentFromPath(Workspace workSpace, string path) => workSpace?.DM_GetDocumentFromPath(path);
    }

    public interface IServerDocumentView { }

    public interface IServerDocument
    {
        bool GetModified();
        void SetModified(bool modified);
        string GetKind();
        void DoFileSave(string kind);
    }

    public class ServerDocument : IServerDocument
    {
        public ServerDocument(string kind) { Kind = kind; }
        public string Kind { get; set; }
        public bool Modified { get; set; }
        public List<string> Saves { get; } = new List<string>(); // the kind passed to each DoFileSave
        public bool GetModified() => Modified;
        public void SetModified(bool modified) => Modified = modified;
        public string GetKind() => Kind;
        public void DoFileSave(string kind) { Saves.Add(kind); Modified = false; }
    }

    public interface INotificationHandler { void HandleNotification(object argNotification); }
    public interface INotification { string GetNotificationType(); }
    public interface IEDM_AsyncCallback { void HandleResult(object argResult); }

    public class Notification : INotification
    {
        public Notification(string notificationType) { NotificationType = notificationType; }
        public string NotificationType { get; }
        public string GetNotificationType() => NotificationType;
    }

    public enum TEDMS_VaultFlag { eVaultFlag_None }

    public class TEDMS_VaultFlagSet
    {
        public TEDMS_VaultFlagSet(TEDMS_VaultFlag[] flags) { Flags = flags; }
        public TEDMS_VaultFlag[] Flags { get; }
    }

    public class VaultManager
    {
        public List<Vault> Vaults { get; } = new List<Vault>();
        public Vault AddVault(Vault vault) { Vaults.Add(vault); return vault; }
        public IEDMS_Vault GetInstalledVaultByGUID(string guid) => Vaults.FirstOrDefault(v => string.Equals(v.Guid, guid, StringComparison.OrdinalIgnoreCase));
    }

    public interface IEDMS_Vault
    {
        IULB_Item ItemByGUID(string guid);
        IULB_Item ItemRevisionByGUID(string guid);
        IInterfaceList CreateInterfaceList();
        IULB_ItemsResult UpdateItems(IInterfaceList items, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback, object context);
        object CreateAsyncContext();
    }

    public class Vault : IEDMS_Vault
    {
        public Vault(string guid) { Guid = guid; }
        public string Guid { get; }
        public Dictionary<string, VaultItem> Items { get; } = new Dictionary<string, VaultItem>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, VaultItem> Revisions { get; } = new Dictionary<string, VaultItem>(StringComparer.OrdinalIgnoreCase);
        public VaultItem AddItem(string itemGuid, string hrid) => Items[itemGuid] = new VaultItem(hrid);
        public VaultItem AddRevision(string revisionGuid, string hrid) => Revisions[revisionGuid] = new VaultItem(hrid);
        public IULB_Item ItemByGUID(string guid) => guid != null && Items.TryGetValue(guid, out var i) ? i : null;
        public IULB_Item ItemRevisionByGUID(string guid) => guid != null && Revisions.TryGetValue(guid, out var i) ? i : null;
        public IInterfaceList CreateInterfaceList() => new InterfaceList();
        public object CreateAsyncContext() => new object();
        // Items are changed in place by SetParameter; an update counts each listed item of this vault as committed.
        public IULB_ItemsResult UpdateItems(IInterfaceList items, TEDMS_VaultFlagSet flags, IEDM_AsyncCallback callback, object context)
        {
            var list = ((InterfaceList)items).Items;
            foreach (var item in list.OfType<VaultItem>()) item.UpdateCount++;
            var result = new ItemsResult { Success = list.All(i => Items.ContainsValue(i as VaultItem)) };
            callback?.HandleResult(result);
            return result;
        }
    }

    public interface IULB_Item
    {
        void SetParameter(string name, string value);
        int GetParameterCount();
        string GetParameterName(int index);
        string GetHRID();
        string GetParameterByName(string name);
    }

    public class VaultItem : IULB_Item
    {
        public VaultItem(string hrid) { HRID = hrid; }
        public string HRID { get; set; }
        public int UpdateCount { get; set; }
        public List<EDP.Parameter> Parameters { get; } = new List<EDP.Parameter>();
        public VaultItem AddParameter(string name, string value) { SetParameter(name, value); return this; }
        public void SetParameter(string name, string value)
        {
            var p = Parameters.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p == null) Parameters.Add(new EDP.Parameter(name, value)); else p.Value = value;
        }
        public int GetParameterCount() => Parameters.Count;
        public string GetParameterName(int index) => Parameters[index].Name;
        public string GetHRID() => HRID;
        public string GetParameterByName(string name) => Parameters.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
    }

    public interface IInterfaceList { void Add(object item); }

    public class InterfaceList : IInterfaceList
    {
        public List<object> Items { get; } = new List<object>();
        public void Add(object item) => Items.Add(item);
    }

    public interface IULB_ItemsResult { ItemsResult GetOutput(); }

    public class ItemsResult : IULB_ItemsResult
    {
        public bool Success { get; set; }
        public ItemsResult GetOutput() => this;
        public bool GetSuccess() => Success;
    }
}
