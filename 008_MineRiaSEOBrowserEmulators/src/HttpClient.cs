// Allows to emulate a web browser using HTTP protocol.

using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace MineRia.SEO.BrowserEmulators {
	/// <summary>
	/// Permits to automate requests and emulates a browser using HTTP protocol.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
	[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Exception.#ctor(System.String)")]
	[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#", Justification = "There's an ArgumentNullException")]
	public class HttpClient {
		#region MIMEtypes
		/// <summary>
		/// Dictionary indexed by the file extension containing the MIME types for the most usual file extensions.
		/// </summary>
		private static readonly Dictionary<string, string> MimeTypes;

		/// <summary>
		/// Default MIME type used for undefined or absent file extensions.
		/// </summary>
		private static readonly string DefaultMimeType = "application/octet-stream";

		/// <summary>
		/// Returns the MIME type associated to a file extension.
		/// </summary>
		/// <param name="fileExtension">File extension</param>
		/// <returns>MIME type corresponding to <paramref name="fileExtension"/>.</returns>
		/// <remarks>
		/// The returned MIME type is one of those defined in the field MimeTypes.
		/// Use <see cref="DefaultMimeType"/> if <paramref name="fileExtension"/> is not declared in MimeTypes.
		/// </remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#", Justification = "The property ContainsKey already check the argument to insert into the list.")]
		public static string FileExtToMimeType(string fileExtension) {
			// Keys are bare extensions without the leading dot. A null key would make ContainsKey
			// throw, so it is rejected here with the parameter name instead.
			if (fileExtension == null) throw new ArgumentNullException("fileExtension");

			// The table uses the default case-sensitive string comparer, so "jpg" gives
			// "image/jpeg" while ".jpg" or "JPG" falls through to application/octet-stream.
			if (MimeTypes.ContainsKey(fileExtension))
				return MimeTypes[fileExtension];
			else
				return DefaultMimeType;
		}
		#endregion

		#region License

		/// <summary>
		/// Read once from the executing assembly in the static constructor, then formatted into the
		/// default user agent by every new instance.
		/// </summary>
		private static readonly Version HttpClientVersion;

		/// <summary>
		/// Licence entry picked for this class's assembly-qualified name. It stays null when
		/// anything in the static constructor throws, and every constructor call then fails.
		/// </summary>
		private static readonly BriteDex.Protection.License license;
		/// <summary>
		/// Supplies the localised exception messages looked up by key, such as the licence, public
		/// key token and timeout errors.
		/// </summary>
		private static readonly ResourceManager RM;

		/// <summary>
		/// Initialize the resource manager, check the license and fill the MIME types at the loading of the assembly.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")][SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		static HttpClient() {
			// One catch covers resource loading, licence parsing, signature checking and the MIME
			// table. Any failure therefore leaves the licence null instead of breaking type
			// initialisation.
			try {
				// Resources are looked up under this class's full name in the executing assembly,
				// and only when a message is first requested.
				RM = new ResourceManager("MineRia.SEO.BrowserEmulators.HttpClient", Assembly.GetExecutingAssembly());

				// The licence file sits beside the assembly, with the same name and a .lic
				// extension.
				XmlTextReader XLicense = new XmlTextReader(Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".lic"));
				// With no resolver, DTDs and external entities referenced from the licence file
				// are not fetched while it is read.
				XLicense.XmlResolver = null;
				BriteDex.Protection.LicenseCollection licCol;
				// Holds only the key parameters loaded below, which are handed to the licence
				// collection together with the reader.
				DSACryptoServiceProvider DSAProvider = new DSACryptoServiceProvider();

				DSAProvider.FromXmlString("<DSAKeyValue><P>6kZp5naiUWig2xLe1eseX+xLm+WRndgL7JpSAKnKV92d/OdcceEVo6slEWskSwgmUn0D5ZRpy2lxtJnh0vxwwDeYwECsHUgGgKvR0iF33/eLq4vU9gZb1/bu9NA4Myo/9NyO2Vt+7p+6+MMK+A2Sy/hewUFxxGjtjj22I9j4NKU=</P><Q>nHBzAD59HVlnJqQBEBZAeL4yGwM=</Q><G>twmj+vHotzHDUZdpqWWcMIEeufVXeWXrw8e6fj/eaHy33FREQJ88muxgoL4TbzzQ649IP/3eBScMEcw4ngrMeBx1mAJTDuVSU052QGBZPmj/k/kJTbq1ZDEAd0Vn7xPvJLaFNj0El4juCZR2OkH4ZEtUBJFMgL/7DcV6EDezDAM=</G><Y>nJCARPXxxmwwXgu5H6/GM+/O7xSNC0G8L5AMGA8rFn5m8Y6PipVEHawmLyv+CQ4Dd4cjBjgu9ywuRfCPzF0KkMa8Qqpj6EFA8e/qROXvX4goO42NBzZXW39MN92+3tPkbYzyJheK7OhZOWJC8hOo3N+qoldAL/joFnY64UD3kKg=</Y><J>AAAAAX9fNI9RoH7xJdT8G65OqjLHEnq7CHS8iU+3teeXznaXE+KB2/Z9TEnHk1fEB8qaWVSWW2ajT/PxpvmfMDx46aYfScdFSLtSvJK6ZssmhF+URB04gWiuva4qIk6XM4IHXWWfdlL3sWwdNI4ljA==</J><Seed>lZX68kcXUPdJDQf3Uca/XsPzYCo=</Seed><PgenCounter>ATs=</PgenCounter></DSAKeyValue>");

				// The collection reads the file while the reader is still open, so Close must only
				// follow construction.
				licCol = new BriteDex.Protection.LicenseCollection(XLicense, DSAProvider, true);
				XLicense.Close();
				// The lookup key is the assembly-qualified name, which includes this assembly's
				// version, culture and public key token.
				license = licCol[typeof(HttpClient).AssemblyQualifiedName];

				// Captured here so the constructor can put the same version into every default
				// user agent string.
				HttpClientVersion = Assembly.GetExecutingAssembly().GetName().Version;

				// Filled only after the licence steps succeed. Keys are lower-case extensions, and
				// several extensions share one type, for example jpg, jpeg and jpe.
				MimeTypes = new Dictionary<string, string>();
				MimeTypes.Add("txt", "text/plain");
				MimeTypes.Add("xml", "text/xml");
				MimeTypes.Add("html", "text/html");
				MimeTypes.Add("htm", "text/html");
				MimeTypes.Add("csv", "text/csv");
				MimeTypes.Add("shtml", "text/html");
				MimeTypes.Add("css", "text/css");
				MimeTypes.Add("js", "text/javascript");
				MimeTypes.Add("bmp", "image/bmp");
				MimeTypes.Add("gif", "image/gif");
				MimeTypes.Add("jpeg", "image/jpeg");
				MimeTypes.Add("jpg", "image/jpeg");
				MimeTypes.Add("jpe", "image/jpeg");
				MimeTypes.Add("png", "image/png");
				MimeTypes.Add("tif", "image/tiff");
				MimeTypes.Add("tiff", "image/tiff");
				MimeTypes.Add("ico", "image/x-icon");
				MimeTypes.Add("pdf", "application/pdf");
				MimeTypes.Add("bz2", "application/bzip2");
				MimeTypes.Add("doc", "application/msword");
				MimeTypes.Add("dot", "application/msword");
				MimeTypes.Add("rtf", "application/rtf");
				MimeTypes.Add("arj", "application/x-arj");
				MimeTypes.Add("rar", "application/x-rar-compressed");
				MimeTypes.Add("swf", "application/x-shockwave-flash");
				MimeTypes.Add("tar", "application/x-tar");
				MimeTypes.Add("gz", "application/x-tar");
				MimeTypes.Add("tgz", "application/x-tar");
				MimeTypes.Add("tex", "application/x-tex");
				MimeTypes.Add("zip", "application/zip");
				MimeTypes.Add("au", "audio/basic");
				MimeTypes.Add("mid", "audio/mid");
				MimeTypes.Add("midi", "audio/midi");
				MimeTypes.Add("smf", "audio/mid");
				MimeTypes.Add("kar", "audio/mid");
				MimeTypes.Add("mp3", "audio/mpeg");
				MimeTypes.Add("mp2", "audio/mpeg");
				MimeTypes.Add("mpga", "audio/mpeg");
				MimeTypes.Add("wav", "audio/wav");
				MimeTypes.Add("m3u", "audio/x-mpegurl");
				MimeTypes.Add("wma", "audio/x-ms-wma");
				MimeTypes.Add("mp4", "video/mp4");
				MimeTypes.Add("mpeg", "video/mpeg");
				MimeTypes.Add("mpg", "video/mpeg");
				MimeTypes.Add("mpe", "video/mpeg");
				MimeTypes.Add("m2v", "video/mpeg");
				MimeTypes.Add("m1v", "video/mpeg");
				MimeTypes.Add("mpa", "video/mpeg");
				MimeTypes.Add("qt", "video/quicktime");
				MimeTypes.Add("mov", "video/quicktime");
				MimeTypes.Add("wmv", "video/x-ms-wmv");
				MimeTypes.Add("avi", "video/x-msvideo");
				MimeTypes.Add("asf", "video/x-ms-asf");
				MimeTypes.Add("asx", "video/x-ms-asf");
			} catch {
				// Only the licence is reset here. The other static fields keep whatever was
				// assigned before the exception.
				license = null;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance with the default values.
		/// </summary>
		/// <remarks>
		/// The default values are:
		/// <list type="bullet">
		///		<item>
		///			<term>Cookies</term>
		///			<description>New instance <see cref="CookieContainer">CookieContainer</see></description>
		///		</item>
		///		<item>
		///			<term>Proxy</term>
		///			<description>Default proxy taken from <see cref="WebRequest.DefaultWebProxy()">WebRequest.DefaultWebProxy</see></description>
		///		</item>
		///		<item>
		///			<term>UserAgent</term>
		///			<description>The <c>DefaultUserAgentFormat</c> resource formatted with the assembly version</description>
		///		</item>
		///		<item>
		///			<term>BufferSize</term>
		///			<description>4096 bytes</description>
		///		</item>
		///		<item>
		///			<term>DefaultEncoding</term>
		///			<description><see cref="Encoding.ASCII">Encoding.ASCII</see></description>
		///		</item>
		///		<item>
		///			<term>AllowAutoRedirect</term>
		///			<description>True</description>
		///		</item>
		///		<item>
		///			<term>MaxHistorySize</term>
		///			<description>10</description>
		///		</item>
		///		<item>
		///			<term>Accept</term>
		///			<description>"text/html, text/plain, text/xml, application/xml;q=0.9, application/xhtml+xml, image/png, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1"</description>
		///		</item>
		///		<item>
		///			<term>KeepAlive</term>
		///			<description>True</description>
		///		</item>
		///		<item>
		///			<term>AcceptLanguage</term>
		///			<description>"en;q=1.0"</description>
		///		</item>
		///		<item>
		///			<term>AcceptCharset</term>
		///			<description>"windows-1252, utf-8, utf-16, iso-8859-1;q=0.6,*;q=0.1"</description>
		///		</item>
		///		<item>
		///			<term>AcceptEncoding</term>
		///			<description>"identity"</description>
		///		</item>
		///		<item>
		///			<term>ProtocolVersion</term>
		///			<description><see cref="HttpVersion.Version11">HttpVersion.Version11</see></description>
		///		</item>
		///		<item>
		///			<term>Credentials</term>
		///			<description>New instance <see cref="CredentialCache">CredentialCache</see></description>
		///		</item>
		///		<item>
		///			<term>Timeout</term>
		///			<description>60000 miliseconds</description>
		///		</item>
		///		<item>
		///			<term>QuotedBoundary</term>
		///			<description>False</description>
		///		</item>
		///		<item>
		///			<term>AutomaticDecompression</term>
		///			<description>Both, Gzip and Deflate</description>
		///		</item>
		/// </list>
		/// The protected properties (not available for the programmer) are also initialized.
		/// </remarks>
		/// <exception cref="Exception">
		/// Thrown when any parameter of the license were not valid or the license has expired.
		/// </exception>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public HttpClient() {
			// No usable licence was loaded by the static constructor, so no instance can be
			// created.
			if (license == null)
				throw new Exception(RM.GetString("License absent"));

			// A failed validation also deletes the licence file beside the assembly before the
			// licence details are reported. A later process start then finds no file and loads no
			// licence at all.
			if (!license.Validate()) {
				File.Delete(Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".lic"));
				// For a termless licence the message shows the localised word for termless instead
				// of an expiry date.
				throw new Exception(string.Format(RM.GetString("License invalid"), license.Manufacturer, license.Owner, license.Grant, license.Serial, license.Termless ? RM.GetString("Termless") : license.Expiration.ToString()));
			}

			// Capture group 1 is everything after "PublicKeyToken=" in the entry assembly's full
			// name, for example the text "null" for an unsigned program.
			Match targetAssemblyMatch = Regex.Match(Assembly.GetEntryAssembly().FullName, @"[^,]+, Version=[^,]+, Culture=[^,]+, PublicKeyToken=(.*)");

			// A full name that does not fit the pattern is rejected with the same message as a
			// wrong token.
			if (targetAssemblyMatch.Success) {
				// The token comparison is case-sensitive, while the wildcard value "Any" is
				// matched ignoring case. Either match lets construction continue.
				if (string.Compare(license["PublicKeyToken"], targetAssemblyMatch.Groups[1].Value, false) != 0 && string.Compare(license["PublicKeyToken"], "Any", true) != 0)
					throw new Exception(string.Format(RM.GetString("PublicKeyToken"), license["PublicKeyToken"]));
			} else
				throw new Exception(string.Format(RM.GetString("PublicKeyToken"), license["PublicKeyToken"]));


			// Each instance gets its own cookie jar, so sessions are not shared between HttpClient
			// objects unless the Cookies property is assigned.
			vCookies = new CookieContainer();
			vProxy = WebRequest.DefaultWebProxy;
			vUserAgent = string.Format(Properties.Resources.DefaultUserAgentFormat, HttpClientVersion);
			// Chunk size for every read loop over response streams. The same number sets both the
			// buffer length and each Read count.
			saveBufferSize = 4096;
			// ASCII is the fallback for decoding bodies without a usable charset, and also the
			// encoding used for PostData bodies.
			vDefaultEncoding = Encoding.ASCII;
			vAllowAutoRedirect = true;
			// The history capacity has to be set before the history array is allocated from it.
			vMaxHistorySize = 10;
			// Starts all null. Nulls mark unused slots, and AddToHistory and History rely on them
			// to find the newest entry.
			vHistory = new string[vMaxHistorySize];
			vAccept = "text/html, text/plain, text/xml, application/xml;q=0.9, application/xhtml+xml, image/png, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1";
			vKeepAlive = true;
			vAcceptLanguage = "en;q=1.0";
			vAcceptCharset = "windows-1252, utf-8, utf-16, iso-8859-1;q=0.6,*;q=0.1";
			// "identity" is sent in the Accept-Encoding header that CreateRequest adds to each
			// request.
			vAcceptEncoding = "identity";
			vHttpVersion = HttpVersion.Version11;
			vCredentials = new CredentialCache();
			// Milliseconds, so the default is one minute.
			vTimeout = 60000;
			QuotedBoundary = false;
			AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Get the encoding of the response returned by the HTTP server.
		/// </summary>
		/// <param name="response">Response from the HTTP server.</param>
		/// <returns>Encoding to use to read the response.</returns>
		protected Encoding GetEncodingFromResponse(HttpWebResponse response) {
			// Any exception during lookup, such as an unknown charset name, is caught below, and
			// the default encoding is used instead.
			try {
				Encoding encoding;

				// The charset reported by the response object takes priority over scanning the
				// Content-Type text.
				if (response.CharacterSet != "")
					encoding = Encoding.GetEncoding(response.CharacterSet);
				else {
					// The pattern needs whitespace before "charset". So "text/html; charset=UTF-8"
					// yields "UTF-8", while "text/html;charset=UTF-8" does not match and falls
					// back to the default.
					Match M = Regex.Match(response.ContentType, @"\s+charset\s*=\s*([a-z0-9\-]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
					if (M.Success)
						encoding = Encoding.GetEncoding(M.Groups[1].Value);
					else
						encoding = vDefaultEncoding;
				}

				return encoding;
			} catch {
				// Reached for a null charset, an unknown encoding name or any other failure, so
				// callers always receive an encoding.
				return vDefaultEncoding;
			}
		}

		/// <summary>
		/// Get a document located in a URL and returns its content as a string.
		/// </summary>
		/// <param name="location">URL to download.</param>
		/// <returns>Document content.</returns>
		/// <remarks>To access the response headers use the <see cref="Headers"/> property.</remarks>
		/// <seealso cref="GetUrl(Uri)"/>
		public string JumpToUrl(string location) {
			try {
				// A malformed or relative string makes the Uri constructor throw, and this
				// overload turns that into null.
				return JumpToUrl(new Uri(location));
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Get a document located in a URL and returns its content as a string.
		/// </summary>
		/// <param name="location">URL to download.</param>
		/// <returns>Document content.</returns>
		/// <remarks>To access the response headers use the <see cref="Headers"/> property.</remarks>
		/// <seealso cref="GetUrl(Uri)"/>
		public string JumpToUrl(Uri location) {
			try {
				// Scratch buffer of BufferSize bytes, reused for every read while the whole body
				// collects in the memory stream.
				byte[] readBuffer = new byte[saveBufferSize];

				// Requests never follow redirects on their own. CreateRequest turns that off, so
				// ProcessAutoRedirect handles them with this client's history and cookie copies.
				HttpWebRequest request = (HttpWebRequest)CreateRequest(location);
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				MemoryStream memoryStream = new MemoryStream();
				Stream stream = response.GetResponseStream();

				int read;
				// Read returns 0 only at end of stream, and the final zero-length Write adds
				// nothing.
				try {
					do {
						read = stream.Read(readBuffer, 0, saveBufferSize);
						memoryStream.Write(readBuffer, 0, read);
					} while (read > 0);
				} finally {
					stream.Close();
				}

				// Recording the page before redirect handling makes it the Referer of the
				// follow-up request.
				AddToHistory(response.ResponseUri.AbsoluteUri);

				string webPage;
				Encoding encoding = GetEncodingFromResponse(response);
				// Decoding happens only after the full body is buffered, so multi-byte characters
				// split across chunk boundaries still decode correctly.
				webPage = encoding.GetString(memoryStream.ToArray(), 0, (int)memoryStream.Length);
				memoryStream.Close();

				// Cookie copies are added after the body is read and before any redirect, so the
				// next request in a redirect chain carries them.
				CorrectCookiesBug(response);
				// For a 3xx response the returned text becomes that of the redirect target,
				// fetched through this same method.
				ProcessAutoRedirect(response, ref webPage);
				return webPage;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Get a document located in a URL and returns its content as a string.
		/// </summary>
		/// <param name="location">URL to download.</param>
		/// <returns>Document content.</returns>
		/// <remarks>To access the response headers use the <see cref="Headers"/> property.</remarks>
		/// <seealso cref="JumpToUrl(Uri)"/>
		public string GetUrl(Uri location) {
			try {
				byte[] readBuffer = new byte[saveBufferSize];

				// Unlike JumpToUrl, this path never calls AddToHistory. Location and the Referer
				// of later requests stay unchanged, while a redirect target is resolved against
				// this location and recorded by JumpToUrl.
				HttpWebRequest request = (HttpWebRequest)CreateRequest(location);
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				MemoryStream memoryStream = new MemoryStream();
				Stream stream = response.GetResponseStream();

				int read;
				try {
					do {
						read = stream.Read(readBuffer, 0, saveBufferSize);
						memoryStream.Write(readBuffer, 0, read);
					} while (read > 0);
				} finally {
					stream.Close();
				}

				string webPage;
				Encoding encoding = GetEncodingFromResponse(response);
				webPage = encoding.GetString(memoryStream.ToArray(), 0, (int)memoryStream.Length);
				memoryStream.Close();
				
				CorrectCookiesBug(response);
				ProcessAutoRedirect(response, ref webPage);
				return webPage;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Get a document located in a URL and returns its content as a byte array.
		/// </summary>
		/// <param name="location">URL to download.</param>
		/// <returns>Document content.</returns>
		/// <remarks>To access the response headers use the <see cref="Headers"/> property.</remarks>
		/// <seealso cref="GetUrl(Uri)">GetUrl</seealso>
		/// <seealso cref="GetUrlBytes(string)">GetUrlBytes</seealso>
		public byte[] GetUrlBytes(Uri location) {
			try {
				// The raw body is returned without the extra cookie copies, history recording or
				// redirect handling. A 3xx response therefore yields its own body bytes.
				WebRequest request = CreateRequest(location);
				WebResponse response;
				// The response object is dropped here, so the headers of this fetch are not
				// available to the caller.
				return SendRequest(request, out response);
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Submits a form using <c>multipart/form-data</c>  encoding and returns the response as a string.
		/// </summary>
		/// <param name="location">Form's URL.</param>
		/// <param name="data">List of form's sections.</param>
		/// <returns>Response as a string, or null when no response could be read.</returns>
		public string PostMultipartForm(Uri location, List<MultipartFormSection> data) {
			HttpWebRequest request;
			WebResponse response;
			string webPage;
			Encoding encoding;

			Stream requestStream;
			long contentLength = 0;
			byte[] randomBuffer = new byte[16];

			// Sixteen random bytes become a 32-character hex boundary once BitConverter's hyphens
			// are removed; "0A-1B-..." becomes "0A1B...".
			rndGen.NextBytes(randomBuffer);
			string boundary = System.BitConverter.ToString(randomBuffer).Replace("-", "");

			request = (HttpWebRequest)CreateRequest(location);

			request.AllowAutoRedirect = false;
			request.Method = "POST";
			// QuotedBoundary changes only the Content-Type header. The body always writes the bare
			// boundary.
			if (QuotedBoundary)
				request.ContentType = string.Format("multipart/form-data; boundary=\"{0}\"", boundary);
			else
				request.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);

			// ContentLength is fixed before the request stream opens, so each section's Length has
			// to equal the bytes its SendAll writes.
			foreach (MultipartFormSection section in data)
				contentLength += section.Length;

			// Before each section come "--", the boundary and CRLF, and after it one CRLF: 6 plus
			// the boundary length. The closing "--", boundary, "--" and CRLF is the same size.
			// With a 32-character boundary and sections of 100 and 50 bytes the total is 150 + 38
			// × 2 + 38 = 264.
			int framingSize = 6 + boundary.Length;
			contentLength += framingSize * data.Count;
			contentLength += framingSize;

			request.ContentLength = contentLength;
			// The form URL is recorded before sending, so it is already the Referer when a
			// redirect answer is followed.
			AddToHistory(location.AbsoluteUri);

			// Unlike the other fetchers this method swallows no exception, so errors opening or
			// writing the stream reach the caller.
			requestStream = request.GetRequestStream();

			byte[] boundaryBuffer = Encoding.ASCII.GetBytes(boundary);
			byte[] CRLFBuffer = Encoding.ASCII.GetBytes("\r\n");
			byte[] doubleMinusBuffer = Encoding.ASCII.GetBytes("--");

			// A failed write aborts the request, which releases its stream and connection, and the
			// failure goes on to the caller.
			try {
				foreach (MultipartFormSection section in data) {
					requestStream.Write(doubleMinusBuffer, 0, doubleMinusBuffer.Length);
					requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
					requestStream.Write(CRLFBuffer, 0, CRLFBuffer.Length);

					section.SendAll(requestStream);

					requestStream.Write(CRLFBuffer, 0, CRLFBuffer.Length);
				}

				// The boundary with "--" on both sides, followed by CRLF, ends the multipart body.
				requestStream.Write(doubleMinusBuffer, 0, doubleMinusBuffer.Length);
				requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
				requestStream.Write(doubleMinusBuffer, 0, doubleMinusBuffer.Length);
				requestStream.Write(CRLFBuffer, 0, CRLFBuffer.Length);

				requestStream.Flush();
			} catch {
				request.Abort();
				throw;
			}
			// Closing the request stream completes the upload. The reply is read only afterwards,
			// by SendRequest.
			requestStream.Close();

			byte[] responseBuffer = SendRequest(request, out response);
			// SendRequest gives null for an HTTP error status or a failed read, as PostData does.
			if (responseBuffer == null)
				return null;
			encoding = GetEncodingFromResponse((HttpWebResponse)response);
			// The reply is decoded using the charset rules of GetEncodingFromResponse, then
			// cookies and redirects are handled as in PostData.
			webPage = encoding.GetString(responseBuffer, 0, responseBuffer.Length);

			CorrectCookiesBug((HttpWebResponse)response);
			ProcessAutoRedirect((HttpWebResponse)response, ref webPage);
			return webPage;
		}

		/// <summary>
		/// Send a request an gets the response.
		/// </summary>
		/// <param name="request">Request using HTTP protocol.</param>
		/// <param name="response">To be filled with the response.</param>
		/// <returns>Body of the response.</returns>
		public byte[] SendRequest(WebRequest request, out WebResponse response) {
			try {
				byte[] readBuffer = new byte[saveBufferSize];
				// Any failure, including an HTTP error status thrown by GetResponse, lands in the
				// catch, which sets response to null and returns null.
				response = request.GetResponse();
				Stream streamResponse;
				MemoryStream memoryStream = new MemoryStream();

				streamResponse = response.GetResponseStream();

				int read;
				try {
					do {
						// Collects the body in BufferSize chunks until Read returns 0.
						read = streamResponse.Read(readBuffer, 0, saveBufferSize);
						memoryStream.Write(readBuffer, 0, read);
					} while (read > 0);
				} finally {
					streamResponse.Close();
				}

				// ToArray copies exactly the bytes written, so the result length equals the body
				// length.
				return memoryStream.ToArray();
			} catch {
				response = null;
				return null;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Get a document located in a URL and returns its content as a sting.
		/// </summary>
		/// <param name="location">URL to download.</param>
		/// <returns>Document content.</returns>
		/// <remarks>To access the response headers use the <see cref="Headers"/> property.</remarks>
		/// <seealso cref="GetUrlBytes(string)"/>
		public string GetUrl(string location) {
			try {
				// Invalid strings give null, the same result the Uri overload gives on any
				// failure.
				return GetUrl(new Uri(location));
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Get a document located in a URL and returns its content as a byte array.
		/// </summary>
		/// <param name="location">URL to download.</param>
		/// <returns>Document content.</returns>
		/// <remarks>To access the response headers use the <see cref="Headers"/> property.</remarks>
		/// <seealso cref="GetUrl(string)"/>
		/// <seealso cref="GetUrlBytes(Uri)"/>
		public byte[] GetUrlBytes(string location) {
			try {
				// A string that cannot become an absolute Uri yields null, as a failed download
				// does.
				return GetUrlBytes(new Uri(location));
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Converts the string <paramref name="Data"/> into an  URL-encoded string.
		/// </summary>
		/// <param name="Data">String containing the data to encode.</param>
		/// <returns><paramref name="Data"/> encoded as an URL.</returns>
		/// <seealso cref="UrlDecode(string)"/>
		public string UrlEncode(string Data) {
			// HttpUtility encodes spaces as "+", so "a b&c" becomes "a+b%26c".
			return HttpUtility.UrlEncode(Data);
		}

		/// <summary>
		/// Converts the string <paramref name="Data"/> containing of an URL-encoded string into its non encoded version.
		/// </summary>
		/// <param name="Data">String containing the data to decode.</param>
		/// <returns><paramref name="Data"/> decoded as an URL.</returns>
		/// <seealso cref="UrlEncode(string)"/>
		public string UrlDecode(string Data) {
			// Reverses UrlEncode, turning "+" back into a space and "%26" back into "&".
			return HttpUtility.UrlDecode(Data);
		}

		/// <summary>
		/// Format <paramref name="parameters"/> to be submitted in a form.
		/// </summary>
		/// <param name="parameters">Paramenters to format in an URL.</param>
		/// <seealso cref="BuildQuery(Dictionary&lt;string, string&gt;)"/>
		/// <seealso cref="PostMultipartForm(Uri, List&lt;MultipartFormSection&gt;)"/>
		/// <seealso cref="PostData(Uri, string)"/>
		/// <seealso cref="PostData(Uri, NameValueCollection)"/>
		/// <seealso cref="PostData(string, string)"/>
		/// <seealso cref="PostData(string, NameValueCollection)"/>
		/// <remarks>
		/// The parameters's format depends on the version of the
		/// .NET CLR.
		/// <para>
		/// For instance, to submit a login form using the parameters stored in the <see cref="HttpClient"/> class
		/// </para>
		/// <code>
		/// <![CDATA[
		///<%
		/// // It works with English Wikipedia; use it at your own risk!
		///string URL = http.ResolveUri("Special:UserLogin&action=submitlogin&type=login&returnto=Special:UserLogin");
		///NameValueCollection parameters = new NameValueCollection();
		///
		///parameters.Add("wpDomain", "");
		///parameters.Add("wpLoginattempt", "Log in");
		///parameters.Add("wpRemember", "1");
		///parameters.Add("wpName", "YOURUSERNAME");
		///parameters.Add("wpPassword", "YOURPASSWORD");
		///
		///string WebPage = http.PostData(URL, parameters);
		///
		/// %>
		///]]>
		/// </code>
		/// <para>is completely equivalent to submit the form using the string of parameters</para>
		/// <para><c>"wpDomain=&amp;wpLoginattempt=Log+in&amp;wpRemember=1&amp;wpName=YOURUSERNAME&amp;wpPassword=YOURPASSWORD"</c></para>
		/// </remarks>
		public string BuildQuery(NameValueCollection parameters) {
			string[] keys;
			// AllKeys lists each distinct key once. For a key added several times, the indexer
			// below returns its values joined by commas, which then encode as "%2c".
			keys = parameters.AllKeys;

			// An empty collection produces an empty query rather than a lone "=".
			if (keys.Length == 0)
				return "";

			int i;
			// The last pair is written after the loop so that no trailing "&" appears. Keys a="x
			// y" and b="1" give "a=x+y&b=1".
			int count = keys.Length - 1;

			string query = "";

			for (i = 0; i < count; i++)
				query += HttpUtility.UrlEncode(keys[i]) + "=" + HttpUtility.UrlEncode(parameters[keys[i]]) + "&";
			query += HttpUtility.UrlEncode(keys[count]) + "=" + HttpUtility.UrlEncode(parameters[keys[count]]);
			return query;
		}

		/// <summary>
		/// Format <paramref name="parameters"/> to be submitted in a HTML form.
		/// </summary>
		/// <param name="parameters">Paramenters to format in an URL.</param>
		public string BuildQuery(Dictionary<string, string> parameters) {
			// Pairs follow the dictionary's enumeration order, and an empty dictionary yields an
			// empty query.
			string query = "";
			bool first = true;

			foreach (KeyValuePair<string, string> pair in parameters) {
				// The flag puts "&" before every pair except the first.
				if (first)
					first = false;
				else
					query += "&";

				query += HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(pair.Value);
			}

			return query;
		}

		/// <summary>
		/// Open a connection to a web server.
		/// </summary>
		/// <param name="location">Web server's URI</param>
		/// <returns>Stream through to read the requested resource.</returns>
		/// <remarks>Analogous to <see cref="HttpWebResponse.GetResponseStream()"/> from Microsoft.NET.</remarks>
		public Stream ConnectToResource(Uri location) {
			try {
				// No history, redirect or cookie-copy handling happens here.
				HttpWebRequest request = (HttpWebRequest)CreateRequest(location);
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				// The response is not kept, so the caller owns the returned stream and must close
				// it to release the connection.
				return response.GetResponseStream();
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Creates a new HTTP request to a server.
		/// </summary>
		/// <param name="location">Server's URI.</param>
		/// <returns>Request to be send to server <paramref name="location"/>.</returns>
		/// <remarks>
		/// Every parameter <see cref="HttpClient">HttpClient</see> (cookies, proxy, user agent, etc.) is 
		/// used to create the request.
		/// </remarks>
		public WebRequest CreateRequest(Uri location) {
			try {
				// The cast fails for non-HTTP schemes such as file:, and the catch below turns
				// that into null. Callers then meet the failure when they use the request.
				HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(location);

				// One container shared across all requests keeps session cookies between calls.
				Request.CookieContainer = vCookies;
				// Redirects are followed by ProcessAutoRedirect instead, so each hop passes
				// through this client's history and cookie copies.
				Request.AllowAutoRedirect = false;
				Request.UserAgent = vUserAgent;
				Request.Proxy = vProxy;
				// The Referer is the newest history entry, the last page recorded by JumpToUrl,
				// PostData or PostMultipartForm.
				Request.Referer = Location;
				// GET by default. The POST methods change Method after creation.
				Request.Method = "GET";
				Request.Accept = vAccept;
				Request.KeepAlive = vKeepAlive;
				// These headers are added to each new request, so changes to the matching
				// properties apply from the next request on.
				Request.Headers.Add("Accept-Language", vAcceptLanguage);
				Request.Headers.Add("Accept-Charset", vAcceptCharset);
				Request.Headers.Add("Accept-Encoding", vAcceptEncoding);
				Request.ProtocolVersion = vHttpVersion;
				Request.Credentials = vCredentials;
				Request.Timeout = vTimeout;
				Request.AutomaticDecompression = AutomaticDecompression;
				// Body bytes written by the POST methods are buffered in memory by the request.
				Request.AllowWriteStreamBuffering = true;

				return Request;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Perform a request to a server using POST method and return the response.
		/// </summary>
		/// <param name="location">URI of the server to connect.</param>
		/// <param name="parameters">Parameters constructed with <see cref="BuildQuery(NameValueCollection)">BuildQuery</see>.</param>
		/// <returns></returns>
		public string PostData(Uri location, NameValueCollection parameters) {
			// The collection is turned into an encoded query string by BuildQuery before posting.
			return PostData(location, BuildQuery(parameters));
		}

		/// <summary>
		///  Perform a request to a server using POST method and return the response.
		/// </summary>
		/// <param name="location">URI of the server to connect.</param>
		/// <param name="parameters">Parameters constructed with <see cref="BuildQuery(NameValueCollection)">BuildQuery</see>.</param>
		public string PostData(string location, NameValueCollection parameters) {
			// A malformed location string throws from the Uri constructor here, since this
			// overload has no try block.
			return PostData(new Uri(location), BuildQuery(parameters));
		}

		/// <summary>
		///  Perform a request to a server using POST method and return the response.
		/// </summary>
		/// <param name="location">URI of the server to connect.</param>
		/// <param name="queryString">Parameters to be formatted using <see cref="BuildQuery(NameValueCollection)">BuildQuery</see></param>
		public string PostData(string location, string queryString) {
			// As with the other string overload, an invalid URI string throws instead of returning
			// null.
			return PostData(new Uri(location), queryString);
		}

		/// <summary>
		/// Perform a request to a server using POST method and return the response.
		/// </summary>
		/// <param name="location">URI of the server to connect.</param>
		/// <param name="queryString">Parameters to be formatted using <see cref="BuildQuery(NameValueCollection)">BuildQuery</see></param>
		public string PostData(Uri location, string queryString) {
			try {
				HttpWebRequest request;
				HttpWebResponse response;
				Stream stream;
				MemoryStream memoryStream;
				byte[] buffer = new byte[saveBufferSize];

				// The body is encoded with DefaultEncoding. BuildQuery output is pure ASCII, but
				// raw non-ASCII text under the ASCII default turns into '?' bytes.
				byte[] data = vDefaultEncoding.GetBytes(queryString);

				request = (HttpWebRequest)CreateRequest(location);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				// ContentLength is the byte count of the encoded body, not the character count of
				// queryString.
				request.ContentLength = data.Length;
				// Recorded before sending, so the form URL is the Referer of a followed redirect.
				AddToHistory(location.AbsoluteUri);

				stream = request.GetRequestStream();
				stream.Write(data, 0, data.Length);
				stream.Flush();
				stream.Close();

				// The body is fully written and the stream closed before the response is
				// requested.
				response = (HttpWebResponse)request.GetResponse();
				memoryStream = new MemoryStream();
				stream = response.GetResponseStream();

				int read;
				try {
					do {
						read = stream.Read(buffer, 0, saveBufferSize);
						memoryStream.Write(buffer, 0, read);
					} while (read > 0);
				} finally {
					stream.Close();
				}

				string webPage;
				Encoding encoding = GetEncodingFromResponse(response);
				// GetBuffer can be longer than the data written, so Length bounds the decoded
				// range.
				webPage = encoding.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
				memoryStream.Close();

				CorrectCookiesBug(response);
				ProcessAutoRedirect(response, ref webPage);
				return webPage;
			} catch {
				// Any failure, including HTTP error statuses, returns null.
				return null;
			}
		}

		#endregion

		#region Auxiliar methods

		/// <summary>
		/// Number of redirects being followed in the current chain.
		/// </summary>
		private int vRedirectDepth;

		/// <summary>
		/// Follows a 3xx answer only when AllowAutoRedirect is set. The Location header is resolved
		/// against the URI that gave the answer and fetched with JumpToUrl, which calls back here,
		/// so whole chains are followed up to 50 redirects, the default of
		/// HttpWebRequest.MaximumAutomaticRedirections. webPage is replaced by the final page, or
		/// by null if that fetch fails or the chain is longer.
		/// </summary>
		private void ProcessAutoRedirect(HttpWebResponse response, ref string webPage) {
			int response_status_code = (int)response.StatusCode;

			// Every status from 300 to 399 counts, for example 301, 302 or 303. Other codes leave
			// webPage as it was read.
			if (response_status_code >= 300 && response_status_code < 400 && vAllowAutoRedirect) {
				if (vRedirectDepth == 50) {
					webPage = null;
					return;
				}
				vRedirectDepth++;
				try {
					webPage = JumpToUrl(ResolveUri(response.ResponseUri, response.Headers["Location"]));
				} finally {
					vRedirectDepth--;
				}
			}
		}

		/// <summary>
		/// Each cookie in the response is stored as received. A cookie whose domain starts with a
		/// dot, such as ".example.com", is stored again under "example.com" with its other
		/// attributes copied, so the container holds both forms.
		/// </summary>
		private void CorrectCookiesBug(HttpWebResponse response) {
			foreach (Cookie newCookie in response.Cookies) {
				vCookies.Add(newCookie);

				// The length test skips a domain that is only a dot, which Substring(1) would
				// leave with no domain at all.
				if (newCookie.Domain.StartsWith(".") && newCookie.Domain.Length > 1) {
					Cookie patchCookie = new Cookie(newCookie.Name, newCookie.Value, newCookie.Path, newCookie.Domain.Substring(1));

					patchCookie.Expires = newCookie.Expires;
					patchCookie.HttpOnly = newCookie.HttpOnly;
					patchCookie.Secure = newCookie.Secure;
					patchCookie.Version = newCookie.Version;
					patchCookie.Comment = newCookie.Comment;
					patchCookie.CommentUri = newCookie.CommentUri;
					patchCookie.Discard = newCookie.Discard;
					patchCookie.Expired = newCookie.Expired;
					patchCookie.Port = newCookie.Port;

					vCookies.Add(patchCookie);
				}
			}
		}

		/// <summary>
		/// History keeps the oldest entry at index 0 and the newest in the last filled slot. The
		/// first null marks where the next URL goes.
		/// </summary>
		private void AddToHistory(string url) {
			int index = Array.IndexOf(vHistory, null);

			// While slots are free, the URL simply fills the first null.
			if (index != -1)
				vHistory[index] = url;
			else {
				// When full, every entry moves one slot toward index 0 and the oldest is dropped.
				// With size 3, [a, b, c] plus d becomes [b, c, d].
				int i;
				int count = vMaxHistorySize - 1;

				for (i = 0; i < count; i++)
					vHistory[i] = vHistory[i + 1];
				vHistory[count] = url;
			}
		}

		/// <summary>
		/// Modifies the current URI as if the browser has've requested <paramref name="url"/>, neither requests the URI nor changes the history.
		/// </summary>
		/// <param name="url"></param>
		public void ChangeLocation(string url) {
			int index = Array.IndexOf(vHistory, null);
			vHistory[index == -1 ? vMaxHistorySize - 1 : Math.Max(index - 1, 0)] = url;
		}

		/// <summary>
		/// Access to the history of browsed pages.
		/// </summary>
		/// <param name="index">The value 0 means the last request. Negative values return past requests,
		/// e.g. a value -1 must be interpreted as the last -1 requests. It returns the empty string when 
		/// accesing to invalid elements.</param>
		/// <returns>The requested URI or the empty string when out of bounds.</returns>
		public string History(int index) {
			// Only 0 and negative offsets greater than -MaxHistorySize are accepted. Anything else
			// yields an empty string.
			if (index > 0 || index <= -vMaxHistorySize)
				return "";

			// O becomes the number of filled slots: the first null's index, or the full size when
			// no slot is null. An empty history returns an empty string at once.
			int O = Array.IndexOf(vHistory, null);

			if (O == -1)
				O = vMaxHistorySize;
			else if (O == 0)
				return "";
			// O now points at the newest entry. With entries [a, b, c] and the rest null, O is 2,
			// so History(0) is c, History(-1) is b, and History(-3) falls below 0 and gives an
			// empty string.
			O--;

			if ((O + index) < 0)
				return "";

			return vHistory[O + index];
		}

		/// <summary>
		/// Resolves a relative URI using the last URI request.
		/// </summary>
		/// <param name="RelativeUri">URI to normalise in a relative context.</param>
		/// <returns>RelativeUri expressed in an absolute context.</returns>
		/// <seealso cref="Location">Location</seealso>
		/// <seealso cref="History(int)">History</seealso>
		/// <remarks>
		/// Uses the current 
		///	<see cref="Location">Location</see> as an absolute context to 
		///	<see cref="XmlResolver.ResolveUri(Uri, string)">XmlUrlResolver.ResolveUri</see>.
		///	To resolve URIs using a custom context use the function with the
		/// same name that accepts an extra parameter.
		/// <para>
		/// It throws an exception if the current location has not been initiated.
		/// </para>
		/// </remarks>
		public Uri ResolveUri(string RelativeUri) {
			// A null relative part is treated as an empty one.
			if (RelativeUri == null)
				RelativeUri = "";

			// The newest history entry serves as the base for resolution.
			if (Location != null)
				return Resolver.ResolveUri(new Uri(Location), RelativeUri);
			else
				throw new Exception(Properties.Resources.NoCurrentLocation);
		}

		/// <summary>
		/// Resolves a relative URI using an URI.
		/// </summary>
		/// <param name="baseUri">URI used as the context to resolve <paramref name="RelativeUri"/>.</param>
		/// <param name="RelativeUri">URI to normalise in a relative context.</param>
		/// <returns><paramref name="RelativeUri"/> expressed in an absolute context.</returns>
		/// <seealso cref="Location">Location</seealso>
		/// <seealso cref="History(int)">History</seealso>
		/// <see cref="XmlResolver.ResolveUri(Uri, string)">XmlUrlResolver.ResolveUri</see>.
		public Uri ResolveUri(Uri baseUri, string RelativeUri) {
			// A null relative part is treated as an empty one before resolving against the given
			// base.
			if (RelativeUri == null)
				RelativeUri = "";
			
			// Delegates to XmlUrlResolver with the supplied base. No history is read.
			return Resolver.ResolveUri(baseUri, RelativeUri);
		}

		/// <summary>
		/// Resolves a relative URI using an URI.
		/// </summary>
		/// <param name="baseUri">URI used as the context to resolve <paramref name="RelativeUri"/>.</param>
		/// <param name="RelativeUri">URI to normalise in a relative context.</param>
		/// <returns><paramref name="RelativeUri"/> expressed in an absolute context.</returns>
		/// <seealso cref="Location">Location</seealso>
		/// <seealso cref="History(int)">History</seealso>
		/// <see cref="XmlResolver.ResolveUri(Uri, string)">XmlUrlResolver.ResolveUri</see>.
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public Uri ResolveUri(string baseUri, string RelativeUri) {
			if (RelativeUri == null)
				RelativeUri = "";
			
			// new Uri(string) accepts only absolute URIs, so a relative or malformed base is
			// reported with the InvalidAbsoluteUri message before resolution.
			try {
				new Uri(baseUri);
			} catch {
				throw new Exception(Properties.Resources.InvalidAbsoluteUri);
			}

			return Resolver.ResolveUri(new Uri(baseUri), RelativeUri);
		}

		/// <summary>
		/// Contains the XmlResolver to resolve an URI against another URI.
		/// </summary>
		/// <remarks>
		/// It is currently the object <see cref="XmlUrlResolver"/>.
		/// Delegates in this class for implementing <see cref="ResolveUri(Uri, string)">ResolveUri</see> functions.
		/// </remarks>
		private XmlUrlResolver Resolver = new XmlUrlResolver();

		/// <summary>
		/// Collection of credentials to pass to every request.
		/// </summary>
		private CredentialCache vCredentials;

		/// <summary>
		/// Collection of credentials to pass to every request.
		/// </summary>
		/// <remarks>
		/// <note>
		/// The credentials must be associated to an URI and authentication scheme.
		/// </note>
		/// </remarks>
		/// <seealso cref="CredentialCache">CredentialCache</seealso>
		public CredentialCache Credentials {
			get {
				return vCredentials;
			}
			set {
				// The cache replaces the previous one and is attached to every request created
				// afterwards.
				vCredentials = value;
			}
		}

		/// <summary>
		/// Supplies the random bytes for multipart boundaries. One generator per instance is reused
		/// for every form post.
		/// </summary>
		private readonly Random rndGen = new Random();

		#endregion

		#region Properties

		/// <summary>
		/// Request and response's timeout in miliseconds.
		/// </summary>
		/// <value>
		/// The value -1 indicates infinite timeout, the minimum value for the rest of timeouts is 1 milisecond.
		/// </value>
		protected int vTimeout;
		/// <summary>
		/// Gets or sets the request and response's timeout in miliseconds.
		/// </summary>
		/// <exception cref="Exception">
		/// This exceptions is throws if the timeout is 0 or less than -1.
		/// </exception>
		public int Timeout {
			get {
				return vTimeout;
			}
			set {
				// Accepts positive values and -1 only. 0 and anything below -1, such as -5, throw.
				if (value > 0 || value == -1)
					vTimeout = value;
				else
					throw new Exception(RM.GetString("Invalid timeout"));
			}
		}

		/// <summary>
		/// URI of the last requested resource.
		/// </summary>
		/// <value>
		/// The empty or null string when there were no request made.
		/// </value>
		/// <remarks>
		/// Setting this property is as if the browser entered this URI into the browser's address bar, 
		/// causing the browser to attempt to connect and retrieve the resource.
		/// <para>
		/// This property is equivalent to <see cref="History(int)">History(0)</see>.
		/// </para>
		/// <para>
		/// This property modifies the behaviour of the <see cref="ResolveUri(string)">ResolveUri</see>
		/// methods, because the current URI is the reference context for absolutizing URIs.
		/// </para>
		/// </remarks>
		/// <exception cref="Exception">
		/// The URI is not absolute or an exception has ocurred.
		/// </exception>
		public string Location {
			get {
				// Reads the newest history entry, so the value changes whenever a fetch records a
				// page.
				return History(0);
			}
			set {
				// Navigates with JumpToUrl and discards the page text. A relative string throws
				// from the Uri constructor, while fetch failures are swallowed by JumpToUrl.
				JumpToUrl(new Uri(value));
			}
		}

		/// <summary>
		/// Cookies uploaded by web site.
		/// </summary>
		/// <value>It defaults to a new instance of <see cref="CookieContainer">CookieContainer</see>.</value>
		protected CookieContainer vCookies;
		/// <summary>
		/// Gets or sets the cookies uploaded by web site.
		/// </summary>
		/// <value>It defaults to a new instance of <see cref="CookieContainer">CookieContainer</see>.</value>
		public CookieContainer Cookies {
			get {
				return vCookies;
			}
			set {
				// The new container is used from the next CreateRequest on, and CorrectCookiesBug
				// adds its copies to it.
				vCookies = value;
			}
		}

		/// <summary>
		/// Proxy server.
		/// </summary>
		/// <value>It defaults to the proxy server defined by user in Internet Explorer.</value>
		protected IWebProxy vProxy;
		/// <summary>
		/// Gets or sets the proxy server.
		/// </summary>
		/// <value>It defaults to the proxy server defined by user in Internet Explorer.</value>
		public IWebProxy Proxy {
			get {
				return vProxy;
			}
			set {
				// Applied to each request created after the assignment.
				vProxy = value;
			}
		}

		/// <summary>
		/// User agent.
		/// </summary>
		/// <value>It defaults to the <c>DefaultUserAgentFormat</c> resource formatted with the assembly version.</value>
		protected string vUserAgent;
		/// <summary>
		/// Gets or sets the user agent.
		/// </summary>
		/// <value>It defaults to the <c>DefaultUserAgentFormat</c> resource formatted with the assembly version.</value>
		public string UserAgent {
			get {
				return vUserAgent;
			}
			set {
				// Sent as the User-Agent of every later request.
				vUserAgent = value;
			}
		}

		/// <summary>
		/// HTTP Version.
		/// </summary>
		/// <value>It defaults to <see cref="HttpVersion.Version11">HttpVersion.Version11</see>.</value>
		/// <seealso cref="HttpVersion">HttpVersion</seealso> 
		protected Version vHttpVersion;
		/// <summary>
		/// Gets or sets the HTTP version.
		/// </summary>
		/// <value>It defaults to <see cref="HttpVersion.Version11">HttpVersion.Version11</see>.</value>
		/// <seealso cref="HttpVersion">HttpVersion</seealso> 
		public Version ProtocolVersion {
			get {
				return vHttpVersion;
			}
			set {
				// Copied into each new request's ProtocolVersion.
				vHttpVersion = value;
			}
		}

		/// <summary>
		/// Buffer used to read from web server.
		/// </summary>
		/// <value>Four kibibytes (4096 bytes).</value>
		protected int saveBufferSize;
		/// <summary>
		/// Gets or sets the buffer size to read from web server.
		/// </summary>
		/// <value>Four kibibytes (4096 bytes).</value>
		public int BufferSize {
			get {
				return saveBufferSize;
			}
			set {
				// Used as both the buffer length and the count for each Read in every fetch.
				saveBufferSize = value;
			}
		}

		/// <summary>
		/// Default encoding for reading web pages when <see cref="Encoding.ASCII()">Encoding.ASCII</see>
		/// </summary>
		/// <value><see cref="Encoding.ASCII()">Encoding.ASCII</see></value>
		/// <remarks>
		/// It would be a good idea to search <c>"charset"</c> text inside HTML meta commands to detect the real encoding.
		/// </remarks>
		protected Encoding vDefaultEncoding;
		/// <summary>
		/// Gets or sets the default encoding for reading web pages when <see cref="Encoding.ASCII()">Encoding.ASCII</see>
		/// </summary>
		/// <value><see cref="Encoding.ASCII()">Encoding.ASCII</see></value>
		/// <remarks>
		/// It would be a good idea to search <c>"charset"</c> text inside HTML meta commands to detect the real encoding.
		/// </remarks>
		public Encoding DefaultEncoding {
			get {
				return vDefaultEncoding;
			}
			set {
				// Affects the decoding of responses without a usable charset and the encoding of
				// PostData bodies.
				vDefaultEncoding = value;
			}
		}

		/// <summary>
		/// Specifies if the web server can automatically redirect requests to another web site.
		/// </summary>
		/// <value>It defaults to <c>true</c>.</value>
		protected bool vAllowAutoRedirect;
		/// <summary>
		/// Gets or sets if the web server can automatically redirect requests to another web site.
		/// </summary>
		/// <value>It defaults to <c>true</c>.</value>
		public bool AllowAutoRedirect {
			get {
				return vAllowAutoRedirect;
			}
			set {
				// Read by ProcessAutoRedirect. Requests themselves never redirect automatically.
				vAllowAutoRedirect = value;
			}
		}

		/// <summary>
		/// Last visited locations.
		/// </summary>
		/// <value>The default value is 10.</value>
		/// <remarks>With history support programmer can access easily to
		/// previously visited web pages. Also every visited web page is
		/// used to resolve relatives paths.
		/// </remarks>
		protected string[] vHistory;

		/// <summary>
		/// Maximum history size.
		/// </summary>
		/// <value>The default value is 10.</value>
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
		protected int vMaxHistorySize;
		/// <summary>
		/// Gets or sets the maximum history size.
		/// </summary>
		/// <value>The default value is 10. It must be greater than 0.</value>
		/// <exception cref="Exception">
		/// Thrown when the history size is less than 1.
		/// </exception>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public int MaxHistorySize {
			get {
				return vMaxHistorySize;
			}
			set {
				// At least one slot is needed, since History and AddToHistory index from
				// MaxHistorySize - 1.
				if (value < 1)
					throw new Exception(Properties.Resources.InvalidMaxHistorySize);

				vMaxHistorySize = value;
				string[] newHistory = new string[vMaxHistorySize];
				// Entries are copied from index 0, so shrinking keeps the oldest ones: ten filled
				// slots cut to 4 leave the four earliest URLs.
				Array.Copy(vHistory, newHistory, Math.Min(vHistory.Length, newHistory.Length));
				vHistory = newHistory;
			}
		}

		/// <summary>
		/// MIME types sent to the server.
		/// </summary>
		/// <value>The default value is <c>"text/html, text/plain, text/xml, application/xml;q=0.9, application/xhtml+xml, image/png, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1"</c>.</value>
		protected string vAccept;
		/// <summary>
		/// Gets or sets the MIME types sent to the server.
		/// </summary>
		/// <value>The default value is <c>"text/html, text/plain, text/xml, application/xml;q=0.9, application/xhtml+xml, image/png, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1"</c>.</value>
		public string Accept {
			get {
				return vAccept;
			}
			set {
				// Sent as the Accept header of later requests.
				vAccept = value;
			}
		}

		/// <summary>
		/// Character sets preferred by the user's browser.
		/// </summary>
		/// <value>The default value is <c>"windows-1252, utf-8, utf-16, iso-8859-1;q=0.6,*;q=0.1"</c>.</value>
		protected string vAcceptCharset;
		/// <summary>
		/// Gets or sets the character sets preferred by the user's browser.
		/// </summary>
		/// <value>The default value is <c>"windows-1252, utf-8, utf-16, iso-8859-1;q=0.6,*;q=0.1"</c>.</value>
		public string AcceptCharset {
			get {
				return vAcceptCharset;
			}
			set {
				// Added as the Accept-Charset header by CreateRequest.
				vAcceptCharset = value;
			}
		}

		/// <summary>
		/// Indicates if the connection wants to be kept open after a response arrives.
		/// </summary>
		/// <value>The default value is <c>true</c>.</value>
		/// <remarks>It is useful when the web server asks for a non-anonymous access.</remarks>
		protected bool vKeepAlive;

		/// <summary>
		/// Gets or sets if the connection wants to be kept open after a response arrives.
		/// </summary>
		/// <value>The default value is <c>true</c>.</value>
		/// <remarks>It is useful when the web server asks for a non-anonymous access.</remarks>
		public bool KeepAlive {
			get {
				return vKeepAlive;
			}
			set {
				// Copied into each new request's KeepAlive.
				vKeepAlive = value;
			}
		}

		/// <summary>
		/// Preferred language(s) by the browser.
		/// </summary>
		/// <value>The default value is <c>"en;q=1.0"</c>.</value>
		protected string vAcceptLanguage;
		/// <summary>
		/// Gets or sets the preferred language(s) by the browser.
		/// </summary>
		/// <value>The default value is <c>"en;q=1.0"</c>.</value>
		public string AcceptLanguage {
			get {
				return vAcceptLanguage;
			}
			set {
				// Added as the Accept-Language header by CreateRequest.
				vAcceptLanguage = value;
			}
		}

		/// <summary>
		/// Indicates if the response can be compressed.
		/// </summary>
		/// <value>The default value is <c>identity</c> meaning no compression.</value>
		protected string vAcceptEncoding;
		/// <summary>
		/// Get or sets if the response can be compressed.
		/// </summary>
		/// <value>The default value is <c>identity</c> meaning no compression.</value>
		public string AcceptEncoding {
			get {
				return vAcceptEncoding;
			}
			set {
				// Added as the Accept-Encoding header by CreateRequest.
				vAcceptEncoding = value;
			}
		}
		#endregion

		#region Configurable Parameters

		/// <summary>
		/// Properties that can establish automatic decompression.
		/// </summary>
		/// <value>Default to <see cref="DecompressionMethods">DecompressionMethods.GZip | DecompressionMethods.Deflate</see>.</value>
		[SuppressMessage("Microsoft.Usage", "CA2226:OperatorOverloadsHaveNamedAlternates")]
		public DecompressionMethods AutomaticDecompression {
			// Passed to each request created afterwards. The default enables both gzip and
			// deflate.
			get;
			set;
		}

		/// <summary>
		/// Indicates that the boundary is in quotes or not.
		/// </summary>
		public bool QuotedBoundary {
			// Read only by PostMultipartForm when it builds the Content-Type header.
			get;
			set;
		}
		#endregion
	}
}
