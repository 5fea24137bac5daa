/*
 * Supplies design-time data for the online view: fixed login and sign-up field values and ten
 * sample videos. The videos go into a DynamicData source list. Its changes are observed on the
 * ReactiveUI main-thread scheduler and bound into the read-only Videos collection, and the
 * subscription is kept in a disposable group. Commands and state keep their defaults, and the
 * drag-and-drop handlers do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SwingExplorerOnlineDesignVM : ISwingExplorerOnlineVM
    {
        public SwingExplorerOnlineDesignVM()
        {
            ExistingEmail = "jane@mail.example";
            ExistingPassword = "<password>";
            ExistingUsername = "janedoe";
            NewPassword = "Password";
            NewEmail = "new@email.com";
            NewUsername = "new.username";

            _videos = new SourceList<IOnlineVideoVM>();

            // The binding is set up before the loop below adds anything, so each video reaches
            // Videos as a change set delivered through ObserveOn on RxApp.MainThreadScheduler
            // rather than directly from Add.
            _cds.Add(_videos.Connect()
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .Bind(out _videosProp)
                     .Subscribe());

            for (var i = 0; i < 10; i++)
            {
                var video = new OnlineVideoDesignVM
                {
                    Title = "Video #" + i,
                    ThumbnailSource = "https://encrypted-tbn3.gstatic.com/images?q=tbn:ANd9GcSO8JXZ4NuI3DOrOPQ_ZzprX-oKbP0DXDU5dQ39mGKWXhO7lybG",
                    VideoSource = "http://devimages.apple.com/iphone/samples/bipbop/bipbopall.m3u8"
                };

                _videos.Add(video);
            }
        }

        public bool IsLoggedIn { get; set; }

        public string ExistingUsername { get; set; }

        public string ExistingPassword { get; set; }

        public string ExistingEmail { get; set; }

        public string NewPassword { get; set; }

        public string NewEmail { get; set; }

        public string NewUsername { get; set; }
        
        public string LoggedInUserFullName { get; private set; }

        public ICommand SignUpCommand { get; private set; }

        public ICommand LogOutCommand { get; private set; }

        public ICommand LostPasswordCommand { get; private set; }

        public ICommand LoginCommand { get; private set; }

        public ICommand ReadMoreCommand { get; private set; }

        public ReadOnlyObservableCollection<IOnlineVideoVM> Videos
        {
            // Returns the collection filled by Bind, so it shows the source list as of the last
            // change set applied on the main-thread scheduler.
            get { return _videosProp; }
        }

        public List<object> Lessons { get; set; }

        public List<object> Swings { get; set; }

        public SwingExplorerOnlineStates CurrentState { get; set; }

        private readonly SourceList<IOnlineVideoVM> _videos;
        private readonly ReadOnlyObservableCollection<IOnlineVideoVM> _videosProp;
        /// <summary>
        /// Holds the binding subscription so that Dispose can end it together with anything else
        /// added to the group.
        /// </summary>
        private readonly DisposableGroup _cds = new();

        /// <summary>
        /// Disposes the video source list, then the group holding the subscription that binds it to
        /// Videos.
        /// </summary>
        public void Dispose()
        {
            _videos?.Dispose();
            _cds.Dispose();
        }

        /// <summary>
        /// Dragging and dropping do nothing in the design-time instance.
        /// </summary>
        public void DragOver(TelnoRen.Model.Interfaces.Interaction.DragDrop.IDropInfo dropInfo)
        {
        }

        public void Drop(TelnoRen.Model.Interfaces.Interaction.DragDrop.IDropInfo dropInfo)
        {
        }

        public void DragStarted(TelnoRen.Model.Interfaces.Interaction.DragDrop.IDragInfo dragInfo)
        {
        }

        public void DragStopped(TelnoRen.Model.Interfaces.Interaction.DragDrop.IDragInfo dragInfo)
        {
        }
    }
}
