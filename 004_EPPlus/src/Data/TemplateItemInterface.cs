namespace EPPlus.Data
{
    /// <summary>
    /// テンプレートの要素
    /// </summary>
    public interface TemplateItemInterface
    {
    }
}
