using System;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Security.Cryptography;
using MineRia.Protection.Licenses.Properties;

namespace MineRia.Protection.Licenses
{
    /// <summary>
    /// This is a time-limited trial license that also counts the number of
    /// times it was used
    /// </summary>
    public class RegistryTrialLicenseWithCounter : RegistryTrialLicense
    {
        /// <summary>
        /// Stored trial key with counter
        /// </summary>
        protected string _keyEx;

        /// <summary>
        /// Stored counter value
        /// </summary>
        protected int _count;

        /// <summary>
        /// The constructor - gets or creates a license key and initializes the instance
        /// </summary>
        /// <param name="AppID">Application ID used to lock expiration information in registry</param>
        /// <param name="SecretKey">This secret key which is used to decode "restriction" security key,
        /// this is a hook up to the main code, where somebody can guess the hash and/or decoding functions, you have to provide secret key on your own</param>
        /// <param name="ExpirationTerm">Expiration term</param>
        /// <param name="Count">Maximum number of times this application can be run in trial mode.</param>
        public RegistryTrialLicenseWithCounter(string AppID, string SecretKey, TimeSpan ExpirationTerm, int Count)
            : base(AppID, SecretKey)
        {
            try
            {
                _count = Count;
                HashAlgorithm SHA1 = HashAlgorithm.Create("SHA1");
                SecretKey = this.DecodeKey(this.SecretKey);
                //try get stored value from registry
                RegistryKey H = Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses", true);
                if (H == null) //create one
                    H = Registry.ClassesRoot.CreateSubKey("MineRia.Protection.Licenses");
                this._keyEx = (string)H.GetValue(AppID, null);
                if (_keyEx == null) //generate a new key
                {
                    //generate the extended key
                    DateTime Issued = DateTime.UtcNow;
                    DateTime Expires = Issued.Add(ExpirationTerm);
                    SHA1.Initialize();
                    string Stamp = BitConverter.ToString(SHA1.ComputeHash(ASCIIEncoding.ASCII.GetBytes(Issued.Ticks.ToString() + Expires.Ticks.ToString() + Count.ToString() + SecretKey))).Replace("-", "");
                    this._keyEx = String.Format("{0}-{1}-{2}-{3}", Issued.Ticks, Expires.Ticks, Count, Stamp);
                    H.SetValue(AppID, this._keyEx);
                }
                //extract basic key out of extended one and sign properly
                Match M = KeyParser.Match(_keyEx);
                if (!M.Success)
                    throw new Exception();
                //sign the key
                string _s = BitConverter.ToString(SHA1.ComputeHash(ASCIIEncoding.ASCII.GetBytes(M.Groups[1].Value + M.Groups[2].Value + SecretKey))).Replace("-", "");
                _key = String.Format("{0}-{1}-{2}", M.Groups[1].Value, M.Groups[2].Value, _s);
            }
            catch //rethrow
            {
                throw new Exception(Resources.TrialLicenseError);
            }
        }

        /// <summary>
        /// This fucntion has to be called each time the application starts in trial mode, 
        /// it will handle limiting the number of times an application was run 
        /// (since it is often possible that user can restart an application
        /// indefinetly in trial mode). Note that RegisterTrialLicenseAttribute utility
        /// object automatically uses the trial license (it is bad, isn't it) and 
        /// decrements the count automatically each time the application runs
        /// </summary>
        /// <returns></returns>
        public virtual bool DecrementCounter()
        {
            try
            {
                Match _M = KeyParser.Match(this._keyEx);
                if (!_M.Success)
                    throw new Exception();
                int N = int.Parse(_M.Groups[3].Value);
                if (N <= 0) //no uses left
                    throw new Exception();
                N-=1; //decrement
                //generate new keyEx
                HashAlgorithm _H = HashAlgorithm.Create("SHA1");
                string _S = DecodeKey(SecretKey);
                string _Stamp = BitConverter.ToString(_H.ComputeHash(ASCIIEncoding.ASCII.GetBytes(_M.Groups[1].Value + _M.Groups[2].Value + N.ToString() + _S))).Replace("-", "");
                this._keyEx = String.Format("{0}-{1}-{2}-{3}", _M.Groups[1].Value, _M.Groups[2].Value, N, _Stamp);
                RegistryKey _R = Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses", true);
                _R.SetValue(AppID, this._keyEx);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Provide access to the usage limit
        /// </summary>
        public int UsageLimit
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// The extended license
        /// </summary>
        public override string LicenseKey
        {
            get
            {
                return _keyEx;
            }
        }

        /// <summary>
        /// Overates the license validity with counter if possible
        /// </summary>
        public override bool IsValid
        {
            get
            {
                //1. Extarct license
                Match _M = Regex.Match(_keyEx, @"^([0-9]+)-([0-9]+)-([0-9]+)-([a-f0-9]+)$", RegexOptions.IgnoreCase);
                if (!_M.Success)
                    return false;

                //2. Decode key
                HashAlgorithm _H = HashAlgorithm.Create("SHA1");
                _H.Initialize();
                string _S = DecodeKey(SecretKey);
                string _Stamp = BitConverter.ToString(_H.ComputeHash(ASCIIEncoding.ASCII.GetBytes(_M.Groups[1].Value + _M.Groups[2].Value + _M.Groups[3].Value + _S))).Replace("-", "");
                if (string.Compare(_Stamp, _M.Groups[4].Value, true) != 0)
                    return false;

                return base.IsValid;
            }
        }

        /// <summary>
        /// Internal parser
        /// </summary>
        protected static readonly Regex KeyParser =
            new Regex(@"^([0-9]+)-([0-9]+)-([0-9]+)-([a-f0-9]+)$", RegexOptions.IgnoreCase);


    }
}
