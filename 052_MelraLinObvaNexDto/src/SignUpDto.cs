/*
 * Holds the four fields of a password sign-up; its single constructor requires all four, and the
 * setters allow later changes.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class SignUpDto
    {
		public SignUpDto(string firstName, string lastName, string email, string password)
        {
            this.FirstName = firstName;
            this.LastName = lastName;
            this.Email = email;
            this.Password = password;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }
        
        public string Password { get; set; }
    }
}
