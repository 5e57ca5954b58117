using System;
using System.Collections.Specialized;
using System.Xml;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace BriteDex.Protection {

	/// <summary>
	/// Класс, представляющий лицензию.  
	/// </summary>
	public class License {

		/// <summary> Данные, описывающие структуру, содержащую информацию об установке процессора и аппаратной архитектуре компьютера.</summary>
		[StructLayout(LayoutKind.Sequential)]
		private class SYSTEM_INFO {
			/// <summary> Архитектура аппаратной части компьютера. </summary>
			public ushort	wProcessorArchitecture; 
			/// <summary> Зарезервировано </summary>
			public ushort	wReserved;
			/// <summary> Размер страницы и гранулированность защиты страницы и распределения виртуальной памяти.</summary>
			public uint		dwPageSize; 
			/// <summary> Минимальный адрес для приложения. </summary>
			public uint		lpMinimumApplicationAddress; 
			/// <summary> Максимальный адрес для приложения. </summary>
			public uint		lpMaximumApplicationAddress; 
			/// <summary> Маска процессоров, сконфигурированных для использования в текущем процессе.</summary>
			public uint		dwActiveProcessorMask; 
			/// <summary> Количество процессоров системы.</summary>
			public uint		dwNumberOfProcessors; 
			/// <summary> Тип процессора системы.</summary>
			public uint		dwProcessorType; 
			/// <summary> Гранулированность операции начального адреса для виртуального выделения памяти.</summary>
			public uint		dwAllocationGranularity; 
			/// <summary> Системный уровень процессора.</summary>
			public ushort	wProcessorLevel; 
			/// <summary> Системная ревизия процессора.</summary>
			public ushort	wProcessorRevision; 
		} 

		/// <summary> Получает информацию об текущей системе.</summary>
		[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void GetSystemInfo ([MarshalAs(UnmanagedType.LPStruct)]SYSTEM_INFO Info); 

		/// <summary> Проверяет поддержку процессором определённых инструкций.</summary>
		[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern bool IsProcessorFeaturePresent (uint ProcessorFeature); 

		/// <summary> Получает информацию о заданной файловой системе и томе.</summary>
		[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
		private static extern bool GetVolumeInformation([MarshalAs(UnmanagedType.LPTStr)] string lpRootPathName, [MarshalAs(UnmanagedType.LPTStr)] string lpVolumeNameBuffer, uint nVolumeNameSize, IntPtr lpVolumeSerialNumber, IntPtr lpMaximumComponentLength, IntPtr lpFileSystemFlags, [MarshalAs(UnmanagedType.LPTStr)] string lpFileSystemNameBuffer, uint nFileSystemNameSize);

		/// <summary>Сигнализирует о том, что только для чтения для экземпляров класса "License".</summary>
		private readonly bool	IsReadOnly;

		/// <summary>Коллекция записей (словарь), в которой хранятся ограничения.</summary>
		private StringDictionary	Limitation;

		/// <summary>LicensedType.</summary>
		private string				LicensedTypeValue;

		/// <summary>Manufacturer.</summary>
		private string				ManufacturerValue;

		/// <summary>Owner.</summary>
		private string				OwnerValue;

		/// <summary>CID.</summary>
		private string				CIDValue;

		/// <summary>LID.</summary>
		private string				LIDValue;

		/// <summary>Grant.</summary>
		private DateTime			GrantValue;

		/// <summary>Expiration.</summary>
		private DateTime			ExpirationValue;

		/// <summary>Termless.</summary>
		private bool				IsTermless;

		/// <summary>Генератор случайных чисел.</summary>
		private static RNGCryptoServiceProvider	GuidGen;

		/// <summary>
		/// Статический конструктор, выполняющий инициализацию
		/// статических членов класса.
		/// </summary>
		static License () {
			GuidGen = new RNGCryptoServiceProvider();
		} 

		/// <summary> 
		/// Конструктор, использующийся для создания новой лицензии. 
		/// По умолчанию все поля лицензии - пустые, значение CID лицензии равно Any, дата выдачи и дата окончания 
		/// действия лицензии - текущие, лицензия действительна неограниченное время.
		/// </summary> 
		public License () {
			IsReadOnly = false;
			ManufacturerValue = "";
			LicensedTypeValue = "";
			Limitation = new StringDictionary();
			GrantValue = DateTime.UtcNow;
			IsTermless = true;
			ExpirationValue = GrantValue;
			OwnerValue = "";
			CIDValue = "Any";
			byte[] Temp = new byte[16];
			GuidGen.GetBytes(Temp);
			LIDValue = BitConverter.ToString(Temp);
		} 

		/// <summary>
		/// Конструктор, использующийся для создания адекватной копии, хранящейся в xml-документе лицензии.
		/// </summary>
		/// <param name="Reader">Xml-документ, с которым осуществляется работа. </param>
		/// <param name="ReadOnly">Лицензия создаётся только для чтения, если флаг задан. </param>
		public License (XmlReader Reader, bool ReadOnly) {
			try {
				Limitation = new StringDictionary();
				IsReadOnly = ReadOnly;
				// читаем элементы xml-документа, пока не найдём --Licence--
				do {} while (Reader.Read() && Reader.NodeType != XmlNodeType.Element);
				if (Reader.Name != "License") throw new Exception();
				// взять значения атрибутов и обработать их
				LicensedTypeValue = Reader.GetAttribute ("Name");
				ManufacturerValue = Reader.GetAttribute ("Manufacturer");
				OwnerValue = Reader.GetAttribute ("Owner");
				CIDValue = Reader.GetAttribute ("CID");
				LIDValue = Reader.GetAttribute ("LID");
				GrantValue = DateTime.Parse(Reader.GetAttribute ("Grant"));
				string Temp = Reader.GetAttribute ("Expiration");
				IsTermless = Temp == "None";
				if (IsTermless) ExpirationValue = GrantValue; else ExpirationValue = DateTime.Parse(Temp);
				// узлы внутри --Licence-- могут быть, только если тэг не самозакрывающийся
				if (!Reader.IsEmptyElement) 
					// сохранять в коллекции до тех пор, пока не встретится закрывающий тег
					while (Reader.Read() && (Reader.NodeType != XmlNodeType.EndElement || Reader.Name != "License")) {
						// если встретились лимиты
						if (Reader.NodeType == XmlNodeType.Element) {
							if (Reader.Name != "Limitation") throw new Exception();
							Limitation.Add (Reader.GetAttribute("Name"), Reader.GetAttribute("Value"));
						} 
					}
			} catch {
				// установить значения атрибутов по умолчанию
				ManufacturerValue = "";
				LicensedTypeValue = "";
				Limitation = new StringDictionary();
				GrantValue = DateTime.UtcNow;
				IsTermless = true;
				ExpirationValue = GrantValue;
				OwnerValue = "";
				CIDValue = "";
				byte[] Temp = new byte[16];
				GuidGen.GetBytes(Temp);
				LIDValue = BitConverter.ToString(Temp);
			}
		} 

		/// <summary> Сохраняет экземпляр текущей лицензии в XML-узел. </summary>
		/// <param name="Writer">XML-поток вывода. </param>
		public void Save (XmlWriter Writer) {
			// добавить элементы и задать атрибуты
			Writer.WriteStartElement ("License");
			Writer.WriteAttributeString ("Name", LicensedTypeValue);
			Writer.WriteAttributeString ("Manufacturer", ManufacturerValue);
			Writer.WriteAttributeString ("Owner", OwnerValue);
			Writer.WriteAttributeString ("CID", CIDValue);
			Writer.WriteAttributeString ("LID", LIDValue);
			Writer.WriteAttributeString ("Grant", GrantValue.ToString());
			if (IsTermless) Writer.WriteAttributeString ("Expiration", "None"); else Writer.WriteAttributeString ("Expiration", ExpirationValue.ToString());
			// сохранять лимиты для схемы
			foreach (string Temp in Limitation.Keys) {
				Writer.WriteStartElement ("Limitation");
				Writer.WriteAttributeString ("Name", Temp);
				Writer.WriteAttributeString ("Value", Limitation[Temp]);
				Writer.WriteEndElement();
			}
			Writer.WriteEndElement();
		} 

		/// <summary>Очищает ограничения, устанавливает для ограничений значение по умолчанию (не задано).
		/// </summary>
		public void ClearLimits () {
			if (!IsReadOnly) Limitation.Clear();
		} 

		/// <summary>Проверяет значения свойств независимо от схемы лицензии.
		/// Не проверяется CID, если в лицензии он установлен в Any.</summary>
		/// <returns> Результат проверки - лицензия корректна или нет. </returns>
		public bool Validate () {
			try {
				DateTime Today = DateTime.UtcNow;
				// если дата выдачи лицензии больше текущей, то лицензия некорректна
				if (Grant.Ticks > Today.Ticks) return false;
				// если сейчас уже позже даты окончания действия лицензии и срок её действия ограничен, то лицензия некорректна
				if (Today > Expiration && !Termless) return false;
				// если CID в разных регистрах, приведём к одному и сравним
				return (ComputeCID() == CIDValue.ToLower() || CIDValue.ToLower () == "any");
			} catch {
				return false;
			}
		} 

		/// <summary>Вычисляет идентификатор данной машины на основе кода продукта Windows,
		/// сведений о процессоре и системном томе, полученных api-функциями.
		/// Результат уникален в пределах Windows-инсталляции.</summary>
		/// <returns>Строка, которая является уникальной для данной машины, или пустая строка при ошибке.</returns>
		public string ComputeCID () {
			try {
				RegistryKey Temp = Registry.LocalMachine.OpenSubKey ("Software\\Microsoft\\Windows\\CurrentVersion");
				string MSID = (string)Temp.GetValue ("ProductId");
				byte[] SID = Encoding.UTF8.GetBytes(MSID);
				SYSTEM_INFO Info = new SYSTEM_INFO();
				GetSystemInfo (Info);
				byte[] PInfo = new byte[12];
				BitConverter.GetBytes(Info.wProcessorArchitecture).CopyTo (PInfo, 0);
				BitConverter.GetBytes (Info.wProcessorLevel).CopyTo (PInfo, 2);
				BitConverter.GetBytes (Info.wProcessorRevision).CopyTo (PInfo, 3);
				if (IsProcessorFeaturePresent(0)) PInfo[6] |= 0x01;
				if (IsProcessorFeaturePresent(1)) PInfo[6] |= 0x02;
				if (IsProcessorFeaturePresent(2)) PInfo[6] |= 0x04;
				if (IsProcessorFeaturePresent(3)) PInfo[6] |= 0x08;
				if (IsProcessorFeaturePresent(4)) PInfo[6] |= 0x10;
				if (IsProcessorFeaturePresent(5)) PInfo[6] |= 0x20;
				if (IsProcessorFeaturePresent(6)) PInfo[6] |= 0x40;
				if (IsProcessorFeaturePresent(7)) PInfo[6] |= 0x80;
				if (IsProcessorFeaturePresent(8)) PInfo[7] |= 0x01;
				if (IsProcessorFeaturePresent(9)) PInfo[7] |= 0x02;
				if (IsProcessorFeaturePresent(10)) PInfo[7] |= 0x04;
				BitConverter.GetBytes(Info.dwProcessorType).CopyTo (PInfo, 8);
				string SysRoot = Environment.SystemDirectory;
				string Root = Path.GetPathRoot(SysRoot);
				string VolumeNameBuffer = new string(' ', 255);
				string FileSystemBuffer = new string(' ', 255);
				IntPtr Registers = Marshal.AllocHGlobal (12); 
				GetVolumeInformation (Root, VolumeNameBuffer, 255, Registers, new IntPtr(Registers.ToInt32() + 4), new IntPtr(Registers.ToInt32() + 8), FileSystemBuffer, 255);
				int Serial = Marshal.ReadInt32 (Registers);
				string SSID = Convert.ToString(Serial, 16);
				Marshal.FreeHGlobal (Registers);
				byte[] VN = Encoding.UTF8.GetBytes(FileSystemBuffer);
				byte[] VC = Encoding.UTF8.GetBytes(SSID); 
				byte[] SD = Encoding.UTF8.GetBytes(SysRoot);
				byte[] HInfo = new byte[VN.Length + VC.Length + SD.Length];
				VN.CopyTo(HInfo, 0);
				VC.CopyTo(HInfo, VN.Length);
				SD.CopyTo(HInfo, VN.Length + VC.Length);
				byte[] Seq = new byte[SID.Length + PInfo.Length + HInfo.Length];
				SID.CopyTo(Seq, 0);
				PInfo.CopyTo(Seq, SID.Length);
				HInfo.CopyTo(Seq, SID.Length + PInfo.Length);
				SHA1Managed Crypt = new SHA1Managed();
				Crypt.Initialize();
				byte[] Sum = Crypt.ComputeHash(Seq);
				return BitConverter.ToString(Sum).ToLower();
			} catch {
				return "";
			}
		} 


		/// <value>Возвращает true, если лицензия доступна только для чтения.</value>
		public bool ReadOnly {
			get {return IsReadOnly;}
		} 

		/// <value>Возвращает или устанавливает тип лицензированной библиотеки, содержащей цифровую сигнатуру.</value>
		public string LicensedType {
			get {return LicensedTypeValue;}
			set {if (!IsReadOnly) LicensedTypeValue = value;}
		} 

		/// <value>Возвращает или изменяет наименование официального размещения лицензиата, содержащего цифровую сигнатуру.</value>
		public string Manufacturer {
			get {return ManufacturerValue;}
			set {if (!IsReadOnly) ManufacturerValue = value;}
		} 

		/// <value>Возвращает или изменяет владельца лицензии, содержащего цифровую сигнатуру.</value>
		public string Owner {
			get {return OwnerValue;}
			set {if (!IsReadOnly) OwnerValue = value;}
		} 

		/// <value>Возвращает или изменяет cheap ID компьютера (системы), содержащее цифровую сигнатуру.</value>
		public string CID {
			get {return CIDValue;}
			set {if (!IsReadOnly) CIDValue = value;}
		} 

		/// <value>Возвращает или изменяет licence ID licence, содержащее цифровую сигнатуру.</value>
		public string Serial {
			get {return LIDValue;}
			set {if (!IsReadOnly) LIDValue = value;}
		} 

		/// <value>Возвращает или изменяет дату выдачи лицензии, содержащего цифровую сигнатуру.</value>
		public DateTime Grant {
			get {return GrantValue;}
			set {if (!IsReadOnly) GrantValue = value;}
		} 

		/// <value>Возвращает или изменяет дату окончания лицензии, содержащего цифровую сигнатуру.</value>
		public DateTime Expiration {
			get {return ExpirationValue;}
			set {if (!IsReadOnly) ExpirationValue = value;}
		} 

		/// <value>Возвращает или задает значение, показывающее ограничен ли срок действия лицензии.</value>
		public bool Termless {
			get {return IsTermless;}
			set {if (!IsReadOnly) IsTermless = value;}
		} 

		/// <value>Возвращает или задает свойства ограничения доступа
		/// для контролируемой версии библиотеки.</value>
		/// <param name="Limit">Ограничение, которое требует возвращения. </param>
		/// <returns> Значение ограничения или null, если ограничение не определено.</returns>
		/// <remarks>Не зависимо от того, объявлено ли ограничение в лицензии, 
		/// оно доступно для просмотра или изменения.</remarks>
		public string this[string Limit] {
			get {return Limitation[Limit];}
			set {if (!IsReadOnly) Limitation[Limit] = value;}
		} 

		/// <value>Возвращает список имен ограничений, определенных в лицензии. </value>
		/// <returns> Набор имен ограничений</returns>
		/// <remarks>Данное свойство определено для того, чтобы 
		/// иметь возможность перечислить все имеющиеся в лицензии ограничения. </remarks>
		public System.Collections.ICollection Limits {
			get {return Limitation.Keys;}
		}

	}

}
