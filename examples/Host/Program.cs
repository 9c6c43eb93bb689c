// Example host: plays the host CRM's part for the plug-in, through the SDK stand-in in stubs/Act.
// Usage: Host.exe [CONTACT_GUID [OPPORTUNITY_GUID]]; an ID not given leaves nothing selected.
using System;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using Act.UI;
using Act.UI.Core;
using Lanteno.Link2QuotesActPlugin;

namespace Host
{
    internal static class Program
    {
        /// <summary>
        /// Runs a contact step, then an opportunity step, each as load view, print bars, select,
        /// click. Both bars are added before the plug-in loads, and logon comes before any view
        /// loads.
        /// </summary>
        private static void Main(string[] args)
        {
            var actApp = new ActApplication();
            actApp.Explorer.CommandBarCollection.Add(new CommandBar("Contact Detail Toolbar", CommandBarType.ToolBar, false));
            actApp.Explorer.CommandBarCollection.Add(new CommandBar("Opportunity Detail Toolbar", CommandBarType.ToolBar, false));
            new Link2QuotesPlugin().OnLoad(actApp);
            actApp.Logon();

            actApp.LoadView("Act.UI.IContactDetailView");
            PrintToolbars(actApp);
            // With no argument the contact is null, the none-selected case; a string that is not a
            // GUID makes new Guid throw FormatException outside any try, ending the run.
            actApp.ApplicationState.CurrentContact = args.Length > 0 ? new Contact(new Guid(args[0])) : null;
            Click(actApp, "Contact Detail Toolbar", "L2Q_Contact_Quote");

            actApp.LoadView("Act.UI.IOpportunityDetailView");
            PrintToolbars(actApp);
            // The opportunity needs a second argument, so with one ID given a contact is selected
            // but no opportunity.
            actApp.ApplicationState.CurrentOpportunity = args.Length > 1 ? new Opportunity(new Guid(args[1])) : null;
            Click(actApp, "Opportunity Detail Toolbar", "L2Q_Opportunity_Quote");
        }

        private static void PrintToolbars(ActApplication actApp)
        {
            Console.WriteLine("View: " + actApp.CurrentViewName);
            foreach (var bar in actApp.Explorer.CommandBarCollection)
            {
                Console.WriteLine("  " + bar.Name + ":");
                // The typed foreach casts each control, so a control that is not a
                // CommandBarButton would throw InvalidCastException.
                foreach (CommandBarButton button in bar.ControlCollection)
                {
                    Console.WriteLine($"    [{button.Text}] tooltip \"{button.ToolTip}\", command {button.Command}");
                }
            }
        }

        private static void Click(ActApplication actApp, string barName, string command)
        {
            // The lookup sits outside the try, so only exceptions from the click itself are caught
            // and printed; after a failed contact click the host still reaches the opportunity
            // step.
            var button = (CommandBarButton)actApp.Explorer.CommandBarCollection[barName].ControlCollection[command];
            Console.WriteLine("Click: " + button.Text);
            try
            {
                actApp.Click(button);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Click failed: {ex.GetType().Name}: {ex.Message}");
            }
        }
    }
}
