namespace EPPlus.Data
{
    /// <summary>
    /// Joint name of the first two storage versions: the whole name in one string.
    /// </summary>
    public class DatabaseJointName
    {

        public int DatabaseJointNameId { get; set; }

        public string Name { get; set; }

        public string Honorific { get; set; }
    }
}
