/*
 * Fills the task progress view with random upload entries for the designer. The constructor makes
 * five upload tasks with random totals, progress, times, flags and messages. The same object goes
 * into both ActiveUploads and FinishedTasks, so the two lists show identical entries. Mail and
 * YouTube settings get design view models, the commands stay null, the events are never raised
 * here, and CancelAllTasks does nothing.
 */
using System;
using System.Windows.Input;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class TasksProgressDesignVM : ITasksProgressVM
	{
		public TasksProgressDesignVM()
		{
			string[] statusMessages = new[]
			                          {
			                          	"Sending mail",
			                          	"Uploading YouTube lesson", 
										"Mail could not be sent because the computer could not connect to the internet. Please check that you have a working internet connection and try again.",
										"Mail could not be sent because the connection was lost during transmission. Please check that you have a working internet connection and try again.",
										"Mail could not be sent because an unknown error occured. If the problem persists please contact support."
			                          };

			Tasks = new ThreadSafeObservableCollection<ITask>();
			ActiveUploads = new ThreadSafeObservableCollection<IUploadTaskVM>();
			FinishedTasks = new ThreadSafeObservableCollection<IUploadTaskVM>();

			var r = new Random();
			for (int i = 0; i < 5; i++)
			{
				// Total falls in 0 to 99 and current in 0 to 399, so current can exceed total; the
				// time falls in 0 to 499 seconds.
				int total = r.Next(100);
				int current = r.Next(400);
				bool task = RandomBool();
				TimeSpan time = TimeSpan.FromSeconds(r.Next(500));
				string message = "";
				// When task is true, Next(1, 4) picks index 1, 2 or 3; when false, Next(0, 1)
				// always returns 0, giving "Sending mail".
				message = task ? statusMessages[r.Next(1, statusMessages.Length - 1)] : statusMessages[r.Next(0,1)];
				var t = new UploadTaskDesignVM(total, current, 
													"Task #" + i,
													"Recipient #" + i,
													task, 
													message, time)
				        {
				        	CanCancel = RandomBool()
				        };
				ActiveUploads.Add(t);
				FinishedTasks.Add(t);
			}

			MailSettings = new MailSettingsDesignVM();
			YouTubeSettings = new YouTubeSettingsDesignVM();
		}

		/// <summary>
		/// Uses the static RandomSeed rather than the constructor's local generator, returning true
		/// for roughly half of the draws.
		/// </summary>
		private static bool RandomBool()
		{
			return RandomSeed.NextDouble() > 0.5;
		}

		private static readonly Random RandomSeed = new Random();

		public ThreadSafeObservableCollection<IUploadTaskVM> ActiveUploads { get; set; }
		public ThreadSafeObservableCollection<IUploadTaskVM> FinishedTasks { get; set; }
		public bool HasUnresolvedIssues { get; set; }
		public ThreadSafeObservableCollection<ITask> Tasks { get; set; }
		public TimeSpan TimeRemaining { get; set; }
		public int RemainingTasks { get; set; }
		public int CurrentProgress { get; set; }
		public bool RequestAttention { get; set; }
		public bool UploadActive { get; set; }
		public ICommand OpenMailSettingsCommand { get; private set; }

		public ICommand OpenYouTubeSettingsCommand { get; private set; }

		public IMailSettingsVM MailSettings { get; set; }
		public IYouTubeSettingsVM YouTubeSettings { get; set; }
		public event Action RequestMailSettingsDialog;
		public event Action RequestYouTubeSettingsDialog;
		public bool IsDialogOpen { get; set; }
		/// <summary>
		/// Explicit interface member, reachable only through an ITasksProgressVM reference; it
		/// clears RequestAttention.
		/// </summary>
		void ITasksProgressVM.RequestAttentionCompleted()
		{
			RequestAttention = false;
		}

		public void CancelAllTasks()
		{
		}
		public event Action UploadDialogClosed;
	}
}
