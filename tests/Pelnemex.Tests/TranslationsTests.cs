/*
 * Checks Translator lookups against a small texts document. The lookups cover direct texts per
 * object, property and language, objects that point to a shared named translation, unknown names,
 * and the CurrentLanguage default. It also checks that TranslatedAndSortedEnumCollection shows
 * enum values by their translated text, sorted, and that a text given twice is rejected.
 */
using System.IO;
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Translations;
using Xunit;

namespace Pelnemex.Tests
{
    public class TranslationsTests
    {
        /// <summary>
        /// Read has English and Dutch texts and Write only English, while saveButton carries no
        /// text and gets its words from the 'save' entry in translationsList.
        /// </summary>
        private const string Texts =
            "<pelnemexTexts product='TelleBex'>" +
            "<object name='Read'><text property='String' language='en-US'>Read</text><text property='String' language='nl-NL'>Lezen</text></object>" +
            "<object name='Write'><text property='String' language='en-US'>Write access</text></object>" +
            "<object name='saveButton' property='Text' translation='save' />" +
            "<translationsList><translation name='save'><text language='en-US'>Save</text><text language='nl-NL'>Opslaan</text></translation></translationsList>" +
            "</pelnemexTexts>";

        [Fact]
        public void TextsAreLookedUpFromATranslationsFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Texts);
            var translator = new Translator(path);

            // With only a name given, the lookup uses the String property and, at this point,
            // en-US.
            Assert.Equal("Write access", translator["Write"]);
            Assert.Equal("Lezen", translator["Read", "String", "nl-NL"]);
            Assert.Equal("Opslaan", translator["saveButton", "Text", "nl-NL"]);
            // An unknown name comes back as the name itself.
            Assert.Equal("Missing", translator["Missing"]);
            translator.CurrentLanguage = "nl-NL";
            Assert.Equal("Opslaan", translator["saveButton", "Text"]);

            var sorted = new TranslatedAndSortedEnumCollection(typeof(AccessType), translator);
            Assert.Equal("Lezen", sorted.Find(v => (AccessType)v.ValueMember == AccessType.Read).DisplayMember);
            // With nl-NL current, Read becomes "Lezen" but Write shows "Write" rather than its
            // English "Write access", and "Lezen" sorts between "Full" and "None".
            Assert.Equal(new[] { "Full", "Lezen", "None", "Restricted", "Undefined", "Write" }, sorted.ConvertAll(v => v.DisplayMember).ToArray());
        }

        [Fact]
        public void ATextGivenTwiceIsRejected()
        {
            // Two en-US String texts for object 'a' are enough for the constructor to throw.
            var twice = XDocument.Parse("<pelnemexTexts><object name='a'><text property='String' language='en-US'>x</text><text property='String' language='en-US'>y</text></object></pelnemexTexts>");
            Assert.Throws<TranslationsException>(() => new Translator(twice));
        }
    }
}
