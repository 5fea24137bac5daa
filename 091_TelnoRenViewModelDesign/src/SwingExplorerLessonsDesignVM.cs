/*
 * Provides design-time lesson data. The constructor builds ten lessons with the same title and
 * comment, gives each a thumbnail address picked at random from a fixed list, and exposes them
 * through a read-only collection. Paging, filtering and command properties are plain settable
 * values with no logic behind them, and Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SwingExplorerLessonsDesignVM : ISwingExplorerLessonsVM
    {
        /// <summary>
        /// Static, so every instance and RandomBool draw from this one generator.
        /// </summary>
        private static readonly Random Rnd = new();

        public SwingExplorerLessonsDesignVM()
        {
            // For the six entries here, Next(images.Count - 1) is Next(5), which returns 0 to 4,
            // so only the first five addresses can be picked.
            List<string> images = new()
            {
                "http://www.customstrength.com/images/istock_golf_thumbnail.jpg",
                "http://caseytrophycentre.com.au/images/GolfThumbnail.jpg",
                "http://www.storefjell.no/desktopmodules/dnnarticle/ThumbnailImage.aspx?FileName=%2FPortals%2F1%2FBilder%2FSommerbilder%2FDSCN4042xx.jpg&width=600&q=h&portalid=1",
                "http://www.totalposter.com/tp-images/products/large/108959390.jpg",
                "http://cornellsun.com/files/images/Pg-22-golf---KShenoy.thumbnail.jpg",
                "http://www.abruzzotravelling.com/www/public/travelling/imgdb/Abruzzi-s-Golf-XM6Y3RXOUTPI_41_thumbnail.jpg"
            };

            ObservableCollection<ILessonVM> tempLessons = new();
            for (var i = 0; i < 10; i++)
            {
                tempLessons.Add(new LessonDesignVM
                {
                    Comment = "Random comment",
                    Favorite = true,
                    Title = "Lesson Test",
                    ThumbnailFilename = images[Rnd.Next(images.Count - 1)]
                });
            }

            // The wrapper views tempLessons, which no other code holds, so the lesson list stays
            // fixed after construction.
            _lessons = new ReadOnlyObservableCollection<ILessonVM>(tempLessons);
            RandomBool();
        }

        private static bool RandomBool()
        {
            // NextDouble returns a value in [0, 1), so this is true for draws above 0.5, about
            // half the time.
            return Rnd.NextDouble() > 0.5;
        }

        public bool FilterEnabled { get; set; }

        public ILessonVM? SelectedLesson { get; set; }

        public ICommand? DeleteLessonCommand { get; set; }
        
        public ICommand? OpenLessonCommand { get; set; }

        public ICommand? CloseCommand { get; set; }

        public bool CanOpen { get; set; } = true;

        public ReadOnlyObservableCollection<ILessonVM> Lessons => _lessons;
        
        public string SearchText { get; set; }
        
        public event Action<ILessonPreviewDialogVM>? ShowLessonPreviewDialog;
        
        public event Action? CloseDialog;
        
        public bool IsBusy { get; set; }
        
        public ICommand? PreviousPageCommand { get; set; }

        public ICommand? NextPageCommand { get; set; }
        
        public bool CanGoToNextPage { get; set; }

        public bool CanGoToPreviousPage { get; set; }
        
        public int CurrentVisiblePage { get; set; }

        public int NumberOfItemsOnPage { get; set; }

        public int TotalNumberOfAvailablePages { get; set; }

        public int TotalNumberOfLessons { get; set; }

        public bool CanNavigatePages { get; set; }

        public bool IsLessonsTabVisible
        {
            // Always true, so the lessons tab counts as visible in every design-time instance.
            get { return true; }
        }

        public void Dispose()
        {
        }

        private readonly ReadOnlyObservableCollection<ILessonVM> _lessons;
    }
}
