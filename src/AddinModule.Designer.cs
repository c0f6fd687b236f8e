namespace PlusAddressReply
{
  using System;
  using System.Runtime.InteropServices;
  using Microsoft.Office.Interop.Outlook;
  using System.Net.Mail;
  using System.Text;

  using AddinExpress.MSO;

  public partial class AddinModule: AddinExpress.MSO.ADXAddinModule
  {
    System.ComponentModel.IContainer components;
    
    protected override void Dispose(bool disposing)
    {
      if ( disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      adxOutlookAppEvents1 = new AddinExpress.MSO.ADXOutlookAppEvents(components);
      // 
      // adxOutlookAppEvents1
      // 
      adxOutlookAppEvents1.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(adxOutlookAppEvents1_ItemSend);
      adxOutlookAppEvents1.NewInspector += new AddinExpress.MSO.ADXOlInspector_EventHandler(adxOutlookAppEvents1_NewInspector);
      adxOutlookAppEvents1.InspectorClose += new AddinExpress.MSO.ADXOlInspector_EventHandler(adxOutlookAppEvents1_InspectorClose);
      adxOutlookAppEvents1.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(adxOutlookEvents_ExplorerSelectionChange);
      // 
      // AddinModule
      // 
      AddinName = "PlusAddressReply (DEMO)";
      Description = "See https://garnovo.example/plusaddressreply.shtml";
      SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
      AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(AddinModule_AddinStartupComplete);
      AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(AddinModule_AddinBeginShutdown);
    }

    #endregion

    #region Add-in Express automatic code

    // Required by Add-in Express - do not modify
    // the methods within this region

    public override System.ComponentModel.IContainer GetContainer()
    {
        if (components == null)
            components = new System.ComponentModel.Container();
        return components;
    }

    [ComRegisterFunction()]
    public static void AddinRegister(Type t)
    {
      AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
    }

    [ComUnregisterFunction()]
    public static void AddinUnregister(Type t)
    {
      AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
    }

    public override void UninstallControls()
    {
        base.UninstallControls();
    }
    #endregion

    public static new AddinModule CurrentInstance
    {
      get	
      {
        return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule;
      }
    }

    public Microsoft.Office.Interop.Outlook._Application OutlookApp
    {
      get	
      {
        return this.HostApplication as Microsoft.Office.Interop.Outlook._Application;
      }
    }

    private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
    {
      itemEvents = new OutlookItemEventsClass1(this);
      try
      {
        oNS = OutlookApp.GetNamespace("MAPI");
      }
      catch
      {
      }

    }

    NameSpace oNS = null;
    OutlookItemEventsClass1 itemEvents = null;
    private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookAppEvents1;

    private void adxOutlookAppEvents1_ItemSend(object sender, ADXOlItemSendEventArgs e)
    {
      if (itemEvents != null)
        itemEvents.RemoveConnection();
      Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
      try
      {
        mailItem = e.Item as Microsoft.Office.Interop.Outlook.MailItem;
      }
      catch
      {
      }
      if (mailItem != null)
      {
        Microsoft.Office.Interop.Outlook.AddressEntry sender_ = null;
        try
        {
          sender_ = mailItem.Sender;
        }
        catch
        {
        }
        if (sender_ != null)
        {
          string sender_address = string.Empty;
          try
          {
            sender_address = sender_.Address;
          }
          catch
          {
          }
          if (IsValidEmail(sender_address))
          {
            string senderLogin_ = string.Empty;
            try
            {
              senderLogin_ = sender_address.Split('@')[0]; 
            }
            catch
            {
            }
            
            int index_ = senderLogin_.IndexOf("+");
            if (index_ > 0 && senderLogin_.Length > 2 && index_ < senderLogin_.Length - 1)
            {
              string id_ = senderLogin_.Substring(index_ + 1);
              Recipient recipient_ = null;
              Recipients replyRecipients_ = null;
              try
              {
                replyRecipients_ = mailItem.ReplyRecipients;
              }
              catch
              {
              }
              if (replyRecipients_ != null)
              {
                if (replyRecipients_.Count < 1)
                {
                  if (!string.IsNullOrEmpty(sender_.Name) && string.Compare(sender_.Name, sender_.Address) != 0)
                  {
                    recipient_ = replyRecipients_.Add(sender_.Name + " <" + sender_address + ">");
                  }
                  else
                  {
                    recipient_ = replyRecipients_.Add(sender_address);
                  }
                  recipient_.Resolve();
                }
                replyRecipients_ = null;
              }
              string newAddress_ = sender_address.Replace("+" + id_, "");
              recipient_ = null;
              try
              {
                recipient_ = oNS.CreateRecipient(newAddress_);
              }
              catch
              {
              }
              if (recipient_ != null)
              {
                recipient_.Resolve();
                sender_ = null;
                try
                {
                  sender_ = recipient_.AddressEntry;
                }
                catch
                {
                }
                if (sender_ != null)
                {
                  mailItem.Sender = sender_;
                  sender_ = null;
                }
                recipient_ = null;
                mailItem.Subject = mailItem.Subject;
                mailItem.Save();
              }
            }
          }
          sender_ = null;
        }
        mailItem = null;
      }
    }

    // Click on any Mail in Outlook.

    private void adxOutlookEvents_ExplorerSelectionChange(object sender, object explorer)
    {
      ConnectToSelectedItem(explorer);
    }

    private void ConnectToSelectedItem(object explorer)
    {
      Microsoft.Office.Interop.Outlook.Explorer explorer_ = explorer as Microsoft.Office.Interop.Outlook.Explorer;
      if (explorer_ != null)
      {
        Selection selection_ = null;
        try
        {
          selection_ = explorer_.Selection;
        }
        catch
        {
        }
        if (selection_ != null)
        {
          if (selection_.Count == 1)
          {
            object item_ = selection_[1];
            if (item_ is Microsoft.Office.Interop.Outlook.MailItem)
            {
              if (itemEvents.IsConnected)
              {
                itemEvents.RemoveConnection();
              }
              itemEvents.ConnectTo(item_, true);
            }
            else
            {
              Marshal.ReleaseComObject(item_);
            }
          }
          Marshal.ReleaseComObject(selection_);
        }
      }
    }

    // Monitor for Item Open

    private void adxOutlookAppEvents1_NewInspector(object sender, object inspector, string folderName)
    {
      Microsoft.Office.Interop.Outlook.Inspector inspector_ = inspector as Microsoft.Office.Interop.Outlook.Inspector;
      if (inspector_ != null)
      {
        object item_ = inspector_.CurrentItem;
        if (item_ is Microsoft.Office.Interop.Outlook.MailItem)
        {
          if (itemEvents.IsConnected)
          {
            itemEvents.RemoveConnection();
          }
          itemEvents.ConnectTo(item_, true);
        }
        else
        {
          Marshal.ReleaseComObject(item_);
        }
      }
    }

    private void adxOutlookAppEvents1_InspectorClose(object sender, object inspector, string folderName)
    {
      if (itemEvents != null)
        itemEvents.RemoveConnection();
    }

    private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
    {
      try
      {
        Marshal.ReleaseComObject(oNS);
      }
      catch
      {
      }
      if (itemEvents != null)
        itemEvents.Dispose();
    }

    internal string GetAddressFromPR_REDIRECTION_HISTORY(string sID)
    {
      if (!string.IsNullOrEmpty(sID))
      {
        string[] separators_ = {"01"};
        string[] ss_ = sID.Split(separators_, StringSplitOptions.RemoveEmptyEntries);
        sID = string.Empty;
        if (ss_.Length > 0)
        {
          sID = ss_[ss_.Length - 1].Trim();
        }
      }
      return RetrieveAddress(sID);
    }

    private static string RetrieveAddress(string str)
    {
      string email_ = string.Empty;
      if (!string.IsNullOrEmpty(str))
      {
        try
        {
          email_ = Encoding.ASCII.GetString(HexToBytes(str)).Replace("\0", "");
        }
        catch
        {
        }
      }
      return email_;
    }

    private static byte[] HexToBytes(string input)
    {
      int byteCount_ = input.Length / 2;
      byte[] bytes = new byte[byteCount_];
      for (int i = 0; i < byteCount_; i++)
      {
        bytes[i] = Convert.ToByte(input.Substring(i * 2, 2), 16);
      }
      return bytes;
    }

    bool IsValidEmail(string email)
    {
      bool valid_ = false;
      string emailTrim = email.Trim();
      if (!emailTrim.EndsWith("."))
      {
        try
        {
          valid_ = new MailAddress(email).Address == emailTrim;
        }
        catch
        {
        }
      }
      return valid_;
    }
  }
}
