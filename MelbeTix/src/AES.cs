/*
 * Converts strings to and from Base64 ciphertext with Rijndael in ECB mode. Every call uses the
 * same static key and vector, so text encrypted by AESWWW, SecureWWW or AccountManager can be
 * decrypted by any other caller. Encrypt turns UTF-8 bytes into ciphertext through a CryptoStream
 * and returns it as Base64, and Decrypt reverses those steps.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using UnityEngine;

namespace MelbeTix
{    
    public class AES 
    {
        /// <summary>
        /// Private constructor: the class is only used through its static methods.
        /// </summary>
        private AES()
        {
        }   
      
        /// <summary>
        /// The same 16 bytes go to both CreateEncryptor and CreateDecryptor, which selects a
        /// 128-bit key.
        /// </summary>
        private static byte[] Pass_Phrase = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};        // 16 character
        private static byte[] Init_Vector = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};        // 16 character

        public static string Encrypt(string plainText)
        {        
            byte[] _text = System.Text.Encoding.UTF8.GetBytes(plainText);
            // RijndaelManaged defaults to a 128-bit block with PKCS7 padding. For example, a
            // 5-byte text becomes one 16-byte block, which is 24 Base64 characters.
            RijndaelManaged _rijndael = new RijndaelManaged();
			_rijndael.Mode = CipherMode.ECB;
			
            ICryptoTransform _encryptor = _rijndael.CreateEncryptor(Pass_Phrase, Init_Vector);
            MemoryStream _memoryStream = new MemoryStream();       
            CryptoStream _cryptoStream = new CryptoStream(_memoryStream, _encryptor, CryptoStreamMode.Write);
            _cryptoStream.Write(_text, 0, _text.Length);
            // The padded final block only reaches the memory stream here, so ToArray must come
            // after this call or the output is cut short.
            _cryptoStream.FlushFinalBlock();            
            byte[] _cipherText = _memoryStream.ToArray();     
            _memoryStream.Close();
            _cryptoStream.Close();
            string _cipherString = Convert.ToBase64String(_cipherText);
            return _cipherString;     
        }        
        
        /// <summary>
        /// Inverse of Encrypt. Input that is not Base64 throws FormatException, and ciphertext with
        /// wrong padding throws CryptographicException; nothing here catches either.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            byte[] _text = Convert.FromBase64String(cipherText);
            RijndaelManaged _rijndael = new RijndaelManaged();
			_rijndael.Mode = CipherMode.ECB;
			
            ICryptoTransform _decryptor = _rijndael.CreateDecryptor(Pass_Phrase, Init_Vector);
            MemoryStream _memoryStream = new MemoryStream(_text);
            CryptoStream _cryptoStream = 
                new CryptoStream(_memoryStream, _decryptor, CryptoStreamMode.Read);
            // Removing padding only shrinks the data, so a buffer the size of the ciphertext is
            // always enough. ReadAtLeast with throwOnEndOfStream false returns the real count: 16
            // cipher bytes from a 5-byte text give 5.
            byte[] _plainText = new byte[_text.Length];           
            int _decryptedCount = _cryptoStream.ReadAtLeast(_plainText, _plainText.Length, false);
            _memoryStream.Close();
            _cryptoStream.Close();
            // Only the decrypted count is decoded, so the unused tail of the buffer never reaches
            // the string.
            string _decryptString = System.Text.Encoding.UTF8.GetString(_plainText, 0, _decryptedCount);
            return _decryptString;
        }    
    }    
}
