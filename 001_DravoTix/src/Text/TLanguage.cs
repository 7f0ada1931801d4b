using System.Text;
using System.Collections;
using System.IO;

namespace DravoTix.Text
{
    /// <summary>
    /// Класс для работы с языковыми пакетами
    /// </summary>
    public class TLanguage
    {
        public TLanguage() { }
        //	Основые поля
        /// <summary>
        /// Получить наименование загруженного языкового пакета
        /// </summary>
        public string LangName { get { return langname; } }

        /// <summary>
        /// Получить имя файла языкового пакета
        /// </summary>
        public string LangFile { get { return langfile; } }
        private ArrayList text = new ArrayList();
        private string filename = "";
        private string langname = "";
        private string langfile = "";
        /// <summary>
        /// Получить полное имя загруженного языкового пакета
        /// </summary>
        public string Filename { get { return filename; } }
        private struct RL
        {
            public string text;//текст
            public int nom;//номер
            /// <summary>
            /// Инициализация новой записи
            /// </summary>
            /// <param name="N">Номер строки</param>
            /// <param name="T">Текст</param>
            public RL(int N, string T)
            {
                text = T;
                nom = N;
            }
        }
        //	Свойства
        /// <summary>
        /// Загрузить строку по ее номеру
        /// </summary>
        /// <param name="nomer">Номер строки</param>
        public string this[int nomer]
        {
            get
            {
                foreach (RL r in text)
                {
                    // With duplicate numbers the first entry wins; an unknown number gives an
                    // empty string, which GetText treats as missing.
                    if (r.nom == nomer) return r.text;
                }
                return "";
            }
        }
        //	Методы
        /// <summary>
        /// Получить строку по ее номеру
        /// </summary>
        /// <param name="Nomer">Номер строки</param>
        /// <param name="Default">Значение по умолчанию</param>
        public string GetText(int Nomer, string Default)
        {
            string ret = this[Nomer];
            if (ret == "") ret = Default;
            return ret;
        }

        /// <summary>
        /// Загрузить языковой пакет
        /// </summary>	
        /// <param name="FileName">Имя файла языкового пакета</param>
        public bool ChangeLanguage(string FileName)
        {
            StreamReader sr = null;
            Encoding enc;
            // Pack files are read in code page 1251 where it is available, otherwise in the system
            // default encoding.
            try { enc = Encoding.GetEncoding(1251); }
            catch { enc = Encoding.Default; }
            if (FileName == "") return false;
            // The name is passed through TFilesPlus.AppendFileName before the existence check; an
            // empty result means failure.
            FileName = TFilesPlus.AppendFileName(FileName);
            if ((FileName == "") || (!File.Exists(FileName))) return false;
            try
            {
                sr = new StreamReader(FileName, enc);
                string tekstr, strtmp;
                int N = -1;
                // The old strings are dropped only after the file is found, but a read error after
                // this leaves the pack partly loaded while false is returned.
                text.Clear();
                while ((tekstr = sr.ReadLine()) != null)
                {
                    if (tekstr == "") continue;
                    strtmp = TStringTools.NoStSpace(tekstr);
                    if (strtmp == "") continue;
                    // Lines whose first non-leading-space characters are "//" are comments.
                    if ((strtmp.Length > 1) && (strtmp[0] == '/') && (strtmp[1] == '/')) continue;
                    // The text is split at the first '=': "12=Open" stores number 12 with text
                    // "Open". A line with no '=' reuses the previous line's number, or -1 before
                    // any; a non-numeric key gives -1.
                    for (int i = 0; i < tekstr.Length; i++)
                        if (tekstr[i] == '=')
                        {
                            N = TConvert.StrToInt(tekstr.Substring(0, i), -1);
                            tekstr = tekstr.Substring(i + 1, tekstr.Length - i - 1);
                            break;
                        }
                    text.Add(new RL(N, tekstr));
                }
                sr.Close();
            }
            catch { if (sr != null) sr.Close(); return false; }
            this.langfile = TFilesPlus.ExtractFileName(FileName);
            // The pack is named by its file name without the extension: "en.lng" gives "en".
            this.langname = Path.GetFileNameWithoutExtension(FileName);
            this.filename = FileName;
            return true;
        }
    }		
}
