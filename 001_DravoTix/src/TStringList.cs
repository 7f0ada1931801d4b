/*
 * Keeps a growable list of text lines in two string arrays, only one of which is active at a time,
 * selected by _main, while the other is spare space for the next copy. Growth, insertion in the
 * middle and deletion in the middle copy the active lines into the spare array, allocate a fresh
 * array for the old active one and flip _main, so the two capacity fields must always follow their
 * arrays. curmax counts the lines in use; the arrays are longer, and their tail slots are not part
 * of the list. The file and stream loaders append through Add, SaveToFile writes the active lines,
 * and each I/O call records a numeric result in rer.
 */
using System;
using System.IO;
using System.Text;

namespace DravoTix {
    public class TStringList {
	public static readonly int[] Version={1,0,0,0};
	private const int icr_buf = 50; // начальный буфер каждого массива
	private const int icr_buf2 = 100; // прирост каждого массива

	private string[] buf1; // первый массив
	private string[] buf2; // второй массив
	private int maxline1; // ёмкость первого массива
	private int maxline2; // ёмкость второго массива
    
	/// <summary>
	/// Result of the last file or stream call: value is the returned code, message the exception
	/// text or empty, and param the quoted file name where the call sets it.
	/// </summary>
	public struct TErrorValue {
	    public int value;
	    public string message;
	    public string param;
	}
	private TErrorValue rer;
	private int curmax=0; // количество имеющихся строк
	private bool _main = true; // использовать первый массив
	/// <summary>
	/// Directory of the running assembly, worked out once by CurPath in each constructor and put
	/// before file names by SaveToFile with appath and by LoadFromFile.
	/// </summary>
	private string _CurPath;
	public string Path {
	    get { return _CurPath; }
	}
	// конструктор
	public TStringList() {
	    // The spare array starts icr_buf slots larger than the active one, 100 and 150 here, so
	    // the first growth copy always fits.
	    buf1 = new string[icr_buf2];
	    buf2 = new string[icr_buf2 + icr_buf];
	    maxline1 = icr_buf2;
	    maxline2 = icr_buf2 + icr_buf;
	    _CurPath = CurPath();
	}
	// конструктор
	public TStringList(int length) {
	    buf1 = new string[length];
	    buf2 = new string[length + icr_buf];
	    maxline1 = length;
	    maxline2 = length + icr_buf;
	    _CurPath = CurPath();
	}
	// функция добавления строки в конец
	// возвращаемое значение -- номер строки
	public int Add(string str) {
	    // The arrays grow only when the next line would not fit the active capacity. Example with
	    // the default constructor: the 101st line finds curmax 100, so 100 lines go to buf2 (150
	    // slots), buf1 is reallocated at 200, the new line lands in buf2[100] and buf2 becomes
	    // active; the next growth, at 150 lines, moves into that 200-slot buf1.
	    if((curmax+1 > maxline1 && _main) || (curmax+1 > maxline2 && !_main)) {
		if(_main) {
		    // Only the lines in use are copied, since after a shrink the active array can be
		    // longer than the spare one; the spare capacity stays ahead of curmax.
		    Array.Copy(buf1, buf2, curmax);
		    buf1 = new string[maxline1 + icr_buf2];
		    buf2[curmax] = str;
		    maxline1 += icr_buf2;
		    _main = false;
	    	}else {
		    Array.Copy(buf2, buf1, curmax);
		    buf2 = new string[maxline2 + icr_buf2];
		    buf1[curmax] = str;
		    maxline2 += icr_buf2;
		    _main = true;
	    	}
	    }else
		if(_main) buf1[curmax] = str;
		else buf2[curmax] = str;
	    curmax++;
	    // Returns the index the line was stored at, which is the count before the call.
	    return curmax-1;
	}
	// перегружаем функцию добавления
	// если строка была передана как другой тип
	public int Add(int str) { return Add(""+str); }
	public int Add(bool str) { return Add(""+str); }
	public int Add(double str) { return Add(""+str); }
	public int Add() { return Add(""); }

	// функция добавления строки в конкретном месте
	// при этом создаётся массив необходимого размера
	private void _add(string str, int nomer) {
	    // Used by Insert when the target index lies at or beyond the active capacity: the whole
	    // active array is copied into a new spare of nomer+icr_buf slots, which becomes active,
	    // the old active array is replaced by nomer+icr_buf2 slots, and the gap from the old count
	    // up to nomer is filled with empty strings. The caller sets curmax afterwards.
	    if(_main) {
		buf2 = new string[nomer + icr_buf];
		buf1.CopyTo(buf2, 0);
		buf1 = new string[nomer + icr_buf2];
		buf2[nomer] = str;
		maxline1 = nomer + icr_buf2;
		maxline2 = nomer + icr_buf;
		_main = false;
		for(int i=curmax;i<nomer;i++)
		    buf2[i] = "";
	    }else {
		buf1 = new string[nomer + icr_buf];
		buf2.CopyTo(buf1, 0);
		buf2 = new string[nomer + icr_buf2];
		buf1[nomer] = str;
		maxline2 = nomer + icr_buf2;
		maxline1 = nomer + icr_buf;
		_main = true;
		for(int i=curmax;i<nomer;i++)
		    buf1[i] = "";
	    }
	}

	// функция поиска строки в массиве
	public int IndexOf(string str) {
	    // Linear search over the lines in use with string ==, so matching is exact and ordinal;
	    // returns the first match or -1.
	    if(_main) {
		for(int i=0;i<curmax;i++)
		    if(buf1[i] == str)
			return i;
	    }else
		for(int i=0;i<curmax;i++)
		    if(buf2[i] == str)
			return i;
	    return -1;
	}

	// функция добавления строки в конкретном месте
	public int Insert(string str, int nomer) {
	    // A negative position is treated as 0.
	    if(nomer < 0) nomer = 0;
	    // Inserting among existing lines first grows the arrays the way Add does, then rebuilds
	    // the list in the spare array with a gap at nomer. Example: [a, b, c] with Insert("x", 1)
	    // gives [a, x, b, c] and returns 1.
	    if(nomer < curmax) {
		if((curmax+1 > maxline1 && _main) || (curmax+1 > maxline2 && !_main)) {
		    if(_main) {
			Array.Copy(buf1, buf2, curmax);
			buf1 = new string[maxline1 + icr_buf2];
			maxline1 += icr_buf2;
			_main = false;
	    	    }else {
			Array.Copy(buf2, buf1, curmax);
			buf2 = new string[maxline2 + icr_buf2];
			maxline2 += icr_buf2;
			_main = true;
	    	    }
		}	
		if(_main) {
		    if(nomer==0) {
			buf2[0] = str;
			for(int i=0;i<curmax;i++)
			    buf2[i+1] = buf1[i];
		    }else {
			for(int i=0;i<nomer;i++)
			    buf2[i] = buf1[i];
			buf2[nomer] = str;
			for(int i=nomer;i<curmax;i++)
			    buf2[i+1] = buf1[i];
		    }
		    // The old active array is replaced by an empty one of the spare's capacity and the
		    // capacities are swapped, so each maxline still matches its array after the switch.
		    buf1 = new string[maxline2];
		    int t = maxline1;
		    maxline1 = maxline2;
		    maxline2 = t;
		    _main = false;
		}else {
		    if(nomer==0) {
			buf1[0] = str;
			for(int i=0;i<curmax;i++)
			    buf1[i+1] = buf2[i];
		    }else {
			for(int i=0;i<nomer;i++)
			    buf1[i] = buf2[i];
			buf1[nomer] = str;
			for(int i=nomer;i<curmax;i++)
			    buf1[i+1] = buf2[i];
		    }
		    buf2 = new string[maxline1];
		    int t = maxline2;
		    maxline2 = maxline1;
		    maxline1 = t;
		    _main = true;
		}
		curmax++;
		return nomer;
	    }else if(nomer == curmax)
		return Add(str);
	    else if(nomer > curmax) {
		// Past the end the list is padded: slots from the old count up to nomer become empty
		// strings and the count becomes nomer+1. Example: 3 lines and Insert("x", 6) leave indexes
		// 3 to 5 empty and Length 7.
		if(_main) {
		    if(nomer < maxline1) {
			buf1[nomer] = str;
			for(int i=curmax;i<nomer;i++)
			    buf1[i] = "";
		    }else
			_add(str,nomer);
		} else {
		    if(nomer < maxline2) {
			buf2[nomer] = str;
			for(int i=curmax;i<nomer;i++)
			    buf2[i] = "";
		    }else
			_add(str,nomer);
		}
		curmax = nomer+1;
		return nomer;
	    }
	    return -1;
	}
	// функция удаления строки
	public bool Delete(int nomer) {
	    // An index outside the lines in use returns false and changes nothing.
	    if(nomer > -1 && nomer < curmax) {
		// Removing the last line only clears its slot and lowers the count; no copy is needed.
		if(nomer == curmax-1) {
		    if(_main)
			buf1[nomer] = "";
		    else
			buf2[nomer] = "";
		    curmax--;
		    _delsee();
		    return true;
		}
		// The count is lowered and the shrink check run before copying, so the copy loops use the
		// new count and the new arrays get the shrunk capacities.
		curmax--;
		_delsee();
		if(_main) {
		    buf2 = new string[maxline1];
		    for(int i=0;i<nomer;i++)
			buf2[i] = buf1[i];
		    for(int i=nomer;i<curmax;i++)
			buf2[i] = buf1[i+1];
		    buf1 = new string[maxline2];	

		    _main = false;
	    	}else {
		    buf1 = new string[maxline2];
		    for(int i=0;i<nomer;i++)
			buf1[i] = buf2[i];
		    for(int i=nomer;i<curmax;i++)
			buf1[i] = buf2[i+1];
		    buf2 = new string[maxline1];	

		    _main = true;
	    	}
		int t = maxline1;
		maxline1 = maxline2;
		maxline2 = t;
		return true;
	    }
	    return false;
	}
	/// <summary>
	/// Shrinks once more than icr_buf2 slots of the active array are unused: both capacities drop
	/// by icr_buf and only the spare array is reallocated, so the active array keeps its longer
	/// length. Example: active capacity 250, spare 200 and 149 lines give 149+100 &lt; 250, so the
	/// capacities become 200 and 150.
	/// </summary>
	private void _delsee() {
	    if(_main) {
		if(curmax + icr_buf2 < maxline1) {
		    maxline1 -= icr_buf;
		    maxline2 -= icr_buf;
		    buf2 = new string[maxline2];
		    return;
		}
	    }else
		if(curmax + icr_buf2 < maxline2)  {
		    maxline2 -= icr_buf;
		    maxline1 -= icr_buf;
		    buf1 = new string[maxline1];
		}
	}
	// функция удаления части строк
	public bool Delete(int nomer, int count) {
	    // The range is [nomer, nomer+count) clipped to the lines in use; a start below 0 is
	    // accepted if the range still reaches index 0. Example: nomer -2 and count 5 remove
	    // indexes 0 to 2.
	    if(count <= 0) return false;
	    if(nomer >= curmax) return false;
	    if(nomer < 0 && count < -nomer) return false;

	    int nr = nomer+count;
	    if(nomer < 0) nomer = 0;
	    if(nr > curmax) nr = curmax;
	    count = nr - nomer;
	    if(count <= 0) return false;
	    // Removing every line resets through Clear, and a single line goes through Delete(int).
	    if(count == curmax) {
		Clear();
		return true;
	    }
	    if(count == 1) return Delete(nomer);
	    // A range reaching the end only lowers the count; the removed slots keep their strings and
	    // can still be read through the indexer and ToStrings.
	    if(nr == curmax) {
		curmax -= count;
		_delsee();
		return true;
	    }
		
	    curmax-=count;
	    _delsee();
	    int t;
	    // From the start, the lines after the range move to index 0 of the spare array; otherwise
	    // the prefix is kept and the rest is shifted down by count.
	    if(nomer == 0) {
		if(_main) {
		    buf2 = new string[maxline1];
		    for(int i=0;i<curmax;i++)
			buf2[i] = buf1[nr + i];
		    buf1 = new string[maxline2];
		    _main = false;
	    	}else {
		    buf1 = new string[maxline2];
		    for(int i=0;i<curmax;i++)
			buf1[i] = buf2[nr + i];
		    buf2 = new string[maxline1];
		    _main = true;
	    	}
		t = maxline1;
		maxline1 = maxline2;
		maxline2 = t;
		return true;
	    }
	    if(_main) {
		buf2 = new string[maxline1];
		for(int i=0;i<nomer;i++)
		    buf2[i] = buf1[i];
		for(int i=nomer;i<curmax;i++)
		    buf2[i] = buf1[count + i];
		buf1 = new string[maxline2];	
		_main = false;
	    }else {
		buf1 = new string[maxline2];
		for(int i=0;i<nomer;i++)
		    buf1[i] = buf2[i];
		for(int i=nomer;i<curmax;i++)
		    buf1[i] = buf2[count + i];
		buf2 = new string[maxline1];	
		_main = true;
	    }
	    t = maxline1;
	    maxline1 = maxline2;
	    maxline2 = t;
	    return true;
	}
	// функция очистки массива
	// не удяляет массив, только обнуляет его
	public void Clear() {
	    // Resets to capacities 50 and 100, smaller than the default constructor's 100 and 150, and
	    // drops the old arrays.
	    _main = true;
	    curmax = 0;
	    maxline1 = icr_buf;
	    maxline2 = icr_buf2;
	    buf1 = new string[icr_buf];
	    buf2 = new string[icr_buf2];
	}
	// функция удаления последней строки в массиве
	public void DeleteLast() {
	    // On an empty list this passes -1, which Delete rejects, so nothing happens.
	    Delete(curmax-1);
	}
	// функция получения текущей директории
	private string CurPath() {
	    string str = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
	    int nomer = str.LastIndexOf("\\");
	    if(nomer == -1) {
		nomer = str.LastIndexOf("/");
		if(nomer == -1)
		    return "/";
		else {
		    str = str.Substring(0, nomer) + "/";
		    if(str[0]=='f' && str[1]=='i' && str[2]=='l' && str[3]=='e' && str[4]==':' && str[5]=='/' && str[6]=='/' && str[7]=='/')
			str = str.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8);
	    	    return str;
		}
	    }else {
		str = str.Substring(0, nomer) + "\\";
		if(str[0]=='f' && str[1]=='i' && str[2]=='l' && str[3]=='e' && str[4]==':' && str[5]=='/' && str[6]=='/' && str[7]=='/')
		    str = str.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8);
		return str;
	    }
	}
	// функция сохранения массива в файл
	// filename -- имя файла
	// appath -- путь к запускаемой программе прибавляется к имени файла
	// append -- добавлять к концу файла
	public byte SaveToFile(string filename, bool appath, bool append, System.Text.Encoding enc) {
	    // Result codes, also stored in rer: 5 for an empty name, 2 when the file cannot be opened,
	    // 3 when a write fails, 4 when closing fails, 0 on success.
	    if(filename == "") {
		rer.param = "\""+filename+"\"";
		rer.value = 5;
		rer.message = "";
		return 5;
	    }		
	    if(appath) {
		// With appath the name is taken relative to the assembly directory.
		filename = _CurPath + filename;
		rer.param = "\""+filename+"\"";
	    }
	    StreamWriter sw;
	    try {
		sw = new StreamWriter(filename,append,enc);
	    }catch(Exception e) {
		rer.value = 2;
		rer.message = e.Message;
		return 2;
	    }
	    try {
    	    if(_main) {
		for(int i=0;i<curmax;i++)
	    	    sw.WriteLine(buf1[i]);
	    }else {
		for(int i=0;i<curmax;i++)
	    	    sw.WriteLine(buf2[i]);
	    }
	    }catch(Exception e) {
		// The writer is closed before returning so the file is not left open after a failed write.
		sw.Close();
		rer.value = 3;
		rer.message = e.Message;
		return 3;
	    }
    	    try { sw.Close(); }catch(Exception e) {
		rer.value = 4;
		rer.message = e.Message;
		return 4;
	    }
	    rer.value = 0;
	    rer.message = "";
	    return 0;
	}
	public byte SaveToFile(string filename, bool appath, bool append) {
	    System.Text.Encoding enc;
            // windows-1251 is used when the runtime can supply it, otherwise the platform default
            // encoding; LoadFromFile and LoadFromStream make the same choice in their short
            // overloads.
            try{
		    enc=System.Text.Encoding.GetEncoding("windows-1251");
	    }catch{
		    enc=System.Text.Encoding.Default;
	    }
	    return SaveToFile(filename, appath, append, enc);
	}
	public byte SaveToFile(string filename, bool appath) {
	    return SaveToFile(filename, appath, false);
	}
	public byte SaveToFile(string filename) {
	    return SaveToFile(filename, false, false);
	}
	// функция загрузки массива из файла
	// filename -- имя файла
	public byte LoadFromFile(string filename, System.Text.Encoding enc) {
	    if(filename == "") {
		rer.value = 5;
		rer.message = "";
		rer.param = "\""+filename+"\"";
		return 5;
	    }	
	    // The name is first tried in the assembly directory, then as given; if neither exists
	    // AppendFileName returns an empty string and the call fails with 5.
	    filename = AppendFileName(filename);
	    rer.param = "\""+filename+"\"";
	    if(filename == "") {
		rer.value = 5;
		rer.message = "";
		return 5;
	    }
	    StreamReader sr;
	    try {
		sr = new StreamReader(filename,enc);
	    }catch(Exception e) {
		rer.value = 1;
		rer.message = e.Message;
		return 1;
	    }
	    string strp;
	    try {
		// Lines are appended to what the list already holds, since it is not cleared first. Codes
		// here: 1 when opening fails, 3 when reading fails, 4 when closing fails.
		while((strp = sr.ReadLine()) != null)
		    Add(strp);
	    }catch(Exception e) {
		sr.Close();
		rer.value = 3;
		rer.message = e.Message;
		return 3;
	    }
	    try { sr.Close(); }catch(Exception e) {
		rer.value = 4;
		rer.message = e.Message;
		return 4;
	    }
	    rer.value = 0;
	    rer.message = "";
	    return 0;
	}
	public byte LoadFromFile(string filename) {
	    System.Text.Encoding enc;
            try{
		    enc=System.Text.Encoding.GetEncoding("windows-1251");
	    }catch{
		    enc=System.Text.Encoding.Default;
	    }
	    return LoadFromFile(filename, enc);
	}
	public byte LoadFromStream(System.IO.Stream fstr, bool close, Encoding enc) {
	    if(fstr == null) {
		rer.value = 5;
		rer.message = "";
		return 5;
	    }
	    StreamReader sr;
	    try {
		sr = new StreamReader(fstr,enc);
	    }catch(Exception e) {
		rer.value = 1;
		rer.message = e.Message;
		return 1;
	    }
	    string strp;
	    try {
		while((strp = sr.ReadLine()) != null)
		    Add(strp);
	    }catch(Exception e) {
		// Closing the reader also closes fstr, so close set to false leaves the stream open for
		// the caller.
		if(close) sr.Close();
		rer.value = 3;
		rer.message = e.Message;
		return 3;
	    }
	    if(close) {
		try { sr.Close(); }catch(Exception e) {
		    rer.value = 4;
		    rer.message = e.Message;
		    return 4;
		}
	    }
	    rer.value = 0;
	    rer.message = "";
	    return 0;
	}
	public byte LoadFromStream(System.IO.Stream fstr) {
	    System.Text.Encoding enc;
            try{
		    enc=System.Text.Encoding.GetEncoding("windows-1251");
	    }catch{
		    enc=System.Text.Encoding.Default;
	    }
	    // This overload always closes the stream.
	    return LoadFromStream(fstr, true, enc);
	}

	public void LoadFromStrings(string[] str) {
	    int ln = str.Length;
	    // Clear makes buf1 active with capacity 50, so the old content is replaced, not appended.
	    // Inputs of 50 or more strings get arrays of ln+icr_buf and ln+icr_buf2 slots first: 80
	    // strings give 130 and 180.
	    Clear();
	    if(ln >= maxline1) {
		buf1 = new string[ln + icr_buf];
		buf2 = new string[ln + icr_buf2];
		maxline1 = ln + icr_buf;
		maxline2 = ln + icr_buf2;
	    }
	    curmax = ln;
	    str.CopyTo(buf1,0);
	}

	// функция выводит массив на консоль
	public void Print() {
	    if(_main) {
		for(int i=0;i<curmax;i++)
		    System.Console.WriteLine(buf1[i]);
	    }else {
		for(int i=0;i<curmax;i++)
		    System.Console.WriteLine(buf2[i]);
	    }
	}
	// так же выводит на консоль и с номером строки
	public void Print(bool shownum) {
	    if(!shownum) {
		Print();
		return;
	    }
	    if(_main) {
		for(int i=0;i<curmax;i++)
		    System.Console.WriteLine(i+" "+buf1[i]);
	    }else {
		for(int i=0;i<curmax;i++)
		    System.Console.WriteLine(i+" "+buf2[i]);
	    }
	}
	private string AppendFileName(string FileName) {
	    string f = this._CurPath + FileName;
		// Returns the first path that exists, preferring the assembly directory, or an empty
		// string.
		return System.IO.File.Exists(f) ? f : System.IO.File.Exists(FileName) ? FileName : "";
	}
	// получить строку с номером nomer
	public string this[int nomer] {
	    get {
		// Bounds are checked against the active capacity, not Length, so indexes between Length
		// and the capacity read or write spare slots without changing Length, and such reads can
		// give null. Out-of-range reads return an empty string and out-of-range writes are
		// ignored.
		if(nomer > -1)
		    if((nomer < maxline1 && _main) || (nomer < maxline2 && !_main)) {
			if(_main)
			    return buf1[nomer];
			else
			    return buf2[nomer];
		    }
	        return "";
	    }
	    set {
		if(nomer > -1)
		    if((nomer < maxline1 && _main) || (nomer < maxline2 && !_main)) {
			if(_main)
			    buf1[nomer] = value;
			else
			    buf2[nomer] = value;
		    }
	    }
	}
	// свойство получения количества элементов
	public int Length {
	    get { return curmax; }
	}

	public string GetLast() {
	    // On an empty list this indexes -1 and throws IndexOutOfRangeException.
	    return _main ? buf1[curmax-1] : buf2[curmax-1];
	}
	public TErrorValue GetLastError {
	    get { return rer; }
	}
	public string[] ToStrings {
	    // Returns the active array itself, whose length is its capacity: only the first Length
	    // entries are lines, and writes into it change the list.
	    get { return _main ? buf1 : buf2; }
	}
	public void Destroy() {
	    // Only the arrays are emptied; the count and the capacities keep their values.
	    buf1 = new string[0];
	    buf2 = new string[0];
	}
    }
}
