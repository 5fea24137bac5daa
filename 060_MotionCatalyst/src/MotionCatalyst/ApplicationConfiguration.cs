/*
 * Registers one shared FileDeleteHelper in the Autofac container, built from the directory and
 * file delete-index paths in IApplicationPaths, and exposes it as itself and its interfaces.
 */
using Autofac;
using TelnoRen.Utilities;

namespace MotionCatalyst
{
	public static class ApplicationConfiguration
	{
		public static void Configure(ContainerBuilder builder)
		{
			builder.Register(ctx =>
			{
				var appPaths = ctx.Resolve<TelnoRen.Installation.Info.IApplicationPaths>();
				return new FileDeleteHelper(appPaths.DirectoriesToDeleteIndexFile, appPaths.FilesToDeleteIndexFile);
			}).SingleInstance().AsSelf().AsImplementedInterfaces();
		}
	}
}
