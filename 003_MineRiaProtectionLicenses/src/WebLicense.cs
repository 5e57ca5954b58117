using System;
using System.Web;

using System.Text.RegularExpressions;
using System.Security.Cryptography;
using MineRia.SEO.BrowserEmulators;
using System.Text;
using MineRia.Protection.Licenses.Properties;

namespace MineRia.Protection.Licenses
{
	/// <summary>
	/// This is a web-validated license that requires user to enter his login and password
	/// </summary>
	public class WebLicense : LicenseBase
	{
		/// <summary>
		/// Login to be validated
		/// </summary>
		private string _Email;

		/// <summary>
		/// Password to be validated
		/// </summary>
		private string _Password;

		/// <summary>
		/// Location of the license control page
		/// </summary>
		private string _baseUrl;

		/// <summary>
		/// Key used to couple client & page control
		/// </summary>
		private string _key;


		/// <summary>
		/// Indicates that all checks passed
		/// </summary>
		private bool _valid;

		/// <summary>
		/// Used to talk to servers
		/// </summary>
		private HttpClient client;

		/// <summary>
		/// Random generator used for request salts
		/// </summary>
		private RNGCryptoServiceProvider Gen;

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="email">Email to be validated</param>
		/// <param name="password">Password to be validated</param>
		/// <param name="baseUrl">Location of the server-side scripts</param>
		/// <param name="key">Key to be used to verify licenses counter-to-server</param>
		public WebLicense(string email,string password,string baseUrl,string key)
		{
			_Email=email;
			_Password=password;
			_baseUrl=baseUrl;
			_key=key;
			client = new HttpClient();
			client.KeepAlive=false;
			Gen = new RNGCryptoServiceProvider();
			CheckValidity();
		}

		/// <summary>
		/// Checks up with the server and creates the valid license instance or throws an exception.
		/// </summary>
		private void CheckValidity() 
		{
			//1. Retrieve server seed
			string seed = client.JumpToUrl(new Uri(_baseUrl+string.Format("index.php?action=seed&email={0}",HttpUtility.UrlEncode(_Email))));
			if(seed==null)
				throw new Exception(Resources.CanNotConnect);
			if(String.Compare(seed,"Error",true)==0)
				throw new Exception(Resources.InvalidLogin);

			//2. Generate stamp
			string hash = _Email+_Password+seed;
			//2.1 -- hasher
			HashAlgorithm SHA1 = HashAlgorithm.Create("SHA1");
			SHA1.Initialize();
			//2.2 -- get the hash
			byte[] fHash = SHA1.ComputeHash(ASCIIEncoding.ASCII.GetBytes(hash));
			//2.3 -- transform into hex string format
			string fHashAsString = BitConverter.ToString(fHash).Replace("-","");

			//3. Generate random number 
			//3.1 -- random number
			byte[] SALT = new byte[16];
			Gen.GetBytes(SALT);
			//3.2 -- convert to string
			string SALTString = BitConverter.ToString(SALT).Replace("-","");

			//4. Get server confirmation
			string server = client.JumpToUrl(new Uri(_baseUrl+string.Format("index.php?action=validate&email={0}&stamp={1}&rnd={2}",HttpUtility.UrlEncode(_Email),HttpUtility.UrlEncode(fHashAsString),HttpUtility.UrlEncode(SALTString))));

			//this sequence will be used to encode secret key
			//standard decoding sequence used
			string Secret = DecodeKey(_key);

			//5. Validate confirmation
			if(server==null)
				throw new Exception(Resources.CanNotConnect);
			if(String.Compare(server,"Error",true)==0)
				throw new Exception(Resources.InvalidLogin);
			Match M = Regex.Match(server,@"^\s*OK\s*\|\s*([a-f0-9]+)\s*\|\s*([a-f0-9]+)\s*$",RegexOptions.IgnoreCase|RegexOptions.Singleline);
			if(!M.Success)
				throw new Exception(Resources.UnexpectedResponse);
			if(SALTString!=M.Groups[1].Value)
				throw new Exception(Resources.UnexpectedResponse);
			SHA1.Initialize();
			fHash = SHA1.ComputeHash(ASCIIEncoding.ASCII.GetBytes(M.Groups[1].Value+Secret));
			fHashAsString = BitConverter.ToString(fHash).Replace("-","");
			if(String.Compare(fHashAsString,M.Groups[2].Value,true)!=0)
				throw new Exception(Resources.UnexpectedResponse);

			_valid=true;
		}



		/// <summary>
		/// Result Key to be used in controlling configurations
		/// </summary>
		public override string LicenseKey
		{
			get
			{
				return _Email;
			}
		}

		/// <summary>
		/// An empty call
		/// </summary>
		public override void Dispose()
		{
		}

		/// <summary>
		/// Always false
		/// </summary>
		public override bool IsTrial
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// True if the web-key is valid
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return _valid;
			}
		}

		/// <summary>
		/// This tries to refresh the license - if an exception was thrown in constructor, then you can call refesh 
		/// until refresh will restore or until you are certain that constructor cannot create a valid instance
		/// Refresh will potentially throw no exceptions/
		/// </summary>
		public void Refresh() 
		{
			try 
			{
				CheckValidity();
			}
			catch
			{
				_valid=false;
			}
		}
	}
}
