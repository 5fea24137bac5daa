/*
 * Checks instructor credentials by hashing the given password with a fixed salt and looking up an
 * Instructor whose username and stored hash both match.
 */
using NHibernate.Criterion;
using TelnoRen.Common;
using TelnoRen.Model.Persistence.DB.Entities;
namespace TelnoRen.Model.Persistence.DB.Login
{
    public class LoginHelper
    {
        public static Instructor TryLogin(string username, string password)
        {
            Instructor user = null;
            user = Login(username, password);
            return user;
        }

        public static Instructor Login(string username, string password)
        {
            // Null arguments return null before any query runs.
            if (username == null || password == null)
            {
                return null;
            }

            string encodedPass = EncodePassword(password);

            return Instructor.FindOne(Expression.Eq("Username", username), Expression.Eq("Password", encodedPass));
        }

        /// <summary>
        /// Login compares hashes, so stored passwords only match if they were encoded by this same
        /// method and salt.
        /// </summary>
        public static string EncodePassword(string value)
        { 
            return MD5Encoder.EncodeToString(value, "PASSWORD_SALT_PLACEHOLDER");
        }
    }
}
