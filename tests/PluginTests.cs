/*
 * Drives the plug-in through the stub host as the example host does, and checks what lands on the
 * toolbars and what a click does. LoadPlugin builds the host with the given bars and loads the
 * plug-in, guarding against views reloading without end, and Buttons reads a bar back. Click
 * outcomes are observed from outside: ClickShowsDialog closes any window a click opens and reports
 * it, while ServePage and Opened detect an opened page through a marker file. The contact and
 * opportunity click tests share ClickOpensPageOfSelectedElseAsks and differ only in bar, view, URL
 * and how a record is selected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using Act.UI;
using Act.UI.Core;
using Xunit;

namespace Lanteno.Link2QuotesActPlugin.Tests
{
    // The plug-in joined to the host as the example host joins it: loaded, logged on, views loaded, buttons clicked.
    public class PluginTests
    {
        private const string ContactBar = "Contact Detail Toolbar";
        private const string OpportunityBar = "Opportunity Detail Toolbar";

        private static ActApplication LoadPlugin(params CommandBar[] bars)
        {
            var actApp = new ActApplication();
            actApp.Explorer.CommandBarCollection.AddRange(bars);
            var loads = 0;
            // This handler is added before OnLoad, so it counts every ViewLoaded; the tenth raise
            // fails inside LoadView, which stops a handler that refreshes views (and so raises
            // ViewLoaded again) from recursing forever.
            actApp.ViewLoaded += (sender, e) => Assert.True(++loads < 10, "Views are loaded again without end");
            new Link2QuotesPlugin().OnLoad(actApp);
            return actApp;
        }

        private static CommandBarButton[] Buttons(ActApplication actApp, string barName)
        {
            // The bar indexer yields null for an unknown name, and Cast throws if any control is
            // not a button.
            return actApp.Explorer.CommandBarCollection[barName].ControlCollection.Cast<CommandBarButton>().ToArray();
        }

        // Mono runs the program found at the URL's path under the working directory: this puts one
        // there that leaves a mark, and returns the mark's path.
        private static string ServePage(string url)
        {
            // Collapsing the scheme's double slash leaves a relative path such as
            // https:/app.quotes-portal.example/... under the working directory.
            var page = Path.Combine(Directory.GetCurrentDirectory(), url.Replace("https://", "https:/"));
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            // $0 is the script's own path, so running it creates page + ".opened", the path
            // returned below.
            File.WriteAllText(page, "#!/bin/sh\ntouch \"$0.opened\"\n");
            // Waiting for chmod makes the script executable before any click runs it.
            Process.Start("chmod", "+x \"" + page + "\"").WaitForExit();
            // Removes a mark left by an earlier run so it cannot pass for this one.
            File.Delete(page + ".opened");
            return page + ".opened";
        }

        private static bool Opened(string mark)
        {
            // The page opens in another process, so this polls up to 50 times at 100 ms, about
            // five seconds, before giving up.
            for (var i = 0; i < 50 && !File.Exists(mark); i++)
            {
                Thread.Sleep(100);
            }

            return File.Exists(mark);
        }

        // Clicks, closing any dialog that comes up; returns whether one did.
        private static bool ClickShowsDialog(ActApplication actApp, CommandBarButton button)
        {
            var dialogShown = false;
            // A Forms timer ticks on the message loop, which a modal dialog keeps pumping, so
            // ticks fire while the click is blocked in the dialog; each tick closes every open
            // form, which lets the click return.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    dialogShown = true;
                    form.Close();
                }
            };
            timer.Start();
            actApp.Click(button);
            timer.Stop();
            return dialogShown;
        }

        // With nothing selected the bar's button shows a dialog; once a record is selected it opens pageUrl + its id.
        private static void ClickOpensPageOfSelectedElseAsks(string barName, string viewName, string pageUrl,
            Action<ApplicationState, Guid> select)
        {
            var actApp = LoadPlugin(new CommandBar(barName, CommandBarType.ToolBar, false));
            actApp.Logon();
            actApp.LoadView(viewName);
            var button = Buttons(actApp, barName)[0];

            // No record is selected yet, since ApplicationState starts with both properties null.
            Assert.True(ClickShowsDialog(actApp, button));

            var id = Guid.NewGuid();
            var mark = ServePage(pageUrl + id);
            select(actApp.ApplicationState, id);
            // This click has no closing timer, so a dialog here would block the test instead of
            // being dismissed.
            actApp.Click(button);
            Assert.True(Opened(mark));
        }

        [Fact]
        public void ContactDetailViewPutsCreateQuoteOnceOnTheContactToolbars()
        {
            // A second, custom bar with a French name; both bars must get the button.
            var actApp = LoadPlugin(new CommandBar(ContactBar, CommandBarType.ToolBar, false),
                new CommandBar("barre d'outils détails du contact", CommandBarType.ToolBar, true));
            // Before logon, a view load adds nothing.
            actApp.LoadView("Act.UI.IContactDetailView");
            Assert.Empty(Buttons(actApp, ContactBar));

            actApp.Logon();
            // Loading the view twice checks that the button is not added again.
            actApp.LoadView("Act.UI.IContactDetailView");
            actApp.LoadView("Act.UI.IContactDetailView");

            foreach (var bar in actApp.Explorer.CommandBarCollection)
            {
                var button = Assert.Single(Buttons(actApp, bar.Name));
                Assert.Equal("Create Quote", button.Text);
                Assert.Equal(CommandBarControl.ItemDisplayStyle.TextOnly, button.DisplayStyle);
            }
        }

        [Fact]
        public void CreateQuoteOpensThePageOfTheSelectedContactElseAsksForOne()
        {
            ClickOpensPageOfSelectedElseAsks(ContactBar, "Act.UI.IContactDetailView",
                "https://app.quotes-portal.example/Quotes/Quotes/CreateFromContact/",
                (state, id) => state.CurrentContact = new Contact(id));
        }

        [Fact]
        public void OpportunityViewsPutLink2QuotesOnceOnTheOpportunityToolbars()
        {
            const string frenchBar = "Barre d'outils des détails des opportunités";
            // Here the English bar is custom and the French one is not; both must get the button,
            // unlike the custom French bar and the French menu bar added below.
            var actApp = LoadPlugin(new CommandBar(OpportunityBar, CommandBarType.ToolBar, true),
                new CommandBar(frenchBar, CommandBarType.ToolBar, false));
            var customFrenchBar = new CommandBar(frenchBar, CommandBarType.ToolBar, true);
            var frenchMenu = new CommandBar(frenchBar, CommandBarType.MenuBar, false);
            actApp.Explorer.CommandBarCollection.AddRange(new[] { customFrenchBar, frenchMenu });
            actApp.Logon();

            actApp.LoadView("Act.UI.IOpportunityDetailView");
            // Switching to another view and back must still leave one button per bar.
            actApp.LoadView("Act.UI.IOpportunityView");
            actApp.LoadView("Act.UI.IOpportunityDetailView");

            foreach (var bar in actApp.Explorer.CommandBarCollection.Take(2))
            {
                var button = (CommandBarButton)Assert.Single(bar.ControlCollection);
                Assert.Equal("Link2Quotes", button.Text);
                Assert.Equal("Create a new quote", button.ToolTip);
            }

            Assert.Empty(customFrenchBar.ControlCollection);
            Assert.Empty(frenchMenu.ControlCollection);
        }

        [Fact]
        public void Link2QuotesOpensThePageOfTheSelectedOpportunityElseAsksForOne()
        {
            ClickOpensPageOfSelectedElseAsks(OpportunityBar, "Act.UI.IOpportunityDetailView",
                "https://app.quotes-portal.example/Quotes/ManageNexusQuote/",
                (state, id) => state.CurrentOpportunity = new Opportunity(id));
        }
    }
}
