/*
 * Collects numbered, timestamped error lines in one log shared by every TErrorList instance and
 * subclass; all state except the class name is static. Codes become text through CaseError. It
 * looks first in texts loaded from a file and then in its own switch, and subclasses such as
 * TFilesPlus_Error override it for their own code range. The first instance writes a start header,
 * and each print or save adds an end marker. Destroy writes the log to "<ClassName>.log" and
 * empties it when errors were counted.
 */
using System;

namespace DravoTix
{
    /// <summary>
    /// Message and ToString both return only the given text, with no type name or stack trace.
    /// </summary>
    public class MSG_Error_Exception : ApplicationException
    {
        private string message;
        public MSG_Error_Exception(string mes)
        {
            message = mes;
        }

        public override string Message
        {
            get
            {
                return message;
            }
        }
        public override string ToString()
        {
            return Message;
        }
    }
}

namespace DravoTix
{
    public class TErrorList : IMSG_Error
    {
        private const int min_case = 0;

        public readonly static int[] Version = new int[4] { 1, 0, 0, 100 };

        private static TStringList list = new TStringList();
        private static int maxerrors = 0;
        private static bool _break = false;
        private static string lasterror = "none";
        private struct T_Case
        {
            public int index;
            public string message;
        }
        /// <summary>
        /// Code texts from LoadCaseFromFile, searched before the built-in texts; null until a file
        /// is loaded.
        /// </summary>
        private static T_Case[] Cases;
        private string classname = "Unknow";
        private static bool _SaveOnExit = true;
        private static bool hasCreate = false;
        /// <summary>
        /// Counts end markers written by EndList; never reset, so the numbering continues across
        /// Destroy.
        /// </summary>
        private static int curensh = 0;

        public TErrorList()
        {
            StartList();
            ClassName = "ErrorList";
        }

        /// <summary>
        /// Linear search that returns the first loaded text with a matching code. It returns an
        /// empty string when nothing matches or nothing was loaded.
        /// </summary>
        public string CaseFrom(int Error)
        {
            if (Cases != null && Cases.Length > 0)
            {
                for (int i = 0; i < Cases.Length; i++)
                {
                    if (Cases[i].index == Error)
                        return Cases[i].message;
                }
            }
            return "";
        }

        /// <summary>
        /// param is appended directly after the built-in text: CaseError(4, "a.txt") gives "Can't
        /// close file. a.txt". Unknown codes give "Unknow." without param.
        /// </summary>
        public virtual string CaseError(int Error, string param)
        {
            string ret = CaseFrom(Error);
            if (ret != "") return ret;
            switch (Error)
            {
                case 1:
                    {
                        return "Can't open file." + param;
                    }
                case 2:
                    {
                        return "Can't create file." + param;
                    }
                case 3:
                    {
                        return "Can't read//write to file." + param;
                    }
                case 4:
                    {
                        return "Can't close file. " + param;
                    }
                case 5:
                    {
                        return "Error filename." + param;
                    }
                default:
                    {
                        return "Unknow.";
                    }

            }
        }


        #region virtual
        /// <summary>
        /// Base of the code range. Callers add an offset, so TFilesPlus logging GetMinCase + 3
        /// gives 1503.
        /// </summary>
        public virtual int GetMinCase
        {
            get
            {
                return min_case;
            }
        }
        #endregion

        /// <summary>
        /// Code 0 is ignored and not counted. Otherwise the counter grows first, so a third error
        /// of code 1 reads "  (3)ErrorList:   Can't open file." plus a tab, "(err.-1)", a tab and
        /// the local time.
        /// </summary>
        public void AddError(int Error)
        {
            if (Error == 0) return;
            maxerrors++;
            string er = CaseError(Error, "");
            DateTime dt = DateTime.Now;
            er = "  (" + maxerrors + ")" + ClassName + ":   " + er + "\t(err.-" + Error + ")\t" + dt.ToLongTimeString();
            list.Add(er);
            lasterror = er;

        }
        /// <summary>
        /// Counted like a code but with no zero check, case lookup or time stamp.
        /// </summary>
        public void AddError(string Ermes)
        {
            maxerrors++;
            string r;
            r = "  (" + maxerrors + ")" + ClassName + ":   " + Ermes;
            list.Add(r);
            lasterror = r;
        }
        public void AddError(int Error, string Erpar)
        {
            if (Error == 0) return;
            maxerrors++;
            string er = CaseError(Error, Erpar);
            DateTime dt = DateTime.Now;
            er = "  (" + maxerrors + ")" + ClassName + ":   " + er + "\t(err.-" + Error + ")\t" + dt.ToLongTimeString();
            list.Add(er);
            lasterror = er;
        }
        public void AddError(int Error, string Ermes, string Erpar)
        {
            if (Error == 0) return;
            maxerrors++;
            string er = CaseError(Error, Erpar);
            DateTime dt = DateTime.Now;
            // Ermes goes in braces before the case text, followed by a newline and carriage
            // return.
            er = "  (" + maxerrors + ")" + ClassName + ":   {" + Ermes + "} \n\r" + er + "\t(err.-" + Error + ")\t" + dt.ToLongTimeString();
            list.Add(er);
            lasterror = er;
        }
        /// <summary>
        /// Does not raise the error count, so a log holding only text lines is not written by
        /// Destroy.
        /// </summary>
        public void AddText(string text)
        {
            list.Add("  (" + ClassName + ") " + text);
        }

        /// <summary>
        /// Each call appends an end marker, so printing twice leaves two markers in the log.
        /// </summary>
        public void PrintErrors()
        {
            EndList();
            list.Print();
        }

        public bool SaveToFile(string filename, bool appath, bool append)
        {
            EndList();
            list.SaveToFile(filename, appath, append);
            return false;
        }
        public bool SaveToFile(string filename, bool appath)
        {
            EndList();
            list.SaveToFile(filename, appath);
            return false;
        }
        public bool SaveToFile(string filename)
        {
            EndList();
            list.SaveToFile(filename);
            return false;
        }

        /// <summary>
        /// Logs a separator and the last error, then throws an MSG_Error_Exception with that text.
        /// It catches the exception to print it and run Destroy, then rethrows, so the exception
        /// always reaches the caller.
        /// </summary>
        public void Break()
        {
            try
            {
                string er = "BREAK: " + GetLastError;
                list.Add("-------<========>-------");
                list.Add(er);
                throw new MSG_Error_Exception(er);
            }
            catch (MSG_Error_Exception e)
            {
                System.Console.WriteLine();
                System.Console.WriteLine("-------<========>-------");
                System.Console.WriteLine(e);
                Destroy();
                throw;
            }
        }

        private void StartList()
        {
            // hasCreate is static, so only the first instance created in the process writes the
            // header, named by that instance's type.
            if (!hasCreate)
            {
                DateTime dt = DateTime.Now;
                list.Add("#ErrorList(" + ToString() + ") - - - Start:  " + dt.ToLongTimeString() + "\t[" + dt.ToLongDateString() + "]");
                list.Add();
                hasCreate = true;
            }
        }
        private void EndList()
        {
            DateTime dt = DateTime.Now;
            list.Add();
            list.Add("#(" + curensh + ") - - - End(Show) [errors=" + maxerrors + "] :  " + dt.ToLongTimeString() + "\t[" + dt.ToLongDateString() + "]");
            curensh++;
        }

        private int SeekSpace(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == ' ' || str[i] == '\t') return i;
            }
            return -1;
        }
        /// <summary>
        /// Each line is a code, one space or tab, and a text: "1503 Missing file" gives code 1503
        /// and text "Missing file". The new array has one slot per line and replaces any earlier
        /// table. A line with no separator or a non-numeric code leaves its slot at code 0 with no
        /// text. Returns false when LoadFromFile does not return 0.
        /// </summary>
        public bool LoadCaseFromFile(string filename)
        {
            TStringList st = new TStringList();
            if (st.LoadFromFile(filename) == 0)
            {
                int ist = 0;
                Cases = new T_Case[st.Length];
                for (int i = 0; i < st.Length; i++)
                {
                    ist = SeekSpace(st[i]);
                    if (ist != -1)
                    {
                        try
                        {
                            Cases[i].index = Int32.Parse(st[i].Substring(0, ist));
                        }
                        catch
                        {
                            continue;
                        }
                        Cases[i].message = st[i].Substring(ist + 1, st[i].Length - ist - 1);
                    }

                }
                return true;
            }
            return false;
        }

        public int GetMaxErrors
        {
            get
            {
                return maxerrors;
            }
        }
        public string GetLastError
        {
            get
            {
                return lasterror;
            }
        }

        public string this[int index]
        {
            get
            {
                return (list[index]);
            }
        }
        public bool isBreak
        {
            set
            {
                _break = value;
            }
            get
            {
                return _break;
            }
        }
        public string[] GetList
        {
            get
            {
                return list.ToStrings;
            }
        }
        public string[] SetList
        {
            set
            {
                list.LoadFromStrings(value);
            }
        }

        public string ClassName
        {
            get
            {
                return classname;
            }
            set
            {
                classname = value;
            }
        }
        public bool SaveOnExit
        {
            get
            {
                return _SaveOnExit;
            }
            set
            {
                _SaveOnExit = value;
            }
        }

        public void Destroy()
        {
            Destroy(true);
        }
        public void Destroy(bool append)
        {
            // Saves only when an error was counted and SaveOnExit is set. The log and count are
            // then cleared, but hasCreate stays set, so no new start header is written.
            if (maxerrors > 0 && _SaveOnExit)
            {
                EndList();
                list.Add();
                list.Add();
                list.Add();
                list.SaveToFile(classname + ".log", true, append);
                list.Clear();
                maxerrors = 0;

            }
        }
    }
}
