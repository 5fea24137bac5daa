/*
 * Base class for the setting view models in this group: a ReactiveObject whose constructor fills
 * the ISettingExVM members once. Category is fixed, while Name, Description and CanEdit come from
 * DesignRandom. Derived classes add a Value and run their constructors after this one.
 */
using System;
using System.Reactive;
using ReactiveUI;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Design
{
    public class SettingDesignVM : ReactiveObject, ISettingExVM
    {

        public SettingDesignVM()
        { 
            Category = "Category";
            Name = DesignRandom.Random.NextString(10, true);
            Description = DesignRandom.Random.NextString(10, true);
            CanEdit = DesignRandom.Random.NextBool();
            // Computed once from CanEdit; both are getter-only, so the two always stay opposite.
            NotCanEdit = !CanEdit;
        }


        public bool CanEdit { get; }
        public bool NotCanEdit { get; }
        public System.Windows.Input.ICommand InvalidateCommand
        {
            get;
            private set;
        }
        public string Description { get; }
        public string LongDescription
        {
            get;
            private set;
        }
        public string DisplayName
        {
            get;
            private set;
        }
        public string Category
        {
            // The internal setter lets code in this assembly change the category after
            // construction.
            get;
            internal set;
        }
        /// <summary>
        /// Plain auto-property, so despite the ReactiveObject base, setting it raises no
        /// PropertyChanged.
        /// </summary>
        public bool IsEnabled
        {
            get;
            set;
        }
        public string Name { get; }
    }
}
