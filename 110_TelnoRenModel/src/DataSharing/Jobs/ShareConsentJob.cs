/*
 * A Quartz job that, when the data sharing model says consent should be asked, sends a consent
 * dialog message through the default messenger; otherwise it does nothing.
 */
using GalaSoft.MvvmLight.Messaging;
using Quartz;
using TelnoRen.Model.Interfaces.DataSharing;
using System;
using System.Threading.Tasks;

namespace TelnoRen.Model.DataSharing.Jobs;

public sealed class ShareConsentJob(IDataSharingModel dataSharingModel) : IJob
{
	/// <summary>
	/// The start time is taken once, when the static field is set up, not each time the trigger is
	/// scheduled.
	/// </summary>
	public static readonly ITrigger DefaultTrigger = TriggerBuilder.Create()
		.StartAt(DateTimeOffset.UtcNow.AddSeconds(20))
		.Build();

	private readonly IDataSharingModel _dataSharingModel = dataSharingModel;

	public Task Execute(IJobExecutionContext context)
	{
		if (!_dataSharingModel.CheckShouldAskForConsent())
		{
			return Task.CompletedTask;
		}

		Messenger.Default.Send(new DataSharingConsentDialogMessage());
		return Task.CompletedTask;
	}
}
