using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.ViewModel.Assessment;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// An activity in the assessment's activity list (SelectActivityItemVM) writes its favourite state to the database (a recording
/// double of the unit of work) only when the user toggles it.
/// </summary>
public sealed class SelectActivityItemVMTests
{
    [Fact]
    public void StoredFavourite_ListedAsUnsupported_StaysStored_UntilTheUserTogglesIt()
    {
        VmTestEnvironment.Init();
        var unitOfWork = Fake.Of<IUnitOfWork>();
        var item = new SelectActivityItemVM(ActivityDescription.Activities.Values.First(), isFavorite: true, isEnabled: false, "", unitOfWork);
        Assert.Empty(Fake.Of(unitOfWork).Calls);

        item.IsFavorite = true;
        Assert.Single(Fake.Of(unitOfWork).Calls, c => c.Name == "Do");
        item.Dispose();
    }
}
