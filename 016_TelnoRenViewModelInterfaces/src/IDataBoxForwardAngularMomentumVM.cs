/*
 * A graph data box for forward angular momentum. On top of everything IDataBoxGraphVM offers, it
 * adds the maximum value and its timing as a TimeSpan.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using System;
using System.Reactive.Linq;
using UnitsNet;
using System.Windows;
using UnitsNet.Units;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Analysis.DataViews;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxForwardAngularMomentumVM : IDataBoxGraphVM
    {
        IUnitValueVM<AngularMomentumValue> Max { get; }
        IUnitValueVM<TimeSpan> MaxTiming { get; }
    }
}
