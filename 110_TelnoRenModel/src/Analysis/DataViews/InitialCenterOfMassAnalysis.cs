/*
 * Publishes a take's initial center of mass as an observable and lets it be overwritten. Without a
 * unit of work, the stream is a single value read at construction. With one, each UpdatedTake
 * event for the same take id re-reads the take and emits the new value. The stream starts with the
 * value read at construction and drops consecutive repeats. Z is stored negated and always read
 * back as zero or below.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Model.Interfaces.Wrappers;
using System;
using System.Reactive.Linq;

namespace TelnoRen.Model.Analysis.DataViews;

public sealed class InitialCenterOfMassAnalysis : IInitialCenterOffMassAnalysis, IDisposable
{
   private readonly IUnitOfWork? _unitOfWork;
   private readonly IObservable<Length3> _initialCoMObs;
   private readonly ITakeWithData _take;
   private bool _isDisposed;

   public InitialCenterOfMassAnalysis(ITakeWithData take, IUnitOfWork? unitOfWork)
   {
      _unitOfWork = unitOfWork;
      _take = take ?? throw new ArgumentNullException(nameof(take));

      var comInitial = ReadInitialCenterOfMass(take.Entity);

      if (unitOfWork == null)
      {
         _initialCoMObs = Observable.Return(comInitial);
         return;
      }

      // Each subscriber attaches its own UpdatedTake handler, which is detached when its
      // subscription is disposed.
      var takeUpdates = Observable.FromEvent<Take>(h => unitOfWork.UpdatedTake += h,
                                                   h => unitOfWork.UpdatedTake -= h)
                                  .Where(v => v.Id == take.Id);

      _initialCoMObs =
         takeUpdates.Select(_ => unitOfWork.DoReadOnly(c =>
         {
            // Falls back to the in-memory entity when the store returns no take for the id.
            var t = c.GetTake(take.Id) ?? take.Entity;
            return ReadInitialCenterOfMass(t);
         }))
         .StartWith(comInitial)
         .DistinctUntilChanged();
   }

   public void Dispose()
   {
      if (_isDisposed)
         return;

      try
      {
      }
      finally
      {
         _isDisposed = true;
      }
   }

   public void SetInitialCenterOfMass(Length3 newCom)
   {
      var take = _take.Entity;

      // Creates the CenterOfMass when it is missing, so the assignments below have a target.
      if (take.CenterOfMass == null)
      {
         take.CenterOfMass = new CenterOfMass();
      }

      _take.Entity.CenterOfMass.X = newCom.X;
      _take.Entity.CenterOfMass.Y = newCom.Y;
      // Z is stored negated, and reading it back gives -|stored|. A newCom.Z of -20 mm stores 20
      // and reads back as -20. A newCom.Z of 20 mm stores -20 and also reads back as -20.
      _take.Entity.CenterOfMass.Z = -newCom.Z;

      // Without a unit of work, only the in-memory entity changes and no new value is emitted.
      _unitOfWork?.Do(c => 
      {
         c.SaveTake(_take.Entity);
      });
   }

   public IObservable<Length3> InitialCenterOfMass => _initialCoMObs;

   internal static Length3 ReadInitialCenterOfMass(Take t)
   {
      return new Length3
      (
         t.CenterOfMass?.X ?? UnitsNet.Length.FromMillimeters(0),
         t.CenterOfMass?.Y ?? UnitsNet.Length.FromMillimeters(0),
         UnitsNet.Length.FromMillimeters(-Math.Abs(t.CenterOfMass?.Z?.Millimeters ?? 0))
      );
   }
}
