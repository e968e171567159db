/*
 * Installs a stored procedure that searches visual units by name for the report screen and shapes
 * the results for display. The method runs only once the procedure is confirmed missing, then
 * hands the whole CREATE PROCEDURE text to runsql. When called, the procedure returns a one-row
 * label result set first, then either one row per matching unit or a single 'No Report Found' row.
 * Callers reading it must therefore expect two result sets.
 */
using Microsoft.Data.SqlClient;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// Creates the procedure only when it is absent and never alters an existing one, so edits
        /// to the SQL below do not reach databases that already have it.
        /// </summary>
        private static void CreateOCVSettingsForReportDetails()
        {
            // The existence check is what makes repeated schema initialisation harmless, since a
            // plain CREATE PROCEDURE fails if the name is already taken.
            if (!check_procedure_exist(@"ReportDetailsObjectFetcher"))
            {
                // Inside this verbatim string, a doubled quote becomes one double quote in the
                // SQL, which is how the href attribute gets its quotes. The user sees all units if
                // any of three UNION branches finds 'AllowVisualUnit_List_All': a direct user
                // attribute, the role on the Users row, or a role held as a user attribute.
                // Otherwise the clause 'AND VU.PrivacyLock = 0' is spliced into the dynamic query.
                // @name reaches sp_executesql as a parameter. The table variable holds one row per
                // unit and workspace pair, and the second query folds these into one row per unit.
                // A unit with no dashboard has a NULL DashBoardName, so it counts 0 workspaces and
                // shows 'No Workspace Found'. Dates use style 101, for example 03/07/2024.
                string createProcedureSql = @"CREATE  PROCEDURE [dbo].[ReportDetailsObjectFetcher]
                            @name NVARCHAR(50),
                            @baseurl NVARCHAR(50),
                            @userId INT
                        AS
                        BEGIN
                            SET NOCOUNT ON;

                        declare @viusaltable table (vuid int, name varchar(max), Description varchar(max), DashBoardGuid varchar(max), DashBoardName varchar(max), CreatedOn datetime, DashboardDescription varchar(max), FirstName varchar(max), ViewDate datetime)

                            DECLARE @cte nvarchar(max);
	                        DECLARE @sql nvarchar(max);

                        IF EXISTS 
                        (
                            SELECT 1 
                            FROM UserAttributes ua
                            INNER JOIN AppSecurityCodes sc ON ua.keyvalue = sc.securityenum
                            WHERE sc.securitycode = 'AllowVisualUnit_List_All'
                                AND ua.metadataid = (select ua.metadataid from userattributes ua 
							                        join AppSecurityCodes sc on ua.keyvalue = sc.securityenum  
							                        where sc.securitycode='AllowVisualUnit_List_All'
							                        and ua.UserId = @userId)
                                AND ua.UserId = @userId

                            UNION

                            SELECT 1 
                            FROM AppRoleSecMap asmap
                            INNER JOIN AppSecurityCodes sc ON asmap.secenum = sc.securityenum
	                        INNER JOIN USERS usr on asmap.fk_role = usr.RoleID
	                        WHERE sc.securitycode = 'AllowVisualUnit_List_All'
	                        and usr.Id = @userId

	                        UNION
	    
	                        SELECT 1
                            FROM AppRoleSecMap asmap
                            INNER JOIN AppSecurityCodes sc ON asmap.secenum = sc.securityenum
	                        INNER JOIN UserAttributes ua on ua.KeyValue = asmap.fk_role
	                        WHERE sc.securitycode = 'AllowVisualUnit_List_All'
	                        and ua.UserId = @userId
                        )
                            BEGIN
                                set @sql = '';
                            END
                            ELSE
                                set @sql = 'AND VU.PrivacyLock = 0 '--+convert(varchar(50),@UserId); -- OpenUnlocked value used same as in helperEnums

                        SELECT * FROM(VALUES('Search Details for Report')) tList(t1);
 
 
                        set @cte =
                                'SELECT
                                    vu.id AS vuid,
                                    vu.name,
                                    vu.Description,
                                    D.DashBoardGuid,
                                    D.Name AS DashBoardName,
                                    MAX(VU.CreatedOn) AS CreatedOn,
                                    d.Description AS DashboardDescription,
                                    u.FirstName,
                                    MAX(vup.ViewDate) AS ViewDate
                                FROM VisualUnit VU
                                LEFT JOIN DashBoardDetail DBD ON VU.Id = DBD.VisualUnitId
                                LEFT JOIN (
                                    SELECT VU_Perf.fk_vuId, MAX(VU_Perf.ts_end) AS ViewDate
                                    FROM VU_Perf
                                    GROUP BY VU_Perf.fk_vuId
                                ) AS VUP ON VU.Id = VUP.fk_vuId
                                LEFT JOIN DashBoard D ON D.Id = DBD.DashBoardId
                                LEFT JOIN [UserDashBoard] UDB ON D.Id = UDB.[DashBoardId]
                                LEFT JOIN Users U ON U.Id = VU.UpdatedByUserId
                                WHERE VU.Name LIKE ''%'' + @name + ''%''  '+@sql+'           
                                GROUP BY vu.id, VU.Name, vu.Description, D.DashBoardGuid, D.Name, d.Description, u.FirstName
		                        '
                        --print @cte

                        insert into @viusaltable 
                        exec sp_executesql @cte, N'@name NVARCHAR(50)', @name = @name

                        --select * from @viusaltable

                        If exists(Select * from @viusaltable)
                        Begin
                            SELECT
                                name AS 'Name',
                                Description AS 'Description',
                                COUNT(DISTINCT DashBoardName) AS 'No. of workspaces present in',
                                FirstName AS 'Last Updated By',
                                CONVERT(VARCHAR(10), CreatedOn, 101) AS 'Created On',
                                CONVERT(VARCHAR(10), ViewDate, 101) AS 'Last Viewed Date Time',
                                ISNULL(STUFF((
                                    SELECT '<a href=""' + REPLACE(REPLACE(REPLACE(REPLACE(@baseurl + '/ux/index.html#workspace/' + r1.DashBoardGuid, '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), '""', '&quot;') + '"" target=""_blank"">' + REPLACE(REPLACE(REPLACE(COALESCE(NULLIF(r1.DashBoardName,''), 'No Workspace Found'), '&', '&amp;'), '<', '&lt;'), '>', '&gt;') + '  </a>'
                                    FROM @viusaltable r1
                                    WHERE r1.vuid = r2.vuid
                                    FOR XML PATH('div'), TYPE
                                ).value('.', 'VARCHAR(MAX)'), 1, 1, '<'),'No Workspace Found') AS 'Workspace'
                            FROM @viusaltable r2
                            GROUP BY vuid, name, Description, FirstName, CreatedOn, ViewDate
                            ORDER BY name;
                        End
                        Else 
                         Select 'No Report Found' as 'Report'
                        END

                        ";
                // Executes the full batch as one statement, so a syntax error anywhere in the
                // procedure text means nothing is created, and the next initialisation will try
                // again.
                runsql(createProcedureSql);
            }
        }

    }
}
