/*
 * Exports the version 3 address store to CSV, and imports such a CSV back, through EcnFileUtil.
 * Both tests use the same temp store folder as AddressBookTests. Each test seeds or creates the
 * store with AddressStores.Open, writes its CSV under Root so Dispose removes it, and then checks
 * the file or the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EPPlus.Data;
using EPPlus.Util;
using Xunit;

namespace EPPlus.Tests
{
    [Collection("address stores")]
    public class AddressCsvTests : IDisposable
    {
        public AddressCsvTests() => AddressStores.Create();

        public void Dispose() => AddressStores.Delete();

        [X64Fact]
        public void WriteCsvFromDatabase_WritesEachAddressUnderItsColumns()
        {
            using (var c = AddressStores.Open(AddressContext3.Create))
            {
                c.Addresses.Add(new DatabaseAddress3
                {
                    Postcode = "1000001", Address1 = "東京都千代田区", Address2 = "1-1", Sendee = AddressStores.Sendee(), PrintLog = PrintLog.Printed,
                    JointNames2 = new List<DatabaseJointName2>
                    {
                        new DatabaseJointName2 { FamilyName = "山田", FirstName = "花子", Honorific = "様" },
                        new DatabaseJointName2 { FamilyName = "", FirstName = "一郎", Honorific = "くん" },
                    },
                });
                c.SaveChanges();
            }
            var csvPath = Path.Combine(AddressStores.Root, "out.csv");

            // The export is given only a target path and an encoding and finds the store by
            // itself, so the seeded row has to come from the store file under Root.
            EcnFileUtil.WriteCsvFromDatabase(csvPath, Encoding.UTF8);

            var lines = File.ReadAllLines(csvPath, Encoding.UTF8);
            Assert.Equal(2, lines.Length);
            // Pairs each header with the value at the same position; splitting on plain commas
            // assumes these values are written unquoted and without commas, and ToDictionary
            // throws on a repeated header.
            var row = lines[0].Split(',').Zip(lines[1].Split(','), (header, value) => (header, value)).ToDictionary(p => p.header, p => p.value);
            // One header line and one data row of 33 columns for the single address.
            Assert.Equal(33, row.Count);
            Assert.Equal(("山田", "太郎", "様", "1000001", "東京都千代田区", "1-1"), (row["姓"], row["名"], row["敬称"], row["自宅 7桁〒"], row["住所１"], row["住所２"]));
            // The company column is found by its prefix, and the printed state is written as 1.
            Assert.Equal(("山田商店", "1"), (row[row.Keys.Single(k => k.StartsWith("会社名_"))], row["印刷履歴"]));
            // Joint names fill the numbered columns in order; the second one's empty family name
            // stays empty, and the third slot is blank.
            Assert.Equal(("山田", "花子", "様", "", "一郎", "くん", ""), (row["連姓1"], row["連名1"], row["敬称(連名１)"], row["連姓2"], row["連名2"], row["敬称(連名２)"], row["連名3"]));
        }

        [X64Fact]
        public void WriteDatabaseFromCsv_ImportsNothingFromAnEmptyBooksExport()
        {
            // Opening and disposing leaves an initialized version 3 store with no addresses, which
            // is then exported.
            AddressStores.Open(AddressContext3.Create).Dispose();
            var csvPath = Path.Combine(AddressStores.Root, "empty.csv");
            EcnFileUtil.WriteCsvFromDatabase(csvPath, Encoding.UTF8);

            // The import reports success on the export of an empty book and adds no rows.
            Assert.True(EcnFileUtil.WriteDatabaseFromCsv(csvPath));

            using (var c = AddressContext3.Create())
            {
                Assert.Empty(c.GetAddresses());
            }
        }
    }
}
