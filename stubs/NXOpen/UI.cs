// Plain stand-in of the NXOpen UI and menu bar for running the add-in here; not the real host.
// The menu bar manager keeps the registered actions; a host fires one by name with Fire(actionName) and declares
// the buttons of its menu file with AddButton(buttonName).
using System;
using System.Collections.Generic;
using NXOpen.MenuBar;

namespace NXOpen
{
    public class UI
    {
        private static readonly UI theUI = new UI();

        public static UI GetUI() => theUI;

        public MenuBarManager MenuBarManager { get; } = new MenuBarManager();
    }
}

namespace NXOpen.MenuBar
{
    public class MenuButton
    {
        public enum AvailabilityStatus { Available, GreyedOut }

        public MenuButton(string name) { Name = name; }

        public string Name { get; }
        public AvailabilityStatus ButtonAvailability { get; set; }
    }

    public class MenuButtonEvent
    {
        internal MenuButtonEvent() { }
    }

    public class MenuBarManager
    {
        public enum CallbackStatus { Continue }

        private readonly Dictionary<string, Func<MenuButtonEvent, CallbackStatus>> actions = new Dictionary<string, Func<MenuButtonEvent, CallbackStatus>>();
        private readonly Dictionary<string, MenuButton> buttons = new Dictionary<string, MenuButton>();

        public List<string> Applications { get; } = new List<string>();
        public ICollection<string> ActionNames => actions.Keys;

        public void RegisterApplication(string name, Func<int> onEnter, Func<int> onExit, Func<int> onInitialize, bool option1, bool option2, bool option3)
        {
            Applications.Add(name);
        }

        public void AddMenuAction(string name, Func<MenuButtonEvent, CallbackStatus> action) => actions[name] = action;

        public MenuButton GetButtonFromName(string name) => buttons.TryGetValue(name, out var button) ? button : null;

        public MenuButton AddButton(string name) => buttons[name] = new MenuButton(name);

        public CallbackStatus Fire(string actionName)
        {
            if (!actions.TryGetValue(actionName, out var action)) throw new NXException("No menu action " + actionName);
            return action(new MenuButtonEvent());
        }
    }
}

namespace NXOpenUI
{
    public static class FormUtilities
    {
        public static IntPtr DefaultParentWindowHandle { get; set; }

        public static IntPtr GetDefaultParentWindowHandle() => DefaultParentWindowHandle;
    }
}
