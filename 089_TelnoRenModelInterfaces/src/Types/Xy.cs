/*
 * A generic pair of X and Y values with record value equality.
 */
namespace TelnoRen.Model.Interfaces.Types;

public readonly record struct Xy<T>(T X, T Y);
