// Stand-in for Outlook (Microsoft.Office.Interop.Outlook), which can't run here: an in-memory mailbox for one
// account, what a user does in Outlook, and the loading of registered add-ins. There is no COM.
namespace Microsoft.Office.Interop.Outlook
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Net.Mail;
  using System.Text;
  using AddinExpress.MSO;
  using Microsoft.Win32;

  public interface _Application
  {
    NameSpace GetNamespace(string type);
  }

  public class Application : _Application
  {
    readonly NameSpace session = new NameSpace();
    readonly Explorer explorer = new Explorer();
    readonly List<ADXAddinModule> addins = new List<ADXAddinModule>();
    public readonly AddressEntry Account;
    public readonly List<MailItem> Sent = new List<MailItem>();
    public event Action<object, CancelEventArgs> ItemSend;
    public event Action<Inspector> NewInspector, InspectorClose;

    public Application(string account)
    {
      Account = Resolve(account);
      // Add-ins load here only from exported types already in the process whose key has
      // LoadBehavior 3; Outlook instead creates each registered add-in through COM from its
      // ProgId.
      foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes()))
        if (type.IsSubclassOf(typeof(ADXAddinModule)))
          using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ADXAddinModule.AddinsKey + ADXAddinModule.ProgId(type)))
            if (key != null && 3.Equals(key.GetValue("LoadBehavior")))
            {
              addins.Add((ADXAddinModule)Activator.CreateInstance(type));
              addins.Last().Connect(this);
            }
    }

    public NameSpace GetNamespace(string type) => session;
    public Explorer ActiveExplorer() => explorer;

    // A mail delivered to an address keeps that address in PR_REDIRECTION_HISTORY: a 0x01 byte, then the address.
    public MailItem Deliver(string from, string to, string subject)
    {
      MailItem mail = new MailItem(this) { Sender = Resolve(from), To = to, Subject = subject };
      mail.PropertyAccessor["http://schemas.microsoft.com/mapi/proptag/0x002C0102"] =
        new byte[] { 1 }.Concat(Encoding.ASCII.GetBytes(Resolve(to).Address)).ToArray();
      return mail;
    }

    public void Quit()
    {
      foreach (ADXAddinModule addin in addins)
        addin.Disconnect();
      addins.Clear();
    }

    AddressEntry Resolve(string name)
    {
      Recipient recipient = session.CreateRecipient(name);
      recipient.Resolve();
      return recipient.AddressEntry;
    }

    internal void Send(MailItem mail)
    {
      CancelEventArgs e = new CancelEventArgs();
      ItemSend?.Invoke(mail, e);
      if (e.Cancel) return;
      if (mail.Sender == null) mail.Sender = Account;
      Sent.Add(mail);
    }

    internal Inspector Show(Inspector inspector, bool open)
    {
      (open ? NewInspector : InspectorClose)?.Invoke(inspector);
      return inspector;
    }
  }

  public class NameSpace
  {
    public Recipient CreateRecipient(string name) => new Recipient(name);
  }

  public class Recipient
  {
    internal Recipient(string name) { Name = name; }
    public string Name { get; }
    public AddressEntry AddressEntry { get; private set; }

    /// <summary>
    /// Resolve only parses the name as a mail address and consults no address book; Outlook looks
    /// the name up in its address lists.
    /// </summary>
    public bool Resolve()
    {
      try
      {
        MailAddress address = new MailAddress(Name);
        AddressEntry = new AddressEntry { Name = address.DisplayName == "" ? address.Address : address.DisplayName, Address = address.Address };
      }
      catch (Exception) { }
      return AddressEntry != null;
    }
  }

  public class Recipients : List<Recipient>
  {
    public Recipient Add(string name)
    {
      Add(new Recipient(name));
      return this.Last();
    }
  }

  public class AddressEntry
  {
    public string Name { get; set; }
    public string Address { get; set; }
  }

  public class PropertyAccessor : Dictionary<string, object>
  {
    public object GetProperty(string schemaName) => this[schemaName];
    public string BinaryToString(object value) => BitConverter.ToString((byte[])value).Replace("-", "");
  }

  public class MailItem
  {
    readonly Application app;
    public MailItem(Application app) { this.app = app; }
    public AddressEntry Sender { get; set; }
    public string To { get; set; }
    public string Subject { get; set; }
    public Recipients ReplyRecipients { get; } = new Recipients();
    public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
    public event Action<MailItem> ReplyEvent, ReplyAllEvent;

    public MailItem Reply() => Respond(ReplyEvent);
    /// <summary>
    /// ReplyAll addresses only the original sender here, unlike Outlook, which also addresses the
    /// other recipients.
    /// </summary>
    public MailItem ReplyAll() => Respond(ReplyAllEvent);

    // An unsent response has no Sender yet, as in Outlook.
    MailItem Respond(Action<MailItem> handlers)
    {
      MailItem response = new MailItem(app) { To = Sender.Address, Subject = "RE: " + Subject };
      handlers?.Invoke(response);
      return response;
    }

    // The mailbox is kept in memory: there is nothing to write.
    public void Save() { }
    public void Send() => app.Send(this);

    public Inspector Display() => app.Show(new Inspector(app, this), true);
  }

  public class Explorer
  {
    public Selection Selection { get; private set; }
    public event Action SelectionChange;

    public void Select(params object[] items)
    {
      Selection = new Selection();
      Selection.AddRange(items);
      SelectionChange?.Invoke();
    }
  }

  public class Selection : List<object>
  {
    public new object this[int index] => base[index - 1];
  }

  public class Inspector
  {
    readonly Application app;
    internal Inspector(Application app, object item) { this.app = app; CurrentItem = item; }
    public object CurrentItem { get; }
    public void Close() => app.Show(this, false);
  }
}
