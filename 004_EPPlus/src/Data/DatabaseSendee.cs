namespace EPPlus.Data
{
    /// <summary>
    /// The person a card is addressed to; every storage version shares this shape.
    /// </summary>
    public class DatabaseSendee
    {

        public int DatabaseSendeeId { get; set; }

        public string FamilyName { get; set; }

        public string FirstName { get; set; }

        public string NameFurigana { get; set; }

        public string Honorific { get; set; }

        public string CompanyName { get; set; }

        public string DepartmentName { get; set; }

        public string PositionName { get; set; }
    }
}
