/*
 * Adds two singleton registrations to an Autofac container builder. One is a FileDeleteHelper
 * built from index-file paths of the resolved IApplicationPaths. The other is the current
 * MessageDialog, exposed as IMessageDialogService.
 */
using Autofac;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.WpfFramework.Dialogs;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Platform;
using IMessageDialogService = TelnoRen.Model.Interfaces.Platform.IMessageDialogService;

namespace MelraLin.App;

public static class ApplicationConfiguration
{
    public static void Configure(ContainerBuilder builder)
    {
        // The lambda runs on first resolve, so IApplicationPaths must be registered by then; after
        // that the one helper is reused.
        builder.Register(ctx =>
            {
                var appPaths = ctx.Resolve<IApplicationPaths>();

                return new FileDeleteHelper(appPaths.DirectoriesToDeleteIndexFile, appPaths.FilesToDeleteIndexFile);
            })
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.Register(_ => MessageDialog.Current)
            .As<IMessageDialogService>()
            .SingleInstance();
    }
}
