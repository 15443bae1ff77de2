/*
 * Adds a switch for the Windows transparency effect to a host panel and keeps it in step with the
 * per-user EnableTransparency value under the Personalize key. Initialize reads that value to set
 * the switch, and a click writes 1 or 0 back. It also starts a registry watcher on the Themes key
 * under HKEY_USERS, whose events re-read the value and move the switch to match. The host and
 * plugin ID stored in Initialize are used by every later host call, so Initialize must run first;
 * Release stops the watchers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Management;

using QuickAccess;
using TsDotNetLib;
using System.Windows.Controls;
using RegistryMonitor;
using System.Threading.Tasks;

namespace Transparencyeffect 
{
    public class Transparencyeffect : IPlugin
    {
        private IQuickAccess _host;
        private int _pluginID;
        private string _pluginName;
        private string _pluginDescription;
        private Log _log;

        private ToggleSwitchButton _radioBtn;
        private RegistryKeyChange keychange;
        private RegistryKeyChange keychange_win32;
        private RegistryValueChange valuechange_win32;

        /// <summary>
        /// Used in InitializeREG to pick the HKEY_USERS subkey whose hive contains this path.
        /// </summary>
        private string uwp_keypath = "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\CapabilityAccessManager\\\\ConsentStore\\\\webcam\\\\NonPackaged"; /* The key to change */
        private string win32_keypath = "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Themes"; /* The key to change */

        /// <summary>
        /// Index 0 holds the webcam consent path and index 1 the Themes path; InitializeREG
        /// prefixes both with a user subkey name so they can be opened relative to HKEY_USERS.
        /// </summary>
        private string[] txbKeyPath;

        /* define log path */
        private const string LOG_REGISTRY_PATH = @"SOFTWARE\OEM\Quick Access\Log";
        /* define Quick Access path */
        private const string QA_REG_PATH = @"SOFTWARE\OEM\Quick Access";
        /* define Quick Access Features path */
        private const string QA_FEATURES_PATH = @"SOFTWARE\OEM\Metadata\Quick Access Features";
        private TransparencyeffectInformation information_border;

        /// <summary>
        /// Initialize plugin. 
        /// </summary>
        /// <param name="host">
        /// A <see cref="IQuickAccess"/>
        /// </param>
        /// <param name="pluginID">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Int32"/>
        /// </returns>
        public int Initialize(IQuickAccess host, int pluginID)
        {

            _host = host;
            _pluginID = pluginID;

            // Takes the text before the first comma of the assembly's full name, which is its
            // simple name; it serves as both the log value name and part of the log file name.
            string assemblyName = Assembly.GetExecutingAssembly().FullName.Split(',')[0];
            // Without this registry value, _log stays null, and the later Log.LogWrite calls
            // receive null.
            if (TsDotNetLib.Registry.ValueExistsLM(LOG_REGISTRY_PATH, assemblyName))/* Determine if log is enabled through registry items */
            {
                // One log file per Windows user, named "<user>_<assembly>.log" under ProgramData.
                string log_path = Environment.GetEnvironmentVariable("PROGRAMDATA") + @"\OEM\Quick Access\Log\" + Environment.UserName + "_" + assemblyName + ".log";
                _log = new Log(log_path, assemblyName); /* set log */
            }

            /* Start plugin */
            /* Customize UI */
            information_border = new TransparencyeffectInformation();
            /* Toggle Button: shows the stored setting, a click writes it */
            _radioBtn = information_border.radioBtn;
            // Any stored value other than 1 shows the switch as off.
            _radioBtn.IsChecked = Convert.ToInt32(TsDotNetLib.Registry.CheckU(TsDotNetLib.Registry.user_sid, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "EnableTransparency")) == 1;
            // The handler is attached after IsChecked is set from the registry, so setting the
            // initial state here does not run the click handler.
            _radioBtn.RadioChanged += radioBtn_RadioChanged;
            _host.SetPluginCustomUI(_pluginID, information_border);

            #region Hyperlink

            // The localized text must contain '[' before ']'; if either is missing, the Substring
            // calls below throw and Initialize does not finish.
            string str_first = _host.GetStringByKey("MUI_Transparencyeffect_Content1");
            int firstLeftBracketIndex = str_first.IndexOf('[');
            int firstRightBracketIndex = str_first.IndexOf(']');

            // The brackets stay in the visible text: for "Open [Settings] now", '[' is at 5 and
            // ']' at 14, giving "Open [", the link word Substring(6, 8) = "Settings", and "] now".
            var str_first_forward = new Run(str_first.Substring(0, firstLeftBracketIndex + 1));
            var word = new Run(str_first.Substring(firstLeftBracketIndex + 1, firstRightBracketIndex - firstLeftBracketIndex - 1));
            var str_first_backward = new Run(str_first.Substring(firstRightBracketIndex));

            var hyperlink = new Hyperlink(word)
            {
                NavigateUri = new Uri("ms-settings:colors") /* 開啟導覽窗 */
            };
            // A Hyperlink inside a TextBlock does not navigate by itself, so the handler must open
            // the URI.
            hyperlink.RequestNavigate += RequestNavigateHandler;

            information_border.textblock_transparencyeffect.Inlines.Clear(); // 清除之前的内容
            information_border.textblock_transparencyeffect.Inlines.Add(str_first_forward);
            information_border.textblock_transparencyeffect.Inlines.Add(hyperlink);
            information_border.textblock_transparencyeffect.Inlines.Add(str_first_backward);

            #endregion Hyperlink

            /* Watch the registry, so the switch follows a change made elsewhere */
            txbKeyPath = new string[] { uwp_keypath, win32_keypath };
            // Builds the watched paths and starts the key watcher.
            GetRegistryKey();
            return 0;
        }

        private void RequestNavigateHandler(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Hands the link's URI, here ms-settings:colors, to Process.Start so Windows can open
            // that settings page.
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Release resources.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int32"/>
        /// </returns>
        public int Release()
        {
            // Stops the watchers started in GetRegistryKey.
            if (keychange_win32 != null)
                keychange_win32.Stop();
            // Both watchers are checked for null because either may not have been created.
            if (valuechange_win32 != null)
                valuechange_win32.Stop();
            return 0;
        }

        /// <summary>
        /// Function is deprecated
        /// </summary>
        public void ProcessMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
        }

        /* Toggle Button */
        private async void radioBtn_RadioChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var rslt = true;

                // The sender is cast directly, so this handler expects to be attached only to a
                // ToggleSwitchButton.
                var toggleSwitch = (ToggleSwitchButton)sender;

                string value = toggleSwitch.IsChecked ? "On" : "Off";
                // Reports the new state to the host as "On" or "Off" before the value is written.
                _host.SendTrackEvent(value, "FunctionControl", "Transparencyeffect");


                _host.StartLoadingAnimation(_pluginID);

                // Sleeps 100 ms on a pool thread so the loading animation stays visible for that
                // time without blocking the UI thread.
                rslt = await Task<bool>.Run(() => {
                    Thread.Sleep(100); /* greyout 0.1 sec */
                    return rslt;
                });

                // IsChecked is read after the await, so the value written is the switch state at
                // the end of the delay.
                if (toggleSwitch.IsChecked)      //啟用
                {
                    // Transparency effect setting
                    TsDotNetLib.Registry.SetValueUDword(TsDotNetLib.Registry.user_sid, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "EnableTransparency", 1);
                }
                else      //停用
                {
                    // Transparency effect setting
                    TsDotNetLib.Registry.SetValueUDword(TsDotNetLib.Registry.user_sid, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "EnableTransparency", 0);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; an exception left unhandled in an
                // async void method would reach the dispatcher.
                Log.LogWrite(_host.Log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
            finally
            {
                // The loading animation stops whether or not the write succeeded.
                _host.StopLoadingAnimation(_pluginID);
            }
            return;
        }

        /// <summary>
        /// Plugin name.
        /// </summary>
        public string PluginName { get { _pluginName = _host.GetStringByKey("MUI_Transparencyeffect"); return (_pluginName); } set { _pluginName = value; } }
        /// <summary>
        /// Plugin description.
        /// </summary>
        public string PluginDescription { get { _pluginDescription = String.Empty; return (_pluginDescription); } set { _pluginDescription = value; } }
        /// <summary>
        /// True if the plugin can notify user.
        /// </summary>
        public bool CanNotify { get { return (false); } }
        /// <summary>
        /// Enable/disable notification.
        /// </summary>
        public bool NotificationEnabled { get { return (false); } set { ; } }


        /// <summary>
        /// InitializeREG must run first, because the Themes path is read from txbKeyPath only after
        /// the user prefix has been added.
        /// </summary>
        public void GetRegistryKey()
        {
            InitializeREG();
            // After InitializeREG, this is "<user subkey>" + separator + the original Themes path,
            // or the unchanged path if no user hive matched.
            win32_keypath = txbKeyPath[1];
            List<string> keyvalue = new List<string>();
            keyvalue.Add(win32_keypath);
            // Only this single-path list is passed to a watcher.
            keyChange_win32(keyvalue);
            
            
            uwp_keypath = txbKeyPath[0];
            List<string> keyvalue2 = new List<string>();
            keyvalue2.Add(uwp_keypath);
            
        }


        private void InitializeREG()
        {
            try
            {
                
                // Stops any earlier watcher, since keyChange_win32 replaces the field and would
                // otherwise leave the old one running.
                if (keychange_win32 != null)
                    keychange_win32.Stop();
                // Returns early with txbKeyPath unprefixed when the current user hive has no
                // subkeys.
                if (Microsoft.Win32.Registry.CurrentUser.SubKeyCount == 0)
                    return;

                // Every loaded user hive appears as a subkey name here, for example a SID.
                string[] subKeyes = Microsoft.Win32.Registry.Users.GetSubKeyNames();

                for (int i = 0; i < subKeyes.Length; i++)
                {
                    //Avoid exception,surround with try catch in case of exception thrown if key not found.
                    RegistryKey registryKey = Microsoft.Win32.Registry.Users.OpenSubKey(subKeyes[i] + "\\\\" + txbKeyPath[0]);

                    if (registryKey != null)
                    {
                        for (int j = 0; j < txbKeyPath.Length; j++)
                        {
                            // All entries get the same prefix, so both paths point into the same
                            // user's hive.
                            txbKeyPath[j] = subKeyes[i] + "\\\\" + txbKeyPath[j];
                        }
                        registryKey.Close();
                        // The first hive that holds the webcam path wins, and the search stops.
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString()); //save log
            }
        }

        public void keyChange_win32(List<string> keypath)
        {
            try
            {
                // The watcher treats each path in the list as relative to the HKEY_USERS hive.
                keychange_win32 = new RegistryKeyChange("HKEY_USERS", keypath);
                // The handler is attached before Start, so a change made right after starting is
                // still reported.
                keychange_win32.RegistryKeyChanged += new EventHandler<RegistryKeyChangedEventArgs>(keychange_RegistryKeyChanged_win32);
                keychange_win32.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString()); //save log
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString()); //save log
            }
        }

        /// <summary>
        /// Same pattern as keyChange_win32, except that it watches the named values under a single
        /// key.
        /// </summary>
        public void valueChange_win32(string keypath, List<string> keyvalue)
        {
            try
            {
                valuechange_win32 = new RegistryValueChange("HKEY_USERS", keypath, keyvalue);
                valuechange_win32.RegistryValueChanged += new EventHandler<RegistryValueChangedEventArgs>(valuechange_RegistryValueChanged_win32);
                valuechange_win32.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString()); //save log
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString()); //save log
            }
        }

        public void valuechange_RegistryValueChanged_win32(object sender, RegistryValueChangedEventArgs e)
        {
            try
            {
                string message = String.Format("RegistryValueChangeEvent detected at {0} Event data: Hive: {1} KeyPath: {2} ValueName: {3}",
                    DateTime.FromFileTime(e.RegistryValueChangeData.TIME_CREATED), e.RegistryValueChangeData.Hive, e.RegistryValueChangeData.KeyPath, e.RegistryValueChangeData.ValueName);

                // Starts at 0, so if the read below fails the switch is shown as off.
                int enableTransparency_value = 0;

                try
                {
                    // Reads the value again instead of using the event data, so the switch shows
                    // the current stored setting whatever path or value caused the event.
                    enableTransparency_value = Convert.ToInt32(TsDotNetLib.Registry.CheckU(TsDotNetLib.Registry.user_sid, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "EnableTransparency"));
                }
                catch (Exception ex)
                {
                    Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString()); //save log
                }
                
               
                // A WPF control may only be changed on its dispatcher thread: set the switch
                // directly when already on that thread, otherwise queue the change with
                // BeginInvoke.
                if (_radioBtn.Dispatcher.CheckAccess())
                {
                    if (enableTransparency_value == 1)      //啟用
                        _radioBtn.IsChecked = true;
                    else      //停用
                        _radioBtn.IsChecked = false;
                }
                else
                {
                    _radioBtn.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (enableTransparency_value == 1)      //啟用
                            _radioBtn.IsChecked = true;
                        else      //停用
                            _radioBtn.IsChecked = false;
                    }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString()); //save log
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString()); //save log
            }
        }
        /// <summary>
        /// Handles key change events from keyChange_win32 in the same way as the value handler: it
        /// re-reads EnableTransparency and moves the switch on the UI thread.
        /// </summary>
        public void keychange_RegistryKeyChanged_win32(object sender, RegistryKeyChangedEventArgs e)
        {
            try
            {
                string message = String.Format("RegistryKeyChangeEvent detected at {0} Event data: Hive: {1} KeyPath: {2}",
                    DateTime.FromFileTime(e.RegistryKeyChangeData.TIME_CREATED), e.RegistryKeyChangeData.Hive, e.RegistryKeyChangeData.KeyPath);

                int enableTransparency_value = 0;

                try
                {
                    // A failed read is logged and leaves the value at 0.
                    enableTransparency_value = Convert.ToInt32(TsDotNetLib.Registry.CheckU(TsDotNetLib.Registry.user_sid, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "EnableTransparency"));
                }
                catch (Exception ex)
                {
                    Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString()); //save log
                }


                if (_radioBtn.Dispatcher.CheckAccess())
                {
                    if (enableTransparency_value == 1)      //啟用
                        _radioBtn.IsChecked = true;
                    else      //停用
                        _radioBtn.IsChecked = false;
                }
                else
                {
                    // BeginInvoke does not wait, so the switch updates after this handler has
                    // returned.
                    _radioBtn.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (enableTransparency_value == 1)      //啟用
                            _radioBtn.IsChecked = true;
                        else      //停用
                            _radioBtn.IsChecked = false;
                    }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString()); //save log
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString()); //save log
            }
        }
    }
}
