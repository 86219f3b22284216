/*
 * Packs a device control request into one 32-bit value: operation in the top four bits, parameter
 * in the low 28, each setter replacing only its own bits.
 */
using System;

namespace Evtetix.Cvb.Driver
{
	public struct DeviceControlCommand
	{
		private const uint OperationMask = 0xF0000000;
		private const uint ParameterMask = 0x0FFFFFFF;
		private uint _command;

		public DeviceControlCommand(DeviceControlOperation operation, int parameter)
		{
			// Must come before the property setters, which read _command and need every struct
			// field assigned first.
			_command = 0;
			Operation = operation;
			Parameter = parameter;
		}

		public DeviceControlOperation Operation
		{
			get
			{
				return (DeviceControlOperation)(_command & OperationMask);
			}
			set
			{
				var parameter = (uint)value;
				if ((parameter & ParameterMask) > 0)
					throw new ArgumentException("Unknown operation", "operation");
				_command = parameter | (_command & ParameterMask);
			}
		}

		public int Parameter
		{
			get
			{
				return (int)(_command & ParameterMask);
			}
			set
			{
				var operation = (uint)value;
				// Negative values also fail, since the cast to uint sets the top bit.
				if ((operation & ~ParameterMask) > 0)
					throw new ArgumentException(string.Format(Properties.Messages.ValueOutOfRange, "0", value.ToString("X"), ParameterMask.ToString("X")));
				_command = (_command & ~ParameterMask) | operation;
			}
		}

		public static implicit operator int(DeviceControlCommand cmd)
		{
			return (int)cmd._command;
		}
	}
}
