using System;
using System.Xml;
using System.IO;

namespace ElreNia
{
    public static class Xml
    {
        /// <summary>
        /// Optional sinks for non-fatal lookup messages; both are off by default.
        /// </summary>
        public static bool ShowMessages = false;
        public static StreamWriter MessagesStream = null;
        

        /// <summary>
        /// Gets XmlNode, possibly raising an Exception
        /// </summary>
        /// <param name="root">e.g. doc</param>
        /// <param name="xpath">e.g. simulation/storage/itemlist/item[@name='Teval90']</param>
        public static XmlNode GetNode(XmlNode root, string xpath)
        {
            return GetNode(root, xpath, true);
        }
        public static XmlNode GetNode(XmlNode root, string xpath, bool mustExist)
        {
            // Optional lookups log and return null, so callers must check the result.
            XmlNode node = root.SelectSingleNode(xpath);
            if (node == null)
            {
                string errormsg=String.Format("<{0}> not found in {1} .", xpath, root.BaseURI);
                if (mustExist) {
                    throw new Exception(errormsg + ": execution stopped");
                    }
                if (ShowMessages) {
                    Console.WriteLine(errormsg);
                    }
                if (MessagesStream !=null) {
                    MessagesStream.WriteLine(errormsg);
                    }
            }
            return node;
        }

        /// <summary>
        /// Gets the value from a node, possibly raising an Exception
        /// </summary>
        public static string GetNodeValue(XmlNode node) {
            return GetNodeValue(node, null);
        }

        /// <summary>
        /// Gets the value from a node, possibly overriding a default value
        /// </summary>
        public static string GetNodeValue(XmlNode node, string defaultValue)
        {
            if (node == null)
            {
                // Passing null as default means the value is required and a missing node throws.
                if (defaultValue == null)
                {
                    throw new Exception("XmlNode not found");
                }
                if (ShowMessages) {
                    Console.WriteLine("Defaultvalue used ({0})", defaultValue);
                }
                if (MessagesStream != null) {
                    MessagesStream.WriteLine("Defaultvalue used ({0})", defaultValue);
                }
                return defaultValue;
            }
            return node.InnerText;
        }

        /// <summary>
        /// Gets the value of an attribute of a node, possibly raising an Exception
        /// </summary>
        public static string GetAttrValue(XmlNode node, string attrName)
        {
            return GetAttrValue(node, attrName, null);
        }

        /// <summary>
        /// Gets the value of an attribute of a node, possibly overriding a default value
        /// </summary>
        public static string GetAttrValue(XmlNode node, string attrName, string defaultValue)
        {
            // A null node with a default returns the default without looking for the attribute.
            if (node == null)
            {
                if (defaultValue == null)
                {
                    throw new Exception("XmlNode not found");
                }
                return defaultValue;
            }

            XmlAttribute xmlAttr = node.Attributes[attrName];
            if (xmlAttr == null)
            {
                if (defaultValue == null)
                {
                    throw new Exception("XmlAttribute <" + attrName + "> of <" + node.Name + "> not found");
                }
                return defaultValue;
            }
            return xmlAttr.Value;
        }

        /// <summary>
        /// Creates Xml document and saves it to file
        /// Contains only a data declaration and an empty root node.
        /// </summary>
        public static XmlDocument CreateDocument(string rootName, string fileName)
        {
            XmlDocument doc = CreateDocument(rootName);
            // Saving and reloading attaches the file as the document BaseURI, used in GetNode
            // error messages.
            doc.Save(fileName);
            doc.Load(fileName);
            return doc;
        }

        public static XmlDocument CreateDocument(string rootName)
        {
            XmlDocument doc = new XmlDocument();
            // Empty version argument leaves the declaration to the XmlDocument default.
            doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
            XmlElement root = doc.CreateElement(rootName);
            doc.AppendChild(root);
            return doc;
        }


    }
}
