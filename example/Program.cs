// Plays Outlook's part: registers the add-in, or starts the Outlook stand-in, which loads it, and answers a delivered mail.
namespace PlusAddressReply.Example
{
  using System;
  using System.Linq;
  using Microsoft.Office.Interop.Outlook;
  using Microsoft.Win32;

  static class Program
  {
    static int Main(string[] args)
    {
      // Exactly one argument naming a step registers or unregisters the add-in, then prints the
      // add-in key as it now stands, or says it is gone.
      if (args.Length == 1 && (args[0] == "register" || args[0] == "unregister"))
      {
        if (args[0] == "register")
          AddinModule.AddinRegister(typeof(AddinModule));
        else
          AddinModule.AddinUnregister(typeof(AddinModule));
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\PlusAddressReply.AddinModule"))
          if (key == null)
            Console.WriteLine("The add-in is not registered.");
          else
            foreach (string name in new[] { "FriendlyName", "Description", "LoadBehavior" })
              Console.WriteLine(name + ": " + key.GetValue(name));
        return 0;
      }
      // Four positional arguments are needed; any later ones are options matched by value in any
      // order, so "open replyall" and "replyall open" act alike.
      if (args.Length < 4)
      {
        Console.Error.WriteLine("usage: register | unregister | <account> <delivered-to> <from> <subject> [reply|replyall] [select|open]");
        return 2;
      }
      // Deliver takes the sender first, so the from and delivered-to arguments are passed in
      // swapped order relative to the command line.
      Application outlook = new Application(args[0]);
      MailItem mail = outlook.Deliver(args[2], args[1], args[3]);
      // Either step raises a host event, NewInspector or SelectionChange, before the reply is
      // made.
      if (args.Skip(4).Contains("open"))
        mail.Display();
      else
        outlook.ActiveExplorer().Select(mail);
      (args.Skip(4).Contains("replyall") ? mail.ReplyAll() : mail.Reply()).Send();
      outlook.Quit();
      // Sent can still be read after Quit, which only disconnects the add-ins. If an ItemSend
      // handler cancelled the send, the list is empty and this index throws.
      MailItem sent = outlook.Sent[0];
      Console.WriteLine("From: " + sent.Sender.Address);
      Console.WriteLine("Reply-To: " + string.Join(", ", sent.ReplyRecipients.Select(r => r.Name)));
      Console.WriteLine("To: " + sent.To);
      Console.WriteLine("Subject: " + sent.Subject);
      return 0;
    }
  }
}
