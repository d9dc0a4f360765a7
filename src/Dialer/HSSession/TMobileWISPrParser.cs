/*
 * Reads the WISPr 1.0 data of a hotspot page: the WISPAccessGatewayParam XML block, often inside an
 * HTML comment, with its MessageType, ResponseCode and the URLs and texts of the message.
 */
using System;
using System.Xml;

namespace MCommon.Dialer.HSSession
{
    /// <summary>
    /// Only the last parsed message is kept, and every getter reads that message.
    /// </summary>
    class TMobileWISPrParser
    {
        public enum EMESSAGETYPE
        {
            UNDEF = 0,
            REDIRECT = 100,
            AUTHENTICATION_NOTIFICATION = 120,
            LOGOFF_NOTIFICATION = 130,
        }

        public enum ERESPONSECODE
        {
            NOERROR = 0,
            LOGINSUCCESS = 50,
            LOGINFAILED = 100,
            LOGOFF_SUCCESS = 150,
        }

        /// <summary>
        /// Both markers are searched ordinally, so the match is case-sensitive.
        /// </summary>
        private const String BLOCK_START = "<WISPAccessGatewayParam";
        private const String BLOCK_END = "</WISPAccessGatewayParam>";
        /// <summary>
        /// m_message is null after a failed parse. GetField then returns null and GetNumber returns
        /// 0.
        /// </summary>
        private XmlDocument m_message;

        /// <summary>
        /// False when the page carries no readable WISPr block; the last message is then dropped.
        /// </summary>
        public Boolean ParseXMLContent(String content)
        {
            // The message is cleared first, so a failed parse never leaves the fields of an
            // earlier page readable.
            m_message = null;
            int start = content == null ? -1 : content.IndexOf(BLOCK_START, StringComparison.Ordinal);
            // The end tag is searched only from the start tag onward, so a closing tag that comes
            // earlier in the page is not matched.
            int end = start < 0 ? -1 : content.IndexOf(BLOCK_END, start, StringComparison.Ordinal);
            // This one test covers null content, a missing start tag, and a start tag with no end
            // tag.
            if (end < 0)
            {
                return false;
            }
            XmlDocument message = new XmlDocument();
            try
            {
                // The substring runs from the opening tag through the closing tag, so any
                // surrounding HTML comment markers are cut away. For example,
                // "<!--<WISPAccessGatewayParam>…</WISPAccessGatewayParam>-->" loads just the
                // element.
                message.LoadXml(content.Substring(start, end + BLOCK_END.Length - start));
            }
            catch (XmlException)
            {
                // A malformed block gives false, and m_message stays null.
                return false;
            }
            m_message = message;
            return true;
        }

        public EMESSAGETYPE GetMessageType()
        {
            // A missing or non-numeric MessageType gives 0, which is UNDEF. Other numbers are cast
            // unchanged, so 110 becomes an unnamed EMESSAGETYPE value.
            return (EMESSAGETYPE)GetNumber("MessageType");
        }

        public ERESPONSECODE GetResponseCode()
        {
            // A missing ResponseCode reads as 0, which is NOERROR.
            return (ERESPONSECODE)GetNumber("ResponseCode");
        }

        public String GetAccessLocation()
        {
            return GetField("AccessLocation");
        }

        public String GetLocationName()
        {
            return GetField("LocationName");
        }

        public String GetLoginURL()
        {
            return GetField("LoginURL");
        }

        public String GetLoginResultsURL()
        {
            return GetField("LoginResultsURL");
        }

        public String GetLogoffURL()
        {
            return GetField("LogoffURL");
        }

        public String GetReplyMessage()
        {
            return GetField("ReplyMessage");
        }

        private String GetField(String name)
        {
            // The first element of that name anywhere in the message is used, at any depth.
            XmlNode node = m_message == null ? null : m_message.GetElementsByTagName(name)[0];
            // InnerText is trimmed, so line breaks and spaces around a URL in the XML are dropped.
            return node == null ? null : node.InnerText.Trim();
        }

        private int GetNumber(String name)
        {
            int number;
            // TryParse fails on a null field as well, so an absent field also gives 0.
            return Int32.TryParse(GetField(name), out number) ? number : 0;
        }
    }
}
