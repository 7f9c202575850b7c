namespace EPPlus.Data
{
    using System.Collections.Generic;
    /// <summary>
    /// Second storage shape: the first one plus a print log.
    /// </summary>
    public class DatabaseAddress2
    {

        public int DatabaseAddress2Id { get; set; }

        public string Postcode { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }



        public virtual DatabaseSendee Sendee { get; set; }

        public virtual ICollection<DatabaseJointName> JointNames { get; set; }

        public PrintLog PrintLog { get; set; }
    }
}
