/*
 * Links roles to dashboards in RoleDashBoard, lists the dashboards a role has or lacks, and
 * deletes single role privileges and role attributes. Every query is a constant SQL string run
 * through BaseDAL. Adding and deleting a link use the instance's RoleId and DashBoardId
 * properties, so both must be set before the call, while the other methods take their keys as
 * arguments.
 */
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class RoleDashBoardDAL : BaseDAL
    {

        private const string DeleteRoleAttribute_sql = @"DELETE FROM MetaDataSSOMap 
							WHERE RoleId = @RoleId
							AND MetadataId = @pId ";

        #region DEFAULT SQLs
        private const string GetRoleAttribute_Details_sql =
                            @"SELECT MetadataId ,ImplicitFilter
                            FROM MetaDataSSOMap
                             WHERE RoleId = @RoleId";

        /// <summary>
        /// Lists the roles linked to a dashboard, joined to Roles for Name and Sequence. There is
        /// no ORDER BY, so row order is up to the database.
        /// </summary>
        private const string GetRolesForDashBoard_sql =
                            @"SELECT RD.RoleId, R.Name, R.Sequence 
							FROM Roles R, RoleDashBoard RD
							WHERE RD.RoleId = R.Id
							AND DashBoardId = @DashBoardId ";

        private const string AddRoleDashBoard_sql =
                            @"INSERT INTO RoleDashBoard (RoleId, DashBoardId) 
							VALUES (@RoleId, @DashBoardId); SELECT CAST(scope_identity() AS INT)";

        private const string DeleteRoleDashBoard_sql =
                            @"DELETE FROM RoleDashBoard 
							WHERE RoleId = @RoleId
							AND DashBoardId = @DashBoardId ";

        /// <summary>
        /// Matches a privilege row either by its number or by a seccode equal to that number's
        /// text, because DeleteRolePrivilege passes the same value both ways.
        /// </summary>
        private const string DeleteRolePrivilege_sql =
                            @"DELETE FROM AppRoleSecMap 
							WHERE fk_role = @RoleId
							AND (secenum = @pId OR seccode = @pCode) ";

        private const string GetRoleDashBoards_sql =
                           @"SELECT DashBoardId
							FROM RoleDashBoard
							WHERE RoleId = @RoleId";

        /// <summary>
        /// Lists only dashboards not marked deleted whose creator still has a Users row, sorted by
        /// name.
        /// </summary>
        private const string GetRoleDashBoards_Details_sql =
                            @"SELECT RD.Id, RD.DashBoardId, 
							D.Name, D.Description, D.LastUpdatedByUserId, D.LastUpdatedOn, 
							U.FirstName, U.LastName 
							FROM RoleDashBoard RD, DashBoard D, Users U 
							WHERE RD.RoleId = @RoleId 
							AND RD.DashBoardId = D.Id 
							AND D.CreatedByUserId = U.Id 
							AND D.Deleted = 'N'  
							ORDER BY D.Name ";


        /// <summary>
        /// This query joins the user on LastUpdatedByUserId, not on CreatedByUserId as the details
        /// query does. For the same role the two can return different dashboards.
        /// </summary>
        private const string GetRoleDashBoardsDetails_id_sql =
                            @"SELECT  RD.DashBoardId FROM RoleDashBoard RD, DashBoard D, Users U 
							WHERE RD.RoleId = @RoleId 
							AND RD.DashBoardId = D.Id 
							AND D.LastUpdatedByUserId = U.Id 
							AND D.Deleted = 'N'  
							ORDER BY D.Name ";

        /// <summary>
        /// Returns dashboards that are not deleted and not yet linked to the role; the NOT IN
        /// subquery leaves out current links.
        /// </summary>
        private const string GetRoleDashBoardsid_sql =
                         @"SELECT D.Id FROM DashBoard D, Users U  
						 WHERE D.LastUpdatedByUserId = U.Id  
						 AND D.Deleted = 'N'  
						 AND D.Id NOT IN   
						 	(SELECT DashBoardId FROM RoleDashBoard  
						 	WHERE RoleId = @RoleId)  
						 ORDER BY D.Name ";
        #endregion

        #region PROPERTY

        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        /// <value>
        /// The Id
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the RoleId
        /// </summary>
        /// <value>
        /// The RoleId
        /// </value>
        public int RoleId { get; set; }

        /// <summary>
        /// Together with RoleId, this is the key that AddRoleDashBoard and DeleteRoleDashBoard act
        /// on.
        /// </summary>
        public int DashBoardId { get; set; }
        #endregion

        #region METHOD

        /// <summary>
        /// AddRoleDashBoard
        /// </summary>
        /// <returns></returns>
        public int AddRoleDashBoard()
        {
            int result = -1;
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", RoleId},
                    {"DashBoardId", DashBoardId}
                };

            // The identity comes from the scope_identity select and is also kept in Id.
            result = BaseDAL.ExecuteAndReturnIdentity(AddRoleDashBoard_sql, col);
            Id = result;
            return result;
        }

        /// <summary>
        /// DeleteRoleDashBoard
        /// </summary>
        /// <returns></returns>
        public int DeleteRoleDashBoard()
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", RoleId},
                    {"DashBoardId", DashBoardId}
                };
            // Deletes by the RoleId and DashBoardId pair, so every link row for that pair is
            // removed; Id plays no part.
            return BaseDAL.Execute(DeleteRoleDashBoard_sql, col);
        }

        public static List<int> GetRoleDashBoards(int roleId)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", roleId}
                };
            // Returns every linked dashboard id, deleted dashboards included, since RoleDashBoard
            // is read without joining DashBoard.
            return BaseDAL.Query<int>(GetRoleDashBoards_sql, col);
        }

        /// <summary>
        /// GetRolesForDashBoard
        /// </summary>
        /// <param name="dashBoardId"></param>
        /// <returns></returns>
        public List<ValtaTo.DataTransferObjects.DTO_Role> GetRolesForDashBoard(int dashBoardId)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"DashBoardId", dashBoardId}
                };
            return BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_Role>(GetRolesForDashBoard_sql, col);
        }

        /// <summary>
        /// GetRoleDashBoards_Details
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public List<ValtaTo.DataTransferObjects.DTO_RoleDashBoardDetails> GetRoleDashBoards_Details(int roleId)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", roleId}
                };
            return BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_RoleDashBoardDetails>(GetRoleDashBoards_Details_sql, col);
        }

        public List<int> GetRoleDashBoardsIDs(int roleId)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", roleId}
                };
            List<int> ar = BaseDAL.Query<int>(GetRoleDashBoardsDetails_id_sql, col);
            return ar;
        }


        /// <summary>
        /// GetRoleDashBoardsToAdd
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public List<int> GetRoleDashBoardsToAdd(int roleId)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", roleId}
                };
            List<int> ar = BaseDAL.Query<int>(GetRoleDashBoardsid_sql, col);
            return ar;
        }



        /// <summary>
        /// DeleteRolePrivilege
        /// </summary>
        /// <param name="role"></param>
        /// <param name="penum"></param>
        /// <returns></returns>
        public int DeleteRolePrivilege(int role, int penum)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", role},
                    { "pId", penum},
                    { "pCode", penum.ToString()}
                };
            // For penum 15 the parameters are pId=15 and pCode='15'.
            return BaseDAL.Execute(DeleteRolePrivilege_sql, col);
        }

        public List<ValtaTo.DataTransferObjects.DTO_GetRoleAttribute> GetRoleAttribute(int roleId)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", roleId}
                };
            // Reads MetadataId and ImplicitFilter for every attribute mapped to the role.
            return BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_GetRoleAttribute>(GetRoleAttribute_Details_sql, col);
        }

        public int DeleteRoleAttribute(int role, int pid)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", role},
                    { "pId", pid}
                };
            return BaseDAL.Execute(DeleteRoleAttribute_sql, col);
        }

        #endregion
    }
}
