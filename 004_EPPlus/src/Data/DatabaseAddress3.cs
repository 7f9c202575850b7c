/*
 * Row type that AddressContext3 stores: postcode, two address lines, print log and two
 * template-message strings, with DatabaseAddress3Id as primary key by EF naming convention.
 */
namespace EPPlus.Data
{
    using System.Collections.Generic;
    public class DatabaseAddress3
    {

        public int DatabaseAddress3Id { get; set; }

        public string Postcode { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }



        /// <summary>
        /// Virtual, so EF6 can load the sendee and the joint names lazily through a proxy.
        /// </summary>
        public virtual DatabaseSendee Sendee { get; set; }

        public virtual ICollection<DatabaseJointName2> JointNames2 { get; set; }

        public PrintLog PrintLog { get; set; }

        public string SavedVerticalTemplateMessagesJson { get; set; }

        public string SavedHorizontalTemplateMessagesJson { get; set; }
    }
}
