/*
 * Turns the model's live club list into one sorted list of view models, then splits it into
 * per-type bound collections. It also builds a context menu for picking a take's club. Every
 * filtered collection follows AllClubs, so adds and removes in the model reach each group through
 * DynamicData. Subscriptions live in _cds, and the object is only usable until Dispose releases
 * them.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Alias;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using Club = MelraLin.MotionCatalyst.DomainModel.Entities.Golf.Club;

namespace TelnoRen.ViewModel.General;

public sealed class GolfClubsVM : IGolfClubsVM
{
    private bool _isDisposed;
    private readonly ReadOnlyObservableCollection<IGolfClubVM> _drivers;
    private readonly ReadOnlyObservableCollection<IGolfClubVM> _woods;
    private readonly ReadOnlyObservableCollection<IGolfClubVM> _hybrids;
    private readonly ReadOnlyObservableCollection<IGolfClubVM> _wedges;
    private readonly ReadOnlyObservableCollection<IGolfClubVM> _irons;
    private readonly ReadOnlyObservableCollection<IGolfClubVM> _putters;
    private readonly ReadOnlyObservableCollection<IGolfClubVM> _others;

    #region Components

    /// <summary>
    /// Holds the seven filter-and-bind subscriptions so that Dispose can end them together.
    /// </summary>
    private readonly DisposableGroup _cds = new();

    #endregion

    public GolfClubsVM(IGolfClubsModel golfClubsModel)
    {
        ArgumentNullException.ThrowIfNull(golfClubsModel);
        // Each model club is wrapped once by Transform, and the sorted result becomes the shared
        // source that every per-type collection below connects to.
        AllClubs = golfClubsModel.AllClubs
            .Connect()
            .Transform(v => (IGolfClubVM)new GolfClubVM(v))
            .Sort(Comparer<IGolfClubVM>.Create((a, b) =>
                {
                    // When both names start with a digit, they are compared in argument order, so
                    // "7 Iron" and "9 Iron" keep whatever ascending order NaturalComparer gives.
                    if ( char.IsDigit(a.Name[0]) && char.IsDigit(b.Name[0])) return new NaturalComparer().Compare(a.Name, b.Name);
                    // In every other case the arguments are swapped, which reverses
                    // NaturalComparer's order. Two names such as "Driver" and "Putter", or a mix
                    // like "3 Wood" and "Driver", therefore sort the opposite way to digit-led
                    // pairs.
                    return new NaturalComparer().Compare(b.Name, a.Name);
                }))
            .AsObservableList();
        // Each Bind fills a read-only collection and keeps it updated while its subscription in
        // _cds is alive. A club whose type is none of the seven filtered here appears only in
        // AllClubs.
        AllClubs.Connect().Filter(x => x.Type == ClubTypeEnum.Driver).Bind(out _drivers).Subscribe().AddTo(_cds);
        AllClubs.Connect().Filter(x => x.Type == ClubTypeEnum.Wood).Bind(out _woods).Subscribe().AddTo(_cds);
        AllClubs.Connect().Filter(x => x.Type == ClubTypeEnum.Hybrid).Bind(out _hybrids).Subscribe().AddTo(_cds);
        AllClubs.Connect().Filter(x => x.Type == ClubTypeEnum.Wedge).Bind(out _wedges).Subscribe().AddTo(_cds);
        AllClubs.Connect().Filter(x => x.Type == ClubTypeEnum.Iron).Bind(out _irons).Subscribe().AddTo(_cds);
        AllClubs.Connect().Filter(x => x.Type == ClubTypeEnum.Putter).Bind(out _putters).Subscribe().AddTo(_cds);
        AllClubs.Connect().Filter(x => x.Type == ClubTypeEnum.Unknown).Bind(out _others).Subscribe().AddTo(_cds);
    }

    public IObservableList<IGolfClubVM> AllClubs { get; }

    public ReadOnlyObservableCollection<IGolfClubVM> Drivers => _drivers;

    public ReadOnlyObservableCollection<IGolfClubVM> Woods => _woods;

    public ReadOnlyObservableCollection<IGolfClubVM> Hybrids => _hybrids;

    public ReadOnlyObservableCollection<IGolfClubVM> Wedges => _wedges;

    public ReadOnlyObservableCollection<IGolfClubVM> Irons => _irons;

    public ReadOnlyObservableCollection<IGolfClubVM> Putters => _putters;

    public ReadOnlyObservableCollection<IGolfClubVM> Others => _others;

    /// <summary>
    /// Builds a one-off menu from AllClubs.Items at call time, so clubs added later are missing
    /// until it is rebuilt. Only the top-level item uses shouldShow, which defaults to an
    /// observable of true.
    /// </summary>
    public IDelegatedMenuItem CreateContextMenuItem(ITakeVM takeVm, IObservable<bool>? shouldShow = null)
    {
        shouldShow ??=  Observable.Return(true);
        var allTypes = Enum.GetValues<ClubTypeEnum>().ToList();
        var parent = new DelegatedMenuItem("Club", false, shouldShow);

        // Only types passing IsChoosableClubType get a submenu, and such a type still gets an
        // empty submenu when it has no clubs.
        foreach (var type in allTypes)
            if (type.IsChoosableClubType())
            {
                var typeMenu = new DelegatedMenuItem(Enum.GetName(type)!, false);

                foreach (var model in AllClubs.Items.Where(c => c.Type == type))
                {
                    // The club's Id is the item's parameter, and the command passes it to
                    // takeVm.ChangeClub.
                    var item = new DelegatedMenuItem<int>(model.Name, true, model.Club.Id)
                        { Command = ReactiveCommand.Create<int>(takeVm.ChangeClub) };
                    typeMenu.Children.Add(item);
                }

                parent.Children.Add(typeMenu);
            }

        return parent;
    }

    public void Dispose()
    {
        // A repeat Dispose call returns at once.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            AllClubs.Dispose();

            _cds.Dispose();
        }
        finally
        {
            // The flag is set even if a disposal throws, so a later call will not try again.
            _isDisposed = true;
        }
    }
}
