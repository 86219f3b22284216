/*
 * Builds one log record whose message text and attributes are collected in memory and sent when
 * the Log is disposed. Module creates it through Create, which asks the backend for a native log
 * handle only when the module would log at the requested level. Otherwise the Log is disabled and
 * every call just returns it. Disposal stores the attributes first and then sends the message
 * through SendLog.
 */
using System;
using System.Text;

namespace Evtetix.Cvb.Telemetry
{
    public sealed class Log : AttributeMap
    {
        private StringBuilder _messageBuilder;
        /// <summary>
        /// The builder is created on first use.
        /// </summary>
        private StringBuilder MessageBuilder
        {
            get
            {
                if (_messageBuilder == null)
                {
                    _messageBuilder = new StringBuilder();
                }
                return _messageBuilder;
            }
        }

        internal static Log Create(Module module, LogLevel level, ITelemetryBackend backend)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }

            IntPtr handle = IntPtr.Zero;
            // Repeats the module's level check, so a Log created for a filtered level is disabled.
            bool isEnabled = module.WouldLogLevel(level);
            if (isEnabled)
            {
                backend.CreateLog(module.Handle, level, out handle);
                if (handle == IntPtr.Zero)
                {
                    Utilities.SystemInfo.ThrowLastError(true);
                }
            }
            else
            {
                // do nothing
            }
            return new Log(handle, isEnabled, backend);
        }

        internal Log(IntPtr handle, bool isEnabled, ITelemetryBackend backend) : base(handle, isEnabled, backend)
        {
        }
        /// <summary>
        /// Returns this so that calls chain, for example
        /// LogInfoExtended().AddMessage("a").AddAttribute("n", 1L).Dispose().
        /// </summary>
        public Log AddMessage(string text)
        {
            if (IsEnabled)
            {
                MessageBuilder.Append(text);
            }
            else
            {
                // do nothing
            }
            return this;
        }
        public Log AddMessageLine(string text)
        {
            if (IsEnabled)
            {
                MessageBuilder.AppendLine(text);
            }
            else
            {
                // do nothing
            }
            return this;
        }
        public Log AddAttribute(string name, string value)
        {
            Attribute(name, value);
            return this;
        }
        public Log AddAttribute(string name, long value)
        {
            Attribute(name, value);
            return this;
        }
        public Log AddAttribute(string name, bool value)
        {
            Attribute(name, value);
            return this;
        }
        public Log AddAttribute(string name, double value)
        {
            Attribute(name, value);
            return this;
        }
        protected override void SendData()
        {
            // Sends an empty string when no message text was added.
            _backend.SendLog(Handle, MessageBuilder.ToString());
        }
    }
}
