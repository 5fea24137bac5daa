namespace TelnoRen.Utilities.Threads.ThreadSafeWrapper
{
    /// <summary>
    /// The interface the Test sample wraps its object in: each member is passed on to Test's member of the same name.
    /// </summary>
    public interface ITest
    {
        void DoIt();
        void Print(string a, string b);
        void Print(int i, int j);
        int Sum(int i, int j);
        string Sum(string a, string b);
    }
}
