/*
 * Checks INIWrapper on one small file: section and key names match regardless of case, and a
 * missing key reads as empty. Writing rewrites only the touched line, inserts a new key before the
 * blank line that ends its section, and appends an unknown section at the end, keeping the file's
 * CRLF endings.
 */
using System.IO;
using INIFileInterop;
using Xunit;

namespace IPS_UAT.Tests
{
    public class INIWrapperTests
    {
        [Fact]
        public void MatchesIgnoringCaseAndChangesOnlyTheKeyItWrites()
        {
            string ini = Path.GetTempFileName();
            File.WriteAllText(ini, "; comment\r\n[general]\r\nPROMPT = User Name\r\nOther=1\r\n\r\n[Next]\r\nPrompt=2\r\n");
            Assert.Equal("User Name", INIWrapper.GetINIValue(ini, "General", "Prompt"));
            Assert.Equal("", INIWrapper.GetINIValue(ini, "General", "Missing"));
            INIWrapper.WriteINIValue(ini, "General", "Prompt", "Account");
            INIWrapper.WriteINIValue(ini, "General", "DescriptionPrompt", "Job");
            INIWrapper.WriteINIValue(ini, "Added", "Key", "v");
            Assert.Equal("; comment\r\n[general]\r\nPrompt=Account\r\nOther=1\r\nDescriptionPrompt=Job\r\n\r\n[Next]\r\nPrompt=2\r\n[Added]\r\nKey=v\r\n",
                File.ReadAllText(ini));
        }
    }
}
