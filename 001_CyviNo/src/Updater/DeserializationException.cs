/*
 * Defines an exception for a failed deserialization, which can carry the path of the file being
 * read and the exception that caused the failure.
 */
using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace CyviNo.Updater
{
    /// <summary>
    /// 反序列化失败发生时引发
    /// </summary>
    public class DeserializationException : Exception
    {
        public DeserializationException(string message) : base(message)
        {
        }

        public DeserializationException(string message, Exception ex) : base(message, ex)
        {
        }

        public DeserializationException(string message, string filePath) : base(message)
        {
            UDBFile = filePath;
        }

        public DeserializationException(string message, string filePath, Exception ex) : base(message, ex)
        {
            UDBFile = filePath;
        }

        /// <summary>
        /// UDBFile stays null when either constructor without a filePath argument is used; the
        /// protected setter lets only this class and its subclasses change it.
        /// </summary>
        public string UDBFile { get; protected set; }
    }
}
