using System;

namespace MotionCatalyst.Logging
{
    /// <summary>
    /// Useful type of exception to throw in test code to make it easier to pick out in log traces.
    /// </summary>
    public sealed class TestException : Exception
    {
        /// <summary>
        /// AssertFail records whether the test expected an assertion failure.
        /// </summary>
        public TestException(string description, bool assertFail) : base(description)
        {
            AssertFail = assertFail;
        }

        public bool AssertFail { get; }
    }
}
