using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Graph.Models;

namespace IXVEVO.SureAdmin.Core.Interfaces
{
    /// <summary>
    /// Provides an interface for logging in a user to Microsoft Graph
    /// </summary>
    public interface IMicrosoftGraphService
    {
        /// <summary>
        /// Call then method from your MSAL authentication handler
        /// </summary>
        /// <param name="accessToken"></param>
        void Login(string accessToken);

        /// <summary>
        /// Call to logout the Graph service
        /// </summary>
        void Logout();

        /// <summary>
        /// Indicates if a user has been authenticated to Microsoft Graph
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary> 
        /// Gets the logged in user
        /// </summary>
        /// <returns>
        /// The <see cref="User"/> containing the logged in user or <c>null</c> if not found
        /// </returns>
        Task<User> GetUser();

        /// <summary>
        /// Gets all the groups the logged in user is a member of
        /// </summary>
        /// <returns></returns>
        Task<IList<Group>?> GetUserGroups();

        /// <summary>
        /// Gets the group represented by the identifier
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        Task<Group?> GetGroup(string groupId);
    }
}
