/*
 * Entity Framework 6 context over a second SQLite file in the same folder, whose addresses add a
 * PrintLog value to the address, sendee and joint names that AddressContext stores. AddAddresses
 * turns DatabaseAddress objects, such as those AddressContext.GetAddresses returns, into new rows
 * here with PrintLog set to None. Reading, updating and removing follow AddressContext step for
 * step, and ClearPrintLog resets the log by copying values back the way UpdateAddress does. No
 * method saves; the caller must call SaveChanges.
 */
namespace EPPlus.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Linq;
    using System.IO;

    public class AddressContext2 : DbContext
    {
        /// <summary>
        /// Resolved through the SQLite EF6 provider; returns an unopened connection to
        /// DATA_SOURCE_PATH for the parameterless constructor.
        /// </summary>
        private static DbConnection CreateConnection()
        {
            var factory = DbProviderFactories.GetFactory("System.Data.SQLite.EF6");
            var connection = factory.CreateConnection();
            connection.ConnectionString = $"Data Source={DATA_SOURCE_PATH};";
            return connection;
        }

        /// <summary>
        /// Create a blank context
        /// </summary>
        public static AddressContext2 Create()
        {
            var factory = DbProviderFactories.GetFactory("System.Data.SQLite.EF6");
            var connection = factory.CreateConnection();
            connection.ConnectionString = $"Data Source={DATA_SOURCE_PATH};";

            return new AddressContext2(connection);
        }

        /// <summary>
        /// A separate file from the one AddressContext uses, so the two contexts keep their rows
        /// apart.
        /// </summary>
        public static readonly string DATA_SOURCE_PATH = Path.Combine(
               Environment.GetFolderPath(
                   Environment.SpecialFolder.LocalApplicationData),
               "Northwind_Imaging",
               "PhotoPlus",
               "Address2.sqlite3");


        /// <summary>
        /// Disposing the context leaves this connection undisposed, as contextOwnsConnection is
        /// false.
        /// </summary>
        private AddressContext2(DbConnection connection) : base(connection, contextOwnsConnection: false) { }

        public AddressContext2() : this(CreateConnection())
        {
        }

        /// <summary>
        /// Creates this context's file and tables from the model on first use when the file is
        /// missing.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var connectionInitializer =
                new SQLite.CodeFirst.SqliteCreateDatabaseIfNotExists<AddressContext2>(modelBuilder);
            Database.SetInitializer(connectionInitializer);
        }

        public DbSet<DatabaseAddress2> Addresses { get; set; }
        public DbSet<DatabaseSendee> Sendees { get; set; }
        public DbSet<DatabaseJointName> JointNames { get; set; }

        /// <summary>
        /// The Select is lazy and runs inside AddRange. Each new row reuses the source's Sendee and
        /// JointNames objects instead of copying them; Add puts untracked related objects into the
        /// Added state as well, so on SaveChanges they become new rows in this database. The new
        /// row's key is left unset.
        /// </summary>
        public void AddAddresses(IEnumerable<DatabaseAddress> addresses)
        {
            Addresses.AddRange(addresses.Select((address) => new DatabaseAddress2() {
                Address1 = address.Address1,
                Address2 = address.Address2,
                JointNames = address.JointNames,
                Postcode = address.Postcode,
                Sendee = address.Sendee,
                PrintLog = PrintLog.None,
            }));
        }

        /// <summary>
        /// Same detached copy as AddressContext.GetAddresses with PrintLog also carried over, so
        /// edits to the list stay off the tracked rows until passed back.
        /// </summary>
        public List<DatabaseAddress2> GetAddresses()
        {
            var result = new List<DatabaseAddress2>();
            foreach (var databaseAddress in Addresses)
            {
                var jointNames = new System.Collections.ObjectModel.ObservableCollection<DatabaseJointName>();
                foreach (var jointName in databaseAddress.JointNames)
                {
                    jointNames.Add(new DatabaseJointName()
                    {
                        Honorific = jointName.Honorific,
                        DatabaseJointNameId = jointName.DatabaseJointNameId,
                        Name = jointName.Name
                    });
                }
                result.Add(new DatabaseAddress2()
                {
                    Address1 = databaseAddress.Address1,
                    Address2 = databaseAddress.Address2,
                    DatabaseAddress2Id = databaseAddress.DatabaseAddress2Id,
                    JointNames = jointNames,
                    Postcode = databaseAddress.Postcode,
                    Sendee = databaseAddress.Sendee == null
                        ? null
                        : (DatabaseSendee)Entry(databaseAddress.Sendee).CurrentValues.ToObject(),
                    PrintLog = databaseAddress.PrintLog
                });
            }
            return result;
        }

        /// <summary>
        /// Same steps as AddressContext.UpdateAddress: keys are forced to the stored ids so
        /// SetValues leaves primary keys alone, then joint names are overwritten by position up to
        /// the shorter list. The row must exist and both sides must have a sendee.
        /// </summary>
        public void UpdateAddress(int addressId, DatabaseAddress2 address)
        {
            var targetAddress = Addresses.Find(addressId);
            address.DatabaseAddress2Id = addressId;
            Entry(targetAddress).CurrentValues.SetValues(address);

            var targetSendee = Sendees.Find(targetAddress.Sendee.DatabaseSendeeId);
            address.Sendee.DatabaseSendeeId = targetAddress.Sendee.DatabaseSendeeId;
            Entry(targetSendee).CurrentValues.SetValues(address.Sendee);

            var joinNames = targetAddress.JointNames.Zip(address.JointNames, (
                targetJointName,
                updatedJointName) => new { DatabaseJointNameId = targetJointName.DatabaseJointNameId, updatedJointName });

            foreach (var tmpData in joinNames)
            {
                var targetJoinName = JointNames.Find(tmpData.DatabaseJointNameId);
                tmpData.updatedJointName.DatabaseJointNameId = tmpData.DatabaseJointNameId;
                Entry(targetJoinName).CurrentValues.SetValues(tmpData.updatedJointName);
            }
        }
        /// <summary>
        /// First throws if a listed id has no matching address in the sequence; addresses whose ids
        /// are not listed are skipped.
        /// </summary>
        public void UpdateAddresses(IEnumerable<int> addressIds, IEnumerable<DatabaseAddress2> addresses)
        {
            foreach (var id in addressIds)
            {
                var addr = addresses.First((DatabaseAddress2 value) => value.DatabaseAddress2Id == id);
                UpdateAddress(id, addr);
            }
        }

        public void UpdateAddresses(IEnumerable<DatabaseAddress2> addresses)
        {
            foreach (var addr in addresses)
            {
                UpdateAddress(addr.DatabaseAddress2Id, addr);
            }
        }


        /// <summary>
        /// Sets PrintLog to None on each passed object, then copies all of its scalar values onto
        /// the stored row, so any other scalar edits on the object are written too. Sendees and
        /// joint names are left as they are.
        /// </summary>
        public void ClearPrintLog(IEnumerable<DatabaseAddress2> addresses)
        {
            foreach (var addr in addresses)
            {
                addr.PrintLog = PrintLog.None;
                var targetAddress = Addresses.Find(addr.DatabaseAddress2Id);
                addr.DatabaseAddress2Id = addr.DatabaseAddress2Id;
                Entry(targetAddress).CurrentValues.SetValues(addr);
            }
        }

        /// <summary>
        /// Deletes by the ids on the passed object; the rows disappear on SaveChanges.
        /// </summary>
        public void RemoveAddress(DatabaseAddress2 address)
        {
            var targetAddress = Addresses.Find(address.DatabaseAddress2Id);
            Addresses.Remove(targetAddress);

            var targetSendee = Sendees.Find(address.Sendee.DatabaseSendeeId);
            Sendees.Remove(targetSendee);

            foreach (var jointName in address.JointNames)
            {
                var targetJoinName = JointNames.Find(jointName.DatabaseJointNameId);
                JointNames.Remove(targetJoinName);
            }
        }

        /// <summary>
        /// Collects every target first, then removes each kind of row with a single RemoveRange
        /// call.
        /// </summary>
        public void RemoveAddresses(IEnumerable<DatabaseAddress2> addresses)
        {
            var targetAddresses = new List<DatabaseAddress2>();
            var targetSendees = new List<DatabaseSendee>();
            var targetJointNames = new List<DatabaseJointName>();

            foreach (var address in addresses)
            {
                targetAddresses.Add(Addresses.Find(address.DatabaseAddress2Id));
                targetSendees.Add(Sendees.Find(address.Sendee.DatabaseSendeeId));
                foreach (var jointName in address.JointNames)
                {
                    targetJointNames.Add(JointNames.Find(jointName.DatabaseJointNameId));
                }
            }
            Addresses.RemoveRange(targetAddresses);
            Sendees.RemoveRange(targetSendees);
            JointNames.RemoveRange(targetJointNames);
        }

    }
}
