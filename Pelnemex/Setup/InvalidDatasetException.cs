/*
 * Exception whose Message is always "Invalid dataset opened " followed by the dataset name passed
 * to the constructor.
 */
using System;

namespace Pelnemex.Setup
{
    public class InvalidDatasetException : Exception
    {
        readonly string dataset;

        public InvalidDatasetException(string dataset)
        {
            this.dataset = dataset;
        }

        public override string Message
        {
            get { return "Invalid dataset opened " + dataset; }
        }
    }
}
