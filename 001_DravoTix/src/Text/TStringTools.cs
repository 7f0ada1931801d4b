using System.Collections.Generic;

namespace DravoTix.Text
{
  /// <summary>
  /// Only space and tab count as blanks in the trimming methods below.
  /// </summary>
  public class TStringTools
  {
    public static readonly string BR = "\r\n";

    /// <summary>
    /// Returns characters from st up to but not including en, clamping both bounds to the string.
    /// Copy("abcdef", 1, 3) gives "bc".
    /// </summary>
    public static string Copy(string str, int st, int en)
    {
      string rez = "";
      if (st < 0) st = 0;
      if (en>str.Length) en = str.Length;
      if ((st == 0) && (en == str.Length)) return str;
      // A reversed range returns the whole string, not an empty one.
      if (st > en) return str;
      for(int i=st;i<en;i++) rez = rez + str[i];
      return rez; 
    }

    /// <summary>
    /// All-blank input gives an empty string.
    /// </summary>
    public static string NoStSpace(string str)
    {
      for (int i = 0; i < str.Length; i++) if ((str[i] != ' ') && (str[i] != '\x9')) { return str.Remove(0, i); }
      return "";
    }
    public static string NoEnSpace(string str)
    {
      for (int i = str.Length - 1; i > -1; i--) if ((str[i] != ' ') && (str[i] != '\x9')) { return str.Remove(i + 1, str.Length - 1 - i); }
      return "";
    }
    public static string NoAllSpace(string str)
    {
      if (str.Length > 0)
      {
        str = NoStSpace(str);
        str = NoEnSpace(str);
      }
      return str;
    }

    /// <summary>
    /// st_ind receives the number of leading blanks removed. All-blank input comes back unchanged
    /// with st_ind 0.
    /// </summary>
    public static string NoStSpace(string str, ref int st_ind)
    {
      for (int i = 0; i < str.Length; i++) if ((str[i] != ' ') && (str[i] != '\x9')) { st_ind = i; return str.Remove(0, i); }
      st_ind = 0;
      return str;
    }
    /// <summary>
    /// en_ind receives the index of the last non-blank character. All-blank input comes back
    /// unchanged with en_ind 0.
    /// </summary>
    public static string NoEnSpace(string str, ref int en_ind)
    {
      for (int i = str.Length - 1; i > -1; i--) if ((str[i] != ' ') && (str[i] != '\x9')) { en_ind = i;  return str.Remove(i + 1, str.Length - 1 - i); }
      en_ind = 0;
      return str;
    }
    /// <summary>
    /// Both indices refer to the input: st_ind is the first non-blank and en_ind is one past the
    /// last. "  ab " gives "ab", 2 and 4.
    /// </summary>
    public static string NoAllSpace(string str, ref int st_ind, ref int en_ind) 
    {
      if (str.Length > 0)
      {
        st_ind = 0;
        en_ind = 0;

        for (int i = 0; i < str.Length; i++) if ((str[i] != ' ') && (str[i] != '\x9')) { st_ind = i; break; }
        for (int i = str.Length-1; i > -1; i--) if ((str[i] != ' ') && (str[i] != '\x9')) { i++; en_ind = i; break; }
        // Trailing blanks are cut first so st_ind still points into the shortened string.
        // All-blank input leaves en_ind 0 and empties the string.
        str = str.Remove(en_ind, str.Length - en_ind);
        if (str.Length > 0) str = str.Remove(0, st_ind);
        return str;
      }
      else return str;
    }
    /// <summary>
    /// All-blank input yields an empty string, with st_ind 0.
    /// </summary>
    public static string NoAllSpace(string str, ref int st_ind)
    {
     str =  NoStSpace(str, ref st_ind);
     return NoEnSpace(str);
    }

    /// <summary>
    /// Позиция искомого знака
    /// </summary>
    public static int Seek(string str, char chr)
    {
      for(int i=0;i<str.Length;i++) if (str[i]==chr) return i;
      return -1;
    }
    /// <summary>
    /// Позиция искомого знака при поиске строки с конца
    /// </summary>
    public static int Seek_end(string str, char chr)
    {
      for (int i = str.Length-1; i > -1; i--) if (str[i] == chr) return i;
      return -1;
    }
    /// <summary>
    /// Позиция искомого знака
    /// </summary>
    /// <param name="str">Cтрока в которой искать</param>
    /// <param name="chr">Искомый знак</param>
    /// <param name="nom">Номер вхождения, начиная с 1</param>
    /// <returns>Позиция найденного знака</returns>
    public static int Seek(string str, char chr, int nom)
    {
      // nom counts from 1. Values below 1, or above the string length, return -1.
      int j = 0;
      if (nom < 1) return -1;
      if (nom > str.Length) return -1;
      for (int i = 0; i < str.Length; i++) 
        if (str[i] == chr) 
        { 
          j++; 
          if (j == nom) return i; 
        }
      return -1;
    }
    /// <summary>
    /// Позиция искомого знака
    /// </summary>
    /// <param name="str">Cтрока в которой искать</param>
    /// <param name="chr">Искомый знак</param>
    /// <param name="nom">Номер вхождения, начиная с 1</param>
    /// <returns>Позиция найденного знака</returns>
    public static int Seek_end(string str, char chr, int nom)
    {
      int j = 0;
      if (nom < 1) return -1;
      if (nom > str.Length) return -1;
      for (int i = str.Length-1; i > -1; i--) 
        if (str[i] == chr)
        {
          j++;
          if (j == nom) return i;
        }
      return -1;
    }
    /// <summary>
    /// Позиция искомого знака
    /// </summary>
    /// <param name="str">Cтрока в которой искать</param>
    /// <param name="chr">Искомый знак</param>
    /// <param name="nom">Номер вхождения, начиная с 1</param>
    /// <returns>Позиция найденного знака</returns>
    public static int Seek(string str, char chr, int nom, int st, int en, bool mode)
    {
      // With mode true the scan runs forward from st to en-1, and an en of 0 means the end. With
      // mode false it runs backward from st-1 down to en, and an st of 0 means the end. The
      // returned index is a position in the whole string.
      int j = 0;
      if (nom < 1) return -1;
      if (nom > str.Length) return -1;
      if (mode)
      {
        if (st < 0) st = 0;
        int en_1 = str.Length;
        if ((en > en_1)||(en==0)) en = en_1;
        for (int i = st; i < en; i++)
          if (str[i] == chr)
          {
            j++;
            if ((j == 0) || (j == nom)) return i;
          }
      }
      else
      {
        if (en < 0) en = 0;
        int st_1 = str.Length;
        if ((st > st_1)||(st==0)) st = st_1;
        for (int i = st - 1; i >= en; i--)
          if (str[i] == chr)
          {
            j++;
            if ((j == 0) || (j == nom)) return i;
          }
      }
      return -1;
    }
  }
}
