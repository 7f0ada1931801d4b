namespace DravoTix
{
  /// <summary>
  /// Информация о пути файла
  /// </summary>
  public struct RFileNameInfo
  {
    public string Path;
    public string Name;
    public string Extension;
  }
}
