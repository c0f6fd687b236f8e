/*
 * Rewrites the sender of a reply or reply-all made to one connected mail. Both overrides pass the
 * new response to one routine. It reads the address the mail was delivered to from its
 * PR_REDIRECTION_HISTORY property, decoded by the module. When that address's local part carries a
 * plus tag, it resolves the address and sets it as the response's Sender.
 */
namespace PlusAddressReply
{
  using System;
  using Microsoft.Office.Interop.Outlook;

  using AddinExpress.MSO;

  public class OutlookItemEventsClass1: AddinExpress.MSO.ADXOutlookItemEvents
  {
    AddinModule module_ = null;

    public OutlookItemEventsClass1(AddinModule module): base(module)
    {
      module_ = module;
    }

    public override void ProcessReply(object response, ADXCancelEventArgs e)
    {
      SetSenderFromPlusAddress(response);
    }

    public override void ProcessReplyAll(object response, ADXCancelEventArgs e)
    {
      SetSenderFromPlusAddress(response);
    }

    // The response goes out from the plus address that the mail was delivered to.
    private void SetSenderFromPlusAddress(object response)
    {
      MailItem mailItem = ItemObj as MailItem;
      MailItem response_ = response as MailItem;
      if (mailItem == null || response_ == null)
        return;
      string address_ = string.Empty;
      try
      {
        PropertyAccessor accessor_ = mailItem.PropertyAccessor;
        address_ = module_.GetAddressFromPR_REDIRECTION_HISTORY(accessor_.BinaryToString(
          accessor_.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x002C0102")));
      }
      catch
      {
      }
      // When reading the property fails, the address stays empty, Split yields one empty part with
      // no plus, and the response keeps its sender.
      string login_ = address_.Split('@')[0];
      int index_ = login_.IndexOf("+");
      // The plus must sit inside the local part: "me+shop" (plus at index 2, length 7) passes,
      // while "+shop" and "me+" do not.
      if (index_ > 0 && login_.Length > 2 && index_ < login_.Length - 1)
      {
        try
        {
          Recipient recipient_ = module_.OutlookApp.GetNamespace("MAPI").CreateRecipient(address_);
          if (recipient_.Resolve())
          {
            response_.Sender = recipient_.AddressEntry;
          }
        }
        catch
        {
        }
      }
    }
  }
}
