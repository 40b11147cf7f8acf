namespace ColoringLuna.Event
{
    /// <summary>
    /// Raised when the settings panel is shown and when it has closed.
    /// </summary>
    public struct SettingsEvent
    {
        public enum State
        {
            Show,
            Close
        }

        public State state;
    }
}
