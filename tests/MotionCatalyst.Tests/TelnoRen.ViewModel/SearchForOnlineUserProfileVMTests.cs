/*
 * Checks that the online user search view model clears its earlier results and sends an error
 * dialog when a later search fails. It runs against a loopback HTTP server that answers 200 with a
 * one-user JSON list when the URL holds "q=anna" and 500 for anything else. The online model
 * reaches that server only through the custom API URL in the general settings. The view model type
 * is internal, so it is found by name and built by reflection. Dialog messages are collected from
 * the global messenger, and the test unregisters in finally so its handler cannot catch other
 * tests' dialogs.
 */
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.ObvaNex.Client;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Tests.MelraLinNetworking;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using Xunit;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// The search for an online user to share with (SearchForOnlineUserProfileVM, internal) against a loopback online
/// service, signed in: a failed search leaves no earlier results on screen and tells the user.
/// </summary>
public sealed class SearchForOnlineUserProfileVMTests
{
    /// <summary>
    /// Fixed credentials handed to the repository, so the searches run as a known user.
    /// </summary>
    private sealed class UserPass : IOnlineCredentialsProvider
    {
        public string UserName => "anna";
        public string Password => "secret";
    }

    [Fact]
    public async Task FailedSearch_ClearsTheEarlierResults_AndTellsTheUser()
    {
        VmTestEnvironment.Init();
        // "anna" finds one user; the search for "bob" fails on the server.
        using var server = new LoopbackHttpServer(r => r.RawUrl.Contains("q=anna")
            ? (200, "application/json", Encoding.UTF8.GetBytes("{\"Data\":[{\"UserId\":7}]}"))
            : (500, "application/json", Encoding.UTF8.GetBytes("{}")));
        // The server's base URL with the API path appended becomes the custom URL the model calls.
        var online = new TelnoRenOnlineModel(new TaskModel(), null!, new GeneralSettings { UseCustomObvaNexApiUrl = true, CustomObvaNexApiUrl = server.BaseUrl + "api/v1/" },
                                             null!, Fake.Of<ITakeDataFilesService>(), Fake.Of<IUnitOfWork>(), Fake.Of<IActiveStudentService>(), Fake.Of<ISportActivityModel>(),
                                             Fake.Of<ICollectAnalyticsFactory>(), Fake.Of<ITakeStatsModel>(), Fake.Of<IUsersFlagsModel>());
        online.ObvaNexRepository.SetCurrentUserCredentialsProvider(new UserPass());
        // If the type is renamed or moved, GetType returns null and CreateInstance on the next
        // line throws.
        var vmType = typeof(UploadToObvaNexDialogVM).Assembly.GetType("TelnoRen.ViewModel.Dialogs.SearchForOnlineUserProfileVM")!;
        // Built with the online model and an empty list of user profiles, then disposed at the end
        // of the test.
        using var vm = (ISearchForOnlineUserProfileVM)Activator.CreateInstance(vmType, online, new List<IObvaNexUserProfileVM>())!;
        var shown = new List<TelnoRenDialogMessage>();
        // The list is locked because the handler may run on a thread other than the test's while
        // the test reads the list.
        Messenger.Default.Register<TelnoRenDialogMessage>(this, m => { lock (shown) shown.Add(m); });
        try
        {
            vm.SearchString = "anna";
            // The first search has to finish before the second starts, so there are earlier
            // results left to clear.
            await Wait.Until(() => vm.SearchResults != null);
            Assert.Single(vm.SearchResults!);

            vm.SearchString = "bob";
            // Waiting for two requests as well as for IsSearching to drop keeps the check from
            // passing before the second search has started.
            await Wait.Until(() => server.Requests.Count == 2 && !vm.IsSearching);

            // Null, not an empty list: the results of "anna" are gone.
            Assert.Null(vm.SearchResults);
            lock (shown) Assert.Contains(shown, m => m.DialogType == TelnoRenDialogsEnum.ErrorMessage);
        }
        finally
        {
            Messenger.Default.Unregister(this);
        }
    }
}
