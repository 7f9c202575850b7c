/*
 * Split-name joint name that AddressContext3 stores; DatabaseJointName2Id is its key by EF naming
 * convention.
 */
namespace EPPlus.Data
{
    public class DatabaseJointName2
    {

        public int DatabaseJointName2Id { get; set; }

        public string FirstName { get; set; }

        public string Honorific { get; set; }

        public string FamilyName { get; set; }
    }
}
