using System.Runtime.Serialization;
using Xunit;

namespace Plugin.Tests
{
    public class GarsazaModelTests
    {
        /// <summary>
        /// GarsazaModel's constructor holds a WPF message box, which Mono can't load, so the
        /// model is made without it.
        /// </summary>
        internal static GarsazaModel ModelWithoutConstructor()
        {
            return (GarsazaModel)FormatterServices.GetUninitializedObject(typeof(GarsazaModel));
        }

        [Fact]
        public void RememberMeKeepsTheSettingsForTheNextStart()
        {
            ModelWithoutConstructor().saveSettings("demo", "p@ss word", "http://127.0.0.1:8247", true);

            GarsazaModel next = ModelWithoutConstructor();
            next.getSettings();

            Assert.True(next.isSaved());
            Assert.Equal("demo", next.getUsername());
            Assert.Equal("p@ss word", next.getPassword());
            Assert.Equal("http://127.0.0.1:8247", next.getServer());
            Assert.True(next.getProxyChecked());
        }
    }
}
