/*
 * Encrypts an XmlDocument into a file and decrypts it back with AES, taking the key and IV from
 * one GUID through GetKeyAndIV, so decrypting needs the same GUID that was used to encrypt.
 * EncryptFile and DecryptFile store the raw ciphertext, while EncryptToFile and DecryptToFile
 * store it as Base64 text, and each decrypt method reads only its own pair's format. The encrypt
 * methods delete a partly written destination file when a step throws. GetEncryptedLength predicts
 * padded sizes, and GenerateSymmetricKeyAndInitializationVector returns a random key and IV that
 * none of the file methods use.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Xml;
using System.Security.Cryptography;

/*
 * Rijndael = AES; Symmetric Encryption
 * 1. Key and Initialization vector are derived from a GUID.
 * 2. Chain mode is CBC with RijndaelManaged
 * 3. Padding Mode is PKCS7
*/
public class PELNETORijndaelProvider
{
    #region "Local Members"

    /// <summary>
    /// Chunk size that DecryptFile reads the source file in; it puts no limit on the file size.
    /// </summary>
    private const int BUFFER_LEN = 8192;    //Read/Write Block size
    /// <summary>
    /// AES key size in bytes (256 bits); GetKeyAndIV takes this many bytes for the key.
    /// </summary>
    public const int SymmetricKeyLength = 32;
    /// <summary>
    /// One AES block of 16 bytes; CBC needs an IV of exactly this size.
    /// </summary>
    public const int InitializationVectorLength = 16;

    #endregion

    #region "GetEncryptedLength"

    /// <summary>
    /// Gives the size of the PKCS7-padded output. Padding always adds 1 to 16 bytes, so one byte is
    /// added and the total is rounded up to a multiple of 16: 15 gives 16, 16 gives 32 and 0 gives
    /// 16.
    /// </summary>
    public static Int64 GetEncryptedLength(Int64 numberOfBytesToEncrypt)
    {

        /*
        * NOTE:: Added Mod(numberOfBytesToEncrypt,(BLOCK_SIZE / 8)) in this function
        * to give accurate length (in bytes) of the encrypted bytes.             
        */

        numberOfBytesToEncrypt += 1;

        if (numberOfBytesToEncrypt % 16 != 0)
        {
            return numberOfBytesToEncrypt + (16 - (numberOfBytesToEncrypt % 16));
        }
        else
            return numberOfBytesToEncrypt;

    }
    #endregion

    #region "Create Encryption/Decryption Objects"

    /// <summary>
    /// Creates a provider only to read its Key and IV, which it fills with random values on first
    /// read. With the default sizes these are 32 and 16 bytes, matching the constants above.
    /// </summary>
    public static void GenerateSymmetricKeyAndInitializationVector(ref Byte[] symmetricKey
                                                                   , ref Byte[] initializationVector)
    {
        RijndaelManaged rijndaelProvider;

        rijndaelProvider = (RijndaelManaged)Rijndael.Create();

        symmetricKey = rijndaelProvider.Key;
        initializationVector = rijndaelProvider.IV;
    }


    /// <summary>
    /// Sets the mode to CBC explicitly; padding stays at the provider's PKCS7 default, which
    /// GetEncryptedLength assumes. The key has to be 16, 24 or 32 bytes and the IV 16 bytes, or
    /// CreateEncryptor throws.
    /// </summary>
    public static ICryptoTransform CreateEncryptor(Byte[] symmetricKey, Byte[] initializationVector)
    {

        RijndaelManaged rijndaelProvider = new RijndaelManaged();
        rijndaelProvider.Mode = CipherMode.CBC;
        return rijndaelProvider.CreateEncryptor(symmetricKey, initializationVector);
    }


    /// <summary>
    /// Needs the same key and IV that produced the ciphertext; a wrong pair usually shows up as a
    /// padding error when the last block is read.
    /// </summary>
    public static ICryptoTransform CreateDecryptor(Byte[] symmetricKey, Byte[] initializationVector)
    {
        RijndaelManaged rijndaelProvider = new RijndaelManaged();
        rijndaelProvider.Mode = CipherMode.CBC;
        return rijndaelProvider.CreateDecryptor(symmetricKey, initializationVector);
    }


    #endregion

    #region "Encrypt/Decrypt File where Key & IV derived from GUID"
    /// <summary>
    /// Writes the document's raw ciphertext to destFile; DecryptFile reads this format.
    /// </summary>
    public static void EncryptFile(XmlDocument xmlDoc, string destFile, Guid guid)
    {
        FileStream destStream = null;
        Byte[] symmetricKey = null;
        Byte[] initializationVector = null;
        CryptoStream encryptingStream = null;

        bool successfulCompletion = false;
        byte[] iv = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");
        byte[] key = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");

        // Replaces both arrays above with the key and IV derived from the GUID.
        GetKeyAndIV(guid, ref key, ref iv);

        try
        {
            destStream = new FileStream(destFile, FileMode.Create, FileAccess.Write,
                                       FileShare.None);

            // Whatever is written to this stream is encrypted block by block into destStream.
            encryptingStream = new CryptoStream(destStream,
                                   CreateEncryptor(key, iv),
                                   CryptoStreamMode.Write);
            xmlDoc.Save(encryptingStream);
            successfulCompletion = true;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            try
            {
                // Closed before destStream because closing the CryptoStream writes the final
                // padded block into destStream, and that write would fail if destStream were
                // already closed.
                if (encryptingStream != null)
                    encryptingStream.Close();
            }
            catch { }

            try
            {
                if (destStream != null)
                    destStream.Close();
            }
            catch { }

            // Reached only when Save or a stream constructor threw. The partial file is deleted so
            // no unreadable ciphertext is left behind, and a failed delete is ignored.
            if (successfulCompletion == false)
            {
                //Unsuccessful completion, delete the destFile
                if (File.Exists(destFile))
                {
                    try
                    {
                        File.Delete(destFile);
                    }
                    catch
                    { }
                }
            }
            PELNETOMemory.FreeUp(symmetricKey); symmetricKey = null;
            PELNETOMemory.FreeUp(initializationVector); initializationVector = null;
        }
    }

    /// <summary>
    /// Works on the GUID's 36-character text, one UTF-8 byte per char. The first four bytes are
    /// overwritten with pass.GetHashCode() least significant byte first; the key is then bytes 0 to
    /// 31 and the IV bytes 0 to 15, so the IV is the first half of the key. Encrypting and
    /// decrypting produce the same pair only where GetHashCode returns the same value for that
    /// text.
    /// </summary>
    private static void GetKeyAndIV(Guid guid, ref Byte[] key, ref Byte[] iv)
    {
        PELNETOMarshalBuffer buffer = new PELNETOMarshalBuffer();
        string pass = guid.ToString();
        int hashCode = pass.GetHashCode();

        buffer.SetAnsiString(pass);
        buffer.SetInt32(hashCode, 0);

        key = buffer.GetByteArray(0, PELNETORijndaelProvider.SymmetricKeyLength);
        iv = buffer.GetByteArray(0, PELNETORijndaelProvider.InitializationVectorLength);
        string keyUnicode = System.Text.Encoding.UTF8.GetString(key);

        // Disposing here leaves key and iv intact, because GetByteArray returned copies.
        buffer.Dispose();
    }

    /// <summary>
    /// Reads a file written by EncryptFile and decrypts it whole into memory before parsing it.
    /// </summary>
    public static XmlDocument DecryptFile(string srcFile, Guid guid)
    {
        FileStream srcStream;

        Byte[] buffer = new Byte[BUFFER_LEN];
        Byte[] symmetricKey = null;
        Byte[] initializationVector = null;
        Byte[] iv = System.Text.Encoding.Unicode.GetBytes("KEY_PLACEHOLDER_");
        StringBuilder sb = new StringBuilder();

        GetKeyAndIV(guid, ref symmetricKey, ref iv);

        CryptoStream decryptingStream;
        int bytesRead;

        MemoryStream msDecrypt = new MemoryStream();

        srcStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read,
                                  FileShare.Read);

        long fileLength = srcStream.Length;
        // Write mode: the ciphertext written in is decrypted into msDecrypt, and the padding is
        // handled when the stream closes.
        decryptingStream = new CryptoStream(msDecrypt,
                               CreateDecryptor(symmetricKey, iv),
                               CryptoStreamMode.Write);

        while ((bytesRead = srcStream.Read(buffer, 0, BUFFER_LEN)) > 0)
        {
            decryptingStream.Write(buffer, 0, bytesRead);
        }

        // Has to come before msDecrypt is read, because the last block and its padding are
        // processed only on close.
        decryptingStream.Close();

        srcStream.Close();

        PELNETOMemory.FreeUp(buffer);
        buffer = null;
        PELNETOMemory.FreeUp(symmetricKey);
        symmetricKey = null;
        PELNETOMemory.FreeUp(initializationVector);
        initializationVector = null;

        // XmlDocument.Save writes UTF-8, or the encoding the document declares after its byte
        // order mark: the reader skips the mark and decodes that text.
        UTF8Encoding encoding = new UTF8Encoding();
        // ToArray still works after the CryptoStream has closed msDecrypt.
        StreamReader reader = new StreamReader(new MemoryStream(msDecrypt.ToArray()), encoding);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(reader.ReadToEnd());

        return doc;
    }

    /// <summary>
    /// Writes the ciphertext as Base64 text rather than raw bytes; DecryptToFile reads this format.
    /// </summary>
    public static void EncryptToFile(XmlDocument xmlDoc, string destFile, Guid guid)
    {
        FileStream destStream = null;
        Byte[] symmetricKey = null;
        CryptoStream encryptingStream = null;

        bool successfulCompletion = false;
        string key = "KEY_PLACEHOLDER_";
        string text = xmlDoc.InnerXml;
        byte[] iv = System.Text.Encoding.ASCII.GetBytes(key);
        // The XML text as UTF-8 bytes; DecryptToFile decodes with UTF-8 to match.
        byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(text);

        try
        {
            GetKeyAndIV(guid, ref symmetricKey, ref iv);

            ICryptoTransform transform = CreateEncryptor(symmetricKey, iv);

            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream cryptStream = new CryptoStream(msEncrypt, transform, CryptoStreamMode.Write);
            cryptStream.Write(plainBytes, 0, plainBytes.Length);
            // Adds the final padded block to msEncrypt; without this call, ToArray would lack the
            // last block.
            cryptStream.FlushFinalBlock();
            Byte[] encryptedBytes = msEncrypt.ToArray();
            String encryptedString = System.Convert.ToBase64String(encryptedBytes);
            System.Text.UTF8Encoding encodingToUse = new System.Text.UTF8Encoding();
            byte[] encryptedCompression = encodingToUse.GetBytes(encryptedString);
            // StreamWriter creates or overwrites destFile and writes the Base64 text as UTF-8.
            StreamWriter ssw = new StreamWriter(destFile);
            ssw.Write(encryptedString);
            ssw.Close();

            msEncrypt.Close();
            cryptStream.Close();
            successfulCompletion = true;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            try
            {
                if (encryptingStream != null)
                    encryptingStream.Close();
            }
            catch { }

            try
            {
                if (destStream != null)
                    destStream.Close();
            }
            catch { }

            // Reached when any step threw; by then destFile may hold partial text, which is
            // deleted.
            if (successfulCompletion == false)
            {
                //Unsuccessful completion, delete the destFile
                if (File.Exists(destFile))
                {
                    try
                    {
                        File.Delete(destFile);
                    }
                    catch
                    { }
                }
            }
            PELNETOMemory.FreeUp(symmetricKey); symmetricKey = null;
            PELNETOMemory.FreeUp(iv); iv = null;
        }
    }

    /// <summary>
    /// Reverses EncryptToFile in three steps: Base64 text, then AES, then UTF-8 XML. It writes no
    /// file and returns the document.
    /// </summary>
    public static XmlDocument DecryptToFile(string srcFile, Guid guid)
    {
        FileStream srcStream;

        Byte[] buffer = new Byte[BUFFER_LEN];
        Byte[] symmetricKey = null;
        Byte[] initializationVector = null;
        string key = "KEY_PLACEHOLDER_";
        byte[] iv = System.Text.Encoding.ASCII.GetBytes(key);
        StringBuilder sb = new StringBuilder();

        try
        {


            GetKeyAndIV(guid, ref symmetricKey, ref iv);


            srcStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read,
                                      FileShare.Read);


            StreamReader ssr = new StreamReader(srcFile);
            string encryptedText = ssr.ReadToEnd();
            ssr.Close();
            byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
            string encryptedStringFromBytes = System.Text.UTF8Encoding.UTF8.GetString(encryptedBytes);
            MemoryStream msDecrypt = new MemoryStream();
            ICryptoTransform transform = CreateDecryptor(symmetricKey, iv);
            MemoryStream msEncrypted = new MemoryStream(encryptedBytes);
            CryptoStream cryptStream = new CryptoStream(msEncrypted, transform, CryptoStreamMode.Read);

            // Plaintext is never longer than the ciphertext, because decryption strips 1 to 16
            // padding bytes, so this array is big enough; amountRead gives the real length.
            byte[] decryptedBuffer = new byte[encryptedBytes.Length];
            int amountRead = 0;
            int bytesRead;
            // Read may give fewer bytes than asked for; read until the stream ends.
            while ((bytesRead = cryptStream.Read(decryptedBuffer, amountRead, decryptedBuffer.Length - amountRead)) > 0)
                amountRead += bytesRead;

            msEncrypted.Close();
            cryptStream.Close();
            // Decodes only the first amountRead bytes; the rest of decryptedBuffer stays zero and
            // is not used.
            string unicodeString = System.Text.UTF8Encoding.UTF8.GetString(decryptedBuffer, 0, amountRead);
            string asciiString = System.Text.ASCIIEncoding.ASCII.GetString(decryptedBuffer, 0, amountRead);
            srcStream.Close();

            PELNETOMemory.FreeUp(buffer);
            buffer = null;
            PELNETOMemory.FreeUp(symmetricKey);
            symmetricKey = null;
            PELNETOMemory.FreeUp(initializationVector);
            initializationVector = null;

            ASCIIEncoding encoding = new ASCIIEncoding();
            StringReader reader = new StringReader(encoding.GetString(msDecrypt.ToArray()));
            XmlDocument doc = new XmlDocument();

            doc.LoadXml(unicodeString);
            return doc;


        }
        catch
        {
            // Rethrows with the original stack trace.
            throw;
        }

    }

    #endregion
}
