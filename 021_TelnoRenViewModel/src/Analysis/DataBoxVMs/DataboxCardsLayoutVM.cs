/*
 * Menu entry for a cards layout whose display name is looked up from a localization key and
 * refreshed whenever the culture changes.
 */
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using System.Globalization;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class DataboxCardsLayoutVM : ReactiveObject, ICardsLayoutEntryVM
{
    private readonly string _localizationKey;
    private string _name;

    private bool _isDisposed;

    public bool IsEnabled { get; set; } = true;

    public bool Visibility { get; set; } = true;

    public DataboxCardsLayoutVM(CardsLayoutEnum layout, string localizationKey)
    {
        CardsLayout = layout;
        _localizationKey = localizationKey;
        _name = Loc.Service.GetString(localizationKey);
        // The static service keeps this instance reachable through the handler until Dispose
        // unsubscribes.
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged(object sender, CultureInfo cultureInfo)
    {
        // Goes through the setter so bound views receive the new text.
        Name = Loc.Service.GetString(_localizationKey);
    }

    public CardsLayoutEnum CardsLayout { get; set; }

    public string Name
    {
        get => _name;
        private set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        Loc.Service.CultureChanged -= OnCultureChanged;

        _isDisposed = true;
    }
}
