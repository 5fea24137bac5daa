using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls
{
    /// <summary>Represents a progress bar where the user can specify 
    /// whether the operation has completed, for example a user cancelled it.</summary>
    [TemplateVisualState(GroupName = CompleteStateGroup, Name = NotCompleteState)]
    [TemplateVisualState(GroupName = CompleteStateGroup, Name = CompleteState)]
    public sealed class ProgressBarCompletable : ProgressBar
    {
        /// <summary>Gets or sets if the operation is complete</summary>
        public static readonly DependencyProperty IsCompleteProperty = For<ProgressBarCompletable>.Register(x => x.IsComplete, false, FrameworkPropertyMetadataOptions.AffectsRender, IsCompleteChanged);

        /// <summary>
        /// These names must match the VisualState names in the template; GoToState returns false
        /// and changes nothing when a state is missing.
        /// </summary>
        private const string CompleteStateGroup = "CompleteStateGroup";
        private const string NotCompleteState   = "NotComplete";
        private const string CompleteState      = "Complete";

        public bool IsComplete
        {
            // Falls back to false if the stored value is not a bool.
            get => GetValue(IsCompleteProperty) as bool? ?? false;
            set => SetValue(IsCompleteProperty, value);
        }

        // Set state based on our state
        private static void IsCompleteChanged(ProgressBarCompletable src, DependencyPropertyChangedEventArgs<bool> value)
        {
            // Passing true lets the template play its transitions between the two states.
            if (value.NewValue)
                VisualStateManager.GoToState(src, CompleteState, true);
            else
                VisualStateManager.GoToState(src, NotCompleteState, true);
        }

        public override void OnApplyTemplate()
        {
            // A newly applied template starts in the state matching IsComplete; later changes to
            // IsComplete move it through IsCompleteChanged.
            base.OnApplyTemplate();

            // initial state
            VisualStateManager.GoToState(this, IsComplete ? CompleteState : NotCompleteState, true);
        }
    }
}
