/*
 * Entity Framework 6 context over a SQLite file under the user's local application data, storing
 * addresses that each have a sendee and a collection of joint names. GetAddresses hands out
 * untracked copies; callers edit them and pass them back to the update or remove methods, which
 * find the tracked rows by the ids the copies carry. No method here saves, so the caller must call
 * SaveChanges afterwards for any change to reach the file.
 */
namespace EPPlus.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Linq;
    using System.IO;

    public class AddressContext : DbContext
    {
        /// <summary>
        /// Needs the SQLite EF6 provider registered under that invariant name; returns an unopened
        /// connection to DATA_SOURCE_PATH for the parameterless constructor.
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
        public static AddressContext Create()
        {
            var factory = DbProviderFactories.GetFactory("System.Data.SQLite.EF6");
            var connection = factory.CreateConnection();
            connection.ConnectionString = $"Data Source={DATA_SOURCE_PATH};";

            return new AddressContext(connection);
        }

        public static readonly string DATA_SOURCE_PATH = Path.Combine(
               Environment.GetFolderPath(
                   Environment.SpecialFolder.LocalApplicationData),
               "Northwind_Imaging",
               "PhotoPlus",
               "Address.sqlite3");


        /// <summary>
        /// With contextOwnsConnection false, disposing the context does not dispose the connection
        /// it was given.
        /// </summary>
        private AddressContext(DbConnection connection) : base(connection, contextOwnsConnection: false)
        {

        }

        public AddressContext() : this(CreateConnection())
        {
        }

        /// <summary>
        /// Registers an initializer that creates the database file and its tables from this model
        /// when the file is missing; EF6 runs this once per context type when it first builds the
        /// model.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var connectionInitializer =
                new SQLite.CodeFirst.SqliteCreateDatabaseIfNotExists<AddressContext>(modelBuilder);
            Database.SetInitializer(connectionInitializer);
        }

        public DbSet<DatabaseAddress> Addresses { get; set; }
        public DbSet<DatabaseSendee> Sendees { get; set; }
        public DbSet<DatabaseJointName> JointNames { get; set; }


        /// <summary>
        /// Each result is a new object, not the tracked entity: joint names are copied into a new
        /// collection and the sendee is rebuilt by ToObject, so editing the list changes nothing
        /// until it is passed to UpdateAddress. A row without a sendee gets a null Sendee.
        /// </summary>
        public List<DatabaseAddress> GetAddresses()
        {
            var result = new List<DatabaseAddress>();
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
                result.Add(new DatabaseAddress()
                {
                    Address1 = databaseAddress.Address1,
                    Address2 = databaseAddress.Address2,
                    DatabaseAddressId = databaseAddress.DatabaseAddressId,
                    JointNames = jointNames,
                    Postcode = databaseAddress.Postcode,
                    Sendee = databaseAddress.Sendee == null
                        ? null
                        : (DatabaseSendee)Entry(databaseAddress.Sendee).CurrentValues.ToObject(),
                });
            }
            return result;
        }

        /// <summary>
        /// SetValues copies only scalar properties, so the address, its sendee and its joint names
        /// are copied in separate steps. The row must exist and both it and address must have a
        /// sendee. Changes stay pending until SaveChanges.
        /// </summary>
        public void UpdateAddress(int addressId, DatabaseAddress address)
        {
            var targetAddress = Addresses.Find(addressId);
            // Forces the key to the target's id so SetValues does not try to change a tracked
            // entity's primary key, which EF rejects; this also edits the caller's object.
            address.DatabaseAddressId = addressId;
            Entry(targetAddress).CurrentValues.SetValues(address);

            var targetSendee = Sendees.Find(targetAddress.Sendee.DatabaseSendeeId);
            address.Sendee.DatabaseSendeeId = targetAddress.Sendee.DatabaseSendeeId;
            Entry(targetSendee).CurrentValues.SetValues(address.Sendee);

            // Pairs names by position and stops at the shorter list: with three stored names and
            // two edited ones, only the first two stored rows change and the third stays; no names
            // are added or deleted here.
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
        /// For each listed id, First takes the first address whose own id matches and throws if
        /// none does; an id listed twice is updated twice.
        /// </summary>
        public void UpdateAddresses(IEnumerable<int> addressIds, IEnumerable<DatabaseAddress> addresses)
        {
            foreach (var id in addressIds)
            {
                var addr = addresses.First((DatabaseAddress value) => value.DatabaseAddressId == id);
                UpdateAddress(id, addr);
            }
        }

        public void UpdateAddresses(IEnumerable<DatabaseAddress> addresses)
        {
            foreach (var addr in addresses)
            {
                UpdateAddress(addr.DatabaseAddressId, addr);
            }
        }

        /// <summary>
        /// Marks the address, its sendee and each joint name deleted, looked up by the ids on the
        /// passed object, so an untracked copy from GetAddresses works.
        /// </summary>
        public void RemoveAddress(DatabaseAddress address)
        {
            var targetAddress = Addresses.Find(address.DatabaseAddressId);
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
        /// Finds every row first, then removes addresses, sendees and joint names in three
        /// RemoveRange batches instead of one Remove per row.
        /// </summary>
        public void RemoveAddresses(IEnumerable<DatabaseAddress> addresses)
        {
            var targetAddresses = new List<DatabaseAddress>();
            var targetSendees = new List<DatabaseSendee>();
            var targetJointNames = new List<DatabaseJointName>();

            foreach (var address in addresses)
            {
                targetAddresses.Add(Addresses.Find(address.DatabaseAddressId));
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
