using System;

namespace Ixroro.Tools.Json
{

    /// <summary>
    /// Cet attribut force la propriété à être nulle dans le contexte JSON.
    /// Généralement utilisé lorsque Json.NET convertit les dates:
    /// eg: { id: 1, name: "Toto", dateOfBirth: "{\"@t\":\"1791-08-13T14:30:00\",\"@data\":{\"Birth\":1}}" }
    /// Utilisez cet attribut pour retourner une date nulle:
    /// eg: { id: 1, name: "Toto", dateOfBirth: null }
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NullCheckAttribute : Attribute
    {
        private object _nullValue;

        /// <summary>
        /// Holds the value that stands for null for the marked property; reading it is left to the
        /// caller.
        /// </summary>
        public NullCheckAttribute(object nullValue)
        {
            this._nullValue = nullValue;
        }

        public object GetNullValue()
        {
            return this._nullValue;
        }
    }
}
