/*
 * Holds the connection and credential settings that one sync run works from. Assigning a Ress
 * copies that resource's import user, password, server address and server version into the
 * matching properties. Admin credentials are read from system values in the database the first
 * time AdminUser is read, so ConnectionString must be set before then. Password is kept as
 * assigned and decrypted on every read.
 */
using System;
using System.Collections.Generic;
using CalendarSync.Help;

namespace CalendarSync.Base
{
    public class Setup
    {
        private string connectionString;
        private bool useAdminUser;
        private AdminUser adminUser;
        private DateTime? startDate;
        private DateTime? endDate;
        private Ress ress;
        private string username;
        private string password;
        private string serverAddress;
        private int? serverVersion;
        private List<string> ignoreCats = null;
        private decimal offset;

        public int AgentId { get; set; }
        public List<string> IgnoreCats { get { return ignoreCats; } set { ignoreCats = value; } }
        public bool UseAdminUser { get { return useAdminUser; } set { useAdminUser = value; } }
        /// <summary>
        /// When the field is null, the getter calls CreateAdminUser, which queries the database and
        /// caches the result, so later reads reuse it.
        /// </summary>
        public AdminUser AdminUser { get { return adminUser == null ? CreateAdminUser() : adminUser; } set { adminUser = value; } }
        public string Username { get { return username; } set { username = value; } }
        /// <summary>
        /// DecryptString runs with a fixed key on each read, so the assigned value, including the
        /// one copied from a Ress, must already be in the encrypted form it expects.
        /// </summary>
        public string Password { get { return password.DecryptString("ENCRYPTION_KEY_PLACEHOLDER"); } set { password = value; } }
        public int? ServerVersion { get { return serverVersion; } set { serverVersion = value; } }
        public string ServerAddress { get { return serverAddress; } set { serverAddress = value; } }
        public DateTime? StartDate { get { return startDate; } set { startDate = value; } }
        public DateTime? EndDate { get { return endDate; } set { endDate = value; } }
        public string ConnectionString { get { return connectionString; } set { connectionString = value; } }

        public Ress Ress
        {
            get { return ress; }
            set
            {
                ress = value;
                // Assigning null keeps the earlier credentials and server values rather than
                // clearing them; Offset is never taken from the resource here.
                if (ress != null)
                {
                    Username = ress.CalendarImportUser;
                    Password = ress.CalendarImportPassword;
                    ServerAddress = ress.CalenderSyncServerURL;
                    ServerVersion = ress.CalendarSyncServerVersion;
                }
            }
        }

        public decimal Offset { get { return offset; } set { offset = value; } }

        public AdminUser CreateAdminUser()
        {
            using (var db = new DataClassesDataContext(ConnectionString))
            {
                string exchangeVersion = db.GetSysVal("879");
                if (string.IsNullOrEmpty(exchangeVersion))
                {
                    // A missing system value becomes 0, so Version ends up 0; any other
                    // non-numeric text makes int.Parse throw.
                    exchangeVersion = "0";
                }

                var adminUser = new AdminUser
                {
                    Domain = db.GetSysVal("MsExchSyncDomain"),
                    Password = db.bsDeEncode(db.GetSysVal("MsExchSyncPW")),
                    URL = db.GetSysVal("878"),
                    Username = db.GetSysVal("MsExchSyncAdmin"),
                    Version = int.Parse(exchangeVersion)
                };
                this.AdminUser = adminUser;
                return adminUser;
            }
        }
    }

    public class AdminUser
    {
        public bool IsUsed { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string URL { get; set; }
        public int Version { get; set; }
    }
}
