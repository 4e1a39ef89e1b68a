/*
 * Holds a connection string, provider name and untyped datasource value as a serializable,
 * cloneable record, and can blank the password value inside the connection string; a plain list
 * type of these records sits beside it.
 */
using System;
using System.Collections.Generic;
using PrintEngine.UDF;

namespace PrintEngine.UDF
{
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    [Serializable]
    public class ConnectionInfo : ICloneable
    {
        protected string m_ConnectionString = String.Empty;
        public string ConnectionString
        {
            get { return m_ConnectionString; }
            set { m_ConnectionString = value; }
        }

        protected string m_ProviderName = String.Empty;
        public string ProviderName
        {
            get { return m_ProviderName; }
            set { m_ProviderName = value; }
        }

        public object DatasourceType { get; set; } // refactored to avoid references to old DatasourceType.

        public ConnectionInfo()
        {
        }
        /// <summary>
        /// Keeps the text through the first case-sensitive "Password=", drops the value up to the
        /// next semicolon and keeps the rest: "A=1;Password=x;B=2" becomes "A=1;Password=;B=2", and
        /// with no later semicolon the value is cut to the end.
        /// </summary>
        public void RemovePassword()
        {
            string strPasswordValueWithEqual = "Password=";
            int index = m_ConnectionString.IndexOf("Password=");
            if (index >= 0)
            {
                string beforeWord = m_ConnectionString.Substring(0, index + strPasswordValueWithEqual.Length);
                string afterWord = m_ConnectionString.Substring(index + strPasswordValueWithEqual.Length);
                m_ConnectionString = beforeWord;
                index = afterWord.IndexOf(";");
                if (index >= 0)
                    m_ConnectionString += afterWord.Substring(index);
            }
        }

        #region ICloneable Members

        /// <summary>
        /// A null string is skipped, leaving the clone's String.Empty default; DatasourceType is
        /// assigned by reference, so both instances share one object.
        /// </summary>
        public object Clone()
        {
            var cInfo = new ConnectionInfo();
            if (ConnectionString != null) cInfo.ConnectionString = (string)ConnectionString.Clone();
            if (ProviderName != null) cInfo.ProviderName = (string)ProviderName.Clone();
            cInfo.DatasourceType = DatasourceType;
            return cInfo;
        }
        #endregion
    }

    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    [Serializable]
    internal class ConnectionInfoCollection : List<ConnectionInfo>
    {

    }
}
