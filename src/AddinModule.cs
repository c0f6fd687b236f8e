/*
 * Gives the Outlook add-in module its fixed COM ProgId and Guid, and its constructor turns on
 * visual styles before wiring up its event handlers.
 */
namespace PlusAddressReply
{
  using System;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  
  using Microsoft.Win32;
  using Microsoft.Office.Interop.Outlook;

  using AddinExpress.MSO;

  [ProgId("PlusAddressReply.AddinModule")]
  [Guid("C9DF95BF-5AD2-4C51-98B7-5BBC08CB1E66")]
  public partial class AddinModule : ADXAddinModule
  {
    public AddinModule()
    {
      System.Windows.Forms.Application.EnableVisualStyles();
      // Creates the Outlook application events component and subscribes the send, inspector,
      // selection, startup and shutdown handlers.
      InitializeComponent();
    }
  }
}
