/*
 * Immutable record of a base pointer, an increment and a data type. It stores the pointers without
 * reading or checking the memory behind them.
 */
using System;

namespace Evtetix.Cvb
{
   public readonly struct LinearPlaneAccess1D
   {
      public LinearPlaneAccess1D(IntPtr basePtr, IntPtr increment, DataType dataType)
      {
         BasePtr = basePtr;
         Increment = increment;
         DataType = dataType;
      }

      public IntPtr BasePtr { get; }

      public IntPtr Increment { get; }

      public DataType DataType { get; }
   }
}
