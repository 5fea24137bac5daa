/*
 * Flips int matrices in place and compares them element by element. HorizontalFlip reverses the
 * second index within each first-index slice, and VerticalFlip reverses the first index within
 * each second-index slice. Applying both amounts to a 180° rotation, which FlipMirrorRotate uses
 * to combine its three options.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Utils;

public static class TwoDimensionalArrayExtensions
{
    public static void FlipMirrorRotate(this int[,] data, bool mirror, bool flip, bool rotate180)
    {
        // Flip plus mirror already makes a 180° rotation, and rotating again undoes it, so all
        // three together leave the data unchanged.
        if (mirror && flip && rotate180)
            return;
        if (flip)
            data.VerticalFlip();
        if (mirror)
            data.HorizontalFlip();
        // The rotation runs both flips, so combined with one flip that flip cancels: flip plus
        // rotate180 leaves only a horizontal flip.
        if (rotate180)
        {
            data.VerticalFlip();
            data.HorizontalFlip();
        }
    }

    public static void HorizontalFlip(this int[,] inputMatrix)
    {
        var width = inputMatrix.GetLength(0);
        var height = inputMatrix.GetLength(1);
        for (var i = 0; i <= width - 1; i++)
        for (int front = 0, back = height - 1; front < back; front++, back--)
            (inputMatrix[i, front], inputMatrix[i, back]) = (inputMatrix[i, back], inputMatrix[i, front]);
    }

    public static void VerticalFlip(this int[,] inputMatrix)
    {
        var width = inputMatrix.GetLength(0);
        var height = inputMatrix.GetLength(1);
        for (var j = 0; j <= height - 1; j++)
        for (int front = 0, back = width - 1; front < back; front++, back--)
            (inputMatrix[front, j], inputMatrix[back, j]) = (inputMatrix[back, j], inputMatrix[front, j]);
    }

    public static bool SequenceEquals(this int[,]? a, int[,]? b)
    {
        // Equal references cover both the same array and two nulls.
        if (a == b)
            return true;
        if (a == null || b == null)
            return false;

        // Equal lengths can still differ in shape, such as 2x3 against 3x2, which the next check
        // rejects.
        if (a.Length != b.Length)
            return false;

        if (a.GetLength(0) != b.GetLength(0) || a.GetLength(1) != b.GetLength(1))
            return false;

        for (var i = 0; i < a.GetLength(0); i++)
        for (var j = 0; j < a.GetLength(1); j++)
            if (a[i, j] != b[i, j])
                return false;

        return true;
    }
}
