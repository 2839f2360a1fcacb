/*
 * Reports a record number not found in a database, and can also name the record and database that
 * referred to it. The message is composed lazily and cached in a field that ErrorMessage reads and
 * writes directly. ToString returns only this message.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
    public class DatabaseRecordNotFoundException : DatabaseReadException
    {
        /// <summary>
        /// Cache for the composed message, shared by Message and ErrorMessage.
        /// </summary>
        string message;

        public DatabaseRecordNotFoundException()
        {
            
        }

        public DatabaseRecordNotFoundException(string databaseName, int priref)
        {
            DatabaseName = databaseName;
            Priref = priref;
        }

        public string DatabaseName { get; private set; }
        public int Priref { get; private set; }
        public int ReferredBy { get; set; }
        public string ReferringDatabase { get; set; }

        /// <summary>
        /// Built once on first read and then reused, so ReferringDatabase and ReferredBy must be
        /// set before the first read to appear. With "books", 12 and referrer "people", 3, the text
        /// gains " Database is: 'books', Record is: '12', Being referred to from database:
        /// 'people', record: '3'".
        /// </summary>
        public override string Message
        {
            get
            {
                if (message == null)
                {
                    message = base.Message + " Database is: '" + DatabaseName + "', Record is: '" + Priref + "'";
                    if (!String.IsNullOrEmpty(ReferringDatabase))
                        message += ", Being referred to from database: '" + ReferringDatabase + "', record: '" + ReferredBy + "'";
                }
                return message;
            }
        }

        /// <summary>
        /// Reading gives null until Message has been read or a value assigned; an assigned value
        /// replaces what Message returns, and assigning null makes the next Message read rebuild
        /// the text.
        /// </summary>
        public string ErrorMessage
        {
            get { return message; }
            set { message = value; }
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
