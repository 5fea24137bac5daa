/*
 * Returns the identifier of a newly created share request; the empty constructor leaves Id at 0.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class CreateRecordingShareRequestResultDto
    {
        public CreateRecordingShareRequestResultDto(int id)
        {
            Id = id;
        }

        public CreateRecordingShareRequestResultDto()
        {
        }

        public int Id { get; set; }
    }
}
