using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.Utils.Types;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Custom visual that renders the trace lines of a joint as 3D tubes built from triangle meshes,
/// with hover highlighting of each tube.
/// </summary>
public sealed partial class CombinedLinesVisual3D : ModelVisual3D, IVisual3DTooltip, IVisual3DMouseHoverEvents, IVisual3DDefaultColor
{
   #region Constants
   private const           int                                ThetaDiv = 8;
   #endregion

   #region Fields
   private                 double                                  _tubeRadius;
   private readonly        Vector3                                 _cameraPosition;
   /// <summary>
   /// Each entry keeps the tube's original DiffuseMaterial so that hover can be undone without
   /// rebuilding any geometry.
   /// </summary>
   private readonly        List<(ModelVisual3D, Line, DiffuseMaterial)> _tubeVisuals = [];
   #endregion

   #region Dependency Properties
   public static readonly DependencyProperty LinesProperty =
      DependencyProperty.Register( nameof( Lines ), typeof( Line[] ), typeof( CombinedLinesVisual3D ),
                                   new UIPropertyMetadata( Array.Empty<Line>(), ( o, _ ) => ( (CombinedLinesVisual3D)o ).UpdateVisual3D() ) );
   #endregion

   #region Properties
   /// <summary>Name of the joint for tooltip display</summary>
   public string JointName { get; set; } = "Joint";

   /// <summary>All lines to be rendered</summary>
   public Line[] Lines
   {
      get => (Line[])GetValue( LinesProperty );
      set => SetValue( LinesProperty, value );
   }
   #endregion

   #region Constructors
   /// <summary>Creates a new combined lines visual with specified scaling and camera position</summary>
   public CombinedLinesVisual3D( float visualScale, Vector3 cameraPosition )
   {
      // Tube radius is visualScale/250. For example, a scale of 125 gives a radius of 0.5.
      _tubeRadius      = visualScale * ( 0.5 / 125 );
      _cameraPosition  = cameraPosition;
   }

   /// <summary>
   /// Updates the tube radius when the visual scale changes.
   /// </summary>
   public void UpdateVisualScale( float visualScale )
   {
      var newTubeRadius = visualScale * ( 0.5 / 125 );
      // Changes smaller than 1e-6 are ignored, which avoids rebuilding every tube mesh for
      // negligible scale jitter.
      if ( Math.Abs( newTubeRadius - _tubeRadius ) < 0.000001d ) return;

      _tubeRadius = newTubeRadius;
      UpdateVisual3D();
   }
   #endregion

   #region IVisual3DTooltip Implementation
   /// <summary>
   /// Gets the tooltip text to display when hovering over this visual
   /// </summary>
   public string TooltipText => $"{JointName} Trace";

   /// <summary>
   /// Gets or sets the standard color for resetting highlights
   /// </summary>
   public System.Windows.Media.Color DefaultColor { get; set; } = System.Windows.Media.Colors.Orange;

   /// <summary>
   /// Handles mouse enter events for discrete hover highlighting.
   /// Swaps each visible tube's DiffuseMaterial for a brighter, unlit MaterialGroup.
   /// Leaves ALL geometry, points, thickness, and other properties untouched.
   /// Only the visual appearance changes temporarily.
   /// </summary>
   public void OnMouseEnter( UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool )
   {
      foreach ( var ( tubeVisual, _, originalMaterial ) in _tubeVisuals )
      {
         if ( tubeVisual.Content is not GeometryModel3D geo ) continue;
         // Only tubes with solid-colour brushes are highlighted. Any other brush keeps its
         // original look during hover.
         if ( originalMaterial.Brush is not SolidColorBrush originalBrush ) continue;

         var hoverColor = BrightenColor( originalBrush.Color );
         var material   = new MaterialGroup();
         material.Children.Add( new DiffuseMaterial( new SolidColorBrush( hoverColor ) ) );
         // Emissive alpha 60 makes the tube glow slightly regardless of lighting.
         material.Children.Add( new EmissiveMaterial( new SolidColorBrush( Color.FromArgb( 60, hoverColor.R, hoverColor.G, hoverColor.B ) ) ) );

         geo.Material = material;
      }
   }

   /// <summary>
   /// Handles mouse leave events, restoring each tube's original DiffuseMaterial.
   /// Only the appearance is affected - geometry, points, thickness remain untouched.
   /// </summary>
   public void OnMouseLeave( UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool )
   {
      foreach ( var ( tubeVisual, _, originalMaterial ) in _tubeVisuals )
      {
         if ( tubeVisual.Content is GeometryModel3D geo )
            geo.Material = originalMaterial;
      }
   }

   /// <summary>
   /// Brightens the given color by adding a fixed amount to each RGB component, capped at 255.
   /// Used only for the temporary visual highlight on hover - does NOT modify any stored data.
   /// </summary>
   private static Color BrightenColor( Color color, int amount = 60 )
   {
      // Each component is clamped before the cast so bright channels saturate at 255 instead of
      // wrapping. For example, R=220 with +60 becomes 255, not 24.
      return Color.FromArgb( color.A,
                             (byte)Math.Min( 255, color.R + amount ),
                             (byte)Math.Min( 255, color.G + amount ),
                             (byte)Math.Min( 255, color.B + amount ) );
   }
   #endregion

   #region Private Helpers
   /// <summary>
   /// Builds a triangle mesh representing a multi-segment tube path of constant radius.
   /// Creates ring geometry at each path point using parallel transport frames.
   /// </summary>
   private static MeshGeometry3D BuildTubeMesh( List<Point3D> path, double radius, int thetaDiv )
   {
      var mesh    = new MeshGeometry3D();
      var points  = new Point3DCollection();
      var normals = new Vector3DCollection();
      var indices = new Int32Collection();

      var pathPointCount = path.Count;
      // At least two points are needed to form a tangent, so fewer returns an empty mesh.
      if ( pathPointCount < 2 )
         return mesh;

      //-- Compute tangent directions along the path
      var tangents = new Vector3D[pathPointCount];
      var fallback = new Vector3D( 0, 0, 1 );

      for ( var i = 0; i < pathPointCount; i++ )
      {
         Vector3D tangent;
         if ( i == 0 )
            tangent = path[1] - path[0];
         else if ( i == pathPointCount - 1 )
            tangent = path[pathPointCount - 1] - path[pathPointCount - 2];
         else
            tangent = path[i + 1] - path[i - 1];

         // Zero-length tangents from duplicate points reuse the last valid direction. If the first
         // points coincide, +Z is used.
         if ( tangent.LengthSquared > 1e-10 )
         {
            tangent.Normalize();
            fallback = tangent;
         }
         else
            tangent = fallback;

         tangents[i] = tangent;
      }

      //-- Compute parallel transport frames (prevents twist at bends)
      var frames = ComputeParallelTransportFrames( tangents );

      //-- Generate ring of vertices at each path point using frames
      for ( var i = 0; i < pathPointCount; i++ )
      {
         var center     = path[i];
         var frame      = frames[i];
         var normalRight  = frame.Right;
         var normalUp     = frame.Up;

         for ( var j = 0; j < thetaDiv; j++ )
         {
            var theta = 2.0 * Math.PI * j / thetaDiv;
            // The unit ring direction doubles as the vertex normal, since a tube's surface normal
            // points straight out from its axis.
            var twist = normalRight * Math.Cos( theta ) + normalUp * Math.Sin( theta );

            var vertex = center + twist * radius;

            points.Add( vertex );
            normals.Add( twist );
         }
      }

      // -- Create triangle indices connecting adjacent rings
      for ( var i = 0; i < pathPointCount - 1; i++ )
      {
         // Rings are laid out consecutively with thetaDiv vertices each. This order must match the
         // vertex loop above.
         var ring1Start = i * thetaDiv;
         var ring2Start = ( i + 1 ) * thetaDiv;

         for ( var j = 0; j < thetaDiv; j++ )
         {
            // Wrapping to 0 closes the seam between the last and first vertex of each ring.
            var j1 = ( j + 1 ) % thetaDiv;

            var topLeft     = ring1Start + j;
            var topRight    = ring1Start + j1;
            var bottomLeft  = ring2Start + j;
            var bottomRight = ring2Start + j1;

            // The winding order, with top-right before bottom-left, is counter-clockwise seen from
            // outside the tube, so each face's front points out for lighting and culling.
            indices.Add( topLeft );
            indices.Add( topRight );
            indices.Add( bottomLeft );

            indices.Add( topRight );
            indices.Add( bottomRight );
            indices.Add( bottomLeft );
         }
      }

      mesh.Positions        = points;
      mesh.Normals          = normals;
      mesh.TriangleIndices  = indices;
      return mesh;
   }

   /// <summary>
   /// Computes parallel transport frames along a path of tangent directions.
   /// Prevents twist artifacts at path bends by transporting the normal frame
   /// along the curve using rotation-based correction instead of independent recalculation.
   /// </summary>
   private static (Vector3D Right, Vector3D Up)[] ComputeParallelTransportFrames( Vector3D[] tangents )
   {
      var count = tangents.Length;
      var frames = new (Vector3D, Vector3D)[count];

      //-- Initialize first frame: compute an arbitrary normal perpendicular to first tangent
      var t0 = tangents[0];
      var normal0 = FindPerpendicular( t0 );
      var binormal0 = Vector3D.CrossProduct( t0, normal0 );
      binormal0.Normalize();
      frames[0] = ( normal0, binormal0 );

      //-- Parallel transport along the path: rotate previous frame to align with current tangent
      for ( var i = 1; i < count; i++ )
      {
         var prevTangent = tangents[i - 1];
         var currTangent = tangents[i];
         var prevNormal  = frames[i - 1].Item1;

         //-- Compute rotation axis (cross product of tangents)
         var crossProd = Vector3D.CrossProduct( prevTangent, currTangent );
         var crossLength = crossProd.Length;

         //-- If tangents are nearly parallel, skip rotation (use same frame)
         if ( crossLength > 1e-10 )
         {
            crossProd.Normalize();

            //-- Compute rotation angle between tangents
            var dotProd = Vector3D.DotProduct( prevTangent, currTangent );
            // Atan2 of the sine and cosine stays accurate for both small and near-180-degree
            // angles, unlike Acos of the dot product alone.
            var angle = Math.Atan2( crossLength, dotProd );  //-- angle between tangents

            //-- Create rotation quaternion and apply to frame normal
            var rotation = new Quaternion( crossProd, angle * 180.0 / Math.PI );

            var matrix = Matrix3D.Identity;
            matrix.Rotate( rotation );

            var newNormal = matrix.Transform( prevNormal );

            //-- Re-project to ensure perpendicular constraint (avoid numerical drift)
            newNormal = newNormal - Vector3D.DotProduct( newNormal, currTangent ) * currTangent;
            newNormal.Normalize();

            var newBinormal = Vector3D.CrossProduct( currTangent, newNormal );

            frames[i] = ( newNormal, newBinormal );
         }
         else
         {
            //-- Tangents nearly parallel: keep previous frame orientation
            var normal = prevNormal - Vector3D.DotProduct( prevNormal, currTangent ) * currTangent;
            normal.Normalize();
            var binormal = Vector3D.CrossProduct( currTangent, normal );
            frames[i] = ( normal, binormal );
         }
      }

      return frames;
   }

   /// <summary>Finds a vector perpendicular to the given one by trying standard axes</summary>
   private static Vector3D FindPerpendicular( Vector3D v )
   {
      Vector3D axis;
      // Crossing with the axis least aligned with v keeps the result far from zero length before
      // normalisation.
      if ( Math.Abs( v.X ) < Math.Abs( v.Y ) && Math.Abs( v.X ) < Math.Abs( v.Z ) )
         axis = new Vector3D( 1, 0, 0 );
      else if ( Math.Abs( v.Y ) < Math.Abs( v.Z ) )
         axis = new Vector3D( 0, 1, 0 );
      else
         axis = new Vector3D( 0, 0, 1 );

      var cross = Vector3D.CrossProduct( v, axis );
      cross.Normalize();
      return cross;
   }

   /// <summary>Decimates points using simple perpendicular distance filtering</summary>
   private static List<Point3D> DecimatePoints( List<Point3D> points, double epsilon = 0.001 )
   {
      if ( points.Count <= 2 )
         return points;

      var simplified = new List<Point3D>( points.Count ) { points[0] };
      for ( var i = 1; i < points.Count - 1; i++ )
      {
         var point       = points[i];
         // Distances are measured against the last kept point, not the original previous point, so
         // a slow curve still accumulates and gets kept.
         var prevPoint   = simplified[^1];
         var nextPoint   = points[i + 1];

         var distance = PointLineDistance( point, prevPoint, nextPoint );
         if ( distance > epsilon )
            simplified.Add( point );
      }
      // The endpoints are always kept, so the path's extent is preserved.
      simplified.Add( points[^1] );

      return simplified;
   }

   /// <summary>Calculates perpendicular distance from point to line segment</summary>
   private static double PointLineDistance( Point3D point, Point3D lineStart, Point3D lineEnd )
   {
      var lineVec     = lineEnd - lineStart;
      var pointVec    = point - lineStart;

      var lineLength = lineVec.LengthSquared;
      // Coincident endpoints give no line direction, so the plain point distance is returned
      // instead.
      if ( lineLength < 1e-20 )
         return ( point - lineStart ).Length;

      var cross = Vector3D.CrossProduct( lineVec, pointVec );
      // The cross product's magnitude divided by the line length gives the distance to the
      // infinite line, not to the clamped segment.
      return cross.Length / Math.Sqrt( lineLength );
   }
   #endregion
}
