namespace PlusAddressReply.Tests
{
  using System.Linq;
  using Microsoft.Office.Interop.Outlook;
  using Xunit;

  // The registry is shared: these tests stand in one class, which xunit runs one test after another.
  public class AddinTests
  {
    /// <summary>
    /// xunit makes a new instance for each test, so every test starts registered, even after the
    /// first one unregisters.
    /// </summary>
    public AddinTests()
    {
      AddinModule.AddinRegister(typeof(AddinModule));
    }

    [Fact]
    public void RegisteredAddinLoadsStartsAndShutsDownAndUnregisteredDoesNotLoad()
    {
      Application outlook = new Application("me@example.com");
      Assert.Same(outlook, AddinModule.CurrentInstance.OutlookApp);
      MailItem mail = outlook.Deliver("ann@example.org", "me+shop@example.com", "Order");
      outlook.ActiveExplorer().Select(mail);
      outlook.Quit();
      // A reply made after Quit must have no Sender, so shutdown has to leave no handler on the
      // mail that would set the plus address.
      Assert.Null(mail.Reply().Sender);
      AddinModule.AddinUnregister(typeof(AddinModule));
      outlook = new Application("me@example.com");
      Assert.Null(AddinModule.CurrentInstance);
      outlook.Quit();
    }

    /// <summary>
    /// Rows: a plus-addressed sender goes out from the base address with the original name and
    /// address as Reply-To; an existing Reply-To is kept; a base address, or one ending in a dot,
    /// is left alone.
    /// </summary>
    [Theory]
    [InlineData("Me Shop", "me+shop@example.com", null, "me@example.com", "Me Shop <me+shop@example.com>")]
    [InlineData("me+shop@example.com", "me+shop@example.com", "desk@example.com", "me@example.com", "desk@example.com")]
    [InlineData("Me", "me@example.com", null, "me@example.com", "")]
    [InlineData("Me", "me+shop@example.com.", null, "me+shop@example.com.", "")]
    public void MailFromPlusAddressGoesOutFromBaseAddressWithPlusAddressAsReplyTo(string name, string address, string replyTo, string from, string sentReplyTo)
    {
      Application outlook = new Application("other@example.com");
      MailItem mail = new MailItem(outlook) { Sender = new AddressEntry { Name = name, Address = address } };
      if (replyTo != null)
        mail.ReplyRecipients.Add(replyTo).Resolve();
      mail.Send();
      outlook.Quit();
      Assert.Equal(from, outlook.Sent.Single().Sender.Address);
      Assert.Equal(sentReplyTo, string.Join(",", mail.ReplyRecipients.Select(r => r.Name)));
    }

    /// <summary>
    /// Rows: the plus address becomes Reply-To only when the mail was selected alone, or opened and
    /// still open. Closing it, selecting two mails, or delivery to the base address gives none.
    /// </summary>
    [Theory]
    [InlineData("me+shop@example.com", "select reply", "me+shop@example.com")]
    [InlineData("me+shop@example.com", "open replyall", "me+shop@example.com")]
    [InlineData("me+shop@example.com", "open close reply", "")]
    [InlineData("me+shop@example.com", "two reply", "")]
    [InlineData("me@example.com", "select reply", "")]
    public void ReplyToMailAtPlusAddressGoesOutFromBaseAddressWithPlusAddressAsReplyTo(string deliveredTo, string steps, string replyTo)
    {
      Application outlook = new Application("Me <me@example.com>");
      MailItem mail = outlook.Deliver("Ann <ann@example.org>", deliveredTo, "Order");
      if (steps.Contains("select"))
        outlook.ActiveExplorer().Select(mail);
      if (steps.Contains("two"))
        outlook.ActiveExplorer().Select(mail, outlook.Deliver("bob@example.org", deliveredTo, "Other"));
      if (steps.Contains("open"))
      {
        Inspector inspector = mail.Display();
        if (steps.Contains("close"))
          inspector.Close();
      }
      (steps.Contains("all") ? mail.ReplyAll() : mail.Reply()).Send();
      outlook.Quit();
      Assert.Equal("me@example.com", outlook.Sent.Single().Sender.Address);
      Assert.Equal(replyTo, string.Join(",", outlook.Sent.Single().ReplyRecipients.Select(r => r.Name)));
    }
  }
}
