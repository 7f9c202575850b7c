namespace EPPlus.Port;

/// <summary>
/// Report(T) comes from System.IProgress&lt;T&gt;, so EPPlus.Port.Progress&lt;T&gt; implements it through
/// System.Progress&lt;T&gt;.
/// </summary>
public interface IProgress<in T> : System.IProgress<T>
{
}
