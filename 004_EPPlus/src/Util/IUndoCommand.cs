namespace EPPlus.Util
{
    /// <summary>
    /// Implementers must be able to revert an edit and report the work files it touches.
    /// </summary>
    public interface IUndoCommand
    {
        void Undo();
        string[] GetWorkFileNames();
    }
}
