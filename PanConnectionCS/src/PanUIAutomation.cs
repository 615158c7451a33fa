/*
 * Connects or disconnects a named device by driving the Explorer Devices and Printers window
 * through UI Automation. Run stores the timeouts, runs RunSequence, and afterwards closes every
 * such window, whether the sequence returned or threw. The sequence opens the window, enlarges it,
 * expands collapsed groups, selects the device and presses the connect/disconnect button. If a
 * menu then appears, its first item is invoked, with a Down-Enter key fallback, and the Explorer
 * process's pop-ups are closed. Waits go through Repeat, and failures leave as
 * PanAutomationException with an RC code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Automation.Text;

namespace PanConnectionCS
{
    class PanUIAutomation
    {
        private const string DEVICES_AND_PRINTERS_WINDOW_CLASS_NAME = "CabinetWClass";
        private const string SETTINGS_WINDOW_CLASS_NAME             = "ApplicationFrameWindow";
        /// <summary>
        /// Class name matched against top-level windows to detect the menu that follows the button
        /// press.
        /// </summary>
        private const string MENU_CLASS_NAME                        = "#32768";

        private const string SETTINGS_WINDOW_NAME       = "Settings";
        private const string DEVICES_WINDOW_NAME        = "Devices";

        private const string DISCONNECT_FROM_DEVICE_NETWORK_BUTTON_NAME     = "Disconnect from device network";
        private const string CONNECT_FROM_DEVICE_NETWORK_BUTTON_NAME        = "Connect using";
        
        private const string BUTTON_AUTOMATION_ID                   = "EntityItemButton";
        private const string CONNECT_DISCONNECT_BUTTON_AUTOMATION_ID = "{2AEAF233-E041-11DD-B847-AE2D00021148}";
        private const string MORE_DEVICES_AND_PRINTER_SETTINGS_AUTOMATION_ID =
                                "SystemSettings_XLinks_CPL_DevicesAndPrinters_Link_ButtonEntityItem";

        private const string DEVICES_AND_PRINTERS_CLSID = "::{A8A91A66-3A7D-4424-8D24-04E180695C7A}";
        private const string CONTROL_PANEL_CLSID        = "::{26EE0668-A00A-44D7-9371-BEB064C98683}";
        private const string CONTROL_PANEL_HARDWARE_AND_SOUND_PAGE = "2";
        private const string BACKSLASH_SEPARATOR        = "\\";
        /// <summary>
        /// Shell path handed to explorer.exe after a "shell:" prefix: the Control Panel CLSID, page
        /// "2" and the Devices and Printers CLSID, joined by backslashes. The same path also gives
        /// the window title below.
        /// </summary>
        private const string DEVICES_AND_PRINTERS_PATH  = CONTROL_PANEL_CLSID  + BACKSLASH_SEPARATOR
                                                        + CONTROL_PANEL_HARDWARE_AND_SOUND_PAGE + BACKSLASH_SEPARATOR
                                                        + DEVICES_AND_PRINTERS_CLSID;
        /// <summary>
        /// The Devices and Printers window's title in the system's language. Other folder windows
        /// share its class name, so only the title tells it apart from them.
        /// </summary>
        private static readonly string DEVICES_AND_PRINTERS_WINDOW_NAME = Window.GetShellFolderName(DEVICES_AND_PRINTERS_PATH);

        /// <summary>
        /// Class names searched for when closing pop-ups owned by the Explorer process.
        /// </summary>
        private static readonly String[] POP_UP_MSG_CLASS_NAMES = { "#32770", "#32769" };
        private const  string            BUTTON_IDENTIFIER      = "Button";
        
        /// <summary>
        /// Both limits apply together: a window under either one is resized to exactly 1000 by
        /// 1000.
        /// </summary>
        private const int DEVICES_AND_PRINTERS_WINDOW_MIN_WIDTH_PIXELS = 1000;
        private const int DEVICES_AND_PRINTERS_WINDOW_MIN_HEIGHT_PIXELS = 1000;

        private const string CONNECT_BUTTON_HOTKEY = "{DOWN}{ENTER}";

        /// <summary>
        /// Default gap between polls in Repeat and between window closes.
        /// </summary>
        public const int AUTOMATION_RETRY_DELAY_MS = 10;
        /// <summary>
        /// CloseAllDevicesAndPrintersWindows allows up to this count plus one close attempts,
        /// because its loop test uses &lt;=.
        /// </summary>
        public const int CLOSE_WINDOW_MAX_RETRIES = 100;
        public const int MAX_NUMBER_OF_POPUP_MESSAGES_TO_CLOSE = 4;
        /// <summary>
        /// With every search timing out, SelectDevice lasts about ten DEFAULT_AUTOMATION_TIMEOUT_MS
        /// waits, plus scrolls, before it throws.
        /// </summary>
        private const int SELECT_DEVICE_MAX_ATTEMPTS = 10;

        /// <summary>
        /// Set by Run and read by every wait below, so Run must be called before any of those
        /// methods.
        /// </summary>
        static Timeout Timeouts;
        public static RC Run(Settings settings, Timeout timeouts)
        {
            Timeouts = timeouts;
            try
            {
                return RunSequence(settings);
            }
            finally
            {
                // Runs on success and on any exception, so Run leaves no matching window open.
                CloseAllDevicesAndPrintersWindows();
            }
        }

        private static RC RunSequence(Settings settings)
        {
            // Windows left from an earlier run are closed first, because FindExplorerWindow takes
            // the first window with this class name and title and could attach to a stale one.
            CloseAllDevicesAndPrintersWindows();
            // The handle and process id kept here are used later for the key fallback and the
            // pop-up search.
            WindowInfo window = OpenDevicesAndPrintersWindow(DEVICES_AND_PRINTERS_PATH);
            EnsureMinimumWindowSize(window.Handle);
            AutomationElement explorerWindow = FindExplorerWindow();
            ExpandDevicesGroupControl(explorerWindow);
            SelectDevice(explorerWindow, settings.DeviceName);
            AutomationElement connectButton = FindConnectOrDisconnectButton(explorerWindow);
            InvokeConnectOrDisconnectButton(connectButton);
            AutomationElement contextMenu = FindContextMenu();
            // A menu here means the button offered a way to connect. No menu within
            // DEFAULT_AUTOMATION_TIMEOUT_MS is taken as a finished disconnect.
            if (null == contextMenu)
            {
                return RC.SUCCESS_DEVICE_DISCONNECTED;
            }
            AutomationElement contextMenuItem = FindContextMenuItem(contextMenu);
            // Any failure of the menu invoke switches to sending Down and Enter to the Explorer
            // window.
            try
            {
                InvokeConnectToPanContextMenuItem(contextMenuItem);
            }
            catch (System.Exception)
            {
                Logger.Log("InvokeConnectToPanContextMenuItem failed, instead send hotkey ({DOWN}{ENTER})");
                SendConnectHotkey(window.Handle);
            }
            // Throws if pop-ups remain, so SUCCESS_DEVICE_CONNECTED is returned only after none is
            // found.
            CloseAllPopupMessages(window.ProcessId);
            return RC.SUCCESS_DEVICE_CONNECTED;
        }

        public delegate T RepeatActionMethod<T>();
        public delegate bool RepeatSuccessConditionMethod<T>(T element);

        /// <summary>
        /// Polls getElement until elementFound accepts the value or timeoutMs has passed, and
        /// returns the last value either way, so callers must test it. The first call happens even
        /// with a zero timeout. The clock is checked before each later call, and each later call is
        /// followed by a sleep of retryDelayMs. Example: timeoutMs 100 with the default 10 ms delay
        /// gives about ten calls, fewer if each search itself takes time.
        /// </summary>
        private static T Repeat<T>(RepeatActionMethod<T> getElement, RepeatSuccessConditionMethod<T> elementFound, int timeoutMs, int retryDelayMs = AUTOMATION_RETRY_DELAY_MS)
        {
            var time = new Stopwatch();
            time.Start();

            T element = getElement();
            while (!elementFound(element) && time.Elapsed.TotalMilliseconds < timeoutMs)
            {
                element = getElement();
                Utilities.SleepNoLog(retryDelayMs);
            }

            time.Stop();
            return element;
        }

        /// <summary>
        /// Searches only the desktop's direct children, matching class and title together. Throws
        /// ERROR_CANT_FIND_DEVICES_AND_PRINTERS_WINDOW when the wait runs out.
        /// </summary>
        private static AutomationElement FindExplorerWindow()
        {
            Condition findDevicesAndPrintersWindow = new AndCondition(
                new PropertyCondition(AutomationElement.ClassNameProperty, DEVICES_AND_PRINTERS_WINDOW_CLASS_NAME),
                new PropertyCondition(AutomationElement.NameProperty, DEVICES_AND_PRINTERS_WINDOW_NAME));

            Logger.Log("find explorer window");
            var window = Repeat(()
                        => AutomationElement.RootElement.FindFirst(TreeScope.Children, findDevicesAndPrintersWindow),
                    e => e != null,
                    Timeouts.DEVICES_AND_PRINTERS_WINDOW_SHOWN_TIMEOUT_MS);
            if (null == window)
            {
                Logger.Log("explorer window not found");
                throw new PanAutomationException(RC.ERROR_CANT_FIND_DEVICES_AND_PRINTERS_WINDOW);
            }
            Logger.Log("explorer window found");
            return window;
        }

        /// <summary>
        /// Closes matching windows one at a time until none is found or 101 passes are spent. It
        /// never throws when windows remain, so callers get no sign of a window that would not
        /// close.
        /// </summary>
        public static void CloseAllDevicesAndPrintersWindows()
        {
            int retry = 0;
            while (Window.Exists(DEVICES_AND_PRINTERS_WINDOW_CLASS_NAME, DEVICES_AND_PRINTERS_WINDOW_NAME)
                && retry <= CLOSE_WINDOW_MAX_RETRIES)
            {
                IntPtr window = Window.Find(DEVICES_AND_PRINTERS_WINDOW_CLASS_NAME, DEVICES_AND_PRINTERS_WINDOW_NAME);
                Window.Close(window);
                Utilities.SleepNoLog(AUTOMATION_RETRY_DELAY_MS);
                retry++;
            }
        }

        /// <summary>
        /// Waits first, then closes one pop-up per pass, handling at most
        /// MAX_NUMBER_OF_POPUP_MESSAGES_TO_CLOSE. If the cap is reached, it waits once more and
        /// throws only when a pop-up is still open.
        /// </summary>
        private static void CloseAllPopupMessages(uint processId)
        {
            Logger.Log("Started CloseAllPopupMessages");
            // Indents the nested log lines by two spaces; the matching decrease follows the loop.
            Logger.indentation += 2;
            bool pop_up_message_found = true;
            int count = 0;
            while (pop_up_message_found && count < MAX_NUMBER_OF_POPUP_MESSAGES_TO_CLOSE)
            {
                // Each pass sleeps WAIT_FOR_POPUP_MESSAGE_TIMEOUT_MS before looking, which gives a
                // pop-up time to appear.
                Utilities.Sleep(Timeouts.WAIT_FOR_POPUP_MESSAGE_TIMEOUT_MS);
                if (ClosePopupMessage(processId, POP_UP_MSG_CLASS_NAMES.ToList()))
                {
                    // count grows only when a click is sent. After four clicks the loop exits with
                    // pop_up_message_found still true, and the check below decides.
                    count++;
                }
                else
                {
                    pop_up_message_found = false;
                }
            }
            
            Logger.indentation -= 2;
            Logger.Log("Finished CloseAllPopupMessages");
            if (pop_up_message_found)
            {
                // Final check after one more wait: only a pop-up still found now leads to the
                // throw.
                Utilities.Sleep(Timeouts.WAIT_FOR_POPUP_MESSAGE_TIMEOUT_MS);
                pop_up_message_found = Window.FindFirstWindowByProcessID(processId, POP_UP_MSG_CLASS_NAMES.ToList()) != IntPtr.Zero;
            }
            if (pop_up_message_found)
            {
                throw new PanAutomationException(RC.ERROR_COULD_NOT_CLOSE_ALL_POPUP_MESSAGES);
            }
        }

        /// <summary>
        /// Handles one pop-up. It finds the first window of processId whose class is in classNames,
        /// logs its handle, title and text, and clicks a button in it. A true result means a click
        /// was sent, not that the window closed; a window still open is found again on the next
        /// pass.
        /// </summary>
        public static bool ClosePopupMessage(uint processId, List<string> classNames)
        {
            Logger.Log("Started ClosePopupMessage");
            IntPtr handle = Window.FindFirstWindowByProcessID(processId, classNames);
            if (handle == IntPtr.Zero)
            {
                Logger.Log("no popup messages found");
                return false;
            }

            Logger.Log("Close popup message");
            Logger.Log($"  handle = {handle}");
            Logger.Log("  title = \"" + Window.GetTitle(handle) + "\"");
            Logger.Log("  text = \"" + Window.GetText(handle) + "\"");

            Window.ClickButton(handle, BUTTON_IDENTIFIER);
            return true;
        }

        /// <summary>
        /// Window handle and the id of the process that owns it, as returned by the open methods.
        /// </summary>
        class WindowInfo
        {
            public uint ProcessId = 0;
            public IntPtr Handle = IntPtr.Zero;
        }

        private static WindowInfo OpenDevicesAndPrintersWindow(string CLSIDKey)
        {
            // The started process is only logged and disposed. The window is then found by class
            // and title, not through this process.
            Process process = Process.Start("explorer.exe", "shell:" + CLSIDKey);
            Logger.Log("Explorer process id =  " + process.Id.ToString());
            process.Dispose();
            // A zero handle after DEVICES_AND_PRINTERS_WINDOW_SHOWN_TIMEOUT_MS means the window
            // never showed.
            IntPtr windowHandle = Window.WaitForWindow(DEVICES_AND_PRINTERS_WINDOW_CLASS_NAME, Timeouts.DEVICES_AND_PRINTERS_WINDOW_SHOWN_TIMEOUT_MS, DEVICES_AND_PRINTERS_WINDOW_NAME);
            if (IntPtr.Zero == windowHandle)
            {
                throw new PanAutomationException(RC.ERROR_DEVICES_AND_PRINTERS_NOT_OPENED);
            }
            // The process id is kept for the later pop-up search by process.
            uint processId = 0;
            WinAPI.GetWindowThreadProcessId(windowHandle, out processId);
            return new WindowInfo() { Handle = windowHandle, ProcessId = processId };
        }

        private static void EnsureMinimumWindowSize(IntPtr winHandle)
        {
            // Only the width and height change; the left and top from GetPos are kept. Example:
            // 1200 by 800 fails the height test and becomes 1000 by 1000, so the width shrinks.
            System.Drawing.Rectangle screenRect = Window.GetPos(winHandle);
            if (screenRect.Width < DEVICES_AND_PRINTERS_WINDOW_MIN_WIDTH_PIXELS || screenRect.Height < DEVICES_AND_PRINTERS_WINDOW_MIN_HEIGHT_PIXELS) {
                screenRect.Width = DEVICES_AND_PRINTERS_WINDOW_MIN_WIDTH_PIXELS;
                screenRect.Height = DEVICES_AND_PRINTERS_WINDOW_MIN_HEIGHT_PIXELS;
                Window.Move(winHandle, screenRect);
                Logger.Log("moved window to " + screenRect.ToString());
            }
        }

        private static void ExpandDevicesGroupControl(AutomationElement window)
        {
            var props = new[]
                {
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Group),
				    new PropertyCondition (AutomationElement.IsExpandCollapsePatternAvailableProperty, true)
                };

            // Waits until at least one group that supports expand/collapse exists. An empty
            // collection after the timeout throws ERROR_CANT_EXPAND_DEVICE_GROUP.
            AutomationElementCollection 
                expandCollapsableGroupControls =
                    Repeat(()=> window.FindAll(TreeScope.Descendants, new AndCondition(props)),
                    e=>e.Count > 0, 
                    Timeouts.DEVICES_AND_PRINTERS_WINDOW_SHOWN_TIMEOUT_MS);
            

            if(expandCollapsableGroupControls.Count == 0){
                throw new PanAutomationException(RC.ERROR_CANT_EXPAND_DEVICE_GROUP);
            }

            try
            {
                // Expands only the first collapsed group, then searches again from scratch through
                // recursion, because expanding can change the tree. Recursion ends when a search
                // finds no collapsed group. Example: three collapsed groups lead to three nested
                // calls, and the fourth call returns without expanding.
                foreach (AutomationElement groupControl in expandCollapsableGroupControls)
                {
                    object pattern = groupControl.GetCurrentPattern(ExpandCollapsePattern.Pattern);
                    ExpandCollapsePattern ecPattern = pattern as ExpandCollapsePattern;
                    if (ecPattern.Current.ExpandCollapseState == ExpandCollapseState.Collapsed)
                    {
                        String groupControlName = groupControl.GetCurrentPropertyValue(AutomationElement.NameProperty) as String;
                        Logger.Log("Expanding group control " + groupControlName);

                        ecPattern.Expand();
                        ExpandDevicesGroupControl(window);
                        return;
                    }
                }
            }
            catch
            {
                // Any failure in the loop, including an error thrown by a nested call, is reported
                // as ERROR_CANT_EXPAND_DEVICE_GROUP.
                throw new PanAutomationException(RC.ERROR_CANT_EXPAND_DEVICE_GROUP);
            }
        }

        private static void SelectDevice(AutomationElement window, String deviceName)
        {

            // The element's name must equal deviceName exactly.
            PropertyCondition condition = new PropertyCondition(
                AutomationElement.NameProperty, deviceName);

            Logger.Log("try to select device item: " + deviceName);
            AutomationElement deviceElement = null;
            // Each attempt is a search, a select and a scroll.
            for (int i = 0; i < SELECT_DEVICE_MAX_ATTEMPTS; i++)
            {
                // If the wait ends with null, GetCurrentPattern throws. A missing item therefore
                // takes the same catch-and-scroll path as a failed select.
                deviceElement = Repeat<AutomationElement>(
                    () => window.FindFirst(TreeScope.Descendants, condition),
                    e => e != null,
                    Timeouts.DEFAULT_AUTOMATION_TIMEOUT_MS);
                try
                {
                    object pattern = deviceElement.GetCurrentPattern(SelectionItemPattern.Pattern);
                    ((SelectionItemPattern)pattern).Select();
                    Logger.Log("selected device item : " + deviceName);
                    return;
                }
                catch
                {
                    Utilities.Sleep(AUTOMATION_RETRY_DELAY_MS);
                }
                // The next search then runs against a list moved down by one large step.
                ScrollDown(window);
            }
            // Only the last attempt decides the error. A null element means the device was not
            // found; otherwise it was found but could not be selected.
            if (null == deviceElement)
            {
                Logger.Log("device item not found");
                throw new PanAutomationException(RC.ERROR_CANT_FIND_DEVICE);
            }
            Logger.Log("select device item failed");
            throw new PanAutomationException(RC.ERROR_CANT_SELECT_DEVICE);

        }
        /// <summary>
        /// Scrolls the first scrollable descendant by one large step. When there is none, or it
        /// can't scroll vertically, it only logs.
        /// </summary>
        private static void ScrollDown(AutomationElement window)
        {
            AutomationElement scrollableElement = window.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.IsScrollPatternAvailableProperty, true));

            if (scrollableElement != null)
            {
                ScrollPattern scrollPattern = scrollableElement.GetCurrentPattern(ScrollPattern.Pattern) as ScrollPattern;
                if (scrollPattern != null && scrollPattern.Current.VerticallyScrollable)
                {
                    scrollPattern.ScrollVertical(ScrollAmount.LargeIncrement);
                    Logger.Log("Scrolled down");
                }
                else
                {
                    Logger.Log("No vertical scroll available");
                }
            }
            else
            {
                Logger.Log("No scrollable element found");
            }
        }

        /// <summary>
        /// A null button from FindConnectOrDisconnectButton also ends up here: the failed call is
        /// caught and reported as ERROR_CANT_INVOKE_CONNECT_DISCONNECT.
        /// </summary>
        private static void InvokeConnectOrDisconnectButton(AutomationElement connectButton)
        {
            try
            {
                Logger.Log("press button");
                object pattern = connectButton.GetCurrentPattern(InvokePattern.Pattern);
                ((InvokePattern)pattern).Invoke();
                Logger.Log("press button finished");
            }
            catch
            {
                throw new PanAutomationException(RC.ERROR_CANT_INVOKE_CONNECT_DISCONNECT);
            }
        }

        /// <summary>
        /// Matches the button by its fixed automation id alone, so the same element is found
        /// whether it offers connect or disconnect. Returns null after
        /// FIND_CONNECT_DISCONNECT_BUTTON_TIMEOUT_MS without throwing.
        /// </summary>
        private static AutomationElement FindConnectOrDisconnectButton(AutomationElement window)
        {
            PropertyCondition findButton = new PropertyCondition(
                AutomationElement.AutomationIdProperty,
                CONNECT_DISCONNECT_BUTTON_AUTOMATION_ID);

            Logger.Log("find connect button");
            var connectButton = Repeat<AutomationElement>(
                                    () => window.FindFirst(TreeScope.Descendants, findButton),
                                    e => e != null,
                                    Timeouts.FIND_CONNECT_DISCONNECT_BUTTON_TIMEOUT_MS);

            return connectButton;
        }


        /// <summary>
        /// Starts control.exe and waits for any window of the frame class, with no title test.
        /// Returns that window's handle and the id of its owning process.
        /// </summary>
        private static WindowInfo OpenBluetoothAndDevicesWindow()
        {
            string SystemPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"control.exe");
            Process process = Process.Start(SystemPath, "/name Microsoft.DevicesAndPrinters");
            Logger.Log("Explorer process id =  " + process.Id.ToString());
            IntPtr windowHandle = Window.WaitForWindow(SETTINGS_WINDOW_CLASS_NAME, Timeouts.DEVICES_AND_PRINTERS_WINDOW_SHOWN_TIMEOUT_MS);
            if (IntPtr.Zero == windowHandle)
            {
                throw new PanAutomationException(RC.ERROR_DEVICES_AND_PRINTERS_SETTING_NOT_OPENED);
            }
            uint processId = 0;
            WinAPI.GetWindowThreadProcessId(windowHandle, out processId);
            return new WindowInfo() { Handle = windowHandle, ProcessId = processId };
        }

        /// <summary>
        /// Waits for a top-level window that has both the frame class and the title Settings.
        /// </summary>
        private static AutomationElement FindSettingsWindow()
        {
            PropertyCondition findSettingsWindow = new PropertyCondition(
                AutomationElement.ClassNameProperty,
                SETTINGS_WINDOW_CLASS_NAME);

            PropertyCondition findSettingsWindowName = new PropertyCondition(
                AutomationElement.NameProperty, SETTINGS_WINDOW_NAME);

            Condition findCondition = new AndCondition(findSettingsWindow, findSettingsWindowName);

            Logger.Log("Find Settings window");
            var window = Repeat(()
                        => AutomationElement.RootElement.FindFirst(TreeScope.Children, findCondition),
                    e => e != null,
                    Timeouts.DEVICES_AND_PRINTERS_WINDOW_SHOWN_TIMEOUT_MS);
            if (null == window)
            {
                Logger.Log("Settings - Bluetooth & devices window not found");
                throw new PanAutomationException(RC.ERROR_CANT_FIND_SETTINGS_WINDOW);
            }
            Logger.Log("Settings window found");
            return window;
        }

        /// <summary>
        /// Finds a descendant named Devices and invokes it. A missing element and a failed invoke
        /// are reported with different codes.
        /// </summary>
        private static void InvokeDevicesWindow(AutomationElement window)
        {
            PropertyCondition setDevicesCondition = new PropertyCondition(
                AutomationElement.NameProperty, DEVICES_WINDOW_NAME);

            Logger.Log("Select Devices item");
            var devicesButton = Repeat(()
                        => window.FindFirst(TreeScope.Descendants, setDevicesCondition),
                    e => e != null,
                    Timeouts.DEFAULT_AUTOMATION_TIMEOUT_MS);
            if (null == devicesButton)
            {
                Logger.Log("Settings - Devices window not found");
                throw new PanAutomationException(RC.ERROR_CANT_FIND_SETTINGS_WINDOW);
            }
            try
            {
                object pattern = devicesButton.GetCurrentPattern(InvokePattern.Pattern);
                ((InvokePattern)pattern).Invoke();
            }
            catch
            {
                throw new PanAutomationException(RC.ERROR_CANT_INVOKE_DEVICES);
            }
        }
        /// <summary>
        /// Two-step search: first the link container by its automation id, then a button inside it
        /// by BUTTON_AUTOMATION_ID. Each step has its own not-found code, while an invoke failure
        /// reuses ERROR_CANT_INVOKE_DEVICES.
        /// </summary>
        private static void InvokeMoreDevicesAndPrinterSettings(AutomationElement automationElement)
        {
            //Button which shows the More devices and printers settings
            PropertyCondition moreDevicesAndPrintersSettingsCondition = new PropertyCondition(
                AutomationElement.AutomationIdProperty, MORE_DEVICES_AND_PRINTER_SETTINGS_AUTOMATION_ID);

            Logger.Log("select device item");
            AutomationElement moreDevicesAndPrintersSettingsItem = Repeat(
                () => automationElement.FindFirst(TreeScope.Descendants, moreDevicesAndPrintersSettingsCondition),
                e => e != null,
                Timeouts.DEFAULT_AUTOMATION_TIMEOUT_MS);
            if (null == moreDevicesAndPrintersSettingsItem)
            {
                Logger.Log("More devices and printer settings not found");
                throw new PanAutomationException(RC.ERROR_CANT_FIND_MORE_DEVICES_AND_PRINTER_SETTINGS_GROUP);
            }

            PropertyCondition buttonCondition = new PropertyCondition(
                AutomationElement.AutomationIdProperty, BUTTON_AUTOMATION_ID);

            Logger.Log("Invoke More devices and printer settings item");
            AutomationElement button = Repeat(
                () => moreDevicesAndPrintersSettingsItem.FindFirst(TreeScope.Descendants, buttonCondition),
                e => e != null,
                Timeouts.DEFAULT_AUTOMATION_TIMEOUT_MS);

            if (null == button)
            {
                Logger.Log("More devices and printer settings not found");
                throw new PanAutomationException(RC.ERROR_CANT_FIND_MORE_DEVICES_AND_PRINTER_SETTINGS_BUTTON);
            }
            try
            {
                object pattern = button.GetCurrentPattern(InvokePattern.Pattern);
                ((InvokePattern)pattern).Invoke();
            }
            catch
            {
                throw new PanAutomationException(RC.ERROR_CANT_INVOKE_DEVICES);
            }
        }

        /// <summary>
        /// Order matters here: the Settings window is searched again after the Devices page is
        /// invoked, so the link search runs on the element found after that change.
        /// </summary>
        private static void OpenDevicesAndPrintersWindowFromImmersiveControlPanel()
        {
            WindowInfo bluetoothAndDevicesWindow = OpenBluetoothAndDevicesWindow();
            EnsureMinimumWindowSize(bluetoothAndDevicesWindow.Handle);
            AutomationElement settingsWindow = FindSettingsWindow();
            InvokeDevicesWindow(settingsWindow);
            AutomationElement devicesSettingsWindow = FindSettingsWindow();
            InvokeMoreDevicesAndPrinterSettings(devicesSettingsWindow);
        }


        /// <summary>
        /// Returns true only when the button has both the shared automation id and the disconnect
        /// caption. A false result takes the full FIND_CONNECT_DISCONNECT_BUTTON_TIMEOUT_MS,
        /// because Repeat keeps polling until time runs out.
        /// </summary>
        private static bool IsDeviceConnected(AutomationElement window)
        {
            PropertyCondition findButton = new PropertyCondition(
                AutomationElement.AutomationIdProperty,
                CONNECT_DISCONNECT_BUTTON_AUTOMATION_ID);
            PropertyCondition findDisconnectFromDeviceName = new PropertyCondition(
                AutomationElement.NameProperty,
                DISCONNECT_FROM_DEVICE_NETWORK_BUTTON_NAME);

            Condition findCondition = new AndCondition(findButton, findDisconnectFromDeviceName);
            Logger.Log("find connect button");
            AutomationElement connectDisconnectButton = Repeat<AutomationElement>(
                () => window.FindFirst(TreeScope.Descendants, findCondition),
                e => e != null,
                Timeouts.FIND_CONNECT_DISCONNECT_BUTTON_TIMEOUT_MS);

            return connectDisconnectButton != null;
        }

        /// <summary>
        /// Looks for a menu window among the desktop's children. Returns null, without throwing,
        /// when none appears within DEFAULT_AUTOMATION_TIMEOUT_MS.
        /// </summary>
        private static AutomationElement FindContextMenu()
        {
            PropertyCondition findMenuClassName = new PropertyCondition(
                AutomationElement.ClassNameProperty,
                MENU_CLASS_NAME);

            Logger.Log("find context menu");
            AutomationElement contextMenu = Repeat<AutomationElement>(
                () => AutomationElement.RootElement.FindFirst(TreeScope.Children, findMenuClassName),
                e => e != null,
                Timeouts.DEFAULT_AUTOMATION_TIMEOUT_MS);

            if (null == contextMenu)
            {
                Logger.Log("context menu not found");
            }
            Logger.Log("context menu found");

            return contextMenu;
        }

        /// <summary>
        /// Takes the first menu item child, with no name check and no wait, since the menu has
        /// already been found. A menu with no items throws ERROR_CANT_FIND_CONNECT_USING_MENU.
        /// </summary>
        private static AutomationElement FindContextMenuItem(AutomationElement contextMenu)
        {
            PropertyCondition findMenuItem = new PropertyCondition(
                AutomationElement.ControlTypeProperty,
                ControlType.MenuItem);

            Logger.Log("find context menu item");

            AutomationElement contextMenuItem = contextMenu.FindFirst(TreeScope.Children, findMenuItem);
            if (null == contextMenuItem)
            {
                throw new PanAutomationException(RC.ERROR_CANT_FIND_CONNECT_USING_MENU);
            }

            Logger.Log("  found, access_key = " + contextMenuItem.Current.AccessKey);
            return contextMenuItem;
        }

        /// <summary>
        /// Any failure is rethrown as ERROR_CANT_FIND_AD_HOC_MENU_ITEM, which RunSequence catches
        /// so it can fall back to keys.
        /// </summary>
        private static void InvokeConnectToPanContextMenuItem(AutomationElement contextMenuItem)
        {
            try
            {
                Logger.Log("invoke connect to pan");
                object pattern = contextMenuItem.GetCurrentPattern(InvokePattern.Pattern);
                ((InvokePattern)pattern).Invoke();
                Logger.Log("invoke connect to pan finished");
            }
            catch
            {
                throw new PanAutomationException(RC.ERROR_CANT_FIND_AD_HOC_MENU_ITEM);
            }
        }


        /// <summary>
        /// Sends Down then Return, the keys CONNECT_BUTTON_HOTKEY lists, to the Explorer window
        /// handle rather than to the menu.
        /// </summary>
        private static void SendConnectHotkey(IntPtr winHandle)
        {
            Window.SendKey(winHandle, WinAPI.VirtualKeyCode.DOWN);
            Window.SendKey(winHandle, WinAPI.VirtualKeyCode.RETURN);
        }
    }
}
