using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Stance.TestData;

/// <summary>
/// All output is deterministic: positions seed the per-cell variation, and the test sample uses
/// seed 42.
/// </summary>
public static class FootPressureDataGenerator
{
	/// <summary>
	/// Produces values from 0 to 255, and cells outside the foot shape stay 0. Rotation is in
	/// degrees. centerX is a column and centerY is a row.
	/// </summary>
	public static int[,] GenerateFootPattern(int rows, int cols, int centerX, int centerY, double rotation, int intensity)
	{
		int[,] gridData = new int[rows, cols];

		// Convert rotation to radians for easier calculation
		double angREAL = rotation * Math.PI / 180;

		// Calculate rotation matrix components
		double angSin = Math.Sin(angREAL);
		double angCos = Math.Cos(angREAL);

		// For each cell in the grid
		for (int row = 0; row < rows; row++)
		{
			for (int col = 0; col < cols; col++)
			{
				// Translate coordinates to be relative to center
				int xTranslated = col - centerX;
				int yTranslated = row - centerY;

				// Apply rotation transformation
				double xRot = xTranslated * angCos - yTranslated * angSin;
				double yRot = xTranslated * angSin + yTranslated * angCos;

				// Scale to normalized coordinates
				double xnormrot = xRot / 12 * 2; // scale by about 1/4 foot
				double ynormrot = yRot / 7 * 2; // scale by about 1/4 foot

				double r2;

				// Modified ellipse equation to favor lower half (heel)
				if (xnormrot < 0)
					// Heel area - narrower ellipse
					r2 = Math.Pow(xnormrot, 2) + Math.Pow(ynormrot / (5.0 / 7.0), 2);
				else
				{
					// Base ellipse center position (shifted toward heel)
					double ellipseCenterX = 0.2;

					// Original ellipse equation
					r2 = Math.Pow(xnormrot - ellipseCenterX, 2) + Math.Pow(ynormrot, 2);

					// Vertical bar
					if (xnormrot > 0.7 && Math.Abs(ynormrot) < 0.9)
					{
						// Create distance-based shaping for bar edges
						double barIndent = 0;

						// Left edge bar
						if (ynormrot < -0.3)
						{
							// This and the next block can only raise barIndent, and the result
							// feeds the min below, which widens the toe strip.
							barIndent = Math.Max(barIndent,
								0.3 - Math.Pow(xnormrot - 0.9, 2) - Math.Pow(ynormrot + 0.6, 2) * 3);
						}

						// Right edge bar
						if (ynormrot >= -0.3 && ynormrot < 0.5)
						{
							barIndent = Math.Max(barIndent,
								0.2 - Math.Pow(xnormrot - 0.8, 2) - Math.Pow(ynormrot + 0.1, 2) * 2);
						}

						// Create narrow rectangular strip near the outside
						r2 = Math.Min(r2, 0.8 - barIndent);
					}
				}

				// If within the modified ellipse
				if (r2 < 1)
				{
					// Base shape: heel is rounded circle, toes are tapered
					double baseShape;

					// Heel, arch and toe bands split at x = -0.5 and x = 0.4 in normalized units.
					if (xnormrot < -0.5)
						// Heel region - rounder circular shape
						baseShape = 0.9 - Math.Abs(ynormrot) * 0.5;
					else if (xnormrot > 0.4)
						// Toe region - more tapered to ellipse
						baseShape =
							0.7 -
							Math.Abs(ynormrot) * 0.5 -
							Math.Pow(xnormrot - 0.7, 2);
					else
					{
						// Middle region - transition between heel and toes
						// Calculate the heel emphasis for arch region
						double heelCompensation = Math.Max(
							0,
							-0.5 * (Math.Pow(xnormrot, 2) + 0.5 * Math.Pow(ynormrot + 0.2, 2) - 0.3)
						);
						baseShape = 1 -
						            Math.Pow(xnormrot - 0.2, 2) -
						            Math.Pow(ynormrot, 2) -
						            heelCompensation;
					}

					// Calculate intensity based on position relative to ellipse
					double value = (1 - r2) * baseShape * intensity;

					// Add more variation for realism - using deterministic randomization
					// Use a seed derived from position to keep output deterministic but varied
					var rand = new Random(row * cols + col + (int)(rotation * 100));
					// The factor is in the range [0.9, 1.1), so a 180 intensity can reach about
					// 198 before clamping.
					double variation = 0.9 + 0.2 * rand.NextDouble();
					int intValue = (int)(value * variation);

					// Assign intensity value (can be 0-intensity)
					gridData[row, col] = Math.Max(0, Math.Min(255, intValue));
				}
			}
		}

		return gridData;
	}

	/// <summary>
	/// Changes data in place. Border cells are never touched, so the neighbor lookup stays in
	/// bounds.
	/// </summary>
	public static void AddEdgeNoise(int[,] data, Random rnd, double noiseProbability = 0.01, int maxNoiseValue = 5)
	{
		int rows = data.GetLength(0);
		int cols = data.GetLength(1);

		// Skip the outermost border
		for (int row = 1; row < rows - 1; row++)
		{
			// Noise is only placed on cells that were zero, so the footprint values themselves are
			// unchanged.
			for (int col = 1; col < cols - 1; col++)
			{
				// Target cells that are empty
				if (data[row, col] == 0)
				{
					// Only consider cells next to a non-zero cell
					bool hasNonZeroNeighbor = HasNonZeroNeighbor(data, row, col);

					// Only add noise if there's a non-zero neighbor
					if (hasNonZeroNeighbor && rnd.NextDouble() < noiseProbability)
					{
						// Set a low value
						data[row, col] = rnd.Next(1, maxNoiseValue + 1);
					}
				}
			}
		}
	}

	// Helper method to check if there's any non-zero neighbor
	static bool HasNonZeroNeighbor(int[,] data, int row, int col)
	{
		// The bounds check lets this be called on edge cells as well.
		int rows = data.GetLength(0);
		int cols = data.GetLength(1);

		// Check immediate neighbors (8-connectivity)
		for (int rowOffset = -1; rowOffset <= 1; rowOffset++)
		{
			for (int colOffset = -1; colOffset <= 1; colOffset++)
			{
				// Skip the center cell (itself)
				if (rowOffset == 0 && colOffset == 0) continue;

				int nRow = row + rowOffset;
				int nCol = col + colOffset;

				// Check bounds
				if (nRow >= 0 && nRow < rows && nCol >= 0 && nCol < cols)
				{
					// If we found a non-zero neighbor, return true
					if (data[nRow, nCol] > 0)
						return true;
				}
			}
		}

		return false;
	}

	// Adds random noise pixels across the entire pad
	public static void AddRandomNoise(int[,] data, Random rnd, double noiseProbability = 0.001, int maxNoiseValue = 3)
	{
		int rows = data.GetLength(0);
		int cols = data.GetLength(1);

		// Every cell, zero ones included, first has a chance to become noise. Otherwise a nonzero
		// cell drifts by ±1.
		for (int row = 0; row < rows; row++)
		{
			for (int col = 0; col < cols; col++)
			{
				// Randomly add or modify pixels with low probability
				if (rnd.NextDouble() < noiseProbability)
					// Either add a new pixel or modify existing one slightly
					data[row, col] = rnd.Next(1, maxNoiseValue + 1);
				else if (data[row, col] > 0)
				{
					// Slightly modify existing pixel values (+/-1)
					int variation = rnd.Next(-1, 2); // -1, 0, or 1
					// Stays at 1 or more, so a footprint cell never drops to empty.
					data[row, col] = Math.Max(1, data[row, col] + variation);
				}
			}
		}
	}

	/// <summary>
	/// Two mirrored, rotated feet at 1/4 and 3/4 of the width, with the pad offset set to 10 mm on
	/// both axes.
	/// </summary>
	public static PressureSample CreateTestSample(SIRectangle[,] cellBounds)
	{
		// Grid matrix parameters
		int rows = cellBounds.GetLength(0);
		int cols = cellBounds.GetLength(1);

		// Create random number generator with deterministic seed for consistent results
		var rnd = new Random(42);

		// TEST : Generate left foot pattern (data left = right side of plate)
		// Center it at about 1/4 from left, center vertically
		int leftCenterX = cols / 4 + 0;
		int leftCenterY = rows / 2;
		int[,] leftFootData = GenerateFootPattern(rows, cols, leftCenterX, leftCenterY, -15, 180);

		// TEST : Generate right foot pattern (mirrored, data right = left side of plate)
		// Center it at about 3/4 from left, center vertically
		int rightCenterX = (cols * 3) / 4;
		int rightCenterY = rows / 2;
		int[,] rightFootData = GenerateFootPattern(rows, cols, rightCenterX, rightCenterY, 15, 150);

		// TEST : Combine the two feet into one grid
		int[,] combinedGridData = new int[rows, cols];
		// Taking the max per cell keeps the stronger foot where the two overlap.
		for (int row = 0; row < rows; row++)
		{
			for (int col = 0; col < cols; col++)
				combinedGridData[row, col] = Math.Max(leftFootData[row, col], rightFootData[row, col]);
		}

		// Add noise around the outside edges
		AddEdgeNoise(combinedGridData, rnd);

		// Add random noise throughout the entire plate with low probability
		AddRandomNoise(combinedGridData, rnd);

		var rawSample = new RawPressureSample(combinedGridData, null, 1.0, TimeSpan.Zero);
		var offset = new Length2d(
			Length.FromMillimeters(10),
			Length.FromMillimeters(10)
		);

		return new PressureSample(rawSample, offset);
	}
}
