using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MineRia.Protection.Licenses
{
	/// <summary>
	/// License base -- just derrives from .NET base license class 
	/// </summary>
	public abstract class LicenseBase : License
	{
		/// <summary>
		/// True if the license is valid, otherwise false.
		/// </summary>
		public abstract bool IsValid {get;}

		/// <summary>
		/// True if the license is trial, otherwise false
		/// </summary>
		public abstract bool IsTrial {get;}

		/// <summary>
		/// The constructor
		/// </summary>
		protected LicenseBase()
		{
		}

		/// <summary>
		/// A helper - decodes hexadecimal key
		/// </summary>
		/// <param name="_key"></param>
		/// <returns></returns>
		protected virtual string DecodeKey(string _key)
		{
			//convert input into bytes
			byte[] _keyBytes = Encoding.ASCII.GetBytes(_key);

			//set up transformer
			ICryptoTransform Decoder = GetSecretKeyDecoder();

			//start the encoding process
			MemoryStream inMemEncStream = new MemoryStream(_keyBytes);
			CryptoStream encStream = new CryptoStream(inMemEncStream,Decoder,CryptoStreamMode.Read);
			byte[] CipherTextBytes = new byte[Decoder.OutputBlockSize];
			MemoryStream outputStream = new MemoryStream();
			int readBytes;
			while ((readBytes = encStream.Read(CipherTextBytes, 0, Decoder.OutputBlockSize)) == Decoder.OutputBlockSize)
			{
				outputStream.Write(CipherTextBytes, 0, readBytes);
			}
			outputStream.Write(CipherTextBytes,0,readBytes);
			byte[] plainBytes =	outputStream.ToArray ();

			//return encoded string
			string _pKey = Encoding.ASCII.GetString(plainBytes);
			return _pKey;
		}

		/// <summary>
		/// Random portion of a license validation mechanism
		/// </summary>
		/// <returns></returns>
		protected virtual ICryptoTransform GetSecretKeyDecoder()
		{
			FromBase64Transform t = new FromBase64Transform();
			return t;
		}
	}
}
