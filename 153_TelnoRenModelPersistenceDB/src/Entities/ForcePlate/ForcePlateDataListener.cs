/*
 * Declares a void delegate with no parameters, so its listeners get a signal but no data.
 */
namespace TelnoRen.Model.Persistence.DB.Entities.ForcePlate
{
    public delegate void ForcePlateDataListener();
}
