// Stand-in for Vanara.PInvoke.Ole (Ole32): binding a display name to a moniker (CreateBindCtx,
// MkParseDisplayName of ole32.dll), as plain P/Invoke declarations.
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Vanara.PInvoke
{
    public static partial class Ole32
    {
        private const string Lib = "ole32.dll";

        /// <summary>Gives a new bind context; reserved must be 0.</summary>
        [DllImport(Lib)]
        public static extern HRESULT CreateBindCtx(uint reserved, out IBindCtx ppbc);

        /// <summary>
        /// Turns a display name into a moniker; pchEaten receives the number of characters parsed.
        /// </summary>
        [DllImport(Lib, CharSet = CharSet.Unicode)]
        public static extern HRESULT MkParseDisplayName(IBindCtx pbc, string szUserName, ref uint pchEaten, ref IMoniker ppmk);
    }
}
