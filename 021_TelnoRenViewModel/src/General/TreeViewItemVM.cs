/*
 * Models one node of the club tree shown in the viewport status panel, tying its expand and select
 * state back to that panel. Selecting a node that has a Tag makes that club the panel's
 * SelectedClub. Selecting a node with children expands it, and any other selection change
 * collapses it. Expanding a node with children collapses the other nodes in the panel's Clubs
 * list, so only one branch stays open.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using ReactiveUI;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.General;

public sealed class TreeViewItemVM : ReactiveObject, ITreeViewItemVM
{
    private readonly ViewPortStatusPanelVM _vm;
    private string _name;
    private bool _isExpanded;
    private bool _isSelected;

    public TreeViewItemVM(ViewPortStatusPanelVM vm, List<ITreeViewItemVM> children)
    {
        _vm = vm;
        Children = new ReadOnlyObservableCollection<ITreeViewItemVM>(new ObservableCollection<ITreeViewItemVM>(children));
    }

    public TreeViewItemVM(ViewPortStatusPanelVM vm)
    {
        _vm = vm;
        Children = new ReadOnlyObservableCollection<ITreeViewItemVM>(new ObservableCollection<ITreeViewItemVM>());
    }

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // The equality check ends the chain in which collapsing other nodes sets their
            // IsExpanded and re-enters this setter.
            if(_isExpanded == value)
            {
                return;
            }

            this.RaiseAndSetIfChanged(ref _isExpanded, value);

            if (_isExpanded && Children.Count > 0)
            {
                //Collapse all other
                foreach(ITreeViewItemVM item in _vm.Clubs)
                {
                    if(item != this)
                    {
                        item.IsExpanded = false;
                    }
                }
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if(_isSelected == value)
            {
                return;
            }

            this.RaiseAndSetIfChanged(ref _isSelected, value);

            if (_isSelected && Tag is not null)
            {
                // Tag has to hold a Club here, because any other non-null object makes this cast
                // throw.
                _vm.SelectedClub = (Club)Tag;
            }

            // Deselecting a node, or selecting a node without children, always collapses it.
            if(_isSelected && Children.Count > 0)
            {
                IsExpanded = true;
            }
            else
            {
                IsExpanded = false;
            }
        }
    }

    public object? Tag { get; set; }
    public ReadOnlyObservableCollection<ITreeViewItemVM> Children { get; set; }
}
