/*
 * Checks credentials through LoginHelper and makes the returned instructor the workspace's active
 * instructor; Dispose has nothing to release.
 */
using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.DB.Helpers;
using TelnoRen.Common;

namespace TelnoRen.Model.Data.Persistence
{
    public class PersistenceLogic : IDisposable
    {
        public PersistenceLogic()
        {
        }

        #region Account Management

        /// <summary>
        /// Function to log the user in with a Username and Password
        /// </summary>
        public bool Login(string username, string password)
        {
            // A null result returns false and leaves the active instructor unchanged.
            Instructor instructor = LoginHelper.TryLogin(username, password);
            if (instructor != null)
            {
                StateModel.Instance.Workspace.ActiveInstructor = instructor;
                return true;
            }
            return false;
        }


        #endregion //Account Management

        public void Dispose()
        {
        }
    }
}
