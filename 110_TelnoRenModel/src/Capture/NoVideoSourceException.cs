/*
 * Exception type with only a parameterless constructor, so it carries no message or inner
 * exception.
 */
using System;
using TelnoRen.Model;

namespace TelnoRen.Model.Capture
{
    public class NoVideoSourceException : Exception
    {
        public NoVideoSourceException()
        {
        }
    }
}
