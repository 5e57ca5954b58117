// One section of a multipart/form-data body, the part a browser sends between two boundary lines.

using System.IO;
using System.Text;

namespace MineRia.SEO.BrowserEmulators {
	/// <summary>
	/// One section of a form submitted with <c>multipart/form-data</c>: the header lines, an empty line
	/// and then the value or the content of a file.
	/// </summary>
	/// <seealso cref="HttpClient.PostMultipartForm(System.Uri, System.Collections.Generic.List&lt;MultipartFormSection&gt;)"/>
	public class MultipartFormSection {
		/// <summary>
		/// Name of the form field.
		/// </summary>
		protected string vName;

		/// <summary>
		/// Creates a <see cref="MultipartFormSectionType.DirectContent"/> section with an empty value.
		/// </summary>
		/// <param name="name">Name of the form field.</param>
		public MultipartFormSection(string name) {
			vName = name;
			SectionType = MultipartFormSectionType.DirectContent;
			Value = "";
		}

		/// <summary>
		/// Gets or sets whether the section sends <see cref="Value"/> or the file at <see cref="FilePath"/>.
		/// </summary>
		public MultipartFormSectionType SectionType {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the text sent by a <see cref="MultipartFormSectionType.DirectContent"/> section.
		/// </summary>
		public string Value {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the path of the file sent by a <see cref="MultipartFormSectionType.File"/> section.
		/// </summary>
		public string FilePath {
			get;
			set;
		}

		/// <summary>
		/// Content-Disposition line, for a file also its Content-Type line, then the empty line.
		/// </summary>
		private byte[] GetHeader() {
			string header = string.Format("Content-Disposition: form-data; name=\"{0}\"", vName);
			// The MIME type comes from the extension without its dot: "photo.png" gives image/png.
			if (SectionType == MultipartFormSectionType.File)
				header += string.Format("; filename=\"{0}\"\r\nContent-Type: {1}", Path.GetFileName(FilePath), HttpClient.FileExtToMimeType(Path.GetExtension(FilePath).TrimStart('.')));
			return Encoding.UTF8.GetBytes(header + "\r\n\r\n");
		}

		/// <summary>
		/// Gets the number of bytes that <see cref="SendAll(Stream)"/> writes.
		/// </summary>
		public long Length {
			get {
				if (SectionType == MultipartFormSectionType.File)
					return GetHeader().Length + new FileInfo(FilePath).Length;
				else
					return GetHeader().Length + Encoding.UTF8.GetByteCount(Value);
			}
		}

		/// <summary>
		/// Writes the whole section to <paramref name="stream"/>.
		/// </summary>
		/// <param name="stream">Request stream of the form.</param>
		public void SendAll(Stream stream) {
			byte[] header = GetHeader();
			stream.Write(header, 0, header.Length);

			if (SectionType == MultipartFormSectionType.File) {
				using (FileStream file = File.OpenRead(FilePath))
					file.CopyTo(stream);
			} else {
				byte[] value = Encoding.UTF8.GetBytes(Value);
				stream.Write(value, 0, value.Length);
			}
		}
	}
}
