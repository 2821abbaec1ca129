/*
 * Queues a parameterless Action on a Dispatcher by forwarding it with a null argument array.
 */
using System;
using System.Windows.Threading;

namespace EvKit
{
	public static class DispatcherExtensions
	{
		public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action a)
		{
			return dispatcher.BeginInvoke(a, (object[])null);
		}
	}
}
