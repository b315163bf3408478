/*
 * Serializes a UserSettingModel with ToJson, checks that the text uses the property names as keys
 * and the enum as a number, then parses it back with ToObj and compares both values.
 */
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// JsonUtility rules that every wire (bridge settings, API, signal) rests on.
    /// </summary>
    public class WireJsonTests
    {
        [Fact]
        public void UserSettings_KeepFieldNamesAndEnumNumbersOnTheWire()
        {
            var json = new UserSettingModel { Language = LanguageDefine.en, DefaultContent = "c1" }.ToJson();

            // The substring match expects the number 1 for LanguageDefine.en and no space after
            // the colon.
            Assert.Contains("\"Language\":1", json);
            Assert.Contains("\"DefaultContent\":\"c1\"", json);
            var back = json.ToObj<UserSettingModel>();
            Assert.Equal(LanguageDefine.en, back.Language);
            Assert.Equal("c1", back.DefaultContent);
        }
    }
}
