/*
 * Entity Framework 6 context over a third SQLite file whose addresses store joint names split into
 * first name, honorific and family name, plus two saved template-message strings alongside the
 * print log. AddAddresses and AddAddresses2 convert records of the first and second contexts into
 * new rows here, putting each old single name into FirstName. Reading, updating, clearing the
 * print log and removing follow AddressContext2, with JointNames2 in place of JointNames. No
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

    public class AddressContext3 : DbContext
    {
        /// <summary>
        /// Returns an unopened connection to DATA_SOURCE_PATH through the SQLite EF6 provider.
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
        public static AddressContext3 Create()
        {
            var factory = DbProviderFactories.GetFactory("System.Data.SQLite.EF6");
            var connection = factory.CreateConnection();
            connection.ConnectionString = $"Data Source={DATA_SOURCE_PATH};";

            return new AddressContext3(connection);
        }

        /// <summary>
        /// A file separate from those of AddressContext and AddressContext2.
        /// </summary>
        public static readonly string DATA_SOURCE_PATH = Path.Combine(
               Environment.GetFolderPath(
                   Environment.SpecialFolder.LocalApplicationData),
               "Northwind_Imaging",
               "PhotoPlus",
               "Address3.sqlite3");


        private AddressContext3(DbConnection connection) : base(connection, contextOwnsConnection: false) { }

        public AddressContext3() : this(CreateConnection())
        {
        }

        /// <summary>
        /// Creates this context's file and tables from the model when the file is missing.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var connectionInitializer =
                new SQLite.CodeFirst.SqliteCreateDatabaseIfNotExists<AddressContext3>(modelBuilder);
            Database.SetInitializer(connectionInitializer);
        }

        public DbSet<DatabaseAddress3> Addresses { get; set; }
        public DbSet<DatabaseSendee> Sendees { get; set; }
        public DbSet<DatabaseJointName2> JointNames2 { get; set; }

        /// <summary>
        /// Each old joint name becomes a DatabaseJointName2 with its Name moved to FirstName, the
        /// same Honorific and an empty FamilyName; a name with Name "A" and Honorific "Mr" yields
        /// FirstName "A", Honorific "Mr", FamilyName "". The Sendee object is reused, not copied,
        /// and enters the Added state with the address. PrintLog starts at None and both
        /// template-message strings stay null.
        /// </summary>
        public void AddAddresses(IEnumerable<DatabaseAddress> addresses)
        {
            Addresses.AddRange(addresses.Select((address) => new DatabaseAddress3() {
                Address1 = address.Address1,
                Address2 = address.Address2,
                JointNames2 = address.JointNames.Select((jointName) => new DatabaseJointName2() {
                    FirstName = jointName.Name,
                    Honorific = jointName.Honorific,
                    FamilyName = "",
                }).ToList(),
                Postcode = address.Postcode,
                Sendee = address.Sendee,
                PrintLog = PrintLog.None,
            }));
        }

        /// <summary>
        /// Same conversion for records of the second context, except the stored PrintLog is kept
        /// instead of being reset to None.
        /// </summary>
        public void AddAddresses2(IEnumerable<DatabaseAddress2> addresses)
        {
            Addresses.AddRange(addresses.Select((address) => new DatabaseAddress3() {
                Address1 = address.Address1,
                Address2 = address.Address2,
                JointNames2 = address.JointNames.Select((jointName) => new DatabaseJointName2() {
                    FirstName = jointName.Name,
                    Honorific = jointName.Honorific,
                    FamilyName = "",
                }).ToList(),
                Postcode = address.Postcode,
                Sendee = address.Sendee,
                PrintLog = address.PrintLog,
            }));
        }

        /// <summary>
        /// Detached copies as in the other contexts; JointNames2 becomes a new List, every copied
        /// name keeps its id so RemoveAddress can find it, and both template-message strings are
        /// copied unchanged.
        /// </summary>
        public List<DatabaseAddress3> GetAddresses()
        {
            var result = new List<DatabaseAddress3>();
            foreach (var databaseAddress in Addresses)
            {
                result.Add(new DatabaseAddress3()
                {
                    Address1 = databaseAddress.Address1,
                    Address2 = databaseAddress.Address2,
                    DatabaseAddress3Id = databaseAddress.DatabaseAddress3Id,
                    JointNames2 = databaseAddress.JointNames2.Select((jointName2) => new DatabaseJointName2() {
                        DatabaseJointName2Id = jointName2.DatabaseJointName2Id,
                        FirstName = jointName2.FirstName,
                        Honorific = jointName2.Honorific,
                        FamilyName = jointName2.FamilyName,
                    }).ToList(),
                    Postcode = databaseAddress.Postcode,
                    Sendee = databaseAddress.Sendee == null
                        ? null
                        : (DatabaseSendee)Entry(databaseAddress.Sendee).CurrentValues.ToObject(),
                    PrintLog = databaseAddress.PrintLog,
                    SavedVerticalTemplateMessagesJson = databaseAddress.SavedVerticalTemplateMessagesJson,
                    SavedHorizontalTemplateMessagesJson = databaseAddress.SavedHorizontalTemplateMessagesJson,
                });
            }
            return result;
        }

        /// <summary>
        /// Copies scalar values, both template-message strings included, onto the stored row after
        /// forcing the key, then the sendee, then joint names paired in enumeration order up to the
        /// shorter collection, each taking the stored name's key. The row must exist and both sides
        /// must have a sendee.
        /// </summary>
        public void UpdateAddress(int addressId, DatabaseAddress3 address)
        {
            var targetAddress = Addresses.Find(addressId);
            address.DatabaseAddress3Id = addressId;
            Entry(targetAddress).CurrentValues.SetValues(address);

            var targetSendee = Sendees.Find(targetAddress.Sendee.DatabaseSendeeId);
            address.Sendee.DatabaseSendeeId = targetAddress.Sendee.DatabaseSendeeId;
            Entry(targetSendee).CurrentValues.SetValues(address.Sendee);

            var joinNames = targetAddress.JointNames2.Zip(address.JointNames2, (
                targetJointName2,
                updatedJointName2) => new { DatabaseJointName2Id = targetJointName2.DatabaseJointName2Id, updatedJointName2 });

            foreach (var tmpData in joinNames)
            {
                var targetJoinName2 = JointNames2.Find(tmpData.DatabaseJointName2Id);
                tmpData.updatedJointName2.DatabaseJointName2Id = tmpData.DatabaseJointName2Id;
                Entry(targetJoinName2).CurrentValues.SetValues(tmpData.updatedJointName2);
            }
        }
        /// <summary>
        /// First throws if a listed id has no matching address in the sequence.
        /// </summary>
        public void UpdateAddresses(IEnumerable<int> addressIds, IEnumerable<DatabaseAddress3> addresses)
        {
            foreach (var id in addressIds)
            {
                var addr = addresses.First((DatabaseAddress3 value) => value.DatabaseAddress3Id == id);
                UpdateAddress(id, addr);
            }
        }

        public void UpdateAddresses(IEnumerable<DatabaseAddress3> addresses)
        {
            foreach (var addr in addresses)
            {
                UpdateAddress(addr.DatabaseAddress3Id, addr);
            }
        }


        /// <summary>
        /// Resets PrintLog on each passed object and copies all its scalar values, template-message
        /// strings included, onto the stored row; sendees and joint names stay untouched.
        /// </summary>
        public void ClearPrintLog(IEnumerable<DatabaseAddress3> addresses)
        {
            foreach (var addr in addresses)
            {
                addr.PrintLog = PrintLog.None;
                var targetAddress = Addresses.Find(addr.DatabaseAddress3Id);
                addr.DatabaseAddress3Id = addr.DatabaseAddress3Id;
                Entry(targetAddress).CurrentValues.SetValues(addr);
            }
        }

        /// <summary>
        /// Marks the address, its sendee and each of its JointNames2 deleted, found by the ids on
        /// the passed object.
        /// </summary>
        public void RemoveAddress(DatabaseAddress3 address)
        {
            var targetAddress = Addresses.Find(address.DatabaseAddress3Id);
            Addresses.Remove(targetAddress);

            var targetSendee = Sendees.Find(address.Sendee.DatabaseSendeeId);
            Sendees.Remove(targetSendee);

            foreach (var jointName2 in address.JointNames2)
            {
                var targetJoinName2 = JointNames2.Find(jointName2.DatabaseJointName2Id);
                JointNames2.Remove(targetJoinName2);
            }
        }

        /// <summary>
        /// Gathers every target first, then removes each kind with one RemoveRange call.
        /// </summary>
        public void RemoveAddresses(IEnumerable<DatabaseAddress3> addresses)
        {
            var targetAddresses = new List<DatabaseAddress3>();
            var targetSendees = new List<DatabaseSendee>();
            var targetJointNames2 = new List<DatabaseJointName2>();

            foreach (var address in addresses)
            {
                targetAddresses.Add(Addresses.Find(address.DatabaseAddress3Id));
                targetSendees.Add(Sendees.Find(address.Sendee.DatabaseSendeeId));
                foreach (var jointName2 in address.JointNames2)
                {
                    targetJointNames2.Add(JointNames2.Find(jointName2.DatabaseJointName2Id));
                }
            }
            Addresses.RemoveRange(targetAddresses);
            Sendees.RemoveRange(targetSendees);
            JointNames2.RemoveRange(targetJointNames2);
        }

    }
}
