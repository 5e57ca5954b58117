using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Security.Cryptography;
using MineRia.Protection.Licenses.Properties;
using System.Text;

namespace MineRia.Protection.Licenses
{
	/// <summary>
	/// This is a time-limited trial license that does not require internet connection and holds
	/// a promise to work until given date.
	/// </summary>
	public class RegistryTrialLicense : LicenseBase
	{
		/// <summary>
		/// Stored trial key
		/// </summary>
		protected string _key;

		/// <summary>
		/// Secret key used for Trial key generation
		/// </summary>
		protected string SecretKey;

		/// <summary>
		/// Application ID
		/// </summary>
		protected string AppID;

		/// <summary>
		/// Protected constructor, nobody can construct it but us, inheritors
		/// </summary>
		/// <param name="AppID"></param>
		/// <param name="SecretKey"></param>
		protected RegistryTrialLicense(string AppID, string SecretKey)
		{
			_key = "";
			this.AppID = AppID;
			this.SecretKey = SecretKey;
		}

		/// <summary>
		/// The constructor - gets or creates a license key and initializes the instance
		/// </summary>
		/// <param name="AppID">Application ID used to lock expiration information in registry</param>
		/// <param name="SecretKey">This secret key which is used to decode "restriction" security key,
		/// this is a hook up to the main code, where somebody can guess the hash and/or decoding functions, you have to provide secret key on your own</param>
		/// <param name="ExpirationTerm">Expiration term</param>
		public RegistryTrialLicense(string AppID,string SecretKey,TimeSpan ExpirationTerm)
		{
			try
			{
				this.SecretKey=SecretKey;
				SecretKey=this.DecodeKey(this.SecretKey);
				this.AppID = AppID;
				//try read from registry, open the key with write permission
				RegistryKey H = Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses",true);
				if(H==null) //create one
					H = Registry.ClassesRoot.CreateSubKey("MineRia.Protection.Licenses");
				_key = (string)H.GetValue(AppID,null);
				if(_key==null)
				{
					//generate the key
					DateTime Issued = DateTime.UtcNow;
					DateTime Expires = Issued.Add(ExpirationTerm);
					HashAlgorithm SHA1 = HashAlgorithm.Create("SHA1");
					SHA1.Initialize();
					string Stamp = BitConverter.ToString(SHA1.ComputeHash(ASCIIEncoding.ASCII.GetBytes(Issued.Ticks.ToString()+Expires.Ticks.ToString()+SecretKey))).Replace("-","");
					_key = String.Format("{0}-{1}-{2}",Issued.Ticks,Expires.Ticks,Stamp);
					H.SetValue(AppID,_key);
				}

			}
			catch //rethrow
			{
				throw new Exception(Resources.TrialLicenseError); 
			}
		}

		/// <summary>
		/// License key is just a cleartext value
		/// </summary>
		public override string LicenseKey
		{
			get
			{
				return _key;
			}
		}

		/// <summary>
		/// Disposes the license
		/// </summary>
		public override void Dispose()
		{
		}

		/// <summary>
		/// True if the license is still valid
		/// </summary>
		public override bool IsValid
		{
			get
			{
				try
				{
					//1. Extarct license
					Match M = Regex.Match(_key,@"^([0-9]+)-([0-9]+)-([a-f0-9]+)$",RegexOptions.IgnoreCase);
					if(!M.Success)
						return false;
					
					//2. Decode key
					HashAlgorithm SHA1 = HashAlgorithm.Create("SHA1");
					SHA1.Initialize();
					string SecretKey=this.DecodeKey(this.SecretKey);
					string Stamp = BitConverter.ToString(SHA1.ComputeHash(ASCIIEncoding.ASCII.GetBytes(M.Groups[1].Value+M.Groups[2].Value+SecretKey))).Replace("-","");
					if(String.Compare(Stamp,M.Groups[3].Value,true)!=0)
						return false;

					//3. Check if it is time has expired
					long Issues = long.Parse(M.Groups[1].Value);
					long Expires = long.Parse(M.Groups[2].Value);
					long Now = DateTime.UtcNow.Ticks;
					if(Issues>Now || Expires<Now)
					{
						//expired, so overwrite key
						RNGCryptoServiceProvider R = new RNGCryptoServiceProvider();
						byte[] Salt = new byte[16];
						R.GetBytes(Salt);
						string SaltAsString = BitConverter.ToString(Salt).Replace("-","");
						RegistryKey H = Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses",true);
						_key = String.Format("{0}-{1}-{2}",Issues,Expires,SaltAsString);
						H.SetValue(AppID,_key);
						return false;
					}
	
					return true;
				}
				catch
				{
					return false;
				}			
		
			}
	
		}

		/// <summary>
		/// True if the license is trial
		/// </summary>
		public override bool IsTrial
		{
			get
			{
				return true;
			}
		}
	}
}
