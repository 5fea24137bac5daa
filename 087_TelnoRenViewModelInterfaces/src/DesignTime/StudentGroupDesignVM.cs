/*
 * Holds one row for design-time student and group lists. The constructor sets the name, email and
 * two flags, and every other property keeps its default. Address, Address2, Address3, Phone,
 * Handicap and Sessions have private setters that nothing calls, so they always read null.
 */
using System.Collections.Generic;
using System.Windows.Input;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    // ReSharper disable once UnusedMember.Global
    public class StudentGroupDesignVM : IStudentGroupVM
    {
        #region Constructors

        /// <summary>
        /// Name and IsStudent cannot change after construction because their setters are private,
        /// while Email and IsLinks remain writable.
        /// </summary>
        public StudentGroupDesignVM(string name, string email, bool isLinks, bool isStudent)
        {
            Name = name;
            Email = email;
            IsLinks = isLinks;
            IsStudent = isStudent;
        }

        #endregion

        #region Properties

        public ICommand MenuKeyDownCommand { get; set; }
        public string Name { get; private set; }

        public string Email { get; set; }

        public string Address { get; private set; }

        public string Address2 { get; private set; }
        
        public string Address3 { get; private set; }

        public string Phone { get; private set; }

        public bool IsLinks { get; set; }

        public bool IsStudent { get; private set; }

        public IList<ISession> Sessions { get; private set; }

        public string Handicap { get; private set; }

        #endregion
    }
}
