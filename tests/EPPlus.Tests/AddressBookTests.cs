/*
 * Runs migrations between the three SQLite address-store versions, and the print-log reset,
 * against real store files kept in a throwaway temp folder. AddressStores resolves the three store
 * paths once, while XDG_DATA_HOME points at that folder. Each test class creates the store folder
 * in its constructor and deletes the whole folder in Dispose. A test fills a source store through
 * Open, which forces EF initialization so a fresh file gets its schema. It then copies that store
 * into a version 3 store the way start-up does and reads the result back in a new context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using EPPlus.Data;
using Xunit;

namespace EPPlus.Tests
{
    /// <summary>The served SQLite has a native build for x64 only.</summary>
    public sealed class X64FactAttribute : FactAttribute
    {
        /// <summary>
        /// Sets Skip in the constructor, so on any other process architecture xUnit reports each
        /// test marked with this attribute as skipped instead of running it.
        /// </summary>
        public X64FactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "the served SQLite has no native build for " + RuntimeInformation.ProcessArchitecture;
            }
        }
    }

    /// <summary>
    /// The address stores, in a folder of the tests. Their paths are static fields under
    /// LocalApplicationData, which Mono takes from XDG_DATA_HOME: it points at Root only while
    /// those fields are first read.
    /// </summary>
    internal static class AddressStores
    {
        /// <summary>
        /// A new GUID per run keeps concurrent runs from sharing store files; the "N" format gives
        /// 32 hex digits with no hyphens.
        /// </summary>
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "EPPlusTests_address_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Declared after Root on purpose: static fields are initialized in declaration order, and
        /// PointAtRoot reads Root.
        /// </summary>
        internal static readonly string[] Paths = PointAtRoot();

        private static string[] PointAtRoot()
        {
            // Restored in the finally block, so a failing read still leaves the variable as it
            // was, including unset when it was null.
            var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            try
            {
                return ReadPaths();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            }
        }

        /// <summary>
        /// Kept out of line so the three DATA_SOURCE_PATH reads, and the static initialization they
        /// trigger, happen inside this call after XDG_DATA_HOME has been set, and not when the JIT
        /// compiles PointAtRoot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[] ReadPaths() =>
            new[] { AddressContext.DATA_SOURCE_PATH, AddressContext2.DATA_SOURCE_PATH, AddressContext3.DATA_SOURCE_PATH };

        /// <summary>Refuses stores outside Root.</summary>
        internal static void Create()
        {
            // Fails the test before any file is made if a store path resolved outside Root, for
            // example if the paths were read without XDG_DATA_HOME in effect.
            Assert.All(Paths, path => Assert.StartsWith(Root, path));
            // Makes the folder of the version 3 store, so opening that store can create a new file
            // there.
            Directory.CreateDirectory(Path.GetDirectoryName(Paths[2]));
        }

        /// <summary>
        /// Recursive, so it also removes the store files and any CSV a test wrote under Root.
        /// </summary>
        internal static void Delete() => Directory.Delete(Root, true);

        // App starts with Initialize(false); EF runs an initializer once per process and path, so
        // a test that begins with a new file forces it.
        internal static T Open<T>(Func<T> create) where T : System.Data.Entity.DbContext
        {
            // The caller owns the returned context and must dispose it.
            var context = create();
            context.Database.Initialize(true);
            return context;
        }

        /// <summary>
        /// Returns a new entity on each call, so every address added in a test owns its own sendee
        /// row.
        /// </summary>
        internal static DatabaseSendee Sendee() => new DatabaseSendee { FamilyName = "山田", FirstName = "太郎", Honorific = "様", CompanyName = "山田商店" };
    }

    /// <summary>
    /// Shares the xUnit collection with AddressCsvTests, so tests that use the same store paths and
    /// Root never run in parallel.
    /// </summary>
    [Collection("address stores")]
    public class AddressBookTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with an empty store
        /// folder and ends by deleting it.
        /// </summary>
        public AddressBookTests() => AddressStores.Create();

        public void Dispose() => AddressStores.Delete();

        [X64Fact]
        public void MigratingAnAddress2Store_KeepsItsAddressesAndPrintLog()
        {
            // Seeds a version 2 store with one printed address and one joint name that has only a
            // given name and an honorific.
            using (var c = AddressStores.Open(AddressContext2.Create))
            {
                c.Addresses.Add(new DatabaseAddress2
                {
                    Postcode = "1000001", Address1 = "東京都千代田区", Address2 = "1-1", Sendee = AddressStores.Sendee(), PrintLog = PrintLog.Printed,
                    JointNames = new List<DatabaseJointName> { new DatabaseJointName { Name = "花子", Honorific = "様" } },
                });
                c.SaveChanges();
            }

            // App's start-up when only the version 2 file exists.
            Assert.False(File.Exists(AddressStores.Paths[2]));
            using (var c = AddressContext2.Create())
            {
                // Initialize(false) mirrors start-up and leaves the existing version 2 file as it
                // is; the version 3 store goes through Open so its new file gets initialized.
                c.Database.Initialize(false);
                using (var c2 = AddressStores.Open(AddressContext3.Create))
                {
                    // Copies the version 2 rows into the version 3 context; nothing reaches the
                    // file until SaveChanges.
                    c2.AddAddresses2(c.Addresses);
                    c2.SaveChanges();
                }
            }

            using (var c3 = AddressContext3.Create())
            {
                // Read in a third context, so the checks see what was saved and not entities
                // cached by the context that added them.
                var address = Assert.Single(c3.GetAddresses());
                Assert.Equal(("1000001", "東京都千代田区", "1-1", PrintLog.Printed), (address.Postcode, address.Address1, address.Address2, address.PrintLog));
                Assert.Equal(("山田", "太郎", "山田商店"), (address.Sendee.FamilyName, address.Sendee.FirstName, address.Sendee.CompanyName));
                var jointName = Assert.Single(address.JointNames2);
                // The version 2 joint name has a single Name field; it arrives as FirstName with
                // an empty FamilyName, and its honorific is kept.
                Assert.Equal(("", "花子", "様"), (jointName.FamilyName, jointName.FirstName, jointName.Honorific));
            }
        }

        [X64Fact]
        public void MigratingAnAddressStore_StartsUnprinted()
        {
            // A version 1 address has no print log, so the migrated copy is expected to start at
            // PrintLog.None.
            using (var c = AddressStores.Open(AddressContext.Create))
            {
                c.Addresses.Add(new DatabaseAddress { Postcode = "1000001", Address1 = "東京都千代田区", Sendee = AddressStores.Sendee(), JointNames = new List<DatabaseJointName>() });
                c.SaveChanges();
            }

            using (var c = AddressContext.Create())
            {
                c.Database.Initialize(false);
                using (var c2 = AddressStores.Open(AddressContext3.Create))
                {
                    c2.AddAddresses(c.Addresses);
                    c2.SaveChanges();
                }
            }

            using (var c3 = AddressContext3.Create())
            {
                var address = Assert.Single(c3.GetAddresses());
                Assert.Equal(("1000001", "山田", PrintLog.None), (address.Postcode, address.Sendee.FamilyName, address.PrintLog));
                // An empty joint-name list stays empty after the copy.
                Assert.Empty(address.JointNames2);
            }
        }

        [X64Fact]
        public void ClearPrintLog_StoresTheListedAddressesUnprinted()
        {
            // Filled in one context and used after that context is disposed, so ClearPrintLog
            // receives entities that no context tracks.
            List<DatabaseAddress3> addresses;
            using (var c = AddressStores.Open(AddressContext3.Create))
            {
                c.Addresses.Add(new DatabaseAddress3 { Postcode = "1000001", Sendee = AddressStores.Sendee(), PrintLog = PrintLog.Printed, JointNames2 = new List<DatabaseJointName2>() });
                c.SaveChanges();
                addresses = c.GetAddresses();
            }

            // The address book's delete-print-history: the listed copies, cleared in a new context.
            using (var c = AddressContext3.Create())
            {
                // Works on copies loaded elsewhere; the third context then confirms that None
                // reached the file.
                c.ClearPrintLog(addresses);
                c.SaveChanges();
            }

            using (var c = AddressContext3.Create())
            {
                Assert.Equal(PrintLog.None, Assert.Single(c.GetAddresses()).PrintLog);
            }
        }
    }
}
