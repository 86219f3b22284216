using System;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// The handler of a Read or Written event sets Status; the default Success is reported when the
    /// handler leaves it unchanged.
    /// </summary>
    public class ReplyStatusEventArgs : EventArgs
    {
        public ReplyStatus Status { get; set; }

        // 0 for success, negative error code otherwise
        internal int StatusAsErrorCode
        {
            get
            {
                // Maps each status to the native negative error code; any value not listed here
                // maps to the same code as LocalProblem.
                switch (Status)
                {
                    case ReplyStatus.Success: return 0;
                    case ReplyStatus.AccessDenied: return -2147483603;
                    case ReplyStatus.Busy: return -2147483630;
                    case ReplyStatus.NotImplemented: return -2147483629;
                    case ReplyStatus.DataOverrun: return -2147483605;
                    case ReplyStatus.InvalidParameter: return -2147483646;
                    case ReplyStatus.WrongConfig: return -2147483626;
                    case ReplyStatus.LocalProblem:
                    default:
                        return -2147483647;
                }
            }
        }
    }
}
