/*
 * Represents a role paired with an integer rights value that is compared by value. It also defines
 * a list type whose subtraction operator removes every entry that equals some entry of the other
 * list. The == and != operators route through Equals, so list subtraction compares by value rather
 * than by reference.
 */
using System;
using System.Collections.Generic;
using Pelnemex.Database;

namespace Pelnemex.Database
{
    public class AccessRight
    {
        public AccessRight()
        {
        }

        public AccessRight(string role, int rights)
        {
            Role = role;
            Rights = rights;
        }

        public string Role { get; private set; }
        public int Rights { get; private set; }

        public override string ToString()
        {
            return "Role: " + Role + ", Rights: " + Rights.ToString();
        }

        /// <summary>
        /// object.Equals returns true when both are the same reference or both are null, and false
        /// when only one is null. Otherwise it calls the overridden Equals below.
        /// </summary>
        public static bool operator ==(AccessRight x, AccessRight y)
        {
            return object.Equals(x, y);
        }

        public override bool Equals(object obj)
        {
            AccessRight right = obj as AccessRight;
            if (object.ReferenceEquals(right, null))
            {
                return false;
            }
            // Role is compared ordinally, so the match is case-sensitive and culture-independent:
            // "Admin" with 3 differs from "admin" with 3.
            return string.CompareOrdinal(Role, right.Role) == 0 && Rights == right.Rights;
        }

        public override int GetHashCode()
        {
            return Role.GetHashCode() ^ Rights.GetHashCode();
        }

        public static bool operator !=(AccessRight x, AccessRight y)
        {
            return !object.Equals(x, y);
        }
    }

    public class AccessRightsList : List<AccessRight>
    {
        /// <summary>
        /// Builds a new list of each element of lista that equals no element of listb, keeping
        /// lista's order and duplicates and leaving both operands unchanged. For example, [A, B, A]
        /// minus [A] gives [B], and [A, B] minus [] gives [A, B].
        /// </summary>
        public static AccessRightsList operator -(AccessRightsList lista, AccessRightsList listb)
        {
            AccessRightsList result = new AccessRightsList();

            foreach (AccessRight elem in lista)
            {
                bool flag = false;

                foreach (AccessRight elem2 in listb)
                {
                    if (elem == elem2)
                    {
                        flag = true;
                    }
                }
                if (flag == false)
                {
                    result.Add(elem);
                }
            }
            return result;
        }
    }
}
