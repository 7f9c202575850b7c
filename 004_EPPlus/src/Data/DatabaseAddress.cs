namespace EPPlus.Data
{
    using System.Collections.Generic;
    /// <summary>
    /// First storage shape: a joint name is one string.
    /// </summary>
    public class DatabaseAddress
    {

        public int DatabaseAddressId { get; set; }

        public string Postcode { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }



        public virtual DatabaseSendee Sendee { get; set; }

        public virtual ICollection<DatabaseJointName> JointNames { get; set; }
    }
}
