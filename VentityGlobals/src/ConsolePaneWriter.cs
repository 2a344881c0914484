using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace VentityGlobals
{
    public class ConsolePaneWriter
    {
        /// <summary>
        /// Messages on a channel that is not in the enabled set are dropped. Reporting is never
        /// enabled here, and Profiling is enabled only under a debugger.
        /// </summary>
        public enum Channel { Profiling, ModelExecution, DataLoading, DataEntityType, DataExporting, DataFormatter, Reporting, Warning }
        
        public event EventHandler<TextChangedEventArgs> TextChanged;

        private StringBuilder _contents;
        private readonly HashSet<Channel> _enabledChannels = new HashSet<Channel>();

        public ConsolePaneWriter()
        {
            _contents = new StringBuilder();

            if (Debugger.IsAttached)
                _enabledChannels.Add(Channel.Profiling);
            _enabledChannels.Add(Channel.ModelExecution);
            _enabledChannels.Add(Channel.DataLoading);
            _enabledChannels.Add(Channel.DataEntityType);
            _enabledChannels.Add(Channel.DataExporting);
            _enabledChannels.Add(Channel.DataFormatter);
            _enabledChannels.Add(Channel.Warning);
        }

        public string Text => _contents.ToString();

        protected virtual void OnTextChangedEvent(TextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Empties the buffer existing buffer.
        /// </summary>
        public void Clear()
        {
            _contents.Clear();
            // A Replace event tells listeners to redraw from Text, because nothing is appended.
            OnTextChangedEvent(new TextChangedEventArgs(TextChangedEventArgs.EventType.Replace));
        }

        /// <summary>
        /// Replaces the buffer with the specified text.
        /// </summary>
        public void ReplaceAll(string text)
        {
            _contents.Clear();
            _contents.Append(text);
            OnTextChangedEvent(new TextChangedEventArgs(TextChangedEventArgs.EventType.Replace));
        }

        /// <summary>
        /// Appends the text to the buffer.
        /// </summary>
        /// <param name="text">The string to append</param>
        public void Append(string text)
        {
            _contents.Append(text);
            OnTextChangedEvent(new TextChangedEventArgs(TextChangedEventArgs.EventType.Append, text));
        }

        /// <summary>
        /// Append a line of text with trailing <c>\n</c> character.
        /// </summary>
        public void AppendLine(string text)
        {
            // Uses "\n" only, never Environment.NewLine. AppendWithTimestamp checks for that
            // character.
            Append(text + "\n");
        }

        public void AppendWithTimestamp(Channel channel, string text)
        {
            if (_enabledChannels.Contains(channel))
                AppendWithTimestamp(text);
        }

        /// <summary>
        /// Start a new line and print the current date and time, followed by the
        /// specified string.
        /// </summary>
        /// <param name="text">The text to append.</param>
        public void AppendWithTimestamp(string text)
        {
            var buildMe = new StringBuilder();

            // Add new line if this isn't the beggining of the buffer and we're not already on a blank line
            if (_contents.Length > 0 && _contents[_contents.Length - 1] != '\n')
                buildMe.Append("\n");

            // Uses local time in the current culture's format.
            buildMe.Append(DateTime.Now + ": ");
            buildMe.Append(text);
            AppendLine(buildMe.ToString());
        }

    }
}
