/*
 * Loads the data sharing definitions as one asynchronous result.
 */
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;

namespace TelnoRen.Model.Interfaces.DataSharing;

public interface IDataSharingDefinitionModel
{
    Task<DataSharingDefinition> GetDefinitions();
}
