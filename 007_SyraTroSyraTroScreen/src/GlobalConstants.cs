namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Program-wide switches of the screen, one instance for the whole program.
    /// </summary>
    public class GlobalConstants
    {
        private static readonly GlobalConstants _instance = new GlobalConstants();

        public static GlobalConstants Instance()
        {
            return _instance;
        }

        /// <summary>
        /// True where dialogs must not move the focus into their text boxes by themselves.
        /// Off by default, so the boxes take the focus when a dialog opens.
        /// </summary>
        public bool AutoFocusDisabled { get; set; }
    }
}
