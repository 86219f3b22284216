/*
 * Event data carrying a method call's input and output arguments.
 */
using System;
using System.Collections.Generic;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    public class MethodCalledEventArgs : EventArgs
    {
        public readonly IList<Object> InputArguments;

        public readonly IList<Object> OutputArguments;


        /// <summary>
        /// Both arrays must be non-null and are kept as the same array objects. Through IList their
        /// elements can be replaced, but Add or Remove throw because arrays are fixed-size.
        /// </summary>
        public MethodCalledEventArgs (Object[] inputArguments,  Object[] outputArguments)
        {
            if (inputArguments == null)
            {
                throw new ArgumentNullException ("inputArguments");
            }

            if (outputArguments == null)
            {
                throw new ArgumentNullException ("outputArguments");
            }

            this.InputArguments = inputArguments;
            this.OutputArguments = outputArguments;
        }
    }
}
