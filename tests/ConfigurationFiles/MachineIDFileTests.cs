/*
 * Tests the machine ID file. Sections written to XML must read back equal. Reading must pick only
 * MachineID nodes and fall back on defaults for unparsable values. A missing file must clear the
 * sections, while a malformed one throws the configuration-files exception. The last tests cover
 * equality of files and of sections. NewSection builds every fixture section so that only the GUID
 * differs between them. Each test that writes a file gives it a random temp name and deletes it.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace Security.Tests.ConfigurationFiles
{
    public class MachineIDFileTests
    {
        /// <summary>
        /// The workspace GUID is derived from the machine GUID, so sections built from GUIDs that
        /// differ only in case also differ only in case there.
        /// </summary>
        private static TELLENORMachineIDSection NewSection(string guid)
        {
            TELLENORMachineIDSection section = new TELLENORMachineIDSection();
            section.MachineGuid = guid;
            section.WorkspaceGuid = "ws-" + guid;
            section.PortNumber = 8765;
            section.InstallType = InstallTypeEnum.Manager;
            section.InstallDir = @"C:\Program Files\NAS";
            return section;
        }

        [Fact]
        public void WrittenFileReadsBackEqual()
        {
            // A random prefix before BLDMachineIDFile.FileName keeps each run's file apart while
            // keeping the file's usual name at its end.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + BLDMachineIDFile.FileName);
            BLDMachineIDFile written = new BLDMachineIDFile();
            written.AddSection(NewSection("5f1c2a3b-aaaa-bbbb-cccc-0123456789ab"));
            written.Write(path);

            BLDMachineIDFile read = new BLDMachineIDFile();
            read.Read(path);
            File.Delete(path);

            Assert.True(read == written);
            TELLENORMachineIDSection section = (TELLENORMachineIDSection)read.Sections[0];
            // The GUID was written in lower case and comes back upper-cased, yet the files
            // compared equal above; the equality test below shows that GUID comparison ignores
            // case.
            Assert.Equal("5F1C2A3B-AAAA-BBBB-CCCC-0123456789AB", section.MachineGuid);
            Assert.Equal(InstallTypeEnum.Manager, section.InstallType);
            Assert.Equal(8765, section.PortNumber);
        }

        [Fact]
        public void ReadKeepsOnlyMachineIDNodesAndFallsBackOnBadNumbers()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            // The Other node also holds a Guid, so a reader that took every Guid element would
            // return two sections instead of one.
            File.WriteAllText(path, "<Configuration><Other><Guid>x</Guid></Other><MachineID><Guid>ab</Guid>"
                + "<PortNumber>not-a-number</PortNumber><InstallType>?</InstallType></MachineID></Configuration>");
            BLDMachineIDFile read = new BLDMachineIDFile();
            read.Read(path);
            File.Delete(path);

            Assert.Single(read.Sections);
            TELLENORMachineIDSection section = (TELLENORMachineIDSection)read.Sections[0];
            Assert.Equal("AB", section.MachineGuid);
            // not-a-number gives 0 and '?' gives NotDefined rather than an exception, while the
            // GUID 'ab' is still upper-cased to 'AB'.
            Assert.Equal(0, section.PortNumber);
            Assert.Equal(InstallTypeEnum.NotDefined, section.InstallType);
        }

        [Fact]
        public void MissingFileLeavesNoSections()
        {
            BLDMachineIDFile read = new BLDMachineIDFile();
            // A section added before Read must be gone afterwards, so Read replaces the list even
            // when the file does not exist, and it throws nothing in that case.
            read.AddSection(NewSection("a"));
            read.Read(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Assert.Empty(read.Sections);
        }

        [Fact]
        public void MalformedFileFailsToRead()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(path, "<Configuration><MachineID><Guid>ab</Guid>");
            BLDMachineIDFile read = new BLDMachineIDFile();
            try
            {
                // The XML stops before its closing tags; the finally deletes the file whether or
                // not Read throws.
                Assert.Throws<PELNETOConfigurationFilesException>(() => read.Read(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EqualityIgnoresGuidCaseButNotOrderOrValues()
        {
            BLDMachineIDFile first = new BLDMachineIDFile();
            first.AddSection(NewSection("abc"));
            first.AddSection(NewSection("def"));
            BLDMachineIDFile sameUpper = new BLDMachineIDFile();
            sameUpper.AddSection(NewSection("ABC"));
            sameUpper.AddSection(NewSection("DEF"));
            BLDMachineIDFile reversed = new BLDMachineIDFile();
            reversed.AddSection(NewSection("def"));
            reversed.AddSection(NewSection("abc"));

            Assert.True(first == sameUpper);
            // The same GUIDs in the other order make the files unequal, so sections are compared
            // position by position.
            Assert.True(first != reversed);
            Assert.False(first.Equals(new BLDConfigurationFile()));

            TELLENORMachineIDSection otherDir = NewSection("abc");
            otherDir.InstallDir = @"D:\";
            // Sections that differ only in InstallDir are unequal, so section equality covers more
            // than the GUID.
            Assert.False(NewSection("abc").Equals(otherDir));
        }

        [Fact]
        public void SectionReadOfDocumentWithoutMachineIDThrows()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Configuration/>");
            // An empty Configuration element has no MachineID node, and the section's Read reports
            // this by throwing rather than keeping its defaults.
            Assert.Throws<PELNETOConfigurationFilesException>(() => new TELLENORMachineIDSection().Read(doc));
        }
    }
}
