/*
 * Checks the DravoTix library classes one area at a time: ini files, string lists, number parsing,
 * string helpers, transliteration, language packs, the error list, the log, plugin loading,
 * embedded resources and file helpers. Tests that touch files write into a fresh folder from
 * Helpers.TempDir, so no test sees another test's files. TErrorList keeps one list shared with its
 * subclasses, and Log and Console.Out are process-wide, so tests that change them restore them in
 * finally blocks. SamplePlugin gives PluginsManager a class derived from TErrorList to find in
 * this assembly.
 */
using System;
using System.IO;
using System.Text;
using DravoTix;
using DravoTix.Loging;
using DravoTix.Text;
using Xunit;

namespace DravoTix.Tests
{
	/// <summary>
	/// A plugin class for PluginsManager to find in this assembly.
	/// </summary>
	public class SamplePlugin : TErrorList
	{
	}

	public class LibraryTests
	{
		#region TInifile

		[Fact]
		public void IniFile_WritesReadsTypedValuesAndSaves()
		{
			string file = Helpers.TempDir() + "a.ini";
			TInifile ini = new TInifile(file);
			ini.WriteString("Main", "Name", "Bob");
			ini.WriteInteger("Main", "Count", 42);
			ini.WriteBool("Main", "On", true);
			ini.WriteString("Other", "Key", "v");
			// Section and key names match without regard to case: "main" and "NAME" find what was
			// written as "Main" and "Name".
			Assert.Equal("Bob", ini.ReadString("main", "NAME", ""));
			Assert.Equal(42, ini.ReadInteger("Main", "Count", 0));
			Assert.True(ini.ReadBool("Main", "On", false));
			Assert.Equal(7, ini.ReadInteger("Main", "Missing", 7));
			// Sections and keys come back in the order they were first written.
			Assert.Equal(new string[] { "Main", "Other" }, ini.ReadSections());
			Assert.Equal(new string[] { "Name", "Count", "On" }, ini.ReadIdents("Main"));
			ini.Destroy();
			// Destroy writes the file. A blank line separates sections, and true is stored as 1.
			Assert.Equal(new string[] { "[Main]", "Name=Bob", "Count=42", "On=1", "", "[Other]", "Key=v" }, File.ReadAllLines(file));
		}

		[Fact]
		public void IniFile_KeepsSpacingAndCommentsWhenAValueChanges()
		{
			string file = Helpers.TempDir() + "b.ini";
			File.WriteAllLines(file, new string[] { "; top", "[S]", "  key = old  ", "x=1" });
			using (TInifile ini = new TInifile(file))
			{
				Assert.Equal("old", ini.ReadString("S", "key", ""));
				ini.WriteString("S", "key", "newer");
				// A comment line is not parsed as a key, so ";" reads as the default.
				Assert.Equal("", ini.ReadString("S", ";", ""));
			}
			// Only the value between the spaces changed. The indentation, the spaces around '='
			// and the comment line are kept.
			Assert.Equal(new string[] { "; top", "[S]", "  key = newer  ", "x=1" }, File.ReadAllLines(file));
		}

		[Fact]
		public void IniFile_DeletesKeysAndSectionsAndReformats()
		{
			string file = Helpers.TempDir() + "c.ini";
			File.WriteAllLines(file, new string[] { "[E]", "[A]", "a1 = 1", "a2=2", "", "[B]", "b1=3", "b2=4", "", "[C]", "c1=5" });
			TInifile ini = new TInifile(file);
			Assert.True(ini.EraseSection("E"));
			Assert.True(ini.DeleteKey("A", "a1"));
			Assert.False(ini.DeleteKey("A", "nothing"));
			Assert.True(ini.EraseSection("B"));
			Assert.False(ini.SectionExists("B"));
			Assert.Equal("5", ini.ReadString("C", "c1", ""));
			ini.WriteString("C", "c2", "6");
			ini.UpdateFile();
			// Erasing a section or deleting a key removes its lines but not the blank lines after
			// them. The blank lines that followed A and B therefore remain as two empty lines
			// before [C].
			Assert.Equal(new string[] { "[A]", "a2=2", "", "", "[C]", "c1=5", "c2=6" }, File.ReadAllLines(file));
			ini.Formating();
			ini.UpdateFile();
			// Formating collapses runs of blank lines to one and ends the file with a blank line.
			Assert.Equal(new string[] { "[A]", "a2=2", "", "[C]", "c1=5", "c2=6", "" }, File.ReadAllLines(file));
			// Writes and deletes after Formating find the rebuilt lines.
			ini.WriteString("C", "c2", "7");
			Assert.True(ini.DeleteKey("A", "a2"));
			ini.UpdateFile();
			Assert.Equal(new string[] { "[A]", "", "[C]", "c1=5", "c2=7", "" }, File.ReadAllLines(file));
		}

		[Fact]
		public void IniFile_WritesAfterTheLastKeyOrSectionIsDeleted()
		{
			string file = Helpers.TempDir() + "z.ini";
			File.WriteAllLines(file, new string[] { "[A]", "k=1", "", "[B]", "m=2" });
			TInifile ini = new TInifile(file);
			Assert.True(ini.DeleteKey("A", "k"));
			// A key can be added to a section whose last key was deleted, and a new section can be
			// added after every section was erased.
			ini.WriteString("A", "k2", "v");
			Assert.Equal("v", ini.ReadString("A", "k2", "NONE"));
			Assert.True(ini.EraseSection("A"));
			Assert.True(ini.EraseSection("B"));
			ini.WriteString("C", "x", "1");
			Assert.Equal("1", ini.ReadString("C", "x", "NONE"));
			ini.UpdateFile();
			// Blank lines are dropped before comparing, because this test does not fix how many
			// the erased sections leave behind.
			Assert.Equal(new string[] { "[C]", "x=1" }, Array.FindAll(File.ReadAllLines(file), delegate(string line) { return line.Length > 0; }));
		}

		[Fact]
		public void IniFile_ReloadsWhenTheFileChangesOnDisk()
		{
			string file = Helpers.TempDir() + "d.ini";
			File.WriteAllLines(file, new string[] { "[S]", "k=one" });
			TInifile ini = new TInifile(file);
			Assert.Equal("one", ini.ReadString("S", "k", ""));
			File.WriteAllLines(file, new string[] { "[S]", "k=two" });
			// Moving the write time a minute ahead makes it differ from the time seen at load, so
			// the next read notices the change and reloads.
			File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
			Assert.Equal("two", ini.ReadString("S", "k", ""));
			// Reloaded once: what is written after the reload stays.
			ini.WriteString("S", "a", "1");
			ini.WriteString("S", "b", "2");
			Assert.Equal("1", ini.ReadString("S", "a", ""));
			Assert.Equal("2", ini.ReadString("S", "b", ""));
			// Saved here, not later from the finalizer thread, which shares the file tracker.
			ini.Destroy();
		}

		#endregion

		#region TStringList

		[Fact]
		public void StringList_AddsInsertsDeletesFindsAndSaves()
		{
			TStringList list = new TStringList();
			list.Add("b");
			list.Add("d");
			// Insert takes the text first and the position second, so "a" at 0 and "c" at 2 give
			// a, b, c, d.
			list.Insert("a", 0);
			list.Insert("c", 2);
			Assert.Equal(4, list.Length);
			Assert.Equal(2, list.IndexOf("c"));
			Assert.True(list.Delete(1));
			Assert.Equal("c", list[1]);
			Assert.Equal(-1, list.IndexOf("b"));

			string file = Helpers.TempDir() + "list.txt";
			// 0 means success. A missing file gives 5, the same code as the null stream further
			// down.
			Assert.Equal(0, list.SaveToFile(file));
			Assert.Equal(new string[] { "a", "c", "d" }, File.ReadAllLines(file));
			TStringList loaded = new TStringList();
			Assert.Equal(0, loaded.LoadFromFile(file));
			Assert.Equal("d", loaded.GetLast());
			Assert.Equal(5, loaded.LoadFromFile("no-such-file.txt"));
		}

		[Fact]
		public void StringList_GrowsPastItsBuffersAndDeletesRanges()
		{
			TStringList list = new TStringList();
			// Add also takes an int and stores its decimal text.
			for (int i = 0; i < 250; i++) list.Add(i);
			list.Insert("x", 120);
			Assert.Equal(251, list.Length);
			Assert.Equal("119", list[119]);
			Assert.Equal("x", list[120]);
			Assert.Equal("120", list[121]);
			// After the insert, each index above 120 holds its own number minus one. Deleting 200
			// lines from index 0 therefore leaves 51, with "199" first.
			Assert.True(list.Delete(0, 200));
			Assert.Equal(51, list.Length);
			Assert.Equal("199", list[0]);
			// Start 60 is past the 51 lines, so nothing is deleted and false comes back.
			Assert.False(list.Delete(60, 1));

			// Deleting a line that is not the last, then growing past the buffer.
			TStringList small = new TStringList();
			for (int i = 0; i < 5; i++) small.Add(i);
			Assert.True(small.Delete(0));
			for (int i = 0; i < 150; i++) small.Add(i);
			// 5 lines minus 1 plus 150 gives 154, the last being "149".
			Assert.Equal(154, small.Length);
			Assert.Equal("149", small[153]);

			// Two tail deletions shrink the spare array below the active one; growing still works.
			TStringList shrunk = new TStringList();
			for (int i = 0; i < 400; i++) shrunk.Add(i);
			Assert.True(shrunk.Delete(100, 300));
			Assert.True(shrunk.Delete(10, 90));
			for (int i = 0; i < 400; i++) shrunk.Add(i);
			// 400 - 300 - 90 leaves 10 lines, at indexes 0 to 9; adding 400 more gives 410, with
			// "399" last.
			Assert.Equal(410, shrunk.Length);
			Assert.Equal("9", shrunk[9]);
			Assert.Equal("399", shrunk[409]);
		}

		[Fact]
		public void StringList_LoadsFromAStreamInWindows1251()
		{
			Encoding enc = Encoding.GetEncoding(1251);
			MemoryStream ms = new MemoryStream(enc.GetBytes("\u043f\u0440\u0438\u0432\u0435\u0442\nline 2\n"));
			TStringList list = new TStringList();
			// The bytes are decoded as Windows-1251, the code page the text was written in, so the
			// Cyrillic text comes back intact.
			Assert.Equal(0, list.LoadFromStream(ms));
			Assert.Equal("\u043f\u0440\u0438\u0432\u0435\u0442", list[0]);
			Assert.Equal(5, list.LoadFromStream(null));
		}

		#endregion

		#region TConvert, TMath

		[Fact]
		public void Convert_ParsesDecimalThenHexAndFallsBackToTheDefault()
		{
			Assert.Equal(12, TConvert.StrToInt(" 12 ", 0));
			// "FF" fails as decimal and is retried as hex, giving 255.
			Assert.Equal(255, TConvert.StrToInt("FF", 0));
			Assert.Equal(31L, TConvert.StrToLong("0x1F", 0));
			Assert.Equal(-1, TConvert.StrToInt("zz", -1));
			Assert.Equal((byte)9, TConvert.StrToByte("", 9));
			Assert.True(TConvert.StrToBool("1", false));
			Assert.False(TConvert.StrToBool("False", true));
			Assert.True(TConvert.StrToBool("2", true));
			Assert.Equal(2.5, TMath.StrToDouble("2.5", 0), 3);
			Assert.Equal(31, TMath.StrToInt("1F", 0));
			// Only a "0x" prefix is dropped before the hex retry.
			Assert.Equal(-1, TConvert.StrToInt("1.5", -1));
			Assert.Equal(-1L, TMath.StrToLong("2.5", -1));
			// 300 does not fit in a byte, and neither does hex 0x300 (768), so the default 9 comes
			// back.
			Assert.Equal((byte)9, TConvert.StrToByte("300", 9));
			// Hex text reads as a whole number for the floating-point types too.
			Assert.Equal(255.0, TMath.StrToDouble("FF", 0), 3);
			Assert.Equal(31f, TMath.StrToFloat("0x1F", 0), 3);
		}

		#endregion

		#region TStringTools

		[Fact]
		public void StringTools_TrimCopyAndSeek()
		{
			Assert.Equal("a b", TStringTools.NoAllSpace(" \ta b \t"));
			int st = 0, en = 0;
			Assert.Equal("ab", TStringTools.NoAllSpace("  ab ", ref st, ref en));
			Assert.Equal(2, st);
			// st is the index of 'a', and en is the index just after 'b'.
			Assert.Equal(4, en);
			// The third argument is an end index, not a length: characters 1 and 2 give "bc".
			Assert.Equal("bc", TStringTools.Copy("abcdef", 1, 3));
			// Seek with 2 returns 3, the index of the second '='.
			Assert.Equal(4, TStringTools.Seek("a=b=c", '=', 2) + 1);
			Assert.Equal(3, TStringTools.Seek_end("a=b=c", '='));
			Assert.Equal(-1, TStringTools.Seek("abc", 'z'));
		}

		#endregion

		#region TLang

		[Fact]
		public void Lang_TurnsLatinTypingIntoCyrillic()
		{
			Assert.Equal("\u043f\u0440\u0438\u0432\u0435\u0442, \u041c\u0438\u0440 1", TLang.Ru("privet, Mir 1"));
			// Letter groups map to single letters, so the six Latin letters of "chasya" become
			// four.
			Assert.Equal("\u0447\u0430\u0441\u044f", TLang.Ru("chasya"));
			Assert.Equal("\u0427\u0430\u0441", TLang.Ru("Chas"));
		}

		#endregion

		#region TLanguage

		[Fact]
		public void Language_ReadsNumberedStringsFromAPack()
		{
			string file = Helpers.TempDir() + "en.lng";
			// The "//" comment, the blank line and "more", which has no '=', give no entries.
			File.WriteAllLines(file, new string[] { "// English", "1=Open", "", "2=Close", "more" });
			TLanguage lang = new TLanguage();
			Assert.True(lang.ChangeLanguage(file));
			Assert.Equal("Open", lang[1]);
			Assert.Equal("Close", lang.GetText(2, "x"));
			Assert.Equal("x", lang.GetText(3, "x"));
			Assert.Equal("en.lng", lang.LangFile);
			// LangFile is the file name alone; LangName is that name without its extension.
			Assert.Equal("en", lang.LangName);
			Assert.False(lang.ChangeLanguage(file + ".missing"));
		}

		#endregion

		#region TErrorList

		[Fact]
		public void ErrorList_TurnsCodesIntoMessagesAndBreaks()
		{
			TErrorList err = new TErrorList();
			err.AddError(1, " x.txt");
			// The message joins the class prefix, the text for code 1 and the extra text given.
			Assert.Contains("ErrorList:   Can't open file. x.txt\t(err.-1)", err.GetLastError);
			Assert.Equal("Unknow.", err.CaseError(99, ""));

			string file = Helpers.TempDir() + "cases.txt";
			// Each line is a number followed by its text; "bad line" does not make the load fail.
			File.WriteAllLines(file, new string[] { "77 Seventy seven", "bad line" });
			Assert.True(err.LoadCaseFromFile(file));
			Assert.Equal("Seventy seven", err.CaseError(77, ""));
			Assert.False(err.LoadCaseFromFile(file + ".missing"));

			// A subclass keeps its own codes in the same shared list.
			TFilesPlus.ExtractFileExtension("noextension");
			Assert.Contains("FilesPlus_Error:   Could not find File Name. noextension", err.GetLastError);

			Assert.Throws<MSG_Error_Exception>(delegate { err.Break(); });
		}

		[Fact]
		public void ErrorList_SavesAndPrintsTheList()
		{
			TErrorList err = new TErrorList();
			err.AddError("saved message");
			string file = Helpers.TempDir() + "errors.log";
			err.SaveToFile(file);
			Assert.Contains("saved message", File.ReadAllText(file));
			StringWriter w = new StringWriter();
			TextWriter old = Console.Out;
			// Console.Out is restored in finally so a failure does not leave later tests writing
			// to w.
			Console.SetOut(w);
			try { err.PrintErrors(); }
			finally { Console.SetOut(old); }
			Assert.Contains("saved message", w.ToString());
		}

		#endregion

		#region Log

		[Fact]
		public void Log_PrintsToConsoleFileAndListeners()
		{
			string dir = Helpers.TempDir();
			string heard = null;
			TextEventHandler h = delegate(object sender, TextEventArgs arg) { heard = arg.Text; };
			StringWriter w = new StringWriter();
			TextWriter old = Console.Out;
			Console.SetOut(w);
			// Log is static, so the handler is removed in finally to keep later tests from
			// reaching this delegate.
			Log.LogPrint += h;
			try
			{
				Assert.True(Log.Create(dir));
				// Creating it again while open reopens the file.
				Assert.True(Log.Create(dir));
				Log.State = ELogOut.None;
				Log.Print("quiet");
				Log.State = ELogOut.Console;
				Log.Error("Open", "no file");
				Log.Close();
			}
			finally
			{
				Log.LogPrint -= h;
				Console.SetOut(old);
			}
			// The listener, the console and main.log in the given folder all get the same
			// formatted error line.
			Assert.Equal("#> Error! (Open) - no file", heard);
			Assert.Contains("#> Error! (Open) - no file", w.ToString());
			Assert.DoesNotContain("quiet", w.ToString());
			Assert.Contains("#> Error! (Open) - no file", File.ReadAllText(dir + "main.log"));
		}

		#endregion

		#region PluginsManager

		[Fact]
		public void Plugins_LoadsDerivedClassesEnabledFromTheSecondLoad()
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(SamplePlugin).Assembly.CodeBase).LocalPath);
			// The config file is deleted so the first load starts without stored plugin state.
			File.Delete(Path.Combine(dir, "Tests.config"));
			PluginsManager pm = new PluginsManager(dir, "Tests.dll", typeof(TErrorList));
			pm.LoadAll();
			Assert.Equal(1, pm.Length);
			Assert.Equal("SamplePlugin", pm[0].PluginName);
			Assert.IsType<SamplePlugin>(pm[0].Plugin);
			// The first load finds SamplePlugin but leaves it disabled; a second manager over the
			// same folder finds it enabled.
			Assert.False(pm[0].Enable);

			PluginsManager again = new PluginsManager(dir, "Tests.dll", typeof(TErrorList));
			again.LoadAll();
			Assert.True(again["SamplePlugin"].Enable);
			// A loop over the manager leaves the plugins loaded.
			int seen = 0;
			foreach (PluginsManager.RPlugin p in again) seen++;
			Assert.Equal(1, seen);
			// Unloading by assembly file name removes its plugins and leaves none.
			Assert.True(again.UnLoad("Tests.dll"));
			Assert.Equal(0, again.Length);
		}

		#endregion

		#region ResourceManager

		[Fact]
		public void Resources_ReadsTextPicturesAndSavesFiles()
		{
			DravoTix.Resources.ResourceManager rm = new DravoTix.Resources.ResourceManager(typeof(LibraryTests).Assembly);
			Assert.Equal(new string[] { "first line", "second line" }, rm.GetText("sample.txt"));
			// GetLongText ends each line with "\r\n", while Save below writes "\n" endings into
			// the program folder.
			Assert.Equal("first line\r\nsecond line\r\n", rm.GetLongText("sample.txt"));
			Assert.Empty(rm.GetText("missing.txt"));

			rm.Save("sample.txt");
			Assert.Equal("first line\nsecond line\n", File.ReadAllText(TFilesPlus.ExePath + "sample.txt"));

			DravoTix.Resources.ResourceManager app = new DravoTix.Resources.ResourceManager(typeof(global::PocketDC.PDCForm).Assembly);
			// Another assembly's resources are read the same way; the splash picture is 400 pixels
			// wide.
			Assert.Equal(400, app.GetBitmap("PocketDC.splash.jpg").Width);
		}

		#endregion

		#region TFilesPlus

		[Fact]
		public void FilesPlus_TracksChangesCreatesAndRenames()
		{
			string dir = Helpers.TempDir();
			TFilesPlus fp = new TFilesPlus();
			Assert.True(fp.FileCreate(dir + "a.txt"));
			Assert.False(fp.IsFileModify(dir + "a.txt"));
			File.SetLastWriteTime(dir + "a.txt", DateTime.Now.AddMinutes(1));
			// A newer write time marks the file as modified until ResetFileModify records the new
			// time.
			Assert.True(fp.IsFileModify(dir + "a.txt"));
			fp.ResetFileModify(dir + "a.txt");
			Assert.False(fp.IsFileModify(dir + "a.txt"));
			Assert.False(fp.IsFileModify(dir + "none.txt"));

			fp.Rename(dir + "a.txt", dir + "b.txt");
			Assert.True(TFilesPlus.FileExists(dir + "b.txt"));
			// After the rename, the old name gives time 0.
			Assert.Equal(0, fp.FileTime(dir + "a.txt"));
		}

		[Fact]
		public void FilesPlus_SplitsPathsAndFindsTheProgramFolder()
		{
			RFileNameInfo info = TFilesPlus.ExtractFileNameInfo("C:\\a\\b.tar.gz");
			Assert.Equal("C:\\a\\", info.Path);
			// Only the last dot splits off the extension, so "b.tar.gz" gives "b.tar" and "gz".
			Assert.Equal("b.tar", info.Name);
			Assert.Equal("gz", info.Extension);
			Assert.Equal("/usr/lib/", TFilesPlus.ExtractFilePath("/usr/lib/x.so"));
			Assert.Equal("/usr/lib/", TFilesPlus.ExtractFileNameInfo("file:///usr/lib/x.so").Path);
			Assert.Equal("x.so", TFilesPlus.ExtractFileName("/usr/lib/x.so"));

			string folder = Path.GetDirectoryName(new Uri(typeof(TFilesPlus).Assembly.CodeBase).LocalPath) + "/";
			// Each of these gives the assembly's folder with a trailing '/'.
			Assert.Equal(folder, TFilesPlus.ExePath);
			Assert.Equal(folder, TApplication.ExePath);
			Assert.Equal(folder, TConplus.ExePath);
			Assert.Equal(folder, new TStringList().Path);
		}

		#endregion
	}
}
