using System;
using System.Collections.Generic;

using System.IO;
using System.Reflection;

using System.Collections;

namespace DravoTix
{
    internal class TFilesPlus_Error : TErrorList
    {
        private const int er_min = 1500;
        public TFilesPlus_Error()
            : base()
        {
            ClassName = "FilesPlus_Error";
        }


        /// <summary>
        /// Codes 1501 to 1505 are handled here and other codes fall back to the base switch.
        /// AddError(1503, "a.txt") logs "File isn't exists. a.txt".
        /// </summary>
        public override string CaseError(int Error, string param)
        {
            string ret = CaseFrom(Error);
            if (ret != "") return ret;

            switch (Error)
            {
                case er_min + 1:
                    {
                        return "Could not find File Path. " + param;
                    }
                case er_min + 2:
                    {
                        return "Could not find File Name. " + param;
                    }
                case er_min + 3:
                    {
                        return "File isn't exists. " + param;
                    }
                case er_min + 4:
                    {
                        return "Could not create file. \"" + param + "\"";
                    }
                case er_min + 5:
                    {
                        return "Could not view file time. " + param;
                    }
                default: { return base.CaseError(Error, param); }

            }
        }

        #region virtual
        public override int GetMinCase
        {
            get
            {
                return er_min;
            }
        }
        #endregion
    }
}


namespace DravoTix
{
    public class TFilesPlus
    {
        public readonly static int[] Version = new int[4] { 1, 0, 0, 1 };
        /// <summary>
        /// Static, so all instances log into one error object, and Destroy(true) on any of them
        /// saves it.
        /// </summary>
        private static TFilesPlus_Error err = new TFilesPlus_Error();

        private static string ap_path;
        private static string exename;

        private struct RFileModify
        {
            public string file;
            public long lasttime;
        }
        /// <summary>
        /// Scratch copy of a list entry. Entries are boxed structs in arr, so a changed copy must
        /// be stored back into arr to take effect.
        /// </summary>
        private RFileModify temp;
        private ArrayList arr = new ArrayList();

        public TFilesPlus()
        {
            ap_path = appath();
        }

        /// <summary>
        /// Exact, case-sensitive comparison, so "a.txt" and "./a.txt" are tracked as different
        /// files.
        /// </summary>
        private int findfile(string filename)
        {
            int i = 0;
            foreach (RFileModify fm in arr)
            {
                if (filename == fm.file)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// The first call for a name records its write time in ticks and returns false. Later calls
        /// compare with the recorded time without updating it, so they keep returning true after a
        /// change until ResetFileModify stores the new time. A missing file or a time below 1 logs
        /// an error and returns false.
        /// </summary>
        public bool IsFileModify(string filename)
        {
            if (!FileExists(filename))
            {
                err.AddError(err.GetMinCase + 3, filename);
                return false;
            }
            long lt = FileTime(filename);
            if (lt < 1)
            {
                err.AddError(err.GetMinCase + 5, filename);
                return false;
            }
            int i = findfile(filename);
            if (i == -1)
            {

                temp.file = filename;
                temp.lasttime = lt;
                arr.Add(temp);
                return false;
            }
            else
            {
                temp = (RFileModify)arr[i];
                if (temp.lasttime != lt)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Names not yet recorded by IsFileModify stay unrecorded.
        /// </summary>
        public void ResetFileModify(string filename)
        {
            if (!FileExists(filename))
            {
                err.AddError(err.GetMinCase + 3, filename);
                return;
            }
            long lt = FileTime(filename);
            if (lt < 1)
            {
                err.AddError(err.GetMinCase + 5, filename);
                return;
            }
            int i = findfile(filename);
            if (i != -1)
            {
                temp = (RFileModify)arr[i];
                temp.lasttime = lt;
                arr[i] = temp;
            }

        }
        /// <summary>
        /// Returns 0 and logs code 1503 when the file is missing.
        /// </summary>
        public long FileTime(string filename)
        {
            if (FileExists(filename))
                return System.IO.File.GetLastWriteTime(filename).Ticks;

            err.AddError(err.GetMinCase + 3, filename);
            return 0;
        }

        /// <summary>
        /// A missing file logs 1503 and yields the current time instead.
        /// </summary>
        public System.DateTime FileTimeEx(string filename)
        {
            System.DateTime ret = System.DateTime.Now;
            if (FileExists(filename))
                ret = System.IO.File.GetLastWriteTime(filename);
            else err.AddError(err.GetMinCase + 3, filename);
            return ret;
        }

        public static bool FileExists(string filename)
        {
            return System.IO.File.Exists(filename);
        }
        /// <summary>
        /// FileMode.Append creates a missing file and keeps an existing one intact. The result is
        /// File.Exists afterwards, so an existing file that could not be opened still returns true
        /// while the error is logged.
        /// </summary>
        public bool FileCreateO(string FileName)		// не затирает существующий
        {
            try
            {
                FileStream fs = new System.IO.FileStream(FileName, FileMode.Append, FileAccess.Write);
                fs.Close();
            }
            catch (Exception ex)
            {
                err.AddError(err.GetMinCase + 4, ex.Message, FileName);
            }
            return System.IO.File.Exists(FileName);
        }
        /// <summary>
        /// FileMode.Create empties an existing file.
        /// </summary>
        public bool FileCreate(string FileName)
        {
            try
            {
                FileStream fs = new System.IO.FileStream(FileName, FileMode.Create, FileAccess.Write);
                fs.Close();
            }
            catch (Exception ex)
            {
                err.AddError(err.GetMinCase + 4, ex.Message, FileName);
            }
            return System.IO.File.Exists(FileName);
        }

        /// <summary>
        /// Only a missing source is checked; exceptions from File.Move, for example when newname
        /// already exists, reach the caller.
        /// </summary>
        public void Rename(string filename, string newname)
        {
            if (!FileExists(filename)) { err.AddError(err.GetMinCase + 3, filename); return; }
            System.IO.File.Move(filename, newname);
        }
        /// <summary>
        /// Only newname gets the directory prefix.
        /// </summary>
        public void Rename(string filename, string newname, bool appath)
        {
            if (appath)
            {
                newname = ap_path + newname;
            }
            Rename(filename, newname);
        }
        public void Rename(string filename, bool appath1, string newname, bool appath2)
        {
            if (appath1)
            {
                filename = ap_path + filename;
            }
            if (appath2)
            {
                newname = ap_path + newname;
            }
            Rename(filename, newname);
        }

        /// <summary>
        /// appath is called for its side effect of setting exename to this library's stripped
        /// CodeBase; the directory it returns is discarded here.
        /// </summary>
        public static string ExeName
        {
            get
            {
                if (exename == null || exename.Length == 0) { appath(); };
                return exename;
            }
        }

        public static string ExtractFilePath(string filename)
        {

            int pos = filename.LastIndexOf("\\");
            if (pos == -1)
            {
                pos = filename.LastIndexOf("/"); if (pos == -1) return "/";
                else
                {
                    filename = filename.Substring(0, pos) + "/"; if (filename.Length > 7 && filename[0] == 'f' && filename[1] == 'i' && filename[2] == 'l' && filename[3] == 'e' && filename[4] == ':' && filename[5] == '/' && filename[6] == '/' && filename[7] == '/') { filename = filename.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8); }; return filename;
                }
            }
            else
            {
                filename = filename.Substring(0, pos) + "\\"; if (filename.Length > 7 && filename[0] == 'f' && filename[1] == 'i' && filename[2] == 'l' && filename[3] == 'e' && filename[4] == ':' && filename[5] == '/' && filename[6] == '/' && filename[7] == '/') { filename = filename.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8); }; return filename;
            }
        }
        public static string ExtractFileName(string filename)
        {
            int pos = filename.LastIndexOf("\\");
            if (pos == -1)
            {
                pos = filename.LastIndexOf("/");
                if (pos == -1) return filename;
                else
                    return filename.Substring(pos + 1, filename.Length - pos - 1);
            }
            else
            {
                return filename.Substring(pos + 1, filename.Length - pos - 1);
            }

        }
        /// <summary>
        /// Takes the text after the last dot anywhere in the string: "a.tar.gz" gives "gz". With no
        /// dot it logs 1502 and returns an empty string.
        /// </summary>
        public static string ExtractFileExtension(string filename)
        {
            int pos = filename.LastIndexOf(".");
            if (pos == -1) { err.AddError(err.GetMinCase + 2, filename); return ""; }
            return filename.Substring(pos + 1, filename.Length - pos - 1);
        }
        /// <summary>
        /// "C:\d\a.tar.gz" gives Path "C:\d\", Name "a.tar" and Extension "gz". Without a dot, Name
        /// is the whole file name and Extension is empty. ".cfg" gives an empty Name with Extension
        /// "cfg".
        /// </summary>
        public static RFileNameInfo ExtractFileNameInfo(string filename)
        {
            RFileNameInfo nif = new RFileNameInfo();
            int pos = filename.LastIndexOf("\\");
            if (pos == -1)
            {
                pos = filename.LastIndexOf("/"); if (pos == -1) { nif.Path = "/"; nif.Name = filename; }
                else
                {
                    nif.Name = filename.Substring(pos + 1, filename.Length - pos - 1);
                    filename = filename.Substring(0, pos) + "/";
                    if (filename.Length > 7 && filename[0] == 'f' && filename[1] == 'i' && filename[2] == 'l' && filename[3] == 'e' && filename[4] == ':' && filename[5] == '/' && filename[6] == '/' && filename[7] == '/') { filename = filename.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8); };
                    nif.Path = filename;
                }
            }
            else
            {
                nif.Name = filename.Substring(pos + 1, filename.Length - pos - 1);
                filename = filename.Substring(0, pos) + "\\";
                if (filename.Length > 7 && filename[0] == 'f' && filename[1] == 'i' && filename[2] == 'l' && filename[3] == 'e' && filename[4] == ':' && filename[5] == '/' && filename[6] == '/' && filename[7] == '/') { filename = filename.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8); };
                nif.Path = filename;
            }
            filename = nif.Name;
            pos = filename.LastIndexOf(".");
            if (pos == -1)
            {
                nif.Extension = "";
            }
            else
            {
                nif.Extension = filename.Substring(pos + 1, filename.Length - pos - 1);
                nif.Name = filename.Substring(0, pos);
            }
            return nif;
        }

        /// <summary>
        /// Prefers the file under ap_path, then the name as given, and otherwise returns an empty
        /// string. While ap_path is still null, the first check just tests FileName.
        /// </summary>
        public static string AppendFileName(string FileName)
        {
            string re = ap_path + FileName;
            if (!System.IO.File.Exists(re))
            {
                if (!System.IO.File.Exists(FileName))
                {
                    return "";
                }
                return FileName;
            }
            return re;
        }


        /// <summary>
        /// Strips the prefix before splitting and keeps the stripped full path in exename.
        /// </summary>
        private static string appath()
        {
            string re = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            if (re.Length > 7 && re[0] == 'f' && re[1] == 'i' && re[2] == 'l' && re[3] == 'e' && re[4] == ':' && re[5] == '/' && re[6] == '/' && re[7] == '/') { re = re.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8); };
            exename = re;
            int pos = re.LastIndexOf("\\");
            if (pos == -1) { pos = re.LastIndexOf("/"); if (pos == -1) return "/"; else { re = re.Substring(0, pos) + "/"; return re; } }
            else { re = re.Substring(0, pos) + "\\"; return re; }
        }
        public static string ExePath
        {
            get
            {
                if (ap_path == null || ap_path.Length == 0) { ap_path = appath(); };
                return ap_path;
            }
        }

        /// <summary>
        /// Does nothing; Destroy(true) is the form that saves the shared error log.
        /// </summary>
        public void Destroy()
        {

        }
        public void Destroy(bool saveerrors)
        {
            if (saveerrors)
                err.Destroy();
        }
    }
}
