/*
 * Reads and writes roles and the data tied to them: role rows in Roles, security codes in
 * AppRoleSecMap and metadata attribute mappings in MetaDataSSOMap. Most methods build a SQL string
 * with named parameters and pass it to BaseDAL's Query, Execute or ExecuteAndReturnIdentity, so no
 * connection or transaction is held here. Initialize has to run first, because it asks
 * SchemaInitDAL to create the tables, sets up the shared static cache and rewrites older security
 * codes in existing rows. GetRole calls GetRolePrivileges, which turns each stored code into a
 * feature security object through FeatureSecurityDAL.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public class RoleDAL : BaseDAL
    {
        /// <summary>
        /// Static, so one dictionary is shared by every RoleDAL instance. Initialize creates it
        /// only while it is still null, so repeated calls keep the same dictionary and its entries.
        /// </summary>
        protected static ConcurrentDictionary<int, ValtaTo.DataTransferObjects.DTO_Role> rolesecurity_cache;

        #region DEFAULT SQLs 

        // note executing an insert statment using @ techinque
        // the keys are the feild names with the @ prefix
        private const string CreateNewRole_sql =
            @" INSERT INTO Roles (Name, Sequence, AutoApprove, Available) output INSERTED.Id VALUES (  @Name, @Sequence, @AutoApprove, @Available); SELECT CAST(scope_identity() AS INT)";
        #endregion

        /// <summary>
        /// Each code-rewriting step is guarded by a row check on the old code. After a first run
        /// has moved the data, calling this again changes no rows.
        /// </summary>
        public static void Initialize(string moreinfo)
        {
            //create the tables if does not exist or empty do nothing
            SchemaInitDAL.CreateRolesTable();
            SchemaInitDAL.CreateRoleSecurityTables();
            SchemaInitDAL.CreateRolesMetadata();

            if (rolesecurity_cache == null)
            {
                rolesecurity_cache = new ConcurrentDictionary<int, ValtaTo.DataTransferObjects.DTO_Role>();
            }

            string sqlQuery = string.Empty;

            // Renames the stored codes in place, so roles that held the old Add or Edit code keep
            // the same privilege under the Create or Update name. Each update runs only when a row
            // with the old name exists.
            if (SchemaInitDAL.check_row_exist("AppRoleSecMap", "seccode", "VisualUnit_Add") == true)
            {
                sqlQuery = "update AppRoleSecMap set seccode='VisualUnit_Create' where seccode='VisualUnit_Add'";
                BaseDAL.Execute(sqlQuery);
            }

            if (SchemaInitDAL.check_row_exist("AppRoleSecMap", "seccode", "VisualUnit_Edit") == true)
            {
                sqlQuery = "update AppRoleSecMap set seccode='VisualUnit_Update' where seccode='VisualUnit_Edit'";
                BaseDAL.Execute(sqlQuery);
            }
            // Each role that holds the old workspace code first gains VisualUnit_Create (15) and
            // Workspace_AttachVisualUnit (80). Only after that is the old code deleted, because
            // both inserts take their role list from the rows the delete removes. The NOT IN
            // subqueries keep a role from getting a second copy of a code it already has.
            if (SchemaInitDAL.check_row_exist("AppRoleSecMap", "seccode", "Workspace_AddVisualUnit") == true)
            {
                sqlQuery = " insert into AppRoleSecMap(fk_role, secenum, seccode) select fk_role, 15, 'VisualUnit_Create' from AppRoleSecMap " +
                    " where seccode = 'Workspace_addvisualunit' and fk_role not in (select fk_role from AppRoleSecMap where seccode = 'Visualunit_create')";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                //80 is an existing number in HLOperation .added new security privilege to support attach VU in preview action menu
                sqlQuery = " insert into AppRoleSecMap(fk_role, secenum, seccode) select fk_role, 80, 'Workspace_AttachVisualUnit' from AppRoleSecMap " +
 " where seccode = 'Workspace_addvisualunit' and fk_role not in (select fk_role from AppRoleSecMap where seccode = 'Workspace_AttachVisualUnit')";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                //delete the privilege from AppRoleSecMap table
                sqlQuery = " Delete from AppRoleSecMap where seccode = 'Workspace_addvisualunit'";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                //Duplicate visual unit privileges and add to customizable by user
                // VisualUnit_Create
                sqlQuery = " insert into UserAttributes(UserId, MetaDataId, MetaDataValueId, KeyValue) select UserId, metadataid, -1, 15 from UserAttributes where metadataid = 73 and KeyValue = 10 and userid not in" +
                    " ( select userid from UserAttributes where metadataid = 73 and KeyValue = 15 )";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                //attach VU 73
                sqlQuery = " insert into UserAttributes(UserId, MetaDataId, MetaDataValueId, KeyValue) select UserId, metadataid, -1, 80 from UserAttributes where metadataid = 73 and KeyValue = 10 and userid not in" +
                    " ( select userid from UserAttributes where metadataid = 73 and KeyValue = 80 )";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                // The KeyValue 10 rows under metadata id 73 are deleted only after both the 15 row
                // and the 80 row have been copied from them. Deleting first would leave nothing to
                // copy.
                sqlQuery = " delete from UserAttributes where metadataid = 73 and KeyValue = 10";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                //attach VU 74
                sqlQuery = " insert into UserAttributes(UserId, MetaDataId, MetaDataValueId, KeyValue) select UserId, metadataid, -1, 80 from UserAttributes where metadataid = 74 and KeyValue = 10 and userid not in" +
                    " ( select userid from UserAttributes where metadataid = 74 and KeyValue = 80 )";

                // Same copy-then-delete pattern as for metadata id 73, here for 74, with the 80
                // row added before the 15 row. Each insert writes -1 into MetaDataValueId and adds
                // a row for a user only when that user lacks it.
                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                // VisualUnit_Create
                sqlQuery = " insert into UserAttributes(UserId, MetaDataId, MetaDataValueId, KeyValue) select UserId, metadataid, -1, 15 from UserAttributes where metadataid = 74 and KeyValue = 10 and userid not in" +
                    " ( select userid from UserAttributes where metadataid = 74 and KeyValue = 15 )";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());

                sqlQuery = " delete from UserAttributes where metadataid = 74 and KeyValue = 10";

                BaseDAL.Execute(sqlQuery, new Dictionary<string, object>());
            }
        }


        /// <summary>
        /// Instance method that returns only roles with Available=1, ordered by Sequence and then
        /// Name. Only Id and Name are selected, so the other DTO_Role fields are not filled by this
        /// query.
        /// </summary>
        public List<ValtaTo.DataTransferObjects.DTO_Role> GetRoles()
        {
            List<ValtaTo.DataTransferObjects.DTO_Role> rlist_1;
            String sqlQuery;

            sqlQuery = "SELECT Id, Name FROM Roles where Available=1  ORDER BY Sequence, Name ";
            rlist_1 = BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_Role>(sqlQuery, null);
            return rlist_1;
        }
        /// <summary>
        /// Uses the same filter and order as GetRoles but is static. It also reads AutoApprove and
        /// IsRestricted under the aliases AutoApproveBool and IsRestrictedBool.
        /// </summary>
        public static List<ValtaTo.DataTransferObjects.DTO_Role> GetAllRoles()
        {
            List<ValtaTo.DataTransferObjects.DTO_Role> rlist_1;
            String sqlQuery;

            sqlQuery = "SELECT Id, Name, AutoApprove as AutoApproveBool,IsRestricted as IsRestrictedBool FROM Roles where Available=1  ORDER BY Sequence, Name ";
            rlist_1 = BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_Role>(sqlQuery, null);
            return rlist_1;
        }

        /// <summary>
        /// Returns a list rather than a single flag. Each row carries only AutoApproveBool, since
        /// that is the one column selected.
        /// </summary>
        public static List<ValtaTo.DataTransferObjects.DTO_Role> GetAutoApprove(int Id)
        {
            String sqlQuery;
            sqlQuery = " SELECT AutoApprove as AutoApproveBool FROM Roles  Where Id = @Id ";
            Dictionary<string, object> col = new Dictionary<string, object> { { "id", Id } };
            List<ValtaTo.DataTransferObjects.DTO_Role> rlist_1 = BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_Role>(sqlQuery, col);

            return rlist_1;
        }

        /// <summary>
        /// Get the RoleObject
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public static ValtaTo.DataTransferObjects.DTO_Role GetRole(int roleId)
        {
            List<ValtaTo.DataTransferObjects.DTO_Role> rlist_1;
            String sqlQuery;

            sqlQuery = "SELECT Id, Name, Sequence, AutoApprove as AutoApproveBool FROM Roles ";
            // With roleId 0 or below no WHERE clause is added. The query then returns every role,
            // in no set order, and the first row is used; the Id parameter is still passed.
            if (roleId > 0)
                sqlQuery += " WHERE Id = @Id ";
            /////////////////////  params
            Dictionary<string, object> col = new Dictionary<string, object> { { "Id", roleId } };

            rlist_1 = BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_Role>(sqlQuery, col);
            // No row at all throws, while a row with an empty Name yields null, so a caller has to
            // handle both outcomes.
            if (rlist_1 == null || rlist_1.Count == 0)
            {
                throw new Exception("Role not found for RoleId: " + roleId.ToString());
            }
            if (string.IsNullOrEmpty(rlist_1[0].Name))
            {
                return null;
            }
            else
            {
                // Privileges come from a second query through GetRolePrivileges and are attached
                // to the returned role. For roleId 5, the role row comes from Roles and its codes
                // from AppRoleSecMap where fk_role is 5.
                rlist_1[0].RoleSecurityCodes = GetRolePrivileges(rlist_1[0].Id);
                return rlist_1[0];
            }
        }

        public static List<ValtaTo.DataTransferObjects.DTO_FeatureSecurity> GetRolePrivileges(int roleId)
        {
            String sqlQuery;
            sqlQuery = " SELECT distinct arc.secenum, arc.seccode FROM AppRoleSecMap arc where arc.fk_role= @roleId ";
            Dictionary<string, object> col = new Dictionary<string, object>();
            col.Add("roleId", roleId);

            List<ValtaTo.DataTransferObjects.DTO_FeatureSecurity> SecenumCodeMap = BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_FeatureSecurity>(sqlQuery, col);
            List<ValtaTo.DataTransferObjects.DTO_FeatureSecurity> featureSecurities = new List<ValtaTo.DataTransferObjects.DTO_FeatureSecurity>();
            foreach (ValtaTo.DataTransferObjects.DTO_FeatureSecurity objMap in SecenumCodeMap)
            {
                // Each stored code text is parsed to an HLOperation and looked up in
                // FeatureSecurityDAL. Only the text is used, not the stored secenum, and codes
                // with no matching object are dropped from the result.
                ValtaTo.DataTransferObjects.DTO_FeatureSecurity objFS = FeatureSecurityDAL.GetFeatureSecurityObject(ValtaTo.Utilities.Helper.EnumParse<ValtaTo.Utilities.Helper.HLOperation>(objMap.SecCode, false));
                if (objFS != null)
                    featureSecurities.Add(objFS);
            }
            return featureSecurities;
        }

        /// <summary>
        /// Compares seccode with the enum member's name from ToString, so rows must store that name
        /// as text. Any exception is passed on to the caller.
        /// </summary>
        public static List<int> getRoleIDsByPrivilege(ValtaTo.Utilities.Helper.HLOperation operation)
        {
            List<int> roleIds = new List<int>();
            try
            {
                String sqlQuery = "SELECT fk_role from AppRoleSecMap arsc WHERE arsc.seccode = @seccode";

                Dictionary<string, object> col = new Dictionary<string, object> { { "seccode", operation.ToString() } };

                roleIds = BaseDAL.Query<int>(sqlQuery, col);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return roleIds;
        }

        public static int DeletePrivileges_Role(List<int> secenums)
        {
            string strprmts = string.Empty; int n = 0; int res = 0;
            Dictionary<string, object> col = new Dictionary<string, object>();
            string sqlQuery = @"DELETE FROM [AppRoleSecMap]
                   WHERE secenum IN (";
            foreach (int value in secenums)
            {
                // Note comma separated IN list
                if (string.IsNullOrEmpty(strprmts))
                {
                    strprmts = "@secenum" + n.ToString();
                }
                else
                {
                    strprmts = strprmts + ", @secenum" + n.ToString();
                }
                col.Add("secenum" + n.ToString(), value);
                n++;
            }
            sqlQuery = sqlQuery + strprmts + ");";
            // An empty list would leave the statement ending in IN (), so it is not run and 0 is
            // returned.
            if (col.Count > 0)
            {
                res = BaseDAL.Execute(sqlQuery, col);
            }
            return res;
        }

        /// <summary>
        /// AddPrivilege_Role
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="fs"></param>
        /// <returns>returns value 1 if insert success</returns>

        public static int AddPrivilege_Role(int roleId, ValtaTo.DataTransferObjects.DTO_FeatureSecurity fs)
        {
            int result = -1;

            String sqlQuery = @"INSERT INTO AppRoleSecMap (fk_role, secenum, seccode) 
							VALUES (@RoleId, @secenum, @seccode); SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"RoleId", roleId},
                    {"secenum", (int)fs.SecEnum},
                    {"seccode", fs.SecCode}
                };

            // Returns the identity from the trailing scope_identity select rather than a row
            // count. The privilege is stored both as its number (secenum) and as the text in
            // fs.SecCode.
            result = BaseDAL.ExecuteAndReturnIdentity(sqlQuery, col);

            return result;
        }

        public static int AddPrivileges_Role(int roleId, List<ValtaTo.DataTransferObjects.DTO_FeatureSecurity> featureSecurities)
        {
            string strprmts = string.Empty; int n = 0; int res = 0;
            Dictionary<string, object> col = new Dictionary<string, object>();
            string sqlQuery = @"INSERT INTO [AppRoleSecMap]
                                                                   ([fk_role]
                                                                   ,[secenum]
                                                                   ,[seccode])                                                                  
                                                             VALUES ";
            foreach (ValtaTo.DataTransferObjects.DTO_FeatureSecurity fs in featureSecurities)
            {
                // Note comma separated VALUES list
                if (string.IsNullOrEmpty(strprmts))
                {
                    strprmts = "(@fk_role" + n.ToString() + ", @secenum" + n.ToString() + ", @seccode" + n.ToString() + ")";
                }
                else
                {
                    strprmts = strprmts + ",(@fk_role" + n.ToString() + ", @secenum" + n.ToString() + ", @seccode" + n.ToString() + ")";
                }
                if (!string.IsNullOrEmpty(strprmts))
                {
                    col.Add("fk_role" + n.ToString(), roleId);
                    col.Add("secenum" + n.ToString(), (int)fs.SecEnum);
                    col.Add("seccode" + n.ToString(), fs.SecCode);
                    n++;
                }
            }
            sqlQuery = sqlQuery + strprmts;
            // With an empty list there are no VALUES rows, so the statement is skipped and 0 is
            // returned.
            if (col.Count > 0)
            {
                res = BaseDAL.Execute(sqlQuery, col);
            }
            return res;
        }

        /// <summary>
        /// Looks up a role Id by name. An empty name drops the WHERE clause and returns the Id of
        /// the role with the lowest Sequence. A match returns the first hit by Sequence, and no
        /// rows gives -1.
        /// </summary>
        public static int GetRoleInfo(String roleName)
        {
            String sqlQuery;
            List<int> rlist_1;
            String roleIdkey = "Id";
            Dictionary<String, Object> paramdict = new Dictionary<String, Object>();
            paramdict.Add("roleName", roleName);
            sqlQuery = "SELECT " + roleIdkey + " FROM Roles ";
            if (roleName != "")
                sqlQuery += " WHERE Name = @roleName ";
            sqlQuery += " order by Sequence ";
            rlist_1 = BaseDAL.Query<int>(sqlQuery, paramdict);

            return rlist_1.Count() > 0 ? rlist_1.FirstOrDefault() : -1;
        }

        /// <summary>
        /// Only MetadataId is selected, so each DTO_RoleAttribute returned carries just that value.
        /// </summary>
        public static List<ValtaTo.DataTransferObjects.DTO_RoleAttribute> GetRoleAttributes(int roleId)
        {
            String sqlQuery = @"SELECT MetadataId FROM MetaDataSSOMap 
                            WHERE RoleId=@Roleid";
            Dictionary<string, object> col = new Dictionary<string, object> { { "RoleId", roleId } };
            List<ValtaTo.DataTransferObjects.DTO_RoleAttribute> rm = BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_RoleAttribute>(sqlQuery, col);

            return rm;
        }

        /// <summary>
        /// The same lookup, narrowed to rows whose ImplicitFilter is 'true', returning bare ids.
        /// </summary>
        public static List<int> GetRoleAttributesWithImplicitFilter(int roleId)
        {
            String sqlQuery = @"SELECT MetadataId FROM MetaDataSSOMap 
                            WHERE RoleId=@Roleid and ImplicitFilter = 'true'";
            Dictionary<string, object> col = new Dictionary<string, object> { { "RoleId", roleId } };
            List<int> rm = BaseDAL.Query<int>(sqlQuery, col);

            return rm;
        }

        /// <summary>
        /// A null search string becomes empty, which turns the LIKE pattern into '%%' and matches
        /// every attribute that has ShowUserSettingsFilter 'Y' and Available 'True'. The text is
        /// bound as a parameter and wrapped in % by the database.
        /// </summary>
        public static List<ValtaTo.DataTransferObjects.DTO_MetaData> GetFilteredAttributes(string searchstring)
        {
            String sqlQuery = @" SELECT FieldKey,FieldName
                                                         FROM  Metadata 
                                                         WHERE ShowUserSettingsFilter='Y' AND Available = 'True' AND FieldName LIKE '%' + @searchstring + '%' ORDER BY FieldName ";
            Dictionary<string, object> col = new Dictionary<string, object> { { "searchstring", searchstring ?? string.Empty } };
            List<ValtaTo.DataTransferObjects.DTO_MetaData> rm = BaseDAL.Query<ValtaTo.DataTransferObjects.DTO_MetaData>(sqlQuery, col);

            return rm;
        }

        /// <summary>
        /// Removes every attribute mapping of the role in one statement and returns Execute's
        /// result.
        /// </summary>
        public static int DeleteAllAttributes_Role(int roleId)
        {
            Dictionary<string, object> col = new Dictionary<string, object> { { "RoleId", roleId } };
            return BaseDAL.Execute(@"DELETE FROM MetaDataSSOMap 
							WHERE 
							RoleId = @RoleId ", col);

        }

        /// <summary>
        /// New roles always get Sequence 500 and Available true, so they appear in GetRoles and
        /// GetAllRoles after any role with a lower Sequence. Only Name and AutoApprove come from
        /// the DTO.
        /// </summary>
        public static int CreateRole(ValtaTo.DataTransferObjects.DTO_Role newRole)
        {
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"Name", newRole.Name},
                    {"AutoApprove", newRole.AutoApprove},
                    {"Sequence", 500},
                    {"Available", true}
                };
            int res = BaseDAL.ExecuteAndReturnIdentity(CreateNewRole_sql, col);

            return res;
        }

        /// <summary>
        /// Reads the role name with GetRoleName first and stores it next to RoleId, so an unknown
        /// role writes an empty name. val_ClaimString is set to the fixed text 'Please Configure',
        /// and the new row's identity is returned.
        /// </summary>
        public static int AddAttribute_Role(int metadataId, int roleId, bool isImplicitFilter = false)
        {
            int result = -1;

            String sqlQuery = @"INSERT INTO MetaDataSSOMap (Role, MetadataId, RoleId, val_ClaimString,ImplicitFilter) 
							VALUES (@Role, @MetadataId, @RoleId, 'Please Configure',@ImplicitFilter); SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"Role", GetRoleName(roleId)},
                    {"MetaDataId", metadataId},
                    {"RoleId", roleId},
                    {"ImplicitFilter",isImplicitFilter}
                };

            result = BaseDAL.ExecuteAndReturnIdentity(sqlQuery, col);

            return result;
        }
        /// <summary>
        /// Sets ImplicitFilter for one role and attribute pair. When the pair has no row, nothing
        /// is inserted.
        /// </summary>
        public static int UpdateAttribute_Role(int metadataId, int roleId, bool isImplicitFilter)
        {
            int result = -1;

            String sqlQuery = @"update MetaDataSSOMap 
                            set ImplicitFilter = @isimplicit
                            where RoleId =@RoleId and MetadataId =@MetadataId;";

            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"isimplicit", isImplicitFilter},
                    {"MetadataId", metadataId},
                    {"RoleId", roleId}
                };
            int res = BaseDAL.Execute(sqlQuery, col);
            return res;
        }
        public static int UpdateImplicitFilterAttribute_Role(List<int> metadataId, int roleId, bool isImplicitFilter)
        {
            int result = -1;

            String sqlQuery = @"update MetaDataSSOMap 
                            set ImplicitFilter = @isimplicit
                            where RoleId =@RoleId and MetadataId in ( ";
            string note = string.Empty;
            // The ids are written into the SQL text as integer literals. Only isimplicit and
            // RoleId are bound as parameters.
            foreach (int val in metadataId)
            {
                note += string.Format("{0},", val);
            }
            // This removes the trailing comma, so "3,7," becomes "3,7". With an empty list the
            // string is empty here and nothing is updated.
            if (note.Length == 0)
                return 0;
            note = note.Remove(note.Length - 1);
            sqlQuery = sqlQuery + note + ")";
            Dictionary<string, object> col = new Dictionary<string, object>
                {
                    {"isimplicit", isImplicitFilter},
                    {"RoleId", roleId}
                };
            int res = BaseDAL.Execute(sqlQuery, col);
            return res;
        }
        /// <summary>
        /// Selects FieldName for the given FieldKey and returns the first value, or an empty string
        /// when none comes back.
        /// </summary>
        public string GetAttributeName(int mdId)
        {
            String sqlQuery = @"SELECT FieldName from Metadata 
                            WHERE FieldKey=@FieldKey; SELECT CAST(scope_identity() AS INT)";
            Dictionary<string, object> col = new Dictionary<string, object> { { "FieldKey", mdId } };
            string attr = BaseDAL.Query<string>(sqlQuery, col).FirstOrDefault();

            return (attr != null) ? attr : string.Empty;
        }
        /// <summary>
        /// Takes FieldDesc from the full metadata record loaded by MetaDataDAL.GetMetaData.
        /// </summary>
        public string GetAttributeDesc(int mdId)
        {
            ValtaTo.DataTransferObjects.DTO_MetaData md = MetaDataDAL.GetMetaData(mdId);
            return md.FieldDesc;
        }


        /// <summary>
        /// An unknown roleId gives an empty string instead of null, which AddAttribute_Role then
        /// stores as the role name.
        /// </summary>
        public static string GetRoleName(int roleId)
        {
            String sqlQuery = @"SELECT Name FROM Roles where Id=@Id";
            Dictionary<string, object> col = new Dictionary<string, object> { { "Id", roleId } };
            string rolename = BaseDAL.Query<string>(sqlQuery, col).FirstOrDefault();

            return (rolename != null) ? rolename : string.Empty;
        }
    }
}
