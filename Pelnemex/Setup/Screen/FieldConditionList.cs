/*
 * Joins field conditions into one text, each preceded by a space, then removes the boolean
 * connector left after the last condition.
 */
using System;
using System.Collections.Generic;
using Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Screen
{
    [Serializable]
    public class FieldConditionList : List<FieldConditionInfo>
    {
        private string TrimBoolean(string text)
        {
            foreach (ConditionBoolean conditionBoolean in Enum.GetValues(typeof(ConditionBoolean)))
            {
                string booleanName = conditionBoolean.ToString();
                // Enum values are tried in declaration order and only the first name the text ends
                // with is removed; an empty list gives an empty string.
                if (text.EndsWith(booleanName))
                {
                    text = text.Remove(text.Length - booleanName.Length);
                    break;
                }
            }
            return text.Trim();
        }


        public override string ToString()
        {
            string toString = string.Empty;
            foreach (FieldConditionInfo fieldConditionInfo in this)
            {
                toString += " " + fieldConditionInfo.ToString();
            }

            return TrimBoolean (toString);
        }
    }
}
