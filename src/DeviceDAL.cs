/*
 * Stores mobile device registrations in the Device table, one row per DeviceId and user.
 * Initialize creates or rebuilds the table. RegisterDevice upserts a row, DeregisterDevice deletes
 * by DeviceId, and three readers query by device, by user, or by both. Every method sends
 * parameterized SQL through BaseDAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
	public class DeviceDAL : BaseDAL
	{

		public static void Initialize()
		{
			try
			{
				// If a Device table exists but has no GcmId column, it is dropped and recreated,
				// and its rows are lost. A table that already has GcmId is left untouched.
				string SQLString =
                        @"
         if exists (select * from sysobjects where name='Device' and xtype='U')
					if not exists (select
                             'GcmId'
							from
							INFORMATION_SCHEMA.COLUMNS
               			where
               			      table_name = 'Device'
               			      and column_name = 'GcmId')
                     drop table Device

		if not exists (select * from sysobjects where name='Device' and xtype='U')
						    CREATE TABLE [dbo].[Device](
							[Id] [int] IDENTITY(1,1) NOT NULL,
							[DeviceId] [nvarchar](max) NOT NULL,
							[DeviceType] [int] NOT NULL,
							[RegisteredTo] [int] NOT NULL,
							[GcmId] [nvarchar](max) NULL,
							[AppVersion] [varchar](32) NULL
						)
						";
				BaseDAL.Execute(SQLString, null);
			}
			catch (Exception ex)
			{
				throw ex;
            }
        }
		/// <summary>
		/// Works as an upsert keyed on DeviceId. Existing rows get the new owner, GcmId and
		/// AppVersion, but DeviceType is only written when a row is inserted. When no exception
		/// occurs the method returns true whether it updated or inserted.
		/// </summary>
		public static bool RegisterDevice(DTO_Device device)
		{
			try
			{
				// @@ROWCOUNT has to be read straight after the UPDATE. A statement placed between
				// the two would reset it and break the insert-if-missing step.
				string SQLString = @"UPDATE Device SET RegisteredTo=@RegisteredTo, GcmId=@GcmId, AppVersion=@AppVersion WHERE DeviceId=@DeviceId

                            IF @@ROWCOUNT = 0
                            INSERT INTO Device (DeviceId, DeviceType, RegisteredTo, GcmId, AppVersion) VALUES (@DeviceId, @DeviceType, @RegisteredTo, @GcmId, @AppVersion)";

				Dictionary<string, object> sqlParametersDict = new Dictionary<string, object>
                {
                    {"DeviceId", device.DeviceId},
                    {"DeviceType", device.DeviceType},
                    {"RegisteredTo", device.RegisteredTo},
                    {"GcmId", device.GcmId},
                    {"AppVersion", device.AppVersion},
				};

				int rowsEffected = BaseDAL.Execute(SQLString, sqlParametersDict);

				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns true when at least one row matches both the device and the user. Any exception,
		/// including a failed query, is swallowed and reported as false.
		/// </summary>
		public static bool IsDeviceRegisteredToUser(string DeviceId, int UserId)
		{
			try
			{
				string SQLString = @"SELECT * FROM Device WHERE DeviceId=@DeviceId AND RegisteredTo =@RegisteredTo";

				Dictionary<string, object> sqlParametersDict = new Dictionary<string, object>
                {
                    {"DeviceId", DeviceId},
                    {"RegisteredTo", UserId}
				};

				DTO_Device device = BaseDAL.Query<DTO_Device>(SQLString, sqlParametersDict).FirstOrDefault();

				if (device != null)
				{
					return true;
				}
				return false;

			}
			catch (Exception ex)
			{
				return false;
            }
        }

		/// <summary>
		/// Every row with this DeviceId is deleted, whichever user it belongs to. The result is
		/// true when one or more rows were removed and false when the device was unknown.
		/// </summary>
		public static bool DeregisterDevice(string DeviceId)
		{
			try
			{
				string SQLString = @"DELETE FROM Device WHERE DeviceId=@DeviceId";

				Dictionary<string, object> sqlParametersDict = new Dictionary<string, object>
                {
                    {"DeviceId", DeviceId},
				};

				var NumberOfRows = BaseDAL.Execute(SQLString, sqlParametersDict);
				if (NumberOfRows > 0)
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				throw;
            }
        }
		public static DTO_Device GetDeviceByDeviceId(string DeviceId)
		{
			try
			{
				string SQLString = @"SELECT * FROM Device WHERE DeviceId=@DeviceId";

				Dictionary<string, object> sqlParametersDict = new Dictionary<string, object>
                {
                    {"DeviceId", DeviceId},
				};

				// When more than one row shares the DeviceId, only the first row in query result
				// order is returned. If there is no match the result is null.
				DTO_Device device = BaseDAL.Query<DTO_Device>(SQLString, sqlParametersDict).FirstOrDefault();

				return device;
			}
			catch (Exception ex)
			{
				throw;
            }
        }

		/// <summary>
		/// Returns every device registered to the user, or an empty list when none match. Errors
		/// are rethrown.
		/// </summary>
		public static List<DTO_Device> getDevicesForUser(int userId)
		{
			List<DTO_Device> devices = new List<DTO_Device>();
			try
			{
				string SQLString = @"SELECT * FROM Device WHERE RegisteredTo =@RegisteredTo";

				Dictionary<string, object> sqlParametersDict = new Dictionary<string, object>
                {
                    {"RegisteredTo", userId}
				};

				devices = BaseDAL.Query<DTO_Device>(SQLString, sqlParametersDict);
			}
			catch (Exception ex)
			{
				throw;
            }
			return devices;
		}

	}
}
