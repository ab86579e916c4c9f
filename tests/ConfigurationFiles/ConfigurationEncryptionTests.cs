/*
 * Checks that each of the Rijndael provider's two encrypt and decrypt pairs gives back XML whose
 * non-ASCII password text survives a round trip under the same machine GUID. It also pins three
 * behaviours of the marshal buffer: the bytes a string is stored as, reading back a written
 * integer, and comparison with null. Each encryption test writes to a fresh temp file and deletes
 * it before asserting.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace Security.Tests.ConfigurationFiles
{
    /// <summary>
    /// BLPSecurityUtil's Rijndael provider, which encrypts DBConfig.cfg with the machine GUID, and the marshal
    /// buffer its key is built in.
    /// </summary>
    public class ConfigurationEncryptionTests
    {
        /// <summary>
        /// Holds accented letters so that the round trips and the byte count check notice any step
        /// that narrows text to single bytes.
        /// </summary>
        private const string Password = "Pässwörd-é";

        [Fact]
        public void DecryptFileGivesBackADeclaredDocumentWithItsNonAsciiText()
        {
            string path = Path.GetTempFileName();
            Guid machineID = Guid.NewGuid();
            XmlDocument config = new XmlDocument();
            // This pair is checked with a utf-8 declaration in the XML; the DecryptToFile test
            // below loads the same element without one.
            config.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><MSSQL><Password>" + Password + "</Password></MSSQL>");
            PELNETORijndaelProvider.EncryptFile(config, path, machineID);

            XmlDocument read = PELNETORijndaelProvider.DecryptFile(path, machineID);
            File.Delete(path);
            Assert.Equal(Password, read.SelectSingleNode("MSSQL/Password").InnerText);
        }

        [Fact]
        public void DecryptToFileGivesBackTheNonAsciiText()
        {
            string path = Path.GetTempFileName();
            Guid machineID = Guid.NewGuid();
            XmlDocument config = new XmlDocument();
            config.LoadXml("<MSSQL><Password>" + Password + "</Password></MSSQL>");
            PELNETORijndaelProvider.EncryptToFile(config, path, machineID);

            XmlDocument read = PELNETORijndaelProvider.DecryptToFile(path, machineID);
            File.Delete(path);
            Assert.Equal(Password, read.SelectSingleNode("MSSQL/Password").InnerText);
        }

        [Fact]
        public void AnsiStringTakesTheUtf8BytesOfNonAsciiText()
        {
            PELNETOMarshalBuffer buffer = new PELNETOMarshalBuffer();
            // The count returned must be the UTF-8 byte count, which is more than the character
            // count because each accented letter takes two bytes.
            Assert.Equal(Encoding.UTF8.GetByteCount(Password), buffer.SetAnsiString(Password));
            Assert.Equal(Encoding.UTF8.GetBytes(Password), buffer.GetByteArray());
        }

        [Fact]
        public void ParseStructReadsTheFilledBuffer()
        {
            PELNETOMarshalBuffer buffer = new PELNETOMarshalBuffer(8);
            buffer.SetInt32(0x12345678, 4);
            Assert.Equal(0x12345678, buffer.ParseStruct(4, typeof(int)));
        }

        [Fact]
        public void TwoNullArraysAreEqual()
        {
            Assert.True(PELNETOMarshalBuffer.AreEqual(null, null));
            // Null equals only null; an empty array is not treated as null.
            Assert.False(PELNETOMarshalBuffer.AreEqual(null, new byte[0]));
        }
    }
}
