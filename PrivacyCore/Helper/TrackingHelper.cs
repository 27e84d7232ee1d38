using PrivacyCore.Models.Helpers;
using System;
using System.Collections.Generic;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Reads the blocked tracking attempts (Trackings table) and the fingerprint changes
    /// (Obfuscations table) of the product's SQLite file. DateTime columns hold Unix epoch
    /// seconds. A failed read is logged and gives an empty list, never null.
    /// </summary>
    public class TrackingHelper
    {
        /// <summary>
        /// Tracking attempts seen in the last <paramref name="minutes"/> minutes, newest first.
        /// </summary>
        public List<Trackings> GetTrackersMinutesBefore(int minutes)
        {
            var list = new List<Trackings>();
            DBHelper.Query("SELECT Id, Source, Category, DateTime FROM Trackings WHERE DateTime >= @since ORDER BY DateTime DESC, Id DESC",
                cmd => cmd.Parameters.AddWithValue("@since", Since(minutes)),
                r => list.Add(new Trackings
                {
                    Id = Convert.ToInt32(r["Id"]),
                    Source = r["Source"] as string,
                    Category = r["Category"] as string,
                    DateTime = ToLocal(r["DateTime"])
                }));
            return list;
        }

        /// <summary>
        /// The <paramref name="count"/> sources with the most tracking attempts in the last
        /// <paramref name="minutes"/> minutes; the category is the one of the source's latest attempt.
        /// </summary>
        public List<TopTracker> GetTopTrackers(int count, int minutes)
        {
            var list = new List<TopTracker>();
            if (count <= 0)
                return list;
            // With MAX() SQLite takes the bare Category from the row holding the latest DateTime.
            DBHelper.Query("SELECT Source, Category, COUNT(*) AS Hits, MAX(DateTime) AS Latest FROM Trackings WHERE DateTime >= @since AND Source IS NOT NULL " +
                  "GROUP BY Source ORDER BY Hits DESC, Latest DESC LIMIT @count",
                cmd =>
                {
                    cmd.Parameters.AddWithValue("@since", Since(minutes));
                    cmd.Parameters.AddWithValue("@count", count);
                },
                r => list.Add(new TopTracker
                {
                    Source = r["Source"] as string,
                    Category = r["Category"] as string,
                    Count = Convert.ToInt32(r["Hits"])
                }));
            return list;
        }

        /// <summary>
        /// The last <paramref name="count"/> fingerprint changes, newest first.
        /// </summary>
        public List<Obfuscations> GetLastNObfuscationHistory(int count)
        {
            var list = new List<Obfuscations>();
            if (count <= 0)
                return list;
            DBHelper.Query("SELECT Id, AvatarID, AvatarName, DateTime FROM Obfuscations ORDER BY DateTime DESC, Id DESC LIMIT @count",
                cmd => cmd.Parameters.AddWithValue("@count", count),
                r => list.Add(new Obfuscations
                {
                    Id = Convert.ToInt32(r["Id"]),
                    AvatarID = r["AvatarID"] is DBNull ? 0 : Convert.ToInt32(r["AvatarID"]),
                    AvatarName = r["AvatarName"] as string,
                    DateTime = ToLocal(r["DateTime"])
                }));
            return list;
        }

        private static double Since(int minutes) => DateTime.Now.AddMinutes(-minutes).LocalToEpochNoNull();

        private static DateTime ToLocal(object epoch) => epoch is DBNull ? DateTime.MinValue : Convert.ToDouble(epoch).EpochToLocalNoNull();
    }
}
