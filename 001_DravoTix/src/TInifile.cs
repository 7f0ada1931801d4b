/*
 * Loads INI-style text from a file or a stream into a line list (slist) and builds a table of
 * sections and entries over it. Each entry records the slist line it came from and the offset
 * where its value starts. ReadString looks keys up case-insensitively in the table, and the typed
 * readers convert its string. Writes and deletions edit slist in place, by replacing just the
 * value text, inserting a line after a section's last entry or deleting lines, then shift the
 * recorded line numbers of everything below, so table and text must stay in step. For files,
 * ReadString, WriteString, EraseSection and DeleteKey first reload when the file helper reports a
 * change, and UpdateFile or AutoSave writes slist back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DravoTix.Text;

namespace DravoTix {
	/// <summary>
	/// Holds one INI text and its parsed table. err and flp are static, so the error collector and
	/// the file helper are shared by every instance.
	/// </summary>
	public class TInifile : IDisposable
	{

        /// <summary>
        /// One parsed entry: a key with its value, or a comment line stored under the name ";".
        /// line is its index in slist. val_st is the character offset in that raw slist line where
        /// the value text begins, which WriteString uses to replace the value in place.
        /// </summary>
        private struct Tident {
            public string name;
            public string value;
            public int line;
            public int val_st;
        }

        /// <summary>
        /// One section. max counts the used slots of ident, and the rest is spare capacity. line is
        /// the slist index of the header; for an implicit "default" section it is the index of the
        /// first entry line, since no header exists.
        /// </summary>
        private struct Tsection {
            public string name;
            public int max;
            public Tident[] ident;
            public int line;
        }

        /// <summary>
        /// Initial capacities only: both tables grow by doubling past them, so they are not hard
        /// limits.
        /// </summary>
        private const int max_ident = 250;
        private const int max_sections = 250;

        private static TInifiles_Error err = new TInifiles_Error();
        private static TFilesPlus flp = new TFilesPlus();

        private string FFileName;
        /// <summary>
        /// Only the first cur_sect slots are in use. Sections are ordered as their lines appear in
        /// slist, which insertIdValue, EraseSection and DeleteKey rely on when they shift the line
        /// numbers of later sections.
        /// </summary>
        private Tsection[] sect;
        /// <summary>
        /// Scratch copy of the loaded lines used only while parsing; SetStrings trims it in place
        /// and clears it at the end.
        /// </summary>
        private TStringList list = new TStringList();
        /// <summary>
        /// The text that is kept, edited and saved. It holds the raw loaded lines, including blank
        /// and unrecognised ones, and every line number in the table indexes into it.
        /// </summary>
        private TStringList slist = new TStringList();
        public readonly int[] Version = new int[]{1,0,0,0};
        /// <summary>
        /// Number of sections in use; while parsing, cur_sect - 1 is the section that new entries
        /// belong to.
        /// </summary>
        private int cur_sect = 0;
        private bool autosave = false;
        /// <summary>
        /// Starts true and is set true again after every parse, so the first UpdateFile after
        /// loading writes the file even with no edits.
        /// </summary>
        private bool modify = true;
        /// <summary>
        /// Set when the file could not be found or created; sect is then never allocated, which is
        /// why public members test this before touching the table.
        /// </summary>
        private bool nullfile = false;
        /// <summary>
        /// Set when loading fails or yields no lines. It only affects NullFile; reads and writes
        /// check nullfile alone.
        /// </summary>
        private bool textnullfile = false;
        /// <summary>
        /// Set by the stream constructor; it turns off CheckModify reloads and makes UpdateFile do
        /// nothing.
        /// </summary>
        private bool isStream = false;

        public TInifile(string filename) { _TInifile(filename, false); }

        public TInifile(System.IO.Stream filestream) {  _TInifileS(filestream); }

        /// <summary>
        /// When appath is true, TFilesPlus.ExePath is prefixed to filename by plain string
        /// concatenation.
        /// </summary>
        public TInifile(string filename, bool appath) {
            _TInifile(filename, appath);
        }

        /// <summary>
        /// A missing file is created first. If creation fails, the error is recorded, nullfile is
        /// set and the method returns without allocating a table. Otherwise a fresh 250 by 250
        /// table is built and the file is parsed. Rename also calls this to switch to another file,
        /// discarding current content.
        /// </summary>
        private void _TInifile(string filename, bool appath) {
            if (appath) {
                filename = TFilesPlus.ExePath + filename;
            }
            FFileName = filename;

            if (!TFilesPlus.FileExists(FFileName)) {
                if (!flp.FileCreate(FFileName)) {
                    err.AddError(err.GetMinCase + 1, FFileName);
                    nullfile = true;
                    return;
                }
            }
            nullfile = false;
            isStream = false;
            sect = new Tsection[max_sections];
            for(int i = 0; i < max_sections; i++) {
                sect[i].ident = new Tident[max_ident];
            }
            flp.IsFileModify(FFileName);
            LoadValues();
        }

        /// <summary>
        /// The stream is read once here and not kept, so this instance cannot reload or save
        /// itself, and FileName returns "".
        /// </summary>
        private void _TInifileS(System.IO.Stream fstr) {
            isStream = true;
            sect = new Tsection[max_sections];
            for(int i = 0; i < max_sections; i++) {
                sect[i].ident = new Tident[max_ident];
            }
            LoadValues(true, fstr);
        }

/// <summary>
/// Igaz-t ad ki, ha a file nem hozhato letre vagy ures, egyebkent Hamis-t.
/// </summary>
        public bool NullFile {
            // Also true for a file that exists but has no lines, although writes are still
            // accepted in that case.
            get {
               if (textnullfile || nullfile) return true;
               else return nullfile;
            }
        }

        private void LoadValues() {
            LoadValues(false, null);
        }

        /// <summary>
        /// Loads the raw lines into list, copies them to slist and parses them with SetStrings.
        /// </summary>
        private void LoadValues(bool isStream, System.IO.Stream fstr) {
            cur_sect = 0;
            // A reload starts every section slot empty again.
            for (int j = 0; j < sect.Length; j++) sect[j].max = 0;
            list.Clear();
            byte res;
            // Both loaders return 0 on success; any other byte is passed to err as the error code,
            // together with the loader's last message.
            if (!isStream) res = list.LoadFromFile(FFileName);
            else res = list.LoadFromStream(fstr);
            if (res != 0) {
                err.AddError(res, list.GetLastError.message);
                textnullfile = true;
                return;
            }
            slist.Clear();
            if (list.Length < 1) {
                textnullfile = true;
                return;
            }
            textnullfile = false;
            int i;
            // slist gets its own copy because list is trimmed in place by SetStrings and cleared
            // afterwards.
            for (i = 0; i < list.Length; i++) {
                slist.Add(list[i]);
            }
            SetStrings();
        }

        /// <summary>
        /// Classifies each line by its trimmed form in list, but splits keys on the raw line in
        /// slist, so val_st is an offset into the text that is saved. A header needs '[' first, a
        /// ']' found above position 0 and a non-empty trimmed name. A key needs an '=' above
        /// position 0 and a non-empty trimmed name. Other lines, including blank ones, stay in
        /// slist but enter no table.
        /// </summary>
        private void SetStrings() {
            int pos;
            string tstr="", tstr2="";
            int space = 0;
            for (int i = 0; i < list.Length; i++) {
                // The trimmed form replaces list[i], so every later test on this line sees it.
                list[i] = TStringTools.NoAllSpace(list[i]);
                if (list[i].Length > 0) {
                    if (list[i][0] != ';') {
                        if (list[i][0] == '[') {
                            pos = TStringTools.Seek(list[i], ']');
                            if (pos > 0) {
                                tstr = TStringTools.Copy(list[i], 1, pos);
                                tstr = TStringTools.NoAllSpace(tstr);
                                if (tstr.Length > 0) {
                                    AddSection(tstr, i);
                                    continue;
                                }
                            }
                        }
                        // The '=' is searched in the raw slist line, so pos is an offset into the
                        // saved text.
                        pos = TStringTools.Seek(slist[i], '=');
                        if (pos > 0) {
                            tstr = TStringTools.Copy(slist[i], 0, pos);
                            // space receives a count from the trimming helper; it is overwritten
                            // by the value's trim below, so only the value's count reaches val_st.
                            tstr = TStringTools.NoAllSpace(tstr, ref space);
                            if (tstr.Length > 0) {
                                tstr2 = TStringTools.Copy(slist[i], pos + 1, slist[i].Length);
                                tstr2 = TStringTools.NoAllSpace(tstr2, ref space);
                                // An entry before any header opens an implicit "default" section
                                // whose line is this entry's line; no header line is added to
                                // slist.
                                if (cur_sect == 0) AddSection("default", i);
                                // val_st is one past the '=' plus the count reported for the
                                // value. For "port = 80", pos is 5, and with a count of 1 the
                                // offset is 7, which is the '8'.
                                AddIdent(cur_sect - 1, tstr, tstr2, i, space + pos + 1);
                            }
                        }
                        continue;
                    }
                    // Comment lines become entries named ";" whose value is the text after ';'
                    // with leading spaces removed. val_st is 0 because they are never edited in
                    // place.
                    if (list[i][0] == ';') {
                        list[i] = list[i].Substring(1, list[i].Length - 1);
                        list[i] = TStringTools.NoStSpace(list[i]);
                        if (cur_sect == 0) AddSection("default", i);
                        AddIdent(cur_sect - 1, ";", list[i], i, 0);
                        continue;
                    }
                }
            }
            list.Clear();
            modify = true;
        }

        /// <summary>
        /// The caller passes the slist index of the header line; the new section becomes the
        /// current one for later entries.
        /// </summary>
        private void AddSection(string name, int line) {
            if (cur_sect < sect.Length) {
                sect[cur_sect].name = name;
                sect[cur_sect].line = line;
                cur_sect++;
                return;
            }

            // When the table is full, capacity doubles; an empty table gets one slot. New slots
            // get ident arrays of max_ident.
            sect = SetSectionLength(sect, sect.Length > 0 ? sect.Length * 2 : 1);
            sect[cur_sect].name = name;
            sect[cur_sect].line = line;
            cur_sect++;
        }

        /// <summary>
        /// A section index outside the table, such as -1, is ignored.
        /// </summary>
        private void AddIdent(int section, string name, string value, int line, int val_st) {
            if (section > -1 && section < sect.Length) {
                // When a section is full, its ident capacity doubles before the append; an empty
                // array gets room for one.
                if (sect[section].max >= (sect[section].ident.Length)) {
                    sect[section].ident = SetIdentLength(sect[section].ident, sect[section].ident.Length > 0 ? sect[section].ident.Length * 2 : 1);
                }
                sect[section].ident[sect[section].max].name = name;
                sect[section].ident[sect[section].max].line = line;
                sect[section].ident[sect[section].max].value = value;
                sect[section].ident[sect[section].max].val_st = val_st;
                sect[section].max++;
            }
        }

        /// <summary>
        /// Returns a table of the given length; a negative or unchanged length returns the array
        /// itself. Shrinking copies the first Length sections with copies of their entry arrays.
        /// Growing copies every section, sharing each entry array reference because Tsection is a
        /// struct, and gives new slots max_ident entries. Dropped sections leave their lines in
        /// slist.
        /// </summary>
        private Tsection[] SetSectionLength(Tsection[] array, int Length) {
            if (Length > -1) {
                if (Length == array.Length) {
                    return array;
                }
                Tsection[] tmp = new Tsection[Length];
                if (Length < array.Length) {
                    for (int i = 0; i < Length; i++) {
                        tmp[i].name = array[i].name;
                        tmp[i].line = array[i].line;
                        tmp[i].max = array[i].max;
                        tmp[i].ident = new Tident[array[i].ident.Length];
                        array[i].ident.CopyTo(tmp[i].ident, 0);
                    }
                    return tmp;
                }
                else {
                    tmp.Initialize();
                    array.CopyTo(tmp, 0);
                    for (int i = array.Length; i < Length; i++) {
                        tmp[i].ident = new Tident[max_ident];
                    }
                    return tmp;
                }
            }
            return array;
        }

        /// <summary>
        /// Same rules for an entry array. A length of 0 gives an empty array, which AddIdent later
        /// grows to one slot.
        /// </summary>
        private Tident[] SetIdentLength(Tident[] array, int Length) {
            if (Length > -1) {
                if (Length == array.Length) {
                    return array;
                }
                Tident[] tmp = new Tident[Length];
                if (Length < array.Length) {
                    for (int i = 0; i < Length; i++) {
                        tmp[i].name = array[i].name;
                        tmp[i].line = array[i].line;
                        tmp[i].value = array[i].value;
                        tmp[i].val_st = array[i].val_st;
                    }
                }
                else {
                    tmp.Initialize();
                    array.CopyTo(tmp, 0);
                }
                return tmp;
            }
            return array;
        }

        /// <summary>
        /// File mode only. When flp.IsFileModify reports a change for FFileName, the whole text and
        /// table are reloaded from disk, replacing edits not yet saved, and the flag is then reset.
        /// </summary>
        private void CheckModify() {
            if (!isStream) {
                if (flp.IsFileModify(FFileName)) {
                    LoadValues();
                    flp.ResetFileModify(FFileName);
                }
            }
        }

/// <summary>
/// Ha a szekcio letezik, akkor Igaz-zal ter vissza.
/// </summary>
        public bool SectionExists(string Section, ref int line_nom) {
            // Compares names case-insensitively but untrimmed and returns the first match.
            // line_nom receives the section's index in sect, not a line number, or -1 when not
            // found; when nullfile is set it is left unchanged.
            if (nullfile) return false;
            Section = Section.ToLower();
            for (int i = 0; i < cur_sect; i++) {
                if (sect[i].name.ToLower() == Section) {
                    line_nom = i;
                    return true;
                }
            }
            line_nom = -1;
            return false;
        }

        public bool SectionExists(string Section) {
            int line_nom = 0;
            return SectionExists(Section, ref line_nom);
        }

        /// <summary>
        /// Both out values are table positions. Only the first section with a matching name is
        /// searched, so keys in a later duplicate section are never found. An Ident of ";" would
        /// match comment entries, which is why the public readers and writers reject ";".
        /// </summary>
        public bool IdentExists(string Section, string Ident, ref int section_line_nom, ref int ident_line_nom) {
            if (nullfile) return false;
            Ident = Ident.ToLower();
            if (!SectionExists(Section, ref section_line_nom)) {
                ident_line_nom = -1;
                return false;
            }
            for (int i = 0; i < sect[section_line_nom].max; i++) {
                if (sect[section_line_nom].ident[i].name.ToLower() == Ident) {
                    ident_line_nom = i;
                    return true;
                }
            }
            ident_line_nom = -1;
            return false;
        }

        public bool IdentExists(string Section, string Ident, ref int ident_line_nom) {
            int section_line_nom = 0;
            return IdentExists(Section, Ident, ref section_line_nom, ref ident_line_nom);
        }

        public bool IdentExists(string Section, string Ident) {
            int section_line_nom = 0;
            int ident_line_nom = 0;
            return IdentExists(Section, Ident, ref section_line_nom, ref ident_line_nom);
        }

/// <summary>
/// Az egyes szekciokban levo Ident-ek maximalis szamat ad vissza.
/// </summary>
        public int Capacity(string Section) {
            // Returns allocated entry slots, not used ones. A freshly parsed section reports 250
            // whatever its key count, while after DeleteKey the capacity equals the count. An
            // unknown section gives -1.
            if (nullfile) return -1;
            if (Section == null) return -1;
            Section = TStringTools.NoAllSpace(Section);
            int nom = 0;
            if (SectionExists(Section, ref nom)) {
                return sect[nom].ident.Length;
            }
            return -1;
        }

/// <summary>
/// A szekciok maximalis szama.
/// </summary>
        public int Capacity() {
            // Allocated section slots, not the number in use.
            if (nullfile) return -1;
            return sect.Length;
        }

        /// <summary>
        /// Resizes a section's entry array. When shrinking, max is cut to range, so entries past it
        /// leave the table while their lines stay in slist and are still saved.
        /// </summary>
        public void SetRange(string Section, int range) {
            if (nullfile) return;
            if (Section == null) return;
            Section = TStringTools.NoAllSpace(Section);
            int nom = 0;
            if (SectionExists(Section, ref nom)) {
                sect[nom].ident = SetIdentLength(sect[nom].ident, range);
                if (sect[nom].max > range) {
                    sect[nom].max = range;
                }
            }
        }

        /// <summary>
        /// Same for the section table: sections past range leave the table, but their lines remain
        /// in slist.
        /// </summary>
        public void SetRange(int range) {
            if (nullfile) return;
            sect = SetSectionLength(sect, range);
            if (cur_sect > range) cur_sect = range;
        }

        /// <summary>
        /// Setting false keeps UpdateFile from writing; setting true makes the next UpdateFile
        /// save.
        /// </summary>
        public bool Modify {
            get { return modify; }
            set { modify = value; }
        }

        //READ
        public string ReadString(string Section, string Ident, string DefaultValue) {
            // Section and Ident are trimmed before lookup, and ";" is rejected so comment entries
            // cannot be read as keys. The returned value is the text trimmed at parse or write
            // time.
            if (nullfile) return DefaultValue;
            CheckModify();
            int section_nom = 0, ident_nom = 0;
            Section = TStringTools.NoAllSpace(Section);
            Ident = TStringTools.NoAllSpace(Ident);
            if (Section == ";" || Ident == ";") {
                return DefaultValue;
            }
            if (IdentExists(Section, Ident, ref section_nom, ref ident_nom)) {
                return sect[section_nom].ident[ident_nom].value;
            }
            return DefaultValue;
        }

        /// <summary>
        /// A missing key yields "" from ReadString, which is handed to the converter together with
        /// DefaultValue; the same holds for every typed reader below.
        /// </summary>
        public long ReadLong(string Section, string Ident, long DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            return TConvert.StrToLong(theStr,DefaultValue);
        }

        public int ReadInteger(string Section, string Ident, int DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            return TConvert.StrToInt(theStr, DefaultValue);
        }

        public short ReadShort(string Section, string Ident, short DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            return TConvert.StrToShort(theStr, DefaultValue);
        }

        public ushort ReadUShort(string Section, string Ident, ushort DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            return TConvert.StrToUShort(theStr, DefaultValue);
        }

        public byte ReadByte(string Section, string Ident, byte DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            return TConvert.StrToByte(theStr, DefaultValue);
        }

        public bool ReadBool(string Section, string Ident, bool DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            return TConvert.StrToBool(theStr, DefaultValue);
        }

        public float ReadFloat(string Section, string Ident, float DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            return TConvert.StrToFloat(theStr, DefaultValue);
        }

        /// <summary>
        /// Parses with DateTime.Parse under the current culture and returns that culture's long
        /// date text. An empty or unparsable value returns DefaultValue unchanged.
        /// </summary>
        public string ReadDate(string Section, string Ident, string DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            if (theStr != "") {
                DateTime dt;
                try {
                    dt = DateTime.Parse(theStr);
                }
                catch {
                    return DefaultValue;
                }
                return dt.ToLongDateString();
            }
            return DefaultValue;
        }

        /// <summary>
        /// Same parsing as ReadDate, but the result is the current culture's long time text.
        /// </summary>
        public string ReadTime(string Section, string Ident, string DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            if (theStr != "") {
                DateTime dt;
                try {
                    dt = DateTime.Parse(theStr);
                }
                catch {
                    return DefaultValue;
                }
                return dt.ToLongTimeString();
            }
            return DefaultValue;
        }

        /// <summary>
        /// Returns the parsed DateTime itself; an empty or unparsable value gives DefaultValue.
        /// </summary>
        public DateTime ReadDateTime(string Section, string Ident, DateTime DefaultValue) {
            string theStr = ReadString(Section, Ident, "");
            if (theStr != "") {
                DateTime dt;
                try {
                    dt = DateTime.Parse(theStr);
                }
                catch {
                    return DefaultValue;
                }
                return dt;
            }
            return DefaultValue;
        }

        /// <summary>
        /// Inserts val into slist right after the section's last entry, or after its header when it
        /// has none, and returns that line index. It then adds one to the recorded lines of this
        /// section at or after it and of every later section. Example: a header at 3 with entries
        /// at 4 and 5 inserts at 6, and the next header at 7 moves to 8. Untracked lines, such as a
        /// blank line after the last entry, end up below the new line.
        /// </summary>
        private int insertIdValue(int sect_line, string val) {
            int ndx = sect[sect_line].max;
            int line;
            if (ndx == 0) {
                line = sect[sect_line].line + 1;
            }
            else {
                line = sect[sect_line].ident[ndx - 1].line + 1;
            }
            slist.Insert(val, line);
            int i = 0;
            for (; i < sect[sect_line].max; i++) {
                if (sect[sect_line].ident[i].line >= line) {
                    sect[sect_line].ident[i].line++;
                }
            }
            for (i = sect_line + 1; i < cur_sect; i++) {
                sect[i].line++;
                for (int j = 0; j < sect[i].max; j++) {
                    sect[i].ident[j].line++;
                }
            }
            return line;
        }

//WRITE
        public void WriteString(string Section, string Ident, string Value) {
            // Section, Ident and Value are trimmed, and ";" is rejected. A new section is appended
            // at the end of slist, preceded by a blank line if any section exists. A new key is
            // inserted as "Ident=Value" with val_st set just past the '='. An existing key is
            // edited in its raw line, so "port = 80" with val_st 7 becomes "port = 8080".
            if (nullfile) return;
            CheckModify();
            int section_line_nom = 0, ident_line_nom=0;
            if (Section == null || Ident == null) return;
            Section = TStringTools.NoAllSpace(Section);
            Ident = TStringTools.NoAllSpace(Ident);
            Value = TStringTools.NoAllSpace(Value);
            if (Section == ";" || Ident == ";") {
                return;
            }
            string tstr="";
            if (!SectionExists(Section, ref section_line_nom)) {
                if (cur_sect > 0) slist.Add();
                // slist.Add returns the index of the appended line, which becomes the header's
                // line; the new section is the last slot, cur_sect - 1.
                AddSection(Section, slist.Add("[" + Section + "]"));
                section_line_nom = cur_sect - 1;
            }
            if (!IdentExists(Section, Ident, ref ident_line_nom)) {
                tstr=Ident + "=" + Value;
                AddIdent(section_line_nom, Ident, Value, insertIdValue(section_line_nom, tstr), Ident.Length+1);
            }
            else {
                tstr = slist[sect[section_line_nom].ident[ident_line_nom].line];
                tstr = tstr.Remove(sect[section_line_nom].ident[ident_line_nom].val_st, sect[section_line_nom].ident[ident_line_nom].value.Length);
                tstr = tstr.Insert(sect[section_line_nom].ident[ident_line_nom].val_st, Value);
                slist[sect[section_line_nom].ident[ident_line_nom].line] = tstr;
                sect[section_line_nom].ident[ident_line_nom].value = Value;
            }
            modify = true;
            if (autosave) UpdateFile();
        }

        public void WriteInteger(string Section, string Ident, long Value) {
            WriteString(Section, Ident, Value.ToString());
        }

        /// <summary>
        /// With Smode true it writes "true" or "false"; otherwise it falls through to the "1"/"0"
        /// form.
        /// </summary>
        public void WriteBool(string Section, string Ident, bool Value, bool Smode) {
            if (Smode) WriteString(Section, Ident, Value.ToString().ToLower());
            else WriteBool(Section, Ident, Value);
        }

        public void WriteBool(string Section, string Ident, bool Value) {
            string theStr;
            if (Value) theStr = "1"; else theStr = "0";
            WriteString(Section, Ident, theStr);
        }

        /// <summary>
        /// float.ToString() uses the current culture, so the decimal separator written depends on
        /// it.
        /// </summary>
        public void WriteFloat(string Section, string Ident, float Value) {
            WriteString(Section, Ident, Value.ToString());
        }

        //DELETE
/// <summary>
/// Section torlese!
/// </summary>
        public bool EraseSection(string Section) {
            if (nullfile) return false;
            CheckModify();
            int section_nom = 0;
            if (Section == null) return false;
            Section = TStringTools.NoAllSpace(Section);
            if (Section == ";") {
                return false;
            }
            if (SectionExists(Section, ref section_nom)) {
                // A section with no entries has only its header line.
                int num_lines = 1;
                if (sect[section_nom].max > 0) num_lines = (sect[section_nom].ident[sect[section_nom].max - 1].line - sect[section_nom].line)+1;
                slist.Delete(sect[section_nom].line, num_lines);
                // Removing the only section leaves an empty table, which AddSection later grows to
                // one slot.
                Tsection[] tmp = new Tsection[cur_sect - 1];
                int i = 0;
                for (; i < section_nom; i++) {
                    tmp[i].name = sect[i].name;
                    tmp[i].line = sect[i].line;
                    tmp[i].max = sect[i].max;
                    tmp[i].ident = new Tident[sect[i].ident.Length];
                    sect[i].ident.CopyTo(tmp[i].ident, 0);
                }
                i = section_nom;
                for (; i < cur_sect-1; i++) {
                    tmp[i].name = sect[i+1].name;
                    tmp[i].line = sect[i+1].line-num_lines;
                    tmp[i].max = sect[i+1].max;
                    tmp[i].ident = new Tident[sect[i+1].ident.Length];
                    sect[i+1].ident.CopyTo(tmp[i].ident, 0);
                    for (int j = 0; j < tmp[i].max; j++ ) {
                        tmp[i].ident[j].line -= num_lines;
                    }
                }
                cur_sect--;
                sect = tmp;
                modify = true;
                if (autosave) UpdateFile();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the key's single line from slist. The section's entry array is rebuilt with
        /// exactly max - 1 slots, and later entries move up one line. Headers and entries of later
        /// sections above the deleted line also shift by one. Lookup is case-insensitive and hits
        /// the first match only.
        /// </summary>
        public bool DeleteKey(string Section, string Ident) {
            if (nullfile) return false;
            CheckModify();
            int section_nom = 0, ident_nom = 0;
            if (Section == null || Ident == null) return false;
            Section = TStringTools.NoAllSpace(Section);
            Ident = TStringTools.NoAllSpace(Ident);
            if (Section == ";" || Ident == ";") {
                return false;
            }
            if (SectionExists(Section, ref section_nom) && IdentExists(Section, Ident, ref ident_nom)) {
                int line_nom = sect[section_nom].ident[ident_nom].line;
                slist.Delete(line_nom);
                Tident[] tmp = new Tident[sect[section_nom].max - 1];
                int i = 0;
                for (; i < ident_nom; i++) {
                    tmp[i].name = sect[section_nom].ident[i].name;
                    tmp[i].value = sect[section_nom].ident[i].value;
                    tmp[i].line = sect[section_nom].ident[i].line;
                    tmp[i].val_st = sect[section_nom].ident[i].val_st;
                }
                i = ident_nom;
                for (; i < sect[section_nom].max - 1; i++) {
                    tmp[i].name = sect[section_nom].ident[i + 1].name;
                    tmp[i].value = sect[section_nom].ident[i + 1].value;
                    tmp[i].line = sect[section_nom].ident[i + 1].line-1;
                    tmp[i].val_st = sect[section_nom].ident[i + 1].val_st;
                }
                sect[section_nom].max--;
                sect[section_nom].ident = tmp;
                if (section_nom < cur_sect) {
                    i = section_nom + 1;
                    for (; i < cur_sect; i++) {
                        if (sect[i].line > line_nom) {
                            sect[i].line--;
                        }
                        for (int j = 0; j < sect[i].max; j++ ) {
                            if (sect[i].ident[j].line > line_nom) {
                                sect[i].ident[j].line--;
                            }
                        }
                    }
                }
                modify = true;
                if (autosave) UpdateFile();
                return true;
            }
            return false;
        }

/// <summary>
/// Ujrairja a tartalmat: a kulcsokat nev=ertek alakban irja,
/// es minden szekcio utan egy ures sort szur be.
/// </summary>
        public void Formating() {
            // Rebuilds slist entirely from the table, so afterwards slist holds only headers,
            // entries and blank lines.
            if (nullfile) return;
            slist.Clear();
            int i;
            // The rebuilt text drops the original spacing and any lines that are not headers, keys
            // or comments. An implicit "default" section gets an explicit [default] header. The
            // table's line numbers and value offsets are set to the rebuilt lines.
            for (int j = 0; j < cur_sect; j++) {
                sect[j].line = slist.Add("[" + sect[j].name + "]");
                for (i = 0; i < sect[j].max; i++) {
                    if (sect[j].ident[i].name != ";") {
                        sect[j].ident[i].line = slist.Add(sect[j].ident[i].name + "=" + sect[j].ident[i].value);
                        sect[j].ident[i].val_st = sect[j].ident[i].name.Length + 1;
                    }
                    else {
                        // Comment entries are written as ";" followed by their value; their val_st
                        // is left unchanged.
                        sect[j].ident[i].line = slist.Add(sect[j].ident[i].name + sect[j].ident[i].value);
                    }
                }
                // A blank line follows every section, including the last one.
                slist.Add();
            }
            modify = true;
            if (autosave) UpdateFile();
        }

/// <summary>
/// Visszaadja a szekciok tombjét (string).
/// </summary>
        public string[] ReadSections() {
            // Names come in table order, as stored, including any duplicates.
            if (nullfile) return new string[0];
            string[] theStr = new string[cur_sect];
            for (int i = 0; i < cur_sect; i++) {
                theStr[i] = sect[i].name;
            }
            return theStr;
        }

/// <summary>
/// Visszaadja a megadott Section-ban levo Ident-ek nevenek tombjét (string).
/// </summary>
        public string[] ReadIdents(string Section) {
            // Comment entries appear as ";" in their place among the key names. An unknown or null
            // section gives an empty array.
            string[] theStr = new string[0];
            if (nullfile) return theStr;
            if (Section == null) return theStr;
            Section = TStringTools.NoAllSpace(Section);
            int section_nom = 0;
            if (SectionExists(Section, ref section_nom)) {
                theStr = new string[sect[section_nom].max];
                for (int i = 0; i < sect[section_nom].max; i++) {
                    theStr[i] = sect[section_nom].ident[i].name;
                }
            }
            return theStr;
        }

/// <summary>
/// Ha appath=True akkor az app.path gyökérbe ment!
/// </summary>
        public void SaveToFile(string filename, bool appath) {
            // Writes slist, not a rebuild from the table, so the loaded layout and comments are
            // kept. The save result code and slist's last error parameter are passed to
            // err.AddError on every call.
            if (nullfile) return;
            err.AddError(slist.SaveToFile(filename, appath), "(procedure='SaveToFile' - " + slist.GetLastError.param + ")");
        }

/// <summary>
/// A megadott utvonalra menti a filet!
/// </summary>
        public void SaveToFile(string filename) { SaveToFile(filename, false); }

        /// <summary>
        /// Saves slist to FFileName only when modify is set, then resets the flp change flag for
        /// that file and clears modify.
        /// </summary>
        public void UpdateFile() {
            if (nullfile || isStream) return;
            if (modify) {
                SaveToFile(FFileName);
                flp.ResetFileModify(FFileName);
                modify = false;
            }
        }

        /// <summary>
        /// With must set, it saves even when nothing changed.
        /// </summary>
        public void UpdateFile(bool must) {
            if (nullfile || isStream) return;
            if (must || modify) {
                SaveToFile(FFileName);
                flp.ResetFileModify(FFileName);
                modify = false;
            }
        }

        public string AppPath { get { return TFilesPlus.ExePath; } }

        public void PrintErrors() { err.PrintErrors(); }

        public void SaveErrors(string filename, bool appath) { err.SaveToFile(filename, appath); }

        public string FileName {
            // Empty for stream instances and for files that could not be created.
            get { if (nullfile || isStream) return "";
                  else return FFileName; }
        }

        /// <summary>
        /// When true, each completed WriteString, EraseSection, DeleteKey and Formating calls
        /// UpdateFile immediately, and Destroy skips its own save.
        /// </summary>
        public bool AutoSave { 
            get { return autosave; } 
            set { autosave = value; }
        }

        public void Rename(string filename, bool Reload) { Rename(filename, false, Reload); }

        public void Rename(string filename) { Rename(filename, false, false); }

        /// <summary>
        /// With Reload set, or after a failed file, it reruns the file setup on the new path,
        /// creating that file if missing and reloading from it. Otherwise the current text is
        /// written to the new path, with modify forced true, and that path becomes the target of
        /// later saves.
        /// </summary>
        public void Rename(string filename, bool appath, bool Reload) {
            if (Reload || nullfile) {
                _TInifile(filename, appath);
                return;
            }
            if (appath) filename = TFilesPlus.ExePath + filename;
            FFileName = filename;
            flp.IsFileModify(FFileName);
            modify = true;
            UpdateFile();
        }

        /// <summary>
        /// Empties both texts and the table but keeps the flags. sect becomes an empty array, so a
        /// later section addition first grows it to one slot.
        /// </summary>
        public void Free() {
            list.Clear();
            slist.Clear();
            FFileName = "";
            cur_sect = 0;
            sect = new Tsection[0];
        }

        /// <summary>
        /// Saves pending changes unless autosave already did or the file could not be created, then
        /// clears everything with Free.
        /// </summary>
        public void Destroy() {
            if (!autosave && !nullfile) UpdateFile();
            Free();
        }

        /// <summary>
        /// saveerrors also calls Destroy on the static err shared by all instances.
        /// </summary>
        public void Destroy(bool saveerrors) {
            if (!autosave && !nullfile) UpdateFile();
            Free();
            if (saveerrors) err.Destroy(false);
        }

        public void Dispose() { Destroy(); }

        public void Dispose(bool saveerrors) { Destroy(saveerrors); }

        /// <summary>
        /// Runs Destroy, so an undisposed instance may save pending changes when collected. Dispose
        /// does not suppress finalization, so Destroy can run a second time here.
        /// </summary>
        ~TInifile() { Dispose(); }
	}
}
