/*
 * Times a traced operation and reports its outcome. Module.StartSpan creates it and starts the
 * native span through the backend when tracing is on. Attributes, a status and a status message
 * are then collected, and disposal stores the attributes and ends the span with SpanEnd. The
 * status stays Unset unless a Succeed, Fail, Return or Raise call sets it, and the last such call
 * wins. A disabled span ignores all of these calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Evtetix.Cvb.Telemetry
{
    public sealed class Span : AttributeMap
    {
        private SpanStatus _status;
        private string _statusMessage;

        internal static Span Create(Module module, string name, ITelemetryBackend backend)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }

            IntPtr handle = IntPtr.Zero;
            bool isEnabled = module.WouldTrace;
            if (isEnabled)
            {
                backend.ModuleStartSpan(module.Handle, name, out handle);
                if (handle == IntPtr.Zero)
                {
                    Utilities.SystemInfo.ThrowLastError(true);
                }
            }
            else
            {
                // do nothing
            }
            return new Span(handle, isEnabled, backend);
        }

        internal Span(IntPtr handle, bool isEnabled, ITelemetryBackend backend) : base(handle, isEnabled, backend)
        {
        }
        public void Succeed()
        {
            if (IsEnabled)
            {
                _status = SpanStatus.Ok;
            }
            else
            {
                // do nothing
            }
        }
        /// <summary>
        /// Marks success and passes the value through, so it can wrap a return expression.
        /// </summary>
        public T Succeed<T>(T value)
        {
            Succeed();
            return value;
        }
        /// <summary>
        /// Leaves any message set earlier unchanged.
        /// </summary>
        public void Fail()
        {
            if (IsEnabled)
            {
                _status = SpanStatus.Error;
            }
            else
            {
                // do nothing
            }
        }
        public void Fail(string message)
        {
            if (IsEnabled)
            {
                _status = SpanStatus.Error;
                _statusMessage = message;
            }
            else
            {
                // do nothing
            }
        }
        #region Return

        /// <summary>
        /// Treats the default value as success, as with return codes: 0 gives Ok and 5 gives Error.
        /// </summary>
        public T Return<T>(T value) where T : struct
        {
            if (IsEnabled)
            {
                _status = EqualityComparer<T>.Default.Equals(value, default(T)) ? SpanStatus.Ok : SpanStatus.Error;
            }
            else
            {
                // do nothing
            }
            return value;
        }

        /// <summary>
        /// Uses the opposite sense from Return: the value goes through Convert.ToBoolean, so
        /// nonzero gives Ok, 0 gives Error, and a type that Convert cannot handle throws.
        /// </summary>
        public T ReturnBool<T>(T value) where T : struct
        {
            if (IsEnabled)
            {
                _status = Convert.ToBoolean(value) ? SpanStatus.Ok : SpanStatus.Error;
            }
            else
            {
                // do nothing
            }
            return value;
        }
        public void SetStatusMessage(string msg)
        {
            if (IsEnabled)
            {
                _statusMessage = msg;
            }
            else
            {
                // do nothing
            }
        }
        #endregion

        /// <summary>
        /// Records the exception's message as the failure and then throws the exception, so this
        /// method never returns normally.
        /// </summary>
        public void Raise(Exception ex)
        {
            if (IsEnabled)
            {
                _status = SpanStatus.Error;
                _statusMessage = ex.Message;
            }
            else
            {
                // do nothing
            }
            throw ex;
        }
        
        public Span AddAttribute(string name, string value)
        {
            Attribute(name, value);
            return this;
        }
        public Span AddAttribute(string name, long value)
        {
            Attribute(name, value);
            return this;
        }
        public Span AddAttribute(string name, bool value)
        {
            Attribute(name, value);
            return this;
        }
        public Span AddAttribute(string name, double value)
        {
            Attribute(name, value);
            return this;
        }
        protected override void SendData()
        {
            // The message is null unless Fail(string), SetStatusMessage or Raise set it.
            _backend.SpanEnd(Handle, _status, _statusMessage);
        }
    }
}
