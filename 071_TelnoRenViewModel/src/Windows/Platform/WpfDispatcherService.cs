/*
 * Carries out calls on the WPF application's dispatcher thread, looking up the dispatcher from
 * Application.Current on each use.
 */
using TelnoRen.ViewModel.Interfaces.Platform;
using System;
using System.Threading.Tasks;

namespace TelnoRen.ViewModel.Windows.Platform
{
	internal sealed class WpfDispatcherService : IDispatcherService
	{
		private System.Windows.Threading.Dispatcher Dispatcher => System.Windows.Application.Current.Dispatcher;

		public bool CheckAccess() => Dispatcher.CheckAccess();

		/// <summary>
		/// On the dispatcher thread the action runs inline, since a blocking dispatch from that
		/// thread would wait on itself. Otherwise the call blocks until the dispatcher has run it.
		/// </summary>
		public void Invoke(System.Action action)
		{
			if(Dispatcher.CheckAccess())
			{
				action.Invoke();	
			}
			else
			{
				Dispatcher.Invoke(action);
			}
		}

		public T Invoke<T>(Func<T> func)
		{
			if (Dispatcher.CheckAccess())
			{
				return func.Invoke();
			}
			else
			{
				return Dispatcher.Invoke(func);
			}
		}

		public void BeginInvoke(Action action)
		{
			Dispatcher.BeginInvoke(action);
		}

		/// <summary>
		/// The scheduler is created on the dispatcher thread, so it is bound to that thread's
		/// synchronization context.
		/// </summary>
		public async Task<TaskScheduler> ToTaskSchedulerAsync()
		{
			return await Dispatcher.InvokeAsync(TaskScheduler.FromCurrentSynchronizationContext);
		}
	}
}
