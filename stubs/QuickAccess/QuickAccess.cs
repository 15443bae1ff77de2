/* Plain stand-in for the host program's plug-in contract: the host program itself is not rebuilt. */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuickAccess
{
    /// <summary>
    /// What the host calls on a plug-in.
    /// </summary>
    public interface IPlugin
    {
        int Initialize(IQuickAccess host, int pluginID);
        int Release();
        void ProcessMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
        string PluginName { get; set; }
        string PluginDescription { get; set; }
        bool CanNotify { get; }
        bool NotificationEnabled { get; set; }
    }

    /// <summary>
    /// What a plug-in calls on its host.
    /// </summary>
    public interface IQuickAccess
    {
        void SetPluginCustomUI(int pluginID, UIElement customUI);
        string GetStringByKey(string key);
        void SendTrackEvent(string value, string category, string label);
        void StartLoadingAnimation(int pluginID);
        void StopLoadingAnimation(int pluginID);
        TsDotNetLib.Log Log { get; }
    }

    /// <summary>
    /// A switch that shows whether it is on. A click flips it and raises RadioChanged; setting
    /// IsChecked from code only changes what it shows.
    /// </summary>
    public class ToggleSwitchButton : Button
    {
        private bool _isChecked;

        public event RoutedEventHandler RadioChanged;

        public ToggleSwitchButton()
        {
            IsChecked = false;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; Content = value ? "On" : "Off"; }
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsChecked = !IsChecked;
            if (RadioChanged != null)
                RadioChanged(this, new RoutedEventArgs());
        }
    }
}
