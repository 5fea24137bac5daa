using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ITestSetVM
{
 // is null when test hasn't been persisted yet
 int? Id { get; }
 /// <summary>
 /// Name and Description are read-only here; editing goes through the create or edit view model.
 /// </summary>
 string Name { get; }
 string Description { get; }

 List<IActivitySelectableItem> Activities { get; }
}
