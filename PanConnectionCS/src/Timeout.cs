namespace PanConnectionCS
{
    /// <summary>
    /// How long a run waits for each part of the user interface, in milliseconds.
    /// </summary>
    public class Timeout
    {
        public int DEVICES_AND_PRINTERS_WINDOW_SHOWN_TIMEOUT_MS = 10000;
        public int WAIT_FOR_POPUP_MESSAGE_TIMEOUT_MS = 2000;
        public int DEFAULT_AUTOMATION_TIMEOUT_MS = 5000;
        public int FIND_CONNECT_DISCONNECT_BUTTON_TIMEOUT_MS = 5000;
    }
}
