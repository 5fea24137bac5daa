using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using TelnoRen.ViewModel.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

// Mesh (re)building of CombinedLinesVisual3D: one tube child per line with at least two points.
public sealed partial class CombinedLinesVisual3D
{
    /// <summary>
    /// Rebuilds the tubes from <see cref="Lines"/>. The n-th drawable line reuses the n-th tube's
    /// child visual; its mesh is kept when the line content is unchanged and the radius is the one
    /// it was built with, and rebuilt otherwise. Surplus tubes are removed.
    /// </summary>
    private void UpdateVisual3D()
    {
        var lines = Lines ?? Array.Empty<Line>();
        // Compared with the same tolerance UpdateVisualScale uses.
        var radiusChanged = Math.Abs(_builtRadius - _tubeRadius) >= 1e-6;
        var entries = new List<TubeEntry>(lines.Length);

        foreach (var line in lines)
        {
            // One point gives no direction for a tube.
            if (line.Points == null || line.Points.Length < 2)
                continue;

            var index = entries.Count;
            var existing = index < _tubeVisuals.Count ? _tubeVisuals[index] : null;
            if (existing != null && !radiusChanged && existing.Line is { } built && LineContentEquals(built, line))
            {
                entries.Add(existing);
                continue;
            }

            var material = new DiffuseMaterial(new SolidColorBrush(line.Color.Adapt()));
            var path = DecimatePoints(line.Points.Select(p => p.Adapt()).ToList());
            var model = new GeometryModel3D(BuildTubeMesh(path, _tubeRadius), material) { BackMaterial = material };
            var visual = existing?.Visual ?? new ModelVisual3D();
            visual.Content = model;
            if (!Children.Contains(visual))
                Children.Add(visual);

            entries.Add(new TubeEntry { Visual = visual, Model = model, Line = line, Material = material });
        }

        // Tubes beyond the current line count are taken out of the scene.
        for (var i = entries.Count; i < _tubeVisuals.Count; i++)
            Children.Remove(_tubeVisuals[i].Visual);

        _tubeVisuals.Clear();
        _tubeVisuals.AddRange(entries);
        _builtRadius = _tubeRadius;
    }
}
