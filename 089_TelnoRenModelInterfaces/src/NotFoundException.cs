/*
 * Exception for something not found, with empty, message, and message-plus-inner-exception
 * constructors.
 */
using System;

namespace TelnoRen.Model.Interfaces;

[Serializable]
public class NotFoundException : Exception
{
    public NotFoundException()
    {
    }

    public NotFoundException(string message)
        : base(message)
    {
    }

    public NotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
