/*
 * Pairs a managed array with an OrtValue created over that same memory. Writes through the indexer
 * or the Array property are seen by ONNX Runtime, and its output appears in the array.
 */
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities.Extensions;
using Microsoft.ML.OnnxRuntime;

namespace MelraLin.Video.ML.Helpers;

/// <summary>
/// Container that holds both the managed array and the OrtValue referencing it
/// to prevent garbage collection of the array while ONNX still holds a reference
/// </summary>
public sealed class OrtTensorArray<T> : IDisposable where T : unmanaged
{
    public long[] Shape { get; }
    public T[] Array { get; }
    public OrtValue OrtValue { get; }

    public int Length => Array.Length;
    public int Rank => Shape.Length;

    /// <summary>
    /// Allocates a zeroed array sized to the product of the shape. For example, shape [1, 3, 4]
    /// gives 12 elements.
    /// </summary>
    public OrtTensorArray(long[] shape)
    {
        Shape = shape;
        Array = new T[shape.ReduceProduct()];
        OrtValue = OrtValue.CreateTensorValueFromMemory<T>(OrtMemoryInfo.DefaultInstance, Array, Shape);
    }
    public OrtTensorArray(T[] array, long[] shape)
    {
        // A supplied array must match the shape's element count exactly.
        if (array.Length != shape.ReduceProduct())
        {
            throw new ArgumentException("Incorrect array length for shape")
                .AddData(array.Length).AddData(shape.Length);
        }

        Shape = shape;
        Array = array;
        OrtValue = OrtValue.CreateTensorValueFromMemory<T>(OrtMemoryInfo.DefaultInstance, Array, Shape);
    }

    public static implicit operator T[](OrtTensorArray<T> tensorArray) => tensorArray.Array;
    public static implicit operator OrtValue(OrtTensorArray<T> tensorArray) => tensorArray.OrtValue;

    /// <summary>
    /// Only the OrtValue is released. The managed array stays valid.
    /// </summary>
    public void Dispose()
    {
        OrtValue?.Dispose();
    }

    public T this[int i]
    {
        get => Array[i];
        set => Array[i] = value;
    }
    /// <summary>
    /// Reads a row-major element with one index per dimension, each checked against its dimension.
    /// </summary>
    public T Get(params int[] indices)
    {
        if (indices.Length != Rank)
        {
            throw new ArgumentException($"Number of indices ({indices.Length}) must match the tensor rank ({Rank})");
        }

        var flatIndex = 0;
        var stride = 1;

        // Calculate the flat index from the n-dimensional indices
        for (var i = Rank - 1; i >= 0; i--)
        {
            if (indices[i] < 0 || indices[i] >= Shape[i])
            {
                throw new IndexOutOfRangeException(
                    $"Index {indices[i]} is out of range for dimension {i} with size {Shape[i]}");
            }

            flatIndex += indices[i] * stride;
            stride *= (int)Shape[i];
        }

        return Array[flatIndex];
    }

}
