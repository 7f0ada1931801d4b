using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace DravoTix
{
	/// <summary>
	/// Класс для работы с плагинами
	/// </summary>
	public class PluginsManager : IDisposable, IEnumerable, IEnumerator
	{
		/// <summary>
		/// Инициализация нового экземпляра класса PluginsManager
		/// </summary>
		/// <param name="Path">Директория для загрузки плагинов</param>
		/// <param name="Searhstr">Маска загружаемых плагинов</param>
		/// <param name="pluginType">Тип загружаемого плагина</param>
		public PluginsManager(string Path, string SearhStr, Type pluginType)
		{
			// Path and SearhStr are stored unchecked; LoadAll needs a non-null folder and mask,
			// and the mask replaces the "*.dll" default set on the field.
			this.path = Path;
			this.searhstr = SearhStr;
			this.plType = pluginType;
		}

		/// <summary>
		/// Загрузить плагин
		/// </summary>
		/// <param name="Filename">Имя файла</param>
		public void Load(string Filename)
		{
			try
			{
				Assembly asm = Assembly.LoadFrom(Filename);
				// The settings file sits beside the library: the last three characters of the file
				// name are replaced, so "a.dll" becomes "a.config". A name shorter than three
				// characters throws and lands in the outer catch.
				using (TInifile i = new TInifile(Filename.Remove(Filename.Length - 3, 3) + "config"))
				{
					Type[] t = asm.GetTypes();// Получаем список классов внутри библиотеки
					Object obj = null;
					RPlugin pl;
					foreach (Type x in t)
					{
						if (x.IsClass)
						{
							try
							{
								// Only classes whose direct base type is exactly plType are taken;
								// a class deriving from it through an intermediate class, or
								// implementing it as an interface, is skipped.
								if (x.BaseType != plType) continue;
								// A class that cannot be created (no parameterless constructor,
								// throwing constructor) is silently skipped by the inner catch,
								// and the other classes of the library are still tried.
								obj = asm.CreateInstance(x.FullName);// Создаём экземпляр найденного класса
								pl = new RPlugin();
								pl.FullFileName = Filename;
								pl.FileName = Path.GetFileName(Filename);
								pl.PluginName = x.Name;
								pl.PluginVersion = asm.GetName().Version;
								pl.Plugin = obj;
								// A plugin seen for the first time is disabled for this run while
								// "Enable" is written as true, so it starts enabled only from the
								// next load onward.
								if (!i.IdentExists(pl.PluginName, "Enable"))
								{
									pl.Enable = false;
									i.WriteBool(x.Name, "Enable", true);
									Console.WriteLine(i.IdentExists(x.Name, "Enable"));
								}
								else pl.Enable = i.ReadBool(x.Name, "Enable", true);
								// Nothing prevents duplicates: loading the same file twice adds
								// its plugins again, and IndexOf then finds only the first.
								this.Plugins.Add(pl);
							}
							catch { }
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure loading the assembly or opening the settings file is only written to
				// the console; the caller gets no error.
				Console.WriteLine("#Error! " + e.Message);
			}
		}

		/// <summary>
		/// Выгрузить плагин
		/// </summary>
		/// <param name="Имя плагина, имя файла или полное имя файла">Имя плагина, имя файла или полное имя файла</param>
		/// <returns>Истина, если плагин выгружен</returns>
		public bool UnLoad(string value)
		{
			// Removing from the list drops the entry only; the assembly stays loaded in the
			// application domain.
			int pos = IndexOf(value);
			if (pos > -1)
			{
				Plugins.RemoveAt(pos);
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Выгрузить плагин
		/// </summary>
		/// <param name="Порядковый номер плагина">Порядковый номер плагина</param>
		/// <returns>Истина, если плагин выгружен</returns>
		public bool UnLoad(int index)
		{
			if ((index < 0) || (index >= Plugins.Count)) return false;
			else
			{
				Plugins.RemoveAt(index);
				return true;
			}
		}

		/// <summary>
		/// Загрузить все плагины по условию
		/// </summary>
		public void LoadAll()
		{
			DirectoryInfo dir = new DirectoryInfo(path);
			if (!dir.Exists)
			{
				// A missing folder is created and the method returns, since a fresh folder holds
				// no plugins.
				dir.Create();
				return;
			}
			FileInfo[] files = dir.GetFiles(this.searhstr);
			for (int i = 0; i < files.Length; i++) Load(files[i].FullName);
		}

		/// <summary>
		/// Выгрузить все плагины
		/// </summary>
		public void UnLoadAll()
		{
			Plugins.Clear();
		}

		/// <summary>
		/// Получить количество загруженных плагинов
		/// </summary>
		public int Length { get { return Plugins.Count; } }

		/// <summary>
		/// Имя плагина, имя файла или полное имя файла
		/// </summary>
		public int IndexOf(string value)
		{
			int ii = 0;
			foreach (RPlugin p in Plugins)
			{
				// Matching is case-sensitive and takes the first entry whose plugin name, file
				// name or full path equals value.
				if ((p.PluginName == value) || (p.FileName == value) || (p.FullFileName == value)) return ii;
				++ii;
			}
			return -1;
		}

		/// <summary>
		/// Получить плагин по его номеру
		/// </summary>
		public RPlugin this[int index]
		{
			get
			{
				if ((index < 0) || (index >= Plugins.Count)) return null;
				else return ((RPlugin)Plugins[index]);
			}
		}

		/// <summary>
		/// Получить плагин (имя плагина, имя файла или полное имя файла)
		/// </summary>
		public RPlugin this[string value]
		{
			get
			{
				int pos = IndexOf(value);
				if (pos > -1) return ((RPlugin)Plugins[pos]);
				else return null;
			}
		}

		/// <summary>
		/// Получить все плагины
		/// </summary>
		public RPlugin[] GetAllPlugins()
		{
			return ((RPlugin[])Plugins.ToArray(typeof(RPlugin)));
		}

		#region IEnumerable Members

		/// <summary>
		/// A loop gets the list's own enumerator, since foreach disposes an enumerator that is
		/// IDisposable, and disposing the manager unloads every plugin.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.Plugins.GetEnumerator();
		}

		#endregion

		private string path;
		private Type plType;
		/// <summary>
		/// The synchronized wrapper makes single list calls thread-safe, but IndexOf followed by
		/// RemoveAt is not atomic.
		/// </summary>
		private ArrayList Plugins = ArrayList.Synchronized(new ArrayList());
		private string searhstr = "*.dll";
		private int cur_index = -1;

		private PluginsManager()
		{ }

		#region IEnumerator Members

		public void Reset()
		{
			this.cur_index = -1;
		}

		public bool MoveNext()
		{
			if ((this.cur_index + 1) < this.Plugins.Count)
			{
				this.cur_index++;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Current throws before the first MoveNext or after Reset, since the index is then -1.
		/// </summary>
		public object Current { get { return this.Plugins[this.cur_index]; } }

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.UnLoadAll();
		}

		~PluginsManager()
		{
			// Dispose only clears the list, so the finalizer touches no native resource.
			this.Dispose();
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Класс-запись описывающий плагин
		/// </summary>
		public class RPlugin
		{
			public string FileName;//Имя файла плагина
			public string FullFileName;//Полное имя файла плагина
			public string PluginName;//Имя плагина
			public Version PluginVersion;//Версия плагина
			public Object Plugin;//Экземпляр плагина
			public bool Enable;

			public override string ToString()
			{
				return this.FileName + " - " + this.PluginName + " v." + this.PluginVersion;
			}
		}
	}
}
