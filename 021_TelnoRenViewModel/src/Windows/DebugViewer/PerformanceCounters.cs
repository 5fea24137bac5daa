using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Keeps track of various performance counters used for debugging/logging purposes.
/// </summary>
public static class PerformanceCounters
{
   /// <summary>
   /// The number of times that the buffer controller ran the bf filter for viewport a.
   /// </summary>
   public static int NumTimesFilteringRanA { get; private set; }

   /// <summary>
   /// The number of times that the buffer controller ran leg cropping for viewport a.
   /// </summary>
   public static int NumTimesSelectionRanA { get; private set; }

   /// <summary>
   /// The number of times that the buffer controller ran the bf filter for viewport b.
   /// </summary>
   public static int NumTimesFilteringRanB { get; private set; }

   /// <summary>
   /// The number of times that the buffer controller ran leg cropping for viewport b.
   /// </summary>
   public static int NumTimesSelectionRanB { get; private set; }

   /// <summary>
   /// Only viewports A and B are counted; any other value throws instead of being ignored.
   /// </summary>
   public static void IncNumTimesFilteringRan(ViewPort viewport)
   {
      // The increments are not atomic, so calls from several threads at once can lose counts.
      if (viewport == ViewPort.A)
      {
         NumTimesFilteringRanA++;
      }
      else if (viewport == ViewPort.B)
      {
         NumTimesFilteringRanB++;
      }
      else
      {
         throw new ArgumentOutOfRangeException();
      }
   }

   /// <summary>
   /// Same rule as the filtering counter: viewports other than A and B throw
   /// ArgumentOutOfRangeException.
   /// </summary>
   public static void IncNumTimesSelectionRan(ViewPort viewport)
   {
      if (viewport == ViewPort.A)
      {
         NumTimesSelectionRanA++;
      }
      else if (viewport == ViewPort.B)
      {
         NumTimesSelectionRanB++;
      }
      else
      {
         throw new ArgumentOutOfRangeException();
      }
   }
}
