/*
 * Rewrites Latin text through a fixed lookup table: Ru walks the input, joining some two-letter
 * sequences into one key, RuChar maps each key, and conv turns the table's byte pairs into a
 * string through one encoding chosen by the static constructor. Keys match by exact case, and
 * anything not in the table is copied unchanged.
 */
using System;

namespace DravoTix.Text
{
    public class TLang
    {
	/// <summary>
	/// Chosen once for all calls: windows-1251 when the runtime can supply it, else the platform
	/// default.
	/// </summary>
	private static System.Text.Encoding enc;
	/// <summary>
	/// The private constructor keeps the class from being instantiated; every member is static.
	/// </summary>
	private TLang() {}
	static TLang(){
            try{
		enc=System.Text.Encoding.GetEncoding("windows-1251");
	    }catch{
		enc=System.Text.Encoding.Default;
	    }
	}
	/// <summary>
	/// Преобразовать латинскую строку в русскую
	/// </summary>
	/// <param name="text">Латинская строка</param>
	/// <returns>Строка на Русском</returns>
	public static string Ru(string text) {
	    string r="";
	    char ch;
            int m=0;
	    // m advances one character per pass, and one more when a pair is consumed.
	    while(m<text.Length){
                ch=text[m];
		char ch2;
		char x=ch;
		ch=Char.ToLower(ch);
		    // Only y, c, w and u can start a pair: y with any following character, c with h, u
		    // with i and w with j, all case-insensitive. Example: "chas" looks up "ch" once, then
		    // "a" and "s".
		    if(ch == 'y' || ch == 'c' || ch == 'w' || ch == 'u'){
			if (m+1 < text.Length) {
			    ch2 = text[m+1];
			    char x2=ch2;
			    ch2 = Char.ToLower(ch2);
			    // A y pair is looked up even when the table has no such key, and RuChar then
			    // returns both characters unchanged, so "yb" stays "yb".
			    if (ch == 'y' || (ch == 'c' && ch2 == 'h') || (ch == 'u' && ch2 == 'i') || (ch == 'w' && ch2 == 'j')){
				string pair = x.ToString() + x2.ToString();
				// A capitalised pair such as "Ch" is looked up as "CH" when that is in the table.
				if (Char.IsUpper(x) && RuChar(pair.ToUpper()) != pair.ToUpper()) pair = pair.ToUpper();
				r += RuChar(pair);
			       	m++;
			    }else
				r += RuChar(x.ToString());
			}else
			    r += RuChar(x.ToString());
		    }else
			r += RuChar(x.ToString());
		
		m++;
	    }
	    return r;
	}
	/// <summary>
	/// Case-sensitive lookup of a single letter or pair; an unknown key, including a mixed-case
	/// pair such as "cH", is returned as given.
	/// </summary>
	public static string RuChar(string ch){
            switch(ch){
		case "A": return conv(new byte[]{16,4});
		case "B": return conv(new byte[]{17,4});
		case "V": return conv(new byte[]{18,4});
		case "G": return conv(new byte[]{19,4});
		case "D": return conv(new byte[]{20,4});
		case "E": return conv(new byte[]{21,4});
		case "YO": return conv(new byte[]{1,4});
		case "J": return conv(new byte[]{22,4});
		case "Z": return conv(new byte[]{23,4});
		case "I": return conv(new byte[]{24,4});
		case "YI": return conv(new byte[]{25,4});
		case "K": return conv(new byte[]{26,4});
		case "L": return conv(new byte[]{27,4});
		case "M": return conv(new byte[]{28,4});
		case "N": return conv(new byte[]{29,4});
		case "O": return conv(new byte[]{30,4});
		case "P": return conv(new byte[]{31,4});
		case "R": return conv(new byte[]{32,4});
		case "S": return conv(new byte[]{33,4});
		case "T": return conv(new byte[]{34,4});
		case "U": return conv(new byte[]{35,4});
		case "F": return conv(new byte[]{36,4});
		case "X": return conv(new byte[]{37,4});
		case "C": return conv(new byte[]{38,4});
		case "CH": return conv(new byte[]{39,4});
		case "W": return conv(new byte[]{40,4});
		case "WJ": return conv(new byte[]{41,4});
		case "YT": return conv(new byte[]{42,4});
		case "UI": return conv(new byte[]{43,4});
		case "YM": return conv(new byte[]{44,4});
		case "YE": return conv(new byte[]{45,4});
		case "YU": return conv(new byte[]{46,4});
		case "YA": return conv(new byte[]{47,4});

		case "a": return conv(new byte[]{48,4});
		case "b": return conv(new byte[]{49,4});
		case "v": return conv(new byte[]{50,4});
		case "g": return conv(new byte[]{51,4});
		case "d": return conv(new byte[]{52,4});
		case "e": return conv(new byte[]{53,4});
		case "yo": return conv(new byte[]{81,4});
		case "j": return conv(new byte[]{54,4});
		case "z": return conv(new byte[]{55,4});
		case "i": return conv(new byte[]{56,4});
		case "yi": return conv(new byte[]{57,4});
		case "k": return conv(new byte[]{58,4});
		case "l": return conv(new byte[]{59,4});
		case "m": return conv(new byte[]{60,4});
		case "n": return conv(new byte[]{61,4});
		case "o": return conv(new byte[]{62,4});
		case "p": return conv(new byte[]{63,4});
		case "r": return conv(new byte[]{64,4});
		case "s": return conv(new byte[]{65,4});
		case "t": return conv(new byte[]{66,4});
		case "u": return conv(new byte[]{67,4});
		case "f": return conv(new byte[]{68,4});
		case "x": return conv(new byte[]{69,4});
		case "c": return conv(new byte[]{70,4});
		case "ch": return conv(new byte[]{71,4});
		case "w": return conv(new byte[]{72,4});
		case "wj": return conv(new byte[]{73,4});
		case "yt": return conv(new byte[]{74,4});
		case "ui": return conv(new byte[]{75,4});
		case "ym": return conv(new byte[]{76,4});
		case "ye": return conv(new byte[]{77,4});
		case "yu": return conv(new byte[]{78,4});
		case "ya": return conv(new byte[]{79,4});
	    }

	    return ch;
	}
	/// <summary>
	/// Преобразовать Unicode в CP-1251
	/// </summary>
	/// <param name="bc">unicode-код</param>
	/// <returns>Символ cp-1251</returns>
	private static string conv(byte[] bc){
	    // The two bytes are read as one UTF-16 little-endian code unit, converted to enc and
	    // decoded back, so a character enc cannot represent comes back as that encoding's fallback
	    // output.
	    byte[] bout=System.Text.Encoding.Convert(System.Text.Encoding.Unicode,enc,bc);
	    return enc.GetString(bout,0,bout.Length);
	}
    }
}
