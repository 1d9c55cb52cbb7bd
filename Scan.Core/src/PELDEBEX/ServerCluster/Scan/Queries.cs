/*
 * Holds the SQL for the Scan table and static operations that run it. Queries.Scan keeps the SQL
 * text, and ScanOps adds named parameters and passes the text to EntityDao.LoadAll or
 * access.ExecuteCommand. Insert stamps the transfer time, stores the scan, then links each ItemNew
 * row to the new scan id. UpdateStatus reads the scan first, because it needs the sender's id to
 * find the owning user before it marks the item and the scan as removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using PELDEBEX.ServerCluster.Data;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Messaging;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Scan
{
    public class Queries
    {
        public class Scan
        {
            /// <summary>
            /// Rows that already have a CommentId are left out, even when their Description is
            /// filled.
            /// </summary>
            public const string ScanHasDescription =
                @"
                SELECT *
                FROM Scan
                WHERE Description Is NOT Null AND Description != '' AND CommentId IS NULL
            ";

            public const string LoadAllScanByUserQuery =
                @"
                SELECT  S.*, I.Direction ItemNewDirection, I.IsKnown ItemNewIsKnown,
                        I.IsRead ItemNewIsRead, I.Timestamp ItemNewTimestamp
                FROM    Scan S, ItemNew I
                WHERE   UserId=@userId AND ItemType='Scan' AND 
                        S.TransferTime>@timestamp AND ItemId=S.Id AND
                        I.IsRemoved=0
            ";

			/// <summary>
			/// The SQL text is built at runtime by decoding Base64 bytes as UTF-16, so the field is
			/// a static string rather than a const.
			/// </summary>
			public static string UpdateIndexFieldQuery = Encoding.Unicode.GetString(Convert.FromBase64String("VQBQAEQAQQBUAEUAIABTAGMAYQBuACAAUwBFAFQAIABJAG4AZABlAHgAVQBwAGQAYQB0AGUATQBlAHQAaABvAGQAIAA9ACAAQAB0AGEAcgBnAGUAdABVAHAAZABhAHQAZQBNAGUAdABoAG8AZAALAA0ACgBXAEgARQBSAEUAIABJAGQAAAA="));

			public static string SetReIndexFlagQuery = Encoding.Unicode.GetString(Convert.FromBase64String("VQBQAEQAQQBUAEUAIABTAGMAYQBuACAAUwBFAFQAIABJAG4AZABlAHgAVQBwAGQAYQB0AGUATQBlAHQAaABvAGQAIAA9ACAAbgB1AGwAbAAgAFcASABFAFIARQAgAEkAZAA9AEAASQBkAAA="));

			/// <summary>
			/// Run by GetScansForIndex, which supplies only the IndexUpdateMethod parameter.
			/// </summary>
			public static string ScanIndexItemLoadByIndexUpdateQuery = Encoding.Unicode.GetString(Convert.FromBase64String("UwBFAEwARQBDAFQAIABTAGMAYQBuAC4ASQBkACwAUwBjAGEAbgAuAEMAbwBtAHAAYQBuAHkAUgBlAGYASQBkACwAVQBzAGUAcgAuAEYAcgBvAG0ARgBpAHIAcwB0AE4AYQBtAGUAIABhAHMAIABDAG8AbQBwAGEAbgB5AEYAcgBvAG0ARgBpAHIAcwB0AE4AYQBtAGUALABVAHMAZQByAC4ATABhAHMAdABOAGEAbQBlACAAYQBzACAAQwBvAG0AcABhAG4AeQBMAGEAcwB0AE4AYQBtAGUALABVAHMAZQByAC4ARQBtAGEAaQBsACAAYQBzACAAQwBvAG0AcABhAG4AeQBFAG0AYQBpAGwACgBGAFIATwBNACAAUwBjAGEAbgAKAEkATgBOAEUAUgAgAEoATwBJAE4AIABVAHMAZQByACAATwBOACAAVQBzAGUAcgAuAEkAZAA9AFMAYwBhAG4ALgBVAHMAZQByAEkAZAAKAFcASABFAFIARQAgAFUAcwBlAHIALgBJAHMAUgBlAG0AbwB2AGUAZAA9ADAAIABBAE4ARAAgAFMAYwBhAG4ALgBJAGQAIABJAE4AIAAoAAoAUwBFAEwARQBDAFQAIABTAGMAYQBuAC4ASQBkACAARgBSAE8ATQAgAFMAYwBhAG4ACgBJAE4ATgBFAFIAIABKAE8ASQBOACAAVQBzAGUAcgAgAE8ATgAgAFUAcwBlAHIALgBJAGQAPQBTAGMAYQBuAC4AVQBzAGUAcgBJAGQACgBXAEgARQBSAEUAIABVAHMAZQByAC4ASQBzAFIAZQBtAG8AdgBlAGQAPQAwACAAQQBOAEQAIABTAGMAYQBuAC4ASQBkACAASQBOACAAKABAAFMAYwBhAG4ASQBkAHMAIAAtAC0ALQAtAC0ALQAhAEIATwBPAEwARQBBAE4AIADNAEwAIABXAEEAUwBfAFIARQBRAFUASQBSAEUARABfAFMAQwBBAE4AXwBJAE4ARABFAFgAXwBVAFAARABBAFQARQAKACkPAQ1TAEUATABFAEMAVAAgAFMAYwBhAG4ALgBJAGQADQpGUk9NIFNjYW4NJw0KSW5uZXIgSm9pbiBVc2VyIE9OIFVzZXIuSWQ9U2Nhbi5Vc2VySWQNKnJXSEVSRgVVc2VyCTs7LklzUmVtb3ZlZD0wGUFORBldU2Nhbi5JZBQyKEBTY2FuSWRzDi6ykCkAAAA="));

			/// <summary>
			/// Run by GetAllRequireIndexScanIdsQuery with the latest and oldest index-method
			/// parameters.
			/// </summary>
			public static string GetAllRequireIndexScanIdsQuery = Encoding.Unicode.GetString(Convert.FromBase64String("UwBFAEwARQBDAFQAIABJAGQACgBGAFIATwBNACAAUwBjAGEAbgAKAFcASABFAFIARQAgAEkAbgBkAGUAeABVAHAAZABhAHQAZQBNAGUAdABoAG8AZAAgAD0AIABAAGwAYQB0AGUAcwB0ACBBTkQgSW5kZXhVcGRhdGVNZXRob2QgPD4gAEBpZ25vcmUNLmJObCwSADsAAGQlKDIsJSkpCgBFAFgAQwBFAFAAVAAgAE4AUwBlAGEAcgBjAGgAUgBlAGYAUgBlAHEAdQBlAHMAdABzACkAAAA="));
		}
	}

    /// <summary>
    /// Declares no members of its own; all behaviour comes from EntityDao&lt;Entity.Scan&gt;.
    /// </summary>
    public class ScanBase : EntityDao<Entity.Scan>
    {
    }

    public class ScanOps
	{
        /// <summary>
        /// LoadAll scan
        /// </summary>
		public static IList<Entity.Scan> ReadAll(Access access, Guid fromContactId, Guid toContactId, DateTime fromTime, DateTime toTime, ScanType scanType)
        {
            // Each optional filter appends an " AND ..." clause that ends in a space, so the next
            // fragment can be added without a separator.
            StringBuilder query = new StringBuilder();
            var parameters = new Database.Parameters();

            // The fixed Isremoved=0 condition keeps removed scans out and gives every later clause
            // a WHERE to join with AND.
            query.AppendFormat("SELECT {0} FROM {1} WHERE Isremoved={2} ", "*", "Scan", 0);

            // Guid.Empty means "any sender", so the clause and its parameter are skipped.
            if (fromContactId != Guid.Empty)
            {
                query.AppendFormat(" AND {0}.{1}=@{1} ", "Scan", "FromId");
                parameters.Add("@FromId", fromContactId);
            }

            if (toContactId != Guid.Empty)
            {
                query.AppendFormat(" AND {0}.{1}=@{1} ", "Scan", "ToId");
                parameters.Add("@ToId", toContactId);
            }

            if (fromTime != DateTime.MinValue)
            {
                // Truncating to midnight makes the start day inclusive; for example, 14:30 becomes
                // 00:00 of the same day.
                fromTime = new DateTime(fromTime.Year, fromTime.Month, fromTime.Day);
                query.AppendFormat(" AND {0}.{1}>=@{2} ", "Scan", "TransferTime", "FromTime");
                parameters.Add("@FromTime", fromTime);
            }

            if (toTime != DateTime.MinValue)
            {
                // The end of the range moves to 23:59:59 of the given day, so scans from that
                // whole day count, down to whole seconds.
                toTime = new DateTime(toTime.Year, toTime.Month, toTime.Day, 23, 59, 59);
                query.AppendFormat(" AND {0}.{1}<=@{2} ", "Scan", "TransferTime", "ToTime");
                parameters.Add("@ToTime", toTime);
            }

            // ScanType has no "unset" value here, so this filter is always applied.
            query.AppendFormat("AND {0}.{1}=@{1} ", "Scan", "ScanType");
            parameters.Add("@ScanType", scanType);

            // Newest transfers come first.
            query.AppendFormat("ORDER BY {0}.{1} DESC", "Scan", "TransferTime");

            return EntityDao.LoadAll<Entity.Scan>(access, query.ToString(), parameters);
		}

        /// <summary>
        /// Read all Scans
        /// </summary>
        public static IList<Entity.ScanUser> ReadAll(Access access, Guid userId, DateTime timestamp) 
		{
            // Unlike the overload above, this returns one user's scans joined with their ItemNew
            // state, using the fixed query text.
            var parameters = new Database.Parameters();

            parameters.Add("@userId", userId);
            parameters.Add("@timestamp", timestamp);

            return EntityDao.LoadAll<Entity.ScanUser>(access, Queries.Scan.LoadAllScanByUserQuery, parameters);
        }

        /// <summary>
        /// Insert scan
        /// </summary>
        public static Guid Insert(Access access, ScanLong scanLong, ItemNew[] itemNews)
        {
            // The caller's TransferTime is overwritten with UTC now before the insert, so
            // LoadAllScanByUserQuery compares @timestamp against a server-set time.
            scanLong.Scan.TransferTime = DateTime.UtcNow;

            var scanId = EntityDao<Entity.Scan>.Insert(access, scanLong.Scan);

			// itemNews must not be null. An empty array stores the scan alone. Each element's
			// ItemId is overwritten with the new scan id before it is inserted.
			for (int i = 0; i < itemNews.Length; i++)
			{
				itemNews[i].ItemId = scanId;
				Common.ItemNewOps.Insert(access, itemNews[i]);
			}

			return scanId;
        }

        /// <summary>
        /// Read Scan
        /// </summary>
        public static Entity.Scan Read(Access access, Guid scanId)
        {
            return EntityDao<Entity.Scan>.Read(access, scanId);
        }

        public static void UpdateStatus(Access access, Guid scanId)
        {
            // The scan is loaded first because its FromId is needed to find the user of the
            // ItemNew row.
            var scan = EntityDao<Entity.Scan>.Read(access, scanId);

            // The ItemNew is built in memory rather than read from the database, with only the
            // fields that are set below.
            var itemNew = new ItemNew();

            itemNew.Direction = ItemDirection.OUT;
            itemNew.ItemId = scanId;
            itemNew.ItemType = ItemType.Scan;
            itemNew.IsKnown = true;
            itemNew.UserId = Entity.UserOps.UserFromSystemContactId(access, scan.FromId).Id;
            itemNew.IsRemoved = true;

            Common.ItemNewOps.Update(access, itemNew);

            // Once IsRemoved is set, the filtered ReadAll no longer returns this scan.
            scan.IsRemoved = true;

            EntityDao<Entity.Scan>.Update(access, scan);
		}

        /// <summary>
        /// Update scan message
        /// </summary>
        public static void Update(Access access, ScanLong scanLong)
        {
            // Only scanLong.Scan is written; any other data on ScanLong is not stored here.
            EntityDao<Entity.Scan>.Update(access, scanLong.Scan);
        }

		public static void UpdateIndexField(Access access, Guid id)
		{
			string query = Queries.Scan.UpdateIndexFieldQuery;
			
			Parameters paras = new Parameters();

			// The ScanId and IndexUpdateMethod names come from DBParameter and must match the
			// placeholders in the decoded query text.
			paras.Add(DBParameter.ScanId, id);
			// The enum is stored as its name string through ToString, not as a number.
			paras.Add(DBParameter.IndexUpdateMethod, DBIndexUpdateMethod.WAS_REQUIRED_SCAN_INDEX_UPDATE.ToString());

			access.ExecuteCommand(query, paras);
		}

		public static IList<Entity.ScanIndex> GetScansForIndex(Access access, DBIndexUpdateMethod indexUpdate)
		{
			// Disposing the timer at the end of the using block, which also runs on return,
			// measures the whole load.
			using (new MeasureExecutionTime(string.Format("ScanOps:GetScansForIndex: {0}", indexUpdate)))
			{
				string query = Queries.Scan.ScanIndexItemLoadByIndexUpdateQuery;
				Parameters paras = new Parameters();
				paras.Add(DBParameter.IndexUpdateMethod, indexUpdate.ToString());

				return EntityDao.LoadAll<Entity.ScanIndex>(access, query, paras);
			}
		}

		/// <summary>
		/// Gets the list of Scan that need to be created a Scan Index for
		/// </summary>
		public static IList<Guid> GetAllRequireIndexScanIdsQuery(Access access)
		{
			string query = Queries.Scan.GetAllRequireIndexScanIdsQuery;
			Parameters paras = new Parameters();

			// Two enum names are passed as strings, as the newest and the oldest index-update
			// method values.
			paras.Add(DBParameter.LatestIndexUpdateMethod, DBIndexUpdateMethod.WAS_REQUIRED_SCAN_INDEX_UPDATE.ToString());
			paras.Add(DBParameter.OldestIndexUpdateMethod, DBIndexUpdateMethod.WAS_REQUIRED_POINT_INDEX_UPDATE.ToString());

			return EntityDao.LoadAll<Guid>(access, query, paras);
		}

		public static void SetReIndexFlag(Access access, Guid id)
		{
			// Only the id parameter is supplied to this query.
			string query = Queries.Scan.SetReIndexFlagQuery;
			Parameters paras = new Parameters();

			paras.Add(DBParameter.ScanId, id);

			access.ExecuteCommand(query, paras);
		}
	}
}
