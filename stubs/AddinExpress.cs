// Stand-in for Add-in Express (AddinExpress.MSO), which no registry here serves: the members that the add-in
// and the Outlook stand-in call, working against the Outlook stand-in.
namespace AddinExpress.MSO
{
  using System;
  using System.ComponentModel;
  using System.Runtime.InteropServices;
  using Microsoft.Office.Interop.Outlook;
  using Microsoft.Win32;

  [Flags]
  public enum ADXOfficeHostApp { ohaOutlook = 1 }

  public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
  public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);
  public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
  public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

  public class ADXCancelEventArgs : CancelEventArgs { }

  public class ADXOlItemSendEventArgs : ADXCancelEventArgs
  {
    public object Item { get; set; }
  }

  public class ADXAddinModule : Component
  {
    internal const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins\";
    public static ADXAddinModule CurrentInstance { get; private set; }
    public object HostApplication { get; private set; }
    public string AddinName { get; set; }
    public string Description { get; set; }
    public ADXOfficeHostApp SupportedApps { get; set; }
    public event ADXEvents_EventHandler AddinStartupComplete, AddinBeginShutdown;

    public virtual IContainer GetContainer() => null;
    public virtual void UninstallControls() { }

    internal void Connect(Application host)
    {
      HostApplication = host;
      CurrentInstance = this;
      foreach (IComponent component in GetContainer().Components)
        (component as ADXOutlookAppEvents)?.Hook(host);
      Raise(() => AddinStartupComplete?.Invoke(this, EventArgs.Empty));
    }

    internal void Disconnect()
    {
      Raise(() => AddinBeginShutdown?.Invoke(this, EventArgs.Empty));
      CurrentInstance = null;
      Dispose();
    }

    // A host does not let an add-in's exception bring it down.
    internal static void Raise(Action handlers)
    {
      try { handlers(); }
      catch (Exception e) { Console.Error.WriteLine(e.GetType().Name + ": " + e.Message); }
    }

    internal static string ProgId(Type type) =>
      ((ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute)))?.Value ?? type.FullName;

    public static void ADXRegister(Type type)
    {
      using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(type))
        if ((module.SupportedApps & ADXOfficeHostApp.ohaOutlook) != 0)
          using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinsKey + ProgId(type)))
          {
            key.SetValue("FriendlyName", module.AddinName);
            key.SetValue("Description", module.Description);
            key.SetValue("LoadBehavior", 3);
          }
    }

    public static void ADXUnregister(Type type) => Registry.CurrentUser.DeleteSubKeyTree(AddinsKey + ProgId(type), false);
  }

  public class ADXOutlookAppEvents : Component
  {
    public ADXOutlookAppEvents(IContainer container) { container.Add(this); }
    public event ADXOlItemSend_EventHandler ItemSend;
    public event ADXOlInspector_EventHandler NewInspector, InspectorClose;
    public event ADXOlExplorer_EventHandler ExplorerSelectionChange;

    // The mailbox has no folders.
    internal void Hook(Application host)
    {
      host.ItemSend += (item, cancel) =>
      {
        ADXOlItemSendEventArgs e = new ADXOlItemSendEventArgs { Item = item };
        ADXAddinModule.Raise(() => ItemSend?.Invoke(this, e));
        cancel.Cancel = e.Cancel;
      };
      host.NewInspector += inspector => ADXAddinModule.Raise(() => NewInspector?.Invoke(this, inspector, string.Empty));
      host.InspectorClose += inspector => ADXAddinModule.Raise(() => InspectorClose?.Invoke(this, inspector, string.Empty));
      Explorer explorer = host.ActiveExplorer();
      explorer.SelectionChange += () => ADXAddinModule.Raise(() => ExplorerSelectionChange?.Invoke(this, explorer));
    }
  }

  public abstract class ADXOutlookItemEvents : IDisposable
  {
    readonly Action<MailItem> reply, replyAll;

    protected ADXOutlookItemEvents(ADXAddinModule module)
    {
      // The ADXCancelEventArgs passed to a handler is dropped, so setting Cancel does nothing
      // here; in Add-in Express it cancels the reply.
      reply = response => ADXAddinModule.Raise(() => ProcessReply(response, new ADXCancelEventArgs()));
      replyAll = response => ADXAddinModule.Raise(() => ProcessReplyAll(response, new ADXCancelEventArgs()));
    }

    public object ItemObj { get; private set; }
    public bool IsConnected => ItemObj != null;

    /// <summary>
    /// releaseItem is ignored here and the item must be a MailItem. In Add-in Express the flag
    /// decides whether the item's COM object is released when the connection is removed, and other
    /// item types can be connected.
    /// </summary>
    public void ConnectTo(object item, bool releaseItem)
    {
      MailItem mail = (MailItem)item;
      mail.ReplyEvent += reply;
      mail.ReplyAllEvent += replyAll;
      ItemObj = item;
    }

    public void RemoveConnection()
    {
      MailItem mail = ItemObj as MailItem;
      if (mail == null) return;
      mail.ReplyEvent -= reply;
      mail.ReplyAllEvent -= replyAll;
      ItemObj = null;
    }

    public void Dispose() => RemoveConnection();

    public abstract void ProcessReply(object response, ADXCancelEventArgs e);
    public abstract void ProcessReplyAll(object response, ADXCancelEventArgs e);
  }
}
