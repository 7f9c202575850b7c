namespace EPPlus.Data
{
    /// <summary>
    /// Stored and exported as its integer value.
    /// </summary>
    public enum PrintLog
    {
        None = 0,
        Printed,
    }
}
