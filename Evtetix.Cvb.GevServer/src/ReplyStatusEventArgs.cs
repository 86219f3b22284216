/*
 * Carries the status an event handler reports and turns it into the integer code handed back to
 * the native node callback.
 */
using System;

namespace Evtetix.Cvb.GevServer
{
    public class ReplyStatusEventArgs : EventArgs
    {
        /// <summary>
        /// If left unset, this stays Success, which maps to Ok.
        /// </summary>
        public ReplyStatus Status { get; set; }

        // 0 for success, negative error code otherwise
        internal int StatusAsErrorCode
        {
            get
            {
                switch (Status)
                {
                    case ReplyStatus.Success: return ErrorCodes.Ok;
                    case ReplyStatus.AccessDenied: return ErrorCodes.Access;
                    case ReplyStatus.Busy: return ErrorCodes.Busy;
                    case ReplyStatus.NotImplemented: return ErrorCodes.NotSupported;
                    case ReplyStatus.DataOverrun: return ErrorCodes.Overflow;
                    case ReplyStatus.InvalidParameter: return ErrorCodes.Parameter;
                    case ReplyStatus.WrongConfig: return ErrorCodes.NotEnoughData;
                    // LocalProblem and any undefined status value both return the generic Error
                    // code.
                    case ReplyStatus.LocalProblem:
                    default:
                        return ErrorCodes.Error;
                }
            }
        }
    }
}
