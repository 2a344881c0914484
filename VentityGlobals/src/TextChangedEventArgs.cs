/*
 * Describes a text buffer change, either a Replace or an Append; the appended text defaults to
 * null when not given.
 */
namespace VentityGlobals
{
    public class TextChangedEventArgs : System.EventArgs
    {
        public enum EventType { Replace, Append }

        public EventType ChangeType { get; }

        public string AppendedText { get; }

        public TextChangedEventArgs(EventType type, string appendedText = null)
        {
            this.ChangeType = type;
            this.AppendedText = appendedText;
        }
    }
}
