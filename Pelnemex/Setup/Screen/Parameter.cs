/*
 * Represents a screen parameter as a screen field of type Parameter with one occurrence and an
 * element count of 9, optionally with a tag and default text.
 */
using System;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Screen
{
    [Serializable]
    public class Parameter : ScreenFieldInfo
    {
        public Parameter()
        {
            Initialize();
        }

        public Parameter(string tag)
        {
            Tag = tag;
            Initialize();
        }

        void Initialize()
        {
            Type = ScreenObjectType.Parameter;
            Occurrence = 1;
            elementCount = 9;
        }

        public Parameter(string tag, string defaultText)
        {
            Tag = tag;
            // TextList must already hold an entry at index 0; this constructor repeats the
            // settings of Initialize inline.
            TextList [0].Text = defaultText;
            Type = ScreenObjectType.Parameter;
            Occurrence = 1;
            elementCount = 9;
        }
        public ILanguageTextCollection Texts
        {
            get { return TextList; }
        }
    }

}
