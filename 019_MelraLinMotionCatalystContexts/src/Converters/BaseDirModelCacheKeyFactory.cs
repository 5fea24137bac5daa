using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace MelraLin.MotionCatalyst.Contexts.Converters;

public sealed class BaseDirModelCacheKeyFactory : IModelCacheKeyFactory
{
    public object Create(DbContext context, bool designTime)
    {
        // Include BaseDir in the key so contexts with different BaseDirs don't share a model.
        if (context is ScDbContext scDbContext)
        {
            // A context with no BaseDir keys with a null path, so it shares a model only with
            // other contexts that have none.
            return (context.GetType(), scDbContext.BaseDir?.FullName, designTime);
        }

        return (context.GetType(), designTime);
    }
}
