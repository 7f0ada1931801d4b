using System.IO;
using System.Reflection;
using System.Collections;
using System.Drawing;
using DravoTix.Text;

namespace DravoTix.Resources
{
    /// <summary>
    /// Класс для работы с ресурсами EXE файла
    /// </summary>
	public class ResourceManager
	{
        private Assembly asm;

        /// <summary>
        /// Инициализация нового экземпляра класса DravoTix.Resources.ResourceManager
        /// </summary>
        public ResourceManager()
        {
            // The calling assembly is captured here, so a resource manager created inside this
            // library reads this library's resources, not the application's.
            this.asm = Assembly.GetCallingAssembly();
        }

        /// <summary>
        /// Инициализация нового экземпляра класса DravoTix.Resources.ResourceManager
        /// </summary>
        /// <param name="AssamblyFile">Имя файла Assambly из которого загружаются ресурсы</param>
        public ResourceManager(string AssamblyFile)
        {
            // LoadFrom failures are not caught and propagate to the caller.
            this.asm = Assembly.LoadFrom(AssamblyFile);
        }

        /// <summary>
        /// Инициализация нового экземпляра класса DravoTix.Resources.ResourceManager
        /// </summary>
        /// <param name="Asm">Assembly из которого загружаются ресурсы</param>
        public ResourceManager(Assembly Asm)
        {
            this.asm = Asm;
        }

        /// <summary>
        /// Получить Bitmap
        /// </summary>
        /// <param name="FileName">Имя файла</param>
        /// <returns>Bitmap</returns>
        public Bitmap GetBitmap(string FileName)
        {
            Stream s = this.GetStream(FileName);
            if (s != null)
            {
                Bitmap bmp;
                try
                {
                    // GDI+ keeps reading from the stream a Bitmap is built on, so the picture is
                    // copied before the stream is closed. On failure the stream is closed and
                    // null is returned.
                    using (Bitmap b = new Bitmap(s)) bmp = new Bitmap(b);
                    s.Close();
                }
                catch { s.Close(); return null; }
                return bmp;
            }
            return null;
        }
        
        /// <summary>
        /// Получить текст
        /// </summary>
        /// <param name="FileName">Имя файла</param>
        /// <returns>Текст</returns>
        public string[] GetText(string FileName)
        {
            // A missing resource or read error gives an empty array, not null; an error midway
            // discards lines already read.
            string[] ret = new string[0];
            Stream s = this.GetStream(FileName);
            if (s != null)
            {
                try
                {
                    StreamReader sr = new StreamReader(s);
                    string tekstr;
                    ArrayList array = new ArrayList();
                    while ((tekstr = sr.ReadLine()) != null)
                        array.Add(tekstr);
                    s.Close();
                    ret = (string[])array.ToArray(typeof(string));
                }
                catch { }
            }
            return ret;
        }

        public string GetLongText(string FileName)
        {
            string ret = "";
            Stream s = this.GetStream(FileName);
            if (s != null)
            {
                try
                {
                    StreamReader sr = new StreamReader(s);
                    string tekstr;
                    while ((tekstr = sr.ReadLine()) != null)
                        ret += tekstr + TStringTools.BR;
                    s.Close();
                }
                catch { }
            }
            return ret;
        }

        /// <summary>
        /// Получить Stream из ресурса
        /// </summary>
        /// <param name="FileName">Имя файла</param>
        /// <returns>Stream</returns>
        public Stream GetStream(string FileName)
        {
            Stream s;
            try 
            {
                // A missing name returns null rather than throwing; names are full manifest names,
                // usually prefixed by the default namespace.
                s = this.asm.GetManifestResourceStream(FileName);
            }
            catch { return null; }
            return s;
        }
        
        /// <summary>
        /// Распаковать файл
        /// </summary>
        /// <param name="RESFileName">Имя файла в ресурсе</param>
        public void Save(string RESFileName)
        {
            try
            {
                Stream s = this.GetStream(RESFileName);
                if (s != null)
                {
                    // The resource name is used as the file name beside the executable, and any
                    // existing file is overwritten. The byte-by-byte copy is slow for large
                    // resources.
                    FileStream fs = new FileStream(TFilesPlus.ExePath + RESFileName, FileMode.Create, FileAccess.Write);
                    int b = 0;
                    while ((b = s.ReadByte()) != -1)
                    {
                        fs.WriteByte((byte)b);
                    }
                    s.Close();
                    fs.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Распаковать все файлы из ресурсов
        /// </summary>
        public void SaveAll()
        {
            string[] str = this.asm.GetManifestResourceNames();
            for (int i = 0; i < str.Length; i++) this.Save(str[i]);
        }

        /// <summary>
        /// Получить все Bitmaps
        /// </summary>
        /// <returns>Массив Bitmaps</returns>
        public Bitmap[] GetAllBitmaps()
        {
            string[] str = this.asm.GetManifestResourceNames();
            // Resources that are not images give null entries, so the array has one slot per
            // resource name.
            Bitmap[] arr = new Bitmap[str.Length];
            for (int i = 0; i < str.Length; i++)
                arr[i] = this.GetBitmap(str[i]);
            return arr;
        }

        /// <summary>
        /// Получить все тексты
        /// </summary>
        /// <returns>Массив строк</returns>
        public RTome[] GetAllTexts()
        {
            string[] str = this.asm.GetManifestResourceNames();
            RTome[] arr = new RTome[str.Length];
            for (int i = 0; i < str.Length; i++)
                arr[i].Text = this.GetText(str[i]);
            return arr;
        }

        public string[] GetAllLongTexts()
        {
            string[] str = this.asm.GetManifestResourceNames();
            string[] arr = new string[str.Length];
            for (int i = 0; i < str.Length; i++)
                arr[i] = this.GetLongText(str[i]);
            return arr;
        }

        public string[] GetResourcesNames()
        {
            return this.asm.GetManifestResourceNames();
        }
    }
}
