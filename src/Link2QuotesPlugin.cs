using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using Act.UI;
using Act.UI.Core;

namespace Lanteno.Link2QuotesActPlugin
{
    public class Link2QuotesPlugin : IPlugin
    {
        private ActApplication _actApp;

        public bool ContactToolbarLoaded { get; set; }

        public void OnLoad(ActApplication actApp)
        {
            //connect to Act! events
            _actApp = actApp;
            _actApp.AfterLogon += AfterLogon;
            _actApp.BeforeLogoff += BeforeLogoff;
        }

        public bool IsOpportunityViewIconsLoaded { get; private set; }

        private void AfterLogon(object sender, EventArgs e)
        {
            try
            {
                ContactToolbarLoaded = false;
                // The handler is attached on every logon (and detached before logoff), and the loaded
                // flags are reset, so buttons are re-added for the new session.
                _actApp.ViewLoaded += AddBtnOnViewLoad;
                IsOpportunityViewIconsLoaded = false;
            }
            catch (Exception ex)
            {
                // Errors while hooking the view event are shown to the user instead of escaping
                // the logon handler.
                MessageBox.Show(ex.Message);
            }
        }

        private void BeforeLogoff(object sender, EventArgs e)
        {
            _actApp.ViewLoaded -= AddBtnOnViewLoad;
        }

        private void AddBtnOnViewLoad(object sender, ViewEventArgs e)
        {
            // The view name is upper-cased before comparing, so the match ignores the casing Act!
            // reports; each view load re-enters here, which is why the helpers guard against
            // duplicate buttons.
            if (_actApp.CurrentViewName.ToUpper().Equals("ACT.UI.ICONTACTDETAILVIEW") &&
                !ContactToolbarLoaded)
            {
                AddContactToolbarButton(CreateQuote_Click, "Create Quote", "Create quote on lanteno",
                    "L2Q_Contact_Quote", "Contact Detail Toolbar", null);
            }
            else if (_actApp.CurrentViewName.ToUpper().Equals("ACT.UI.IOPPORTUNITYDETAILVIEW") ||
                     _actApp.CurrentViewName.ToUpper().Equals("ACT.UI.IOPPORTUNITYVIEW"))
            {
                if (!IsOpportunityViewIconsLoaded)
                {
                    AddToolbarButton(Act4QuoteStart_Click, "Link2Quotes", "Create a new quote", "L2Q_Opportunity_Quote",
                        "Opportunity Detail Toolbar", null);
                    IsOpportunityViewIconsLoaded = true;
                    _actApp.RefreshLoadedViews();
                    _actApp.RefreshLoadedViews();
                }
            }
        }

        private void CreateQuote_Click(object sender, EventArgs e)
        {
            // CurrentContact is null when no contact is selected, so the user is prompted instead
            // of a URL being opened without an ID.
            var contact = _actApp.ApplicationState.CurrentContact;

            if (contact == null)
            {
                MessageBox.Show("Please select a Contact before running this command.", "", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return;
            }

            Process.Start("https://app.quotes-portal.example/Quotes/Quotes/CreateFromContact/" + contact.ID);
        }

        private void AddContactToolbarButton(EventHandler handler,
            string strText,
            string strToolTip,
            string strCmd,
            string strView,
            Icon icon)
        {
            // The click handler is bound directly to this button; unlike the opportunity button,
            // no command is registered with Act!.
            var cbb = new CommandBarButton(strText, strToolTip, handler,
                strCmd, null, null);
            cbb.Icon = icon;
            cbb.DisplayStyle = CommandBarControl.ItemDisplayStyle.TextOnly;

            try
            {
                for (var i = 0; i < _actApp.Explorer.CommandBarCollection.Count; ++i)
                {
                    var pCommandBar = _actApp.Explorer.CommandBarCollection[i];

                    // The bar is matched by its English name or its French localized name, so the
                    // button appears in both UI languages.
                    if (pCommandBar.Name.ToUpper().Equals(strView.ToUpper()) ||
                        pCommandBar.Name.ToUpper().Equals("BARRE D'OUTILS DÉTAILS DU CONTACT"))
                    {
                        // Any control already carrying this command is removed before the new
                        // button is added, so repeated view loads replace the button instead of
                        // stacking copies.
                        for (var j = 0; j < pCommandBar.ControlCollection.Count; j++)
                        {
                            if (strCmd.Equals(pCommandBar.ControlCollection[j].Command))
                            {
                                pCommandBar.ControlCollection.RemoveAt(j--);
                            }
                        }

                        pCommandBar.ControlCollection.Add(cbb);
                        cbb.IsVisible = true;
                        // Pumps pending window messages so the newly shown button is processed
                        // right away.
                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Act4QuoteStart_Click(string commandid)
        {
            var url = "https://app.quotes-portal.example/Quotes/ManageNexusQuote/";
            var currentOpportunity = _actApp.ApplicationState.CurrentOpportunity;

            // The opportunity ID is appended only after the null check, so the URL always ends in
            // an ID.
            if (currentOpportunity == null)
            {
                MessageBox.Show("Please select an Opportunity before running this command.", "", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return;
            }

            url += currentOpportunity.ID.ToString();
            Process.Start(url);
        }

        // Helper function which add a menu item on the toolbar.
        // Function will use the arguments passed to add the item to specified view's toolbar
        private void AddToolbarButton(CommandHandler handler, string btnText, string btnToolTip, string cmdStr,
            string viewName, Icon icon)
        {
            try
            {
                var cbb = new CommandBarButton(btnText, btnToolTip, null, cmdStr, null,
                    null);
                cbb.DisplayStyle = CommandBarControl.ItemDisplayStyle.ImageAndText;
                cbb.Text = btnText;

                // The button is built with a null handler, so clicks reach Act4QuoteStart_Click
                // only through this registration under cmdStr.
                _actApp.RegisterCommand(cmdStr, handler);
                try
                {
                    for (var i = 0; i < _actApp.Explorer.CommandBarCollection.Count; i++)
                    {
                        var cmdBar = _actApp.Explorer.CommandBarCollection[i];
                        // Because && binds tighter than ||, the French name matches only a
                        // non-custom toolbar, while the English name matches any bar of that name.
                        if (cmdBar.Type == CommandBarType.ToolBar && !cmdBar.CustomBar &&
                            cmdBar.Name == "Barre d'outils des détails des opportunités" ||
                            cmdBar.Name ==
                            "Opportunity Detail Toolbar")
                        {
                            // The Contains check on the command id keeps a second view load from
                            // adding the button twice to the same bar.
                            if (!cmdBar.ControlCollection.Contains(cbb.Command))
                            {
                                cmdBar.ControlCollection.Add(cbb);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        // Helper function receives a string (URN or command ID) and checks the Connected Menus's ControlCollection for a menu
        // item with that ID or URN.  If it exists the function returns a boolean true.
        private bool MenuItemExists(string urn)
        {
            return _actApp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null;
        }

        // Helper function receives a string (URN or command ID) and finds the parent control and returns a string with the URN
        // of the parent control.  This is needed to remove the menu item in the RemoveMenuItem function below.
        private string GetParentControlURN(string urn)
        {
            // Returns everything before the last "/", for example "a/b/c" gives "a/b"; a string
            // with no "/" makes LastIndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException.
            return urn.Substring(0, urn.LastIndexOf("/"));
        }

        // Helper function that takes a URN (or command ID) string, revokes that command, and removes that
        // menu item from its parent control in the CommandBarCollection.
        private void RemoveMenuItem(string urn)
        {
            // The command is revoked before its item is detached from the parent menu found
            // through GetParentControlURN.
            _actApp.RevokeCommand(urn);
            var item = _actApp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn];
            _actApp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[GetParentControlURN(urn)]
                .RemoveSubItem(item);
        }

        public void OnUnLoad()
        {
        }
    }
}
