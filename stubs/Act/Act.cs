// Stand-in for the host CRM's SDK, which can't be had here: only what the plug-in calls, written
// from its calls, plus what the host does to drive a plug-in (log on, load a view, select a
// record, click a button). It draws nothing; the toolbars are plain lists.
using System;
using System.Collections.Generic;
using System.Drawing;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using Act.UI.Core;

namespace Act.Framework.Contacts
{
    public class Contact
    {
        public Contact(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; }
    }
}

namespace Act.Framework.Opportunities
{
    public class Opportunity
    {
        public Opportunity(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; }
    }
}

namespace Act.UI
{
    public delegate void CommandHandler(string commandId);

    public interface IPlugin
    {
        void OnLoad(ActApplication actApp);
        void OnUnLoad();
    }

    public class ViewEventArgs : EventArgs
    {
    }

    // Setting CurrentContact or CurrentOpportunity is the user selecting one; null is none selected.
    public class ApplicationState
    {
        public Contact CurrentContact { get; set; }
        public Opportunity CurrentOpportunity { get; set; }
    }

    public class Explorer
    {
        public CommandBarCollection CommandBarCollection { get; } = new CommandBarCollection();
    }

    public class ActApplication
    {
        private readonly Dictionary<string, CommandHandler> _commands = new Dictionary<string, CommandHandler>();

        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;
        public event EventHandler<ViewEventArgs> ViewLoaded;

        public string CurrentViewName { get; private set; }
        public ApplicationState ApplicationState { get; } = new ApplicationState();
        public Explorer Explorer { get; } = new Explorer();

        public void RegisterCommand(string commandId, CommandHandler handler)
        {
            _commands[commandId] = handler;
        }

        public void RevokeCommand(string commandId)
        {
            _commands.Remove(commandId);
        }

        // Refreshing loads the current view again.
        public void RefreshLoadedViews()
        {
            LoadView(CurrentViewName);
        }

        public void Logon()
        {
            AfterLogon?.Invoke(this, EventArgs.Empty);
        }

        public void LoadView(string viewName)
        {
            CurrentViewName = viewName;
            ViewLoaded?.Invoke(this, new ViewEventArgs());
        }

        // A button runs its own click handler, else the command registered under its Command.
        public void Click(CommandBarButton button)
        {
            if (button.Click != null)
            {
                button.Click(button, EventArgs.Empty);
            }
            else
            {
                _commands[button.Command](button.Command);
            }
        }
    }
}

namespace Act.UI.Core
{
    public enum CommandBarType
    {
        ToolBar,
        MenuBar
    }

    public class CommandBar
    {
        public CommandBar(string name, CommandBarType type, bool customBar)
        {
            Name = name;
            Type = type;
            CustomBar = customBar;
        }

        public string Name { get; }
        public CommandBarType Type { get; }
        public bool CustomBar { get; }
        public ControlCollection ControlCollection { get; } = new ControlCollection();
    }

    public class CommandBarCollection : List<CommandBar>
    {
        public CommandBar this[string name] => Find(bar => bar.Name == name);
    }

    public class ControlCollection : List<CommandBarControl>
    {
        public CommandBarControl this[string command] => Find(control => control.Command == command);

        public bool Contains(string command)
        {
            return this[command] != null;
        }
    }

    public class CommandBarControl
    {
        public enum ItemDisplayStyle
        {
            TextOnly,
            ImageAndText
        }

        public CommandBarControl(string command)
        {
            Command = command;
        }

        public string Command { get; }
        public ControlCollection SubItems { get; } = new ControlCollection();

        public void RemoveSubItem(CommandBarControl item)
        {
            SubItems.Remove(item);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        // The last two arguments are passed null by every caller and are not used here.
        public CommandBarButton(string text, string toolTip, EventHandler click, string command, object unusedFirst,
            object unusedSecond) : base(command)
        {
            Text = text;
            ToolTip = toolTip;
            Click = click;
        }

        public string Text { get; set; }
        public string ToolTip { get; }
        public EventHandler Click { get; }
        public Icon Icon { get; set; }
        public ItemDisplayStyle DisplayStyle { get; set; }
        public bool IsVisible { get; set; }
    }
}
