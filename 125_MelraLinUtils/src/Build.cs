namespace MelraLin.Utils
{
    public static class Build
    {
        public static bool IsDebug
        {
            get
            {
                #if DEBUG
                return true;
                #else
                return false;
                #endif
            }
        }

        public static bool IsRelease => !IsDebug;
    }
}
