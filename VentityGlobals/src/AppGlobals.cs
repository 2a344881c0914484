namespace VentityGlobals
{
    public static class AppGlobals
    {
        /// <summary>
        /// The one console pane writer of the process.
        /// </summary>
        public static ConsolePaneWriter ConsoleWriter { get; } = new ConsolePaneWriter();
    }
}
