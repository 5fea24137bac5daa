using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Station;

/// <summary>
/// Pure matcher: (stations × slots) × (recall edges) → new proposed edges. No LiquidState, no
/// ref-counting — returns only the edges that the anchor baseline doesn't already cover.
/// </summary>
internal static class PlateDistributionSolver
{
   internal sealed record SolverEdge(
      Guid StationId,
      Guid SlotPositionId,
      string SlotName,
      string DeviceId);

   private const double SizeToleranceMm = 2.0;

   /// <summary>
   /// Maximum-cardinality bipartite matching (stations ↔ slots). Given the connected devices,
   /// stations, and current anchor edges, matches the devices and slots not yet covered by the
   /// anchor baseline and returns the matched edges that appear in every maximum matching.
   ///
   /// The maximum matching guarantee means adding station 2 to a 2-station route always produces
   /// the full 2-edge assignment regardless of slot ordering, because we try all slots per device
   /// (not just the first one registered).
   ///
   /// Returns <c>[]</c> when no new edges are needed (the anchors already form a maximum matching).
   /// </summary>
   internal static IReadOnlyList<SolverEdge> Solve(
      IReadOnlyList<StationInput> stations,
      IReadOnlyList<SensorPlateDeviceForcePlate> compatibleDevices,
      IReadOnlyList<RecallEdge> anchorEdges)
   {
      // Nothing can be paired without at least one station and one device.
      if (stations.Count == 0 || compatibleDevices.Count == 0) return Array.Empty<SolverEdge>();
      // With several stations, an empty anchor baseline means no user assignment has been made yet.
      // Running the full solver in this state risks writing edges the user never confirmed.
      // Wait until at least one assignment exists.
      if (stations.Count > 1 && anchorEdges.Count == 0) return Array.Empty<SolverEdge>();

      var anchoredDeviceIds = new HashSet<string>(anchorEdges.Select(e => e.DeviceId));
      var anchoredSlots     = new HashSet<(Guid, Guid)>(anchorEdges.Select(e => (e.StationId, e.SlotPositionId)));

      // Devices already used by an anchor edge are left out, so the solver never moves or
      // duplicates a confirmed assignment.
      var deviceList = compatibleDevices.Where(d => !anchoredDeviceIds.Contains(d.Identifier.ToStringId())).ToList();
      var unanchoredSlots = stations
         .SelectMany(s => s.Positions
            .Where(p => !anchoredSlots.Contains((s.StationId, p.LayoutDeviceId)))
            .Select(p => (StationId: s.StationId, Slot: p)))
         .ToList();

      // When either side is fully anchored there is nothing left to match.
      if (deviceList.Count == 0 || unanchoredSlots.Count == 0) return Array.Empty<SolverEdge>();

      var parsedDims    = deviceList.Select(d => (Device: d, Dims: ForcePlateIdentifierTorbetro.TryParseFromIdentifier(d.Identifier, out _, out _, out var size) ? size : (Length2d?)null)).ToList();
      int n = deviceList.Count;
      int m = unanchoredSlots.Count;

      var allEdges = new List<(int di, int si)>();
      for (int di = 0; di < n; di++)
      {
         var deviceDims = parsedDims[di].Dims;
         for (int si = 0; si < m; si++)
         {
            var slot             = unanchoredSlots[si];
            Length2d slotDimMm   = slot.Slot.Size.Size;

            // A device whose identifier gives no size may match any slot, so an unparsed plate
            // competes for every free position.
            if (!deviceDims.HasValue || RotationInvariantMatch(deviceDims.Value, slotDimMm))
               allEdges.Add((di, si));
         }
      }

      var maximum = MaxBipartiteMatching(n, m, allEdges);
      int maxSize = maximum.Count;
      if (maxSize == 0) return Array.Empty<SolverEdge>();

      var newEdges = new List<SolverEdge>();
      foreach (var (di, si) in maximum)
      {
         var (stationId, slot) = unanchoredSlots[si];
         var reducedEdges = allEdges.Where(e => e.di != di || e.si != si).ToList();
         // Removing this one edge and re-solving tests whether some other maximum matching avoids
         // it. The pairing is proposed only if every maximum matching needs it, so ambiguous
         // choices between same-size plates are left to the user.
         if (MaxBipartiteMatching(n, m, reducedEdges).Count < maxSize)
            newEdges.Add(new SolverEdge(stationId, slot.LayoutDeviceId, slot.Name, parsedDims[di].Device.Identifier.ToStringId()));
      }

      return newEdges;
   }

   private static bool RotationInvariantMatch(Length2d a, Length2d b)
   {
      // Sorting each size into long and short side makes the test ignore rotation.
      var aW = Math.Max(a.X.Millimeters, a.Y.Millimeters);
      var aH = Math.Min(a.X.Millimeters, a.Y.Millimeters);
      var bW = Math.Max(b.X.Millimeters, b.Y.Millimeters);
      var bH = Math.Min(b.X.Millimeters, b.Y.Millimeters);
      // The tolerance is strict and applied per side after sorting, so a 600×400 plate fits a
      // 400×601 slot but not a 400×602 one.
      return Math.Abs(aW - bW) < SizeToleranceMm && Math.Abs(aH - bH) < SizeToleranceMm;
   }

   private static List<(int, int)> MaxBipartiteMatching(
      int deviceCount, int slotCount, List<(int di, int si)> edges)
   {
      // Standard Kuhn's algorithm: maximum cardinality bipartite matching.
      var adj = new List<int>[deviceCount];
      for (int i = 0; i < deviceCount; i++) adj[i] = new List<int>();
      foreach (var (di, si) in edges) adj[di].Add(si);

      var matchSlot = new int[slotCount];
      Array.Fill(matchSlot, -1);
      int matchCount = 0;
      for (int di = 0; di < deviceCount; di++)
      {
         // Visited marks are reset for each device, as each search for an augmenting path starts
         // fresh.
         var visited = new bool[slotCount];
         if (Dfs(di, adj, matchSlot, visited)) matchCount++;
      }

      var result = new List<(int, int)>();
      // The result is built from the slot side, so each slot appears at most once and each device
      // at most once.
      for (int si = 0; si < slotCount; si++)
         if (matchSlot[si] >= 0) result.Add((matchSlot[si], si));
      return result;
   }

   private static bool Dfs(int di, List<int>[] adj, int[] matchSlot, bool[] visited)
   {
      foreach (var si in adj[di])
      {
         if (visited[si]) continue;
         visited[si] = true;
         // A taken slot is reclaimed only if its current device can be moved along another
         // augmenting path, so earlier matches are never lost.
         if (matchSlot[si] == -1 || Dfs(matchSlot[si], adj, matchSlot, visited))
         {
            matchSlot[si] = di;
            return true;
         }
      }
      return false;
   }
}

/// <summary>
/// A single recall edge: a device assigned to a specific (station, slot) position. Used as the
/// anchor baseline of the <see cref="PlateDistributionSolver"/>, whose devices and slots it skips.
/// </summary>
internal readonly record struct RecallEdge(
   Guid StationId,
   Guid SlotPositionId,
   string DeviceId,
   string MatchedSerial);
