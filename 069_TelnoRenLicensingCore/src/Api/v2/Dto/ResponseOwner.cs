namespace TelnoRen.Licensing.Core.Api.v2.Dto
{
    /// <summary>
    /// The owner part of a licence server response. The owner's name and type are read from the
    /// licence itself (MotionCatalystLicense.Owner, ResponseLicense.OwnerType), so it has no members.
    /// </summary>
    public class ResponseOwner
    {
        public ResponseOwner()
        {

        }
    }
}
