using System;
using System.Collections;
using System.Xml;
using System.Security.Cryptography;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace BriteDex.Protection {

	/// <summary>Класс, для работы с коллекцией лицензий. Обеспечивает создание, подпись, сохранение и загрузку лицензий.</summary> 
	public class LicenseCollection {
		/// <summary>Коллекция записей, содержащая лицензии.</summary>
		private Hashtable Licenses;
		/// <summary>Сигнализирует о том, что только для чтения для экземпляров класса "License".</summary>
		private readonly bool IsReadOnly;

		/// <summary> Создает новую коллекцию. </summary>
		public LicenseCollection () {
			Licenses = new Hashtable();
			IsReadOnly = false;
		} 

		/// <summary>Создает новую коллекцию лицензий из xml-спецификации.</summary>
		/// <param name="Reader">Xml-спецификация лицензий: в случае неверной подписи -
		/// пустая коллекция.</param>
		/// <param name="Algorithm">Алгоритм для проверки подписи. </param>
		/// <param name="IsReadOnly">Значение, показывающее, является ли коллекция лицензий в режиме только для чтения.
		/// </param>
		/// <remarks>При создании копии коллекции смотреть схему лицензии, которая должна обслуживаться данной.
		/// Если же лицензия не удовлетворяет схеме, то она будет исключена из списка всех лиценз.</remarks>
		public LicenseCollection(XmlReader Reader, DSA Algorithm, bool IsReadOnly) {
			// для сохранения форматов, всегда использовать значения, не зависящие от культуры - даты и время
			CultureInfo PreviousCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			Licenses = new Hashtable();
			this.IsReadOnly = IsReadOnly;
			// читаем элементы xml-документа пока не встретим заголовок Licenses
			try {do {} while (Reader.Read() && Reader.NodeType != XmlNodeType.Element);}
			// конфликт может возникнуть при изменении среды Windows, это нежелательный результат.
			catch{Thread.CurrentThread.CurrentCulture = PreviousCulture; return;}
			// если список начинается не с тэга Licenses, то отменяем открытие списка
			if (Reader.Name != "Licenses") {Thread.CurrentThread.CurrentCulture = PreviousCulture; return;}
			// формируем таблицу
			bool Enter; byte[] Signature;
			// считываем подпись 
			string Sign = Reader.GetAttribute("Signature");
			int SignLength = Sign.Split('-').Length;
			Signature = new byte[SignLength];
			for (int j = 0; j < SignLength; j++) Signature[j] = Convert.ToByte(Sign.Split('-')[j], 16);
			// считываем содержимое xml-документа и 
			// валидируем с помощью цифровой сигнатуры
			string VString = Reader.ReadInnerXml();
			SHA1Managed Verif = new SHA1Managed();
			Verif.Initialize();
			byte[] VeriFact = Verif.ComputeHash(Encoding.UTF8.GetBytes(VString));
			// если подпись верна - выбираем подписанную часть, разбираем уже сами лицензии
			if (Algorithm.VerifySignature(VeriFact, Signature)) {
				// строка для записи определений лицензий
				VString = "<Licences>" + VString + "</Licences>";
				// разберём подписанную часть на отдельные лицензии
				StringReader Loader = new StringReader(VString);
				XmlReader XmlLicences = new XmlTextReader(Loader);
				// переходим на тэг - лицензии
				XmlLicences.Read();
				while (!XmlLicences.EOF && (XmlLicences.NodeType != XmlNodeType.EndElement || XmlLicences.Name != "Licences")) {
					License Temp = new License(XmlLicences, IsReadOnly);
					if (Temp.LicensedType != "") Licenses.Add(Temp.LicensedType, Temp);
					for (Enter = true; (XmlLicences.NodeType != XmlNodeType.Element) && (XmlLicences.NodeType != XmlNodeType.EndElement) && (Enter == true); Enter = XmlLicences.Read()) {}
				}
			}
			Thread.CurrentThread.CurrentCulture = PreviousCulture;
		} 

		#region Коллекция

		/// <value>Возвращает лицензию для указанного типа лицензии.</value>
		/// <param name="LicensedType">Тип библиотеки, для которой возвращается лицензия.</param>
		/// <returns>Лицензия для указанного типа лицензии.</returns>
		public License this [string LicensedType] {
			get {return (License)Licenses[LicensedType];}
			set {if (!IsReadOnly) Licenses[LicensedType] = value;}
		} 

		/// <summary>Удаляет из списка лицензию.</summary>
		/// <param name="TypeName">Тип библиотеки, лицензия для которой удаляется из коллекции.
		/// </param>
		public void Remove (string TypeName) {
			if (!IsReadOnly) Licenses.Remove (TypeName);
		} 

		/// <value>Возвращает все типы лицензий, определённых в коллекции.</value>
		public ICollection Types {
			get {return Licenses.Keys;}
		} 
		#endregion

		/// <value>Проверяет коллекцию только для чтения.</value>
		public bool ReadOnly {
			get {return IsReadOnly;}
		} 

		/// <summary>Сохраняет в xml-листинг подписанную коллекцию.</summary>
		/// <param name="Algorithm">Алгоритм для подписывания лицензий.</param>
		public string Save (DSA Algorithm) {
			// для сохранения форматов, всегда использовать значения, не зависящие от культуры - даты и время
			CultureInfo PreviousCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			MemoryStream Buffer = new MemoryStream(4096); // данные для подписи
			MemoryStream Lics = new MemoryStream(4096); // результирующее значение
			XmlWriter ResultWriter = new XmlTextWriter(Lics, Encoding.UTF8); // назначается xml-документ
			ResultWriter.WriteStartDocument();
			ResultWriter.WriteStartElement ("Licenses");
			XmlWriter XmlSign = new XmlTextWriter(Buffer, Encoding.UTF8);// назначается xml-документ
			XmlSign.WriteStartDocument();
			XmlSign.WriteStartElement ("Licenses");
			// идём по всем объектам и записываем для подписывания лицензии
			foreach (License Element in Licenses.Values) Element.Save(XmlSign);
			// закрываем xml-документы
			XmlSign.WriteEndElement(); XmlSign.WriteEndDocument(); XmlSign.Flush();
			// создаём экземпляр xml-документа 
			XmlDocument Document = new XmlDocument();
			Buffer.Seek(0, SeekOrigin.Begin);
			// подгрузка данных из xml-документа
			Document.Load (Buffer);
			// InnerXml позволяет получить всё содержимое документа
			// кроме корневого узла
			string Signer = Document.DocumentElement.InnerXml;
			// применяем приём для проверки и подписи, чтобы проверить корректность лицензий лишь по части их, не тэгу
			// <Document></Document>
			SHA1Managed ГA = new SHA1Managed();
			ГA.Initialize();
			byte[] VerifA = ГA.ComputeHash(Encoding.UTF8.GetBytes(Signer));
			// создём подпись
			byte[] UltSign = Algorithm.CreateSignature(VerifA);
			XmlSign.Close();
			// сохраняем в схему
			ResultWriter.WriteAttributeString("Signature", BitConverter.ToString(UltSign));
			// сохраняем лицензии, основная задача - предохранить от повторного сохранения схемы лицензий
			foreach (License Element in Licenses.Values) Element.Save(ResultWriter);
			ResultWriter.WriteEndElement(); ResultWriter.WriteEndDocument(); ResultWriter.Flush();
			Thread.CurrentThread.CurrentCulture = PreviousCulture;
			return Encoding.UTF8.GetString(Lics.GetBuffer(), 0, (int)Lics.Length);
		}
	}
}
