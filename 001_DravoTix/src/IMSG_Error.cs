namespace DravoTix
{
  /// <summary>
  /// Contract for an error list that collects messages by code, text or both, then prints, saves or
  /// returns them.
  /// </summary>
  public interface IMSG_Error
  {
    
    string GetLastError
    { get;
    }
    int GetMinCase
    { get;
    }
    int GetMaxErrors
    { get;
    }
    /// <summary>
    /// Запись об ошибке в список ошибок.
    /// </summary>
    /// <param name="Ernom">Код ошибки, которая будет записана в список</param>
    void AddError(int Ernom);
    /// <summary>
    /// Запись об ошибке в список ошибок.
    /// </summary>
    /// <param name="Ermes">Сообщение об ошибке</param>
    void AddError(string Ermes);
    /// <summary>
    /// Запись об ошибке в список ошибок.
    /// </summary>
    /// <param name="Ernom">Код ошибки, которая будет записана в список</param>
    /// <param name="Erpar">Пареметры ошибки, которые будут записаны в список</param>
    void AddError(int Ernom, string Erpar);
    /// <summary>
    /// Запись об ошибке в список ошибок.
    /// </summary>
    /// <param name="Ermes">Сообщение об ошибке</param>
    /// <param name="Erpar">Пареметры ошибки, которые будут записаны в список</param>
    void AddError(int Ernom, string Ermes, string Erpar);

    /// <summary>
    /// Запись части ошибки в список ошибок
    /// </summary>
    /// <param name="text">Текс для добавления</param>
    void AddText(string text);

    /// <summary>
    /// Gives the stored entry at the given position.
    /// </summary>
    string this[int index]
    {
      get;
    }

    void PrintErrors();
    bool SaveToFile(string filename, bool appath, bool append);
    bool SaveToFile(string filename, bool appath);
    bool SaveToFile(string filename);
    void Break();
    /// <summary>
    /// Builds error text from a code and its parameters.
    /// </summary>
    string CaseError(int Error, string param);
    string CaseFrom(int Error);
    bool LoadCaseFromFile(string filename);

    bool isBreak { get; set; }
    /// <summary>
    /// Returns all stored entries as an array.
    /// </summary>
    string[] GetList { get; }
    string ClassName { get; set; }
    bool SaveOnExit { get; set; }
    void Destroy();
  }
}
