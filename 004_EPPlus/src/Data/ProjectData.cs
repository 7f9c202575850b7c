/*
 * Holds one TemplateDataManager for a project, which is built new, taken as passed in, or produced
 * by Clone, depending on which constructor runs.
 */
namespace EPPlus.Data
{
  internal class ProjectData
  {
    #region プロパティ
    private TemplateDataManager _templateDataManager;
    public TemplateDataManager TemplateDataManager
    {
      get { return _templateDataManager; }
    }
    #endregion
    #region 作成

    public ProjectData()
    {
      Initialize();
    }
    public ProjectData(TemplateDataManager templateDataManager)
    {
      Initialize(templateDataManager);
    }
    public ProjectData(TemplateDataManager templateDataManager, bool isCopy)
    {
      Initialize(templateDataManager, isCopy);
    }
    public ProjectData(string workingBaseDirPath)
    {
      Initialize(workingBaseDirPath);
    }

    private void Initialize(string workingBaseDirPath = null)
    {
      _templateDataManager = new TemplateDataManager(workingBaseDirPath);
      // The manager's own Initialize runs only when no directory path is given: new ProjectData()
      // passes null and so triggers it, while a non-empty path skips it.
      if (string.IsNullOrEmpty(workingBaseDirPath))
      {
        _templateDataManager.Initialize();
      }
    }
    private void Initialize(TemplateDataManager templateDataManager)
    {
      // Stores the argument as passed, with no Clone call, unlike the overload that takes isCopy.
      _templateDataManager = templateDataManager;
    }
    private void Initialize(TemplateDataManager templateDataManager, bool isCopy)
    {
      // A null argument fails here, because Clone is called on it.
      _templateDataManager = templateDataManager.Clone(isCopy);
    }
    #endregion
  }
}
