/* Stands in for the host program that loads the plug-in: it does the host's part and no more. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using QuickAccess;
using TsDotNetLib;

namespace Example
{
    /// <summary>
    /// The host's side of the plug-in contract, shown in one window.
    /// </summary>
    public class Host : IQuickAccess
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "MUI_Transparencyeffect", "Transparency effects" },
            { "MUI_Transparencyeffect_Content1", "More color settings are in [Colors] of Windows Settings." }
        };

        public Window Window { get; } = new Window { Width = 360, Height = 160 };

        public Log Log { get; } = new Log(Path.Combine(Path.GetTempPath(), "Example.log"), "Example");

        public void SetPluginCustomUI(int pluginID, UIElement customUI)
        {
            Window.Content = customUI;
        }

        public string GetStringByKey(string key)
        {
            return _strings[key];
        }

        public void SendTrackEvent(string value, string category, string label)
        {
            Console.WriteLine(value + " " + category + " " + label);
        }

        /* Grey the window out while the plug-in works */
        public void StartLoadingAnimation(int pluginID)
        {
            Window.IsEnabled = false;
        }

        public void StopLoadingAnimation(int pluginID)
        {
            Window.IsEnabled = true;
        }
    }

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Host host = new Host();
            IPlugin plugin = new Transparencyeffect.Transparencyeffect();
            plugin.Initialize(host, 1);
            host.Window.Title = plugin.PluginName;
            host.Window.Closed += (sender, e) => plugin.Release();
            new Application().Run(host.Window);
        }
    }
}
