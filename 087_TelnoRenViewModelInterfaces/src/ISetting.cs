/*
 * A family of setting view model contracts built on ISettingVM, which holds a name. They add
 * editing metadata, typed values, double and long ranges with optional bounds and a step, actions,
 * an override flag, arrays and read-only value lists. An implementation combines the interfaces it
 * needs.
 */
using ReactiveUI;
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISettingVM
    {
        string Name { get; }
    }

    public interface ISettingExVM : ISettingVM
    {
        bool CanEdit { get; }
        /// <summary>
        /// NotCanEdit exists beside CanEdit so a binding can use the inverse without a converter;
        /// the implementation has to keep the two consistent.
        /// </summary>
        bool NotCanEdit { get; }
        ICommand InvalidateCommand { get; }
        string Description { get; }
        string DisplayName { get; }
        string Category { get; }
        
        bool IsEnabled { get; set; }
    }

    public interface ISettingValueVM<T> : ISettingVM
    {
        T Value { get; set; }
    }

    /// <summary>
    /// Default, Max, Min and Step are nullable, so null means that no bound, default or step
    /// applies.
    /// </summary>
    public interface ISettingValueDoubleRangeVM : ISettingValueVM<double>
    {
        double? Default { get; }
        double? Max { get; }
        double? Min { get; }
        ICommand ResetToDefaultValueCommand { get; }
        double? Step { get; }
    }

    public interface ISettingValueLongRangeVM : ISettingValueVM<long>
    {
        long? Default { get; }
        long? Max { get; }
        long? Min { get; }
        ICommand ResetToDefaultValueCommand { get; }
        long? Step { get; }
    }

    /// <summary>
    /// Here the value is itself a delegate, and DoCommand is the bindable way to invoke it.
    /// </summary>
    public interface ISettingValueActionVM : ISettingValueVM<System.Action>
    {
        ICommand DoCommand { get; }
    }

    public interface ISettingOverrideVM
    {
        bool Override { get; set; }
    }

    public interface ISettingActionVM : ISettingExVM
    {
        /// <summary>
        /// Returns the delegate, while Do runs the action directly.
        /// </summary>
        System.Action Value();
        void Do();
        ICommand DoCommand { get; }
    }

    public interface ISettingArrayVM<T>
    {
        T[] Value { get; set; }
    }

    /// <summary>
    /// The out modifier makes the interface covariant, so a list of a derived type can be used
    /// where a base type is expected.
    /// </summary>
    public interface ISettingValuesVM<out T>
    {
        System.Collections.Generic.IReadOnlyList<T> Values { get; }
    }
}
