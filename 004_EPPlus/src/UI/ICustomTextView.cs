namespace EPPlus.UI
{
    public interface ICustomTextView
    {
    }
}
