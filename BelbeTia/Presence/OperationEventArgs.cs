/*
 * Carries one Operation to event handlers; the reference is set once when the arguments are made.
 */
using System;

namespace BelbeTia.Presence
{
	public class OperationEventArgs : EventArgs
	{
		private readonly Operation _operation;

		public OperationEventArgs(Operation operation)
		{
			_operation = operation;
		}

		public Operation Operation
		{
			get { return _operation; }
		}
	}
}
